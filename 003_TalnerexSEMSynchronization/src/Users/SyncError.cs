/*
 * Turns an exception into an error record that points at one sync log by id. Each constructor
 * stamps the UTC time and collects the stack traces of the whole inner-exception chain. The
 * general constructor takes its name from the exception message. CRM exceptions supply the code,
 * description and resolution, and may name a failed operation. Network and authentication
 * exceptions go through the general constructor with their own code.
 */
using System;
using System.Text;

using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;

using SQLite;

namespace Talnerex.SEM.Synchronization.Users
{
    public class SyncError : Entity
    {
        /// <summary>
        /// Caps the length of Name; a 300-character message keeps only its first 256 characters.
        /// </summary>
        private const int NameLength = 256;

        private string name;
        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;

                if (this.name != null && this.name.Length > SyncError.NameLength)
                {
                    this.name = this.name.Substring(0, SyncError.NameLength);
                }
            }
        }

        public DateTime Date { get; set; }
        
        public string Code { get; set; }
        public string Description { get; set; }
        public string Resolution { get; set; }
        public string StackTrace { get; set; }

        public Guid FailedOperationId { get; set; }
        
        [Ignore]
        public Operation FailedOperation { get; set; }

        /// <summary>
        /// True only when a failed operation id is set; among the constructors only the CRM one
        /// sets it, and only when the exception names an operation.
        /// </summary>
        public bool Removeable
        {
            get { return this.FailedOperationId != Guid.Empty; }
        }

        public Guid SyncLogId { get; set; }

        public SyncError()
        {
        }
        
        public SyncError(Exception exception, Guid syncLogId, string code = null)
        {
            this.Name = exception.Message;
            this.Date = DateTime.UtcNow;
            this.StackTrace = this.ExtractCompleteStackTrace(exception);
            this.SyncLogId = syncLogId;
            // Falls back to 4000 when no code is given; the check below may still replace it.
            this.Code = code ?? "4000";

            // A message that contains this phrase, matched without regard to case, gets the
            // conversion description, the resolution and code 4001, which overrides any code
            // passed in.
            if (exception.Message.IndexOf("Error converting value", StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                this.Description = Messages.UnableToConvertDescription;
                this.Resolution = Messages.UnableToConvertResolution;
                this.Code = "4001";
            }
        }
        
        public SyncError(CrmException exception, Guid syncLogId)
        {
            // With a failed operation the name comes from that operation's content type; otherwise
            // it comes from the exception message.
            this.Name = exception.FailedOperation != null ? this.GetNameFromOperation(exception.FailedOperation) : exception.Message;
            this.FailedOperationId = exception.FailedOperation != null ? exception.FailedOperation.Id : Guid.Empty;
            this.Date = DateTime.UtcNow;

            this.Code = exception.Code;
            this.Description = exception.Description;
            this.Resolution = exception.Resolution;
            this.StackTrace = this.ExtractCompleteStackTrace(exception);

            this.SyncLogId = syncLogId;
        }

        /// <summary>
        /// A null exception yields a null code here, and the general constructor then reads its
        /// Message.
        /// </summary>
        public SyncError (NetworkException exception, Guid syncLogId)
            : this(exception as Exception, syncLogId, exception != null ? exception.Code : null)
        {
        }

        public SyncError (Talnerex.SEM.Synchronization.Exceptions.SynchronizationAuthenticationException exception, Guid syncLogId)
            : this(exception as Exception, syncLogId, exception != null ? exception.Code : null)
        {
        }
        
        private string GetNameFromOperation(Operation failedOperation)
        {
            if (failedOperation == null)
            {
                throw new ArgumentNullException("failedOperation");
            }

            return string.Format(Messages.SyncErrorName, failedOperation.ContentType);
        }
        
        /// <summary>
        /// Appends one line per exception, from outermost to innermost, so the trace covers the
        /// full chain.
        /// </summary>
        private string ExtractCompleteStackTrace(Exception exception)
        {
            StringBuilder stackTrace = new StringBuilder();

            for (Exception e = exception; e != null; e = e.InnerException)
            {
                stackTrace.AppendLine(e.StackTrace);
            }

            return stackTrace.ToString();
        }
    }
}
