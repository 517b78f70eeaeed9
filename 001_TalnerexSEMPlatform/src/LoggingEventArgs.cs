/*
 * Event data carrying one message string, which any holder can replace through the public setter.
 */
using System;

namespace Talnerex.SEM.Platform
{
    public sealed class LoggingEventArgs : EventArgs
    {
        public LoggingEventArgs(string message)
        {
            // There is no check, so a null or empty message is stored as given.
            Message = message;
        }

        public string Message
        {
            get;
            set;
        }
    }
}
