/*
 * JSON shape of a CRM inner error; the attributes bind the lowercase keys message, type and
 * stacktrace to these properties.
 */
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.Exceptions
{
	[JsonObject(Title = "innererror")]
	public class CrmInnerError
	{
		[JsonProperty(PropertyName = "message")]
		public string Message { get; set; }

		[JsonProperty(PropertyName = "type")]
		public string Type { get; set; }

		[JsonProperty(PropertyName = "stacktrace")]
		public string StackTrace { get; set; }
	}
}
