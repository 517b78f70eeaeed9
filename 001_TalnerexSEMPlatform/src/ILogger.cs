using System;

namespace Talnerex.SEM.Platform
{
    /// <summary>
    /// Allows simple logging statements to be written to the output log.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Occurs when information is logged.
        /// </summary>
        event EventHandler<LoggingEventArgs> InformationLogged;

        /// <summary>
        /// Writes informational data to the system log.
        /// </summary>
        void WriteInformation(string format, params object[] arguments);

        /// <summary>
        /// Uses the same format and argument pattern as WriteInformation.
        /// </summary>
        void WriteDebug(string format, params object[] arguments);

        /// <summary>
        /// Writes error information from an exception to the system log.
        /// </summary>
        void WriteError(Exception exception);

        /// <summary>
        /// Returns the collected log text as a string so callers can send or store it.
        /// </summary>
        string FlushLog();
    }
}
