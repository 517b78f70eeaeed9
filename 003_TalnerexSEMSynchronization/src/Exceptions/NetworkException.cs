using System;
using System.Net;
using Talnerex.SEM.Synchronization.Resources;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	/// <summary>
	/// Represents an exception when a network issue occurs.
	/// </summary>
	public sealed class NetworkException : Exception
	{
		/// <summary>
		/// The wrapped exception; it is also passed to the base class as InnerException.
		/// </summary>
		private readonly WebException exc;

		/// <summary>
		/// Creates a new instance of <see cref="NetworkException"/>.
		/// </summary>
		/// <param name="exc">The underlying <see cref="WebException"/> causing the <see cref="NetworkException"/>.</param>
		public NetworkException(WebException exc)
			: base(null, exc)
		{
			this.exc = exc;
		}

		/// <summary>
		/// Gets the unique exception code.
		/// </summary>
		public string Code => ErrorCodes.Network;

		/// <summary>
		/// Gets the exception message.
		/// </summary>
		public override string Message => $"{this.Code}{base.Message}";

		/// <summary>
		/// Gets a more elaborate description of the exception.
		/// </summary>
		public string Description => Messages.NetworkExceptionSyncDescription;

		/// <summary>
		/// Gets a suitable resolution to resolve the exception.
		/// </summary>
		public string Resolution => Messages.NetworkExceptionSyncResolution;
	}
}
