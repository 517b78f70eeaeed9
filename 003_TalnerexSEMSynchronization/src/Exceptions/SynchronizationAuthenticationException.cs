using System;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	/// <summary>
	/// Represents an exception with the explicit task of setting a synchronization error code before authentication.
	/// </summary>
	public sealed class SynchronizationAuthenticationException : Exception
	{
		/// <summary>
		/// Left null by the parameterless constructor, so Message then starts with a blank.
		/// </summary>
		readonly string code;

		/// <summary>
		/// Creates a new instance of <see cref="SynchronizationAuthenticationException"/>.
		/// </summary>
		public SynchronizationAuthenticationException()
		{
		}

		/// <summary>
		/// Creates a new instance of <see cref="SynchronizationAuthenticationException"/>.
		/// </summary>
		/// <param name="message">The message.</param>
		public SynchronizationAuthenticationException(string code, string message) : base(message)
		{
			this.code = code;
		}

		/// <summary>
		/// Creates a new instance of <see cref="SynchronizationAuthenticationException"/>.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The original exception.</param>
		public SynchronizationAuthenticationException(string code, string message, Exception innerException) : base(message, innerException)
		{
			this.code = code;
		}

		/// <summary>
		/// Gets the unique exception code.
		/// </summary>
		public string Code => this.code;

		/// <summary>
		/// Gets the exception message.
		/// </summary>
		public override string Message => $"{this.Code} {base.Message}";
	}
}
