/*
 * Fallback CRM exception. Its constructors forward status, error, failed operation, message and
 * inner exception to CrmException, and Code, Description and Resolution come from
 * ErrorCodes.Unexpected and Messages. CrmExceptionFactory returns it whenever neither the HTTP
 * status nor the error message matches a more specific case.
 */
using System;
using System.Net;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	public sealed class CrmUnexpectedException : CrmException
	{
		public CrmUnexpectedException(HttpStatusCode statusCode, CrmError error) : base(statusCode, error)
		{
		}

		public CrmUnexpectedException(HttpStatusCode statusCode, CrmError error, Operation failedOperation) : base(statusCode, error, failedOperation)
		{
		}

		public CrmUnexpectedException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message) : base(statusCode, error, failedOperation, message)
		{
		}

		public CrmUnexpectedException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message, Exception innerException) : base(statusCode, error, failedOperation, message, innerException)
		{
		}

		public override string Code => ErrorCodes.Unexpected;
		public override string Description => Messages.UnexpectedExceptionDescription;
		public override string Resolution => Messages.UnexpectedExceptionResolution;
	}
}
