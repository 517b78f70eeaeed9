using System;
using System.Text;

using Talnerex.SEM.Platform;
using Talnerex.SEM.Synchronization.Resources;

namespace Talnerex.SEM.Synchronization.Platform
{
    /// <summary>
    /// An implementation of ILogger that writes to an in-memory synchronization log.
    /// </summary>
    public sealed class Logger : ILogger
    {
        /// <summary>
        /// Raised only for information messages, not for debug or error.
        /// </summary>
        public event EventHandler<LoggingEventArgs> InformationLogged;

        /// <summary>
        /// Created lazily on the first write; null means nothing has been logged yet.
        /// </summary>
        private StringBuilder syncLogBuilder;

        /// <summary>
        /// Writes an information message.
        /// Typically signalling a success event.
        /// </summary>
        /// <param name="format">Composite string that that contains zero or more format items.</param>
        /// <param name="arguments">Objects to format.</param>
        public void WriteInformation(string format, object[] arguments)
        {
            // The message is formatted twice, once for the log and once for the event; a bad
            // format string throws before anything is logged.
            this.WriteToSyncLog(Messages.InformationLogType, string.Format(format, arguments));

            // Copy to a local before invoking if handlers may unsubscribe from another thread.
            if (this.InformationLogged != null)
            {
                this.InformationLogged(this, new LoggingEventArgs(string.Format(format, arguments)));
            }    
        }

        /// <summary>
        /// Writes an debug message.
        /// Typically signalling a debug event.
        /// </summary>
        /// <param name="format">Composite string that that contains zero or more format items.</param>
        /// <param name="arguments">Objects to format.</param>
        public void WriteDebug(string format, object[] arguments)            
        {
            this.WriteToSyncLog(Messages.DebugLogType, string.Format(format, arguments));
        }

        /// <summary>
        /// Writes an error message.
        /// Typically signalling a failure event.
        /// </summary>
        /// <param name="exception">The exception to write.</param>
        public void WriteError(Exception exception)
        {
            // The outer message is written first, then each inner exception's message, outermost
            // to innermost.
            this.WriteToSyncLog(Messages.ErrorLogType, string.Format(Messages.ErrorMessage, exception.Message));

            // A null exception throws here, since exception.Message has already been read above.
            for (Exception e = exception; e.InnerException != null; e = e.InnerException)
            {
                this.WriteToSyncLog(Messages.ErrorLogType, string.Format(Messages.ErrorMessage, e.InnerException.Message));
            } 
        }

        /// <summary>
        /// Returns the accumulated text and starts an empty buffer, so each entry is returned once;
        /// gives an empty string if nothing was written.
        /// </summary>
        public string FlushLog()
        {
            if (this.syncLogBuilder == null)
            {
                return string.Empty;
            }

            string log = this.syncLogBuilder.ToString();
            this.syncLogBuilder = new StringBuilder();

            return log;
        }

        private void WriteToSyncLog(string type, string message)
        {
            if (this.syncLogBuilder == null)
            {
                this.syncLogBuilder = new StringBuilder();
            }
   
            // Uses local time, hours only, so entries on different days cannot be told apart;
            // example "14:05:09: ERROR: message".
            string formattedMessage = string.Format(
                "{0}: {1}: {2}", DateTime.Now.ToString("HH:mm:ss") , type, message);

            this.syncLogBuilder.AppendLine(formattedMessage);
        }
    }
}
