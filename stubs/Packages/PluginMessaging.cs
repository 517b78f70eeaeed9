// Stand-in for the Xam.Plugins.Messaging package: an e-mail "sent" by the app is written to the device's
// outbox folder $TRADECENSUS_DEVICE_DIR/outbox/, one text file per mail (To, Subject, a blank line, body).
using System;
using System.Collections.Generic;
using System.IO;
using TradeCensus.Stubs.Packages;

namespace Plugin.Messaging
{
    /// <summary>An e-mail to send.</summary>
    public interface IEmailMessage
    {
        List<string> To { get; }

        string Subject { get; }

        string Message { get; }
    }

    /// <summary>Sends e-mails.</summary>
    public interface IEmailTask
    {
        void SendEmail(IEmailMessage email);

        void SendEmail(string to, string subject = null, string message = null);
    }

    /// <summary>The messaging tasks of the device.</summary>
    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    /// <summary>The entry point of the plugin.</summary>
    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new DeviceMessaging();
    }

    internal class DeviceMessaging : IMessaging, IEmailTask
    {
        public IEmailTask EmailMessenger => this;

        public void SendEmail(IEmailMessage email)
        {
            Write(string.Join(", ", email.To), email.Subject, email.Message);
        }

        public void SendEmail(string to, string subject = null, string message = null)
        {
            Write(to, subject, message);
        }

        private static void Write(string to, string subject, string body)
        {
            var folder = DeviceFolder.Combine("outbox");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
            File.WriteAllText(file, $"To: {to}\nSubject: {subject}\n\n{body}\n");
        }
    }
}
