/*
 * Contract for building an exception of type T from an HTTP response, with or without an inner
 * exception.
 */
using System;
using System.Net;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	public interface IExceptionFactory<T> where T : Exception
	{
		T GetExceptionFromWebResponse(HttpWebResponse response = null);
		T GetExceptionFromWebResponse(Exception innerException, HttpWebResponse response = null);
	}
}
