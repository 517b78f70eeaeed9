/*
 * Exception for a CRM record that could not be found. Its four constructors add status, error,
 * failed operation, message and inner exception step by step, passing them all to CrmException,
 * while Code, Description and Resolution come from ErrorCodes.NotFound and the Messages resources.
 * CrmExceptionFactory raises it for 404 and for a 500 reporting an invalid status code.
 */
using System;
using System.Net;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	public sealed class CrmNotFoundException : CrmException
	{
		public CrmNotFoundException(HttpStatusCode statusCode, CrmError error) : base(statusCode, error)
		{
		}

		public CrmNotFoundException(HttpStatusCode statusCode, CrmError error, Operation failedOperation) : base(statusCode, error, failedOperation)
		{
		}

		public CrmNotFoundException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message) : base(statusCode, error, failedOperation, message)
		{
		}

		public CrmNotFoundException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message, Exception innerException) : base(statusCode, error, failedOperation, message, innerException)
		{
		}

		public override string Code => ErrorCodes.NotFound;
		public override string Description => Messages.NotFoundExceptionDescription;
		public override string Resolution => Messages.NotFoundExceptionResolution;
	}
}
