/*
 * Abstract base for errors reported by the CRM service. It keeps the HTTP status, the parsed error
 * body and the queued operation that failed. Subclasses must supply a code, a description and a
 * resolution, and the message joins the normal exception text with the server's error text.
 */
using Talnerex.SEM.Synchronization.Operations;
using System;
using System.Net;

namespace Talnerex.SEM.Synchronization.Exceptions
{
    public abstract class CrmException : Exception
    {
        #region Public constructors
        /// <summary>
        /// The first two constructors use the parameterless base, so base.Message is the runtime's
        /// default exception text.
        /// </summary>
        public CrmException(HttpStatusCode statusCode, CrmError error)
        {
            StatusCode = statusCode;
            Error = error;
        }

        public CrmException(HttpStatusCode statusCode, CrmError error, Operation failedOperation)
        {
            StatusCode = statusCode;
            Error = error;
            FailedOperation = failedOperation;
        }

        public CrmException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message)
            : base(message)
        {
            StatusCode = statusCode;
            Error = error;
            FailedOperation = failedOperation;
        }

        public CrmException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Error = error;
            FailedOperation = failedOperation;
        }
        #endregion

        #region Public properties
        public HttpStatusCode StatusCode { get; }

        public CrmError Error { get; }

        /// <summary>
        /// Settable so that the update job can attach the operation after the exception has been
        /// thrown inside a request.
        /// </summary>
        public Operation FailedOperation { get; set; }

        public override string Message
        {
            get
            {
                // Example: base text "Request failed" plus error message "Record closed" gives
                // both joined by a newline, while a null Error returns only the base text.
                string message = base.Message;
                if (Error != null)
                {
                    message += string.Format("{0}{1}", Environment.NewLine, Error.Message);
                }
                return message;
            }
        }
        #endregion

        #region Abstract
        public abstract string Code { get; }
        public abstract string Description { get; }
        public abstract string Resolution { get; }
        #endregion
    }
}
