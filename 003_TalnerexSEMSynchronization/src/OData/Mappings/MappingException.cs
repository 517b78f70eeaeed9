using System;

namespace Talnerex.SEM.Synchronization.OData.Mappings
{
	/// <summary>
	/// Thrown when a type has no registered mapping.
	/// </summary>
	public class MappingException : Exception
	{
		public MappingException(string message)
			: base(message)
		{
		}
	}
}
