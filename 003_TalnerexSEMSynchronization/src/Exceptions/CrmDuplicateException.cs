/*
 * Represents a CRM failure caused by a duplicate record, with code "1001" and a description and
 * resolution taken from the resources. When silent duplicate handling is on, the update job may
 * delete the operation instead of failing it.
 */
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;
using System;
using System.Net;

namespace Talnerex.SEM.Synchronization.Exceptions
{
    public sealed class CrmDuplicateException : CrmException
    {
        #region Constructors
        /// <summary>
        /// All four constructors forward their arguments unchanged to the base class.
        /// </summary>
        public CrmDuplicateException(HttpStatusCode statusCode, CrmError error)
            : base(statusCode, error)
        { }

        public CrmDuplicateException(HttpStatusCode statusCode, CrmError error, Operation failedOperation)
            : base(statusCode, error, failedOperation)
        { }

        public CrmDuplicateException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message)
            : base(statusCode, error, failedOperation, message)
        { }

        public CrmDuplicateException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message, Exception innerException)
            : base(statusCode, error, failedOperation, message, innerException)
        { }
        #endregion

        #region Overriden members
        /// <summary>
        /// Uses the same numbering as the closed-record exception, which returns "1002".
        /// </summary>
        public override string Code
        {
            get { return "1001"; }
        }

        public override string Description
        {
            get { return Messages.DuplicateExceptionDescription; }
        }

        public override string Resolution
        {
            get { return Messages.DuplicateExceptionResolution; }
        }
        #endregion
    }
}
