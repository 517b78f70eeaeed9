/*
 * Builds multi-line diagnostic text from exceptions. The general overload writes the message, the
 * stack trace and, if there is one, the inner exception's message and stack trace through a
 * resource format string. The SharePointException overload writes the message, followed by status
 * code, reason phrase and error details, each on its own labelled line. Both overloads throw
 * ArgumentNullException for a null receiver.
 */
namespace Talnerex.SEM.SharePoint.Extensions
{
    using Exceptions;
    using Resources;
    using System;

    /// <summary>
    ///   Extensions for exceptions
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        ///   Formats the exception.
        /// </summary>
        /// <param name="exception">Exception to format.</param>
        /// <returns>Formatted exception message.</returns>
        /// <exception cref="ArgumentNullException">
        ///   exception must be specified.
        /// </exception>
        public static string FormatException(this Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // A null message contributes nothing, so the text then starts directly with the
            // StackTrace line.
            string exceptionMessage = exception.Message != null ? string.Format("{0}{1}", exception.Message, Environment.NewLine) : string.Empty;

            exceptionMessage += string.Format(
                "StackTrace: {0}{1}",
                exception.StackTrace,
                Environment.NewLine);

            // Only the first inner exception is included, and deeper nesting is not walked.
            if (exception.InnerException != null)
            {
                exceptionMessage += string.Format(
                    Resources.WebserviceErrorInnerException,
                    exception.InnerException.Message);
                exceptionMessage += string.Format(
                    Resources.WebserviceErrorInnerException,
                    exception.InnerException.StackTrace);
            }

            return exceptionMessage;
        }

        /// <summary>
        ///   Formats the exception.
        /// </summary>
        /// <param name="exception">Exception to format.</param>
        /// <returns>Formatted exception message.</returns>
        /// <exception cref="ArgumentNullException">
        ///   exception must be specified.
        /// </exception>
        public static string FormatException(this SharePointException exception)
        {
            // This overload is chosen only when the static type is SharePointException, so a
            // variable typed as Exception reaches the general overload instead.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            string exceptionMessage = string.Format("{0}{1}", exception.Message, Environment.NewLine) ?? string.Empty;

            // Fields left unset, such as those skipped by the two-argument constructor, print as
            // nothing after their labels, for example " StatusCode: " followed by a newline.
            exceptionMessage += string.Format(
                " StatusCode: {0}{1}",
                exception.StatusCode,
                Environment.NewLine);

            exceptionMessage += string.Format(
                " ReasonPhrase: {0}{1}",
                exception.ReasonPhrase,
                Environment.NewLine);

            exceptionMessage += string.Format(
                " ErrorDetails: {0}{1}",
                exception.ErrorDetails,
                Environment.NewLine);

            return exceptionMessage;
        }
    }
}
