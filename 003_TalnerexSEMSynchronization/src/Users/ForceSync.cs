/*
 * Holds one force-sync flag; Include writes it to JSON even when it is false.
 */
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.Users
{
	public sealed class ForceSync : Entity
	{
		[JsonProperty (DefaultValueHandling = DefaultValueHandling.Include)]
		public bool RequireForceSync { get; set; }
	}
}
