/*
 * Turns a failed CRM HTTP response into a typed exception. The response body is read as JSON into
 * a CRM error, and then the HTTP status chooses the exception type. For status 500, the error
 * message is searched for known phrases to refine that choice. Any status or message not matched
 * becomes CrmUnexpectedException.
 */
using System;
using System.IO;
using System.Net;
using Talnerex.SEM.Synchronization.Resources;
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	/// <summary>
	/// Creates CRM exceptions based on HTTP responses received.
	/// </summary>
	public sealed class CrmExceptionFactory : IExceptionFactory<Exception>
	{
		/// <summary>
		/// Returns an <see cref="Exception"/> for a specified exception <paramref name="response"/>.
		/// </summary>
		/// <param name="response">The HTTP response.</param>
		/// <returns>An <see cref="Exception"/>.</returns>
		public Exception GetExceptionFromWebResponse(HttpWebResponse response = null)
		{
			// Forwards with no inner exception, so the null check in the other overload applies
			// here too.
			return GetExceptionFromWebResponse(null, response);
		}

		/// <summary>
		/// Returns an <see cref="Exception"/> for a specified exception <paramref name="response"/>.
		/// </summary>
		/// <param name="innerException">The exception triggering the creation of a new exception.</param>
		/// <param name="response">The HTTP response.</param>
		/// <returns>An <see cref="Exception"/>.</returns>
		public Exception GetExceptionFromWebResponse(Exception innerException, HttpWebResponse response = null)
		{
			// Although the parameter defaults to null, a null response is rejected.
			if (response == null)
			{
				throw new ArgumentNullException(nameof(response));
			}

			// The body is parsed before the status switch, so every CRM exception type below
			// receives the parsed error.
			var error = this.GetCrmErrorFromResponse(response);
			switch (response.StatusCode)
			{
				case HttpStatusCode.Forbidden:
					return new CrmPrivilegeException(response.StatusCode, error, null, null, innerException);
				case HttpStatusCode.PreconditionFailed:
					return new CrmDuplicateException(response.StatusCode, error, null, null, innerException);
				case HttpStatusCode.InternalServerError:
					// The phrase checks run in this order and the first match wins; a message
					// containing both "Cannot update Closed or Cancelled" and
					// "SecLib::AccessCheckEx failed" yields CrmClosedRecordException.
					if (this.IsClosedOrCancelled(error))
					{
						return new CrmClosedRecordException(response.StatusCode, error, null, null, innerException);
					}

					if (this.IsInvalidStatusCode(error))
					{
						return new CrmNotFoundException(response.StatusCode, error, null, null, innerException);
					}

					if (this.HasNoRoles(error))
					{
						// Unlike the other branches, this exception carries neither the status,
						// the parsed error nor the inner exception.
						return new SynchronizationAuthenticationException(ErrorCodes.User, Messages.UserUnavailable);
					}

					if (this.IsAccessCheckError(error))
					{
						return new CrmPrivilegeException(response.StatusCode, error, null, null, innerException);
					}

					// A 500 that matches none of the phrases falls through to
					// CrmUnexpectedException.
					break;
				case HttpStatusCode.NotFound:
					return new CrmNotFoundException(response.StatusCode, error, null, null, innerException);
			}

			return new CrmUnexpectedException(response.StatusCode, error, null, null, innerException);
		}

		private CrmError GetCrmErrorFromResponse(HttpWebResponse webResponse)
		{
			var serializer = new JsonSerializer();
			var reader = new JsonTextReader(new StreamReader(webResponse.GetResponseStream()));
			// The null-conditional access gives a null error when the body deserializes to null.
			return serializer.Deserialize<CrmErrorResponse>(reader)?.Error;
		}

		/// <summary>
		/// Each of these helpers does a case-insensitive substring search in the error message.
		/// </summary>
		private bool IsClosedOrCancelled(CrmError error)
		{
			return error.Message.IndexOf("Cannot update Closed or Cancelled", StringComparison.OrdinalIgnoreCase) != -1;
		}

		private bool IsInvalidStatusCode(CrmError error)
		{
			return error.Message.IndexOf("is not a valid status code for state code", StringComparison.OrdinalIgnoreCase) != -1;
		}

		private bool HasNoRoles(CrmError error)
		{
			return error.Message.IndexOf("failed - no roles are assigned to user.", StringComparison.OrdinalIgnoreCase) != -1;
		}

		private bool IsAccessCheckError(CrmError error)
		{
			return error.Message.IndexOf("SecLib::AccessCheckEx failed", StringComparison.OrdinalIgnoreCase) != -1;
		}
	}
}
