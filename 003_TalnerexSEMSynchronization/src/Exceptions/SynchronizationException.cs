/*
 * Groups several exceptions into one by storing the given list reference, which the Exceptions
 * property exposes.
 */
using System;
using System.Collections.Generic;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	public sealed class SynchronizationException : Exception
	{
		public SynchronizationException(IList<Exception> exceptions)
		{
			this.Exceptions = exceptions;
		}

		public IList<Exception> Exceptions { get; }
	}
}
