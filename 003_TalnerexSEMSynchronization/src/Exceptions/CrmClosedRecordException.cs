/*
 * Represents a CRM failure for a record that is closed. It reuses every constructor of the shared
 * CRM exception base and fixes the error code at "1002". Its description and resolution come from
 * the message resources.
 */
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;
using System;
using System.Net;

namespace Talnerex.SEM.Synchronization.Exceptions
{
    public sealed class CrmClosedRecordException : CrmException
    {
        #region Constructors
        /// <summary>
        /// Each constructor passes its arguments straight to the base, which stores the status, the
        /// error body and the failed operation.
        /// </summary>
        public CrmClosedRecordException(HttpStatusCode statusCode, CrmError error)
            : base(statusCode, error)
        { }

        public CrmClosedRecordException(HttpStatusCode statusCode, CrmError error, Operation failedOperation)
            : base(statusCode, error, failedOperation)
        { }

        public CrmClosedRecordException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message)
            : base(statusCode, error, failedOperation, message)
        { }

        public CrmClosedRecordException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message, Exception innerException)
            : base(statusCode, error, failedOperation, message, innerException)
        { }
        #endregion

        #region Overriden members
        /// <summary>
        /// The fixed code lets callers tell this failure apart from the duplicate exception, which
        /// returns "1001", without checking the type.
        /// </summary>
        public override string Code
        {
            get { return "1002"; }
        }

        public override string Description
        {
            get { return Messages.ClosedExceptionDescription; }
        }

        public override string Resolution
        {
            get { return Messages.ClosedExceptionResolution; }
        }
        #endregion
    }
}
