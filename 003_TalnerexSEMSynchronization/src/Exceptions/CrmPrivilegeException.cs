/*
 * Exception for a CRM request refused for lack of privilege. Its constructors forward status,
 * error, failed operation, message and inner exception to CrmException, and Code, Description and
 * Resolution come from ErrorCodes.Privilege and Messages. CrmExceptionFactory raises it for 403
 * and for a failed access check, and DiscoveryWebClient catches it to return no organizations.
 */
using System;
using System.Net;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	public sealed class CrmPrivilegeException : CrmException
	{
		public CrmPrivilegeException(HttpStatusCode statusCode, CrmError error) : base(statusCode, error)
		{
		}

		public CrmPrivilegeException(HttpStatusCode statusCode, CrmError error, Operation failedOperation) : base(statusCode, error, failedOperation)
		{
		}

		public CrmPrivilegeException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message) : base(statusCode, error, failedOperation, message)
		{
		}

		public CrmPrivilegeException(HttpStatusCode statusCode, CrmError error, Operation failedOperation, string message, Exception innerException) : base(statusCode, error, failedOperation, message, innerException)
		{
		}

		public override string Code => ErrorCodes.Privilege;
		public override string Description => Messages.PrivilegeExceptionDescription;
		public override string Resolution => Messages.PrivilegeExceptionResolution;
	}
}
