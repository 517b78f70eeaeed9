using System.Collections.Generic;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.OData.Mappings;

namespace Talnerex.SEM.Synchronization.OData
{
	/// <summary>
	/// One page of a collection query: the records and the link to the next page, if any.
	/// </summary>
	[IgnoreMapping]
	public sealed class ODataQueryResponse<T>
	{
		[JsonProperty("value")]
		public IList<T> Value { get; set; }

		[JsonProperty("@odata.nextLink")]
		public string ContinuationToken { get; set; }
	}
}
