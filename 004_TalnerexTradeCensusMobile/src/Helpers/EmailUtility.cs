using System;
using Plugin.Messaging;

namespace Talnerex.TradeCensus.Mobile.Helpers
{
    /// <summary>
    /// Helper utility class used for Email functionality
    /// </summary>
    public static class EmailUtility
    {
        /// <summary>
        /// Method used for sending email messages
        /// </summary>
        /// <param name="to">Recipient</param>
        /// <param name="subject">Email subject</param>
        /// <param name="body">Email body</param>
        public static void SendEmail(string to, string subject, string body = null)
        {
            // The recipient and subject are required, while the body may be null.
            if (to == null)
            {
                throw new ArgumentNullException(nameof(to));
            }
            if (subject == null)
            {
                throw new ArgumentNullException(nameof(subject));
            }
            CrossMessaging.Current.EmailMessenger.SendEmail(to, subject, body);
        }

        /// <summary>
        /// Method used for sending email messages
        /// </summary>
        /// <param name="mailMessage">Mail Message</param>
        public static void SendEmail(IEmailMessage mailMessage)
        {
            // No argument check here; the message goes to the plugin as given.
            CrossMessaging.Current.EmailMessenger.SendEmail(mailMessage);
        }
    }
}
