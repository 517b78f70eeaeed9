/*
 * Root JSON object of a CRM error reply, wrapping the error body.
 */
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.Exceptions
{
    public class CrmErrorResponse
    {
        [JsonProperty(PropertyName = "error")]
        public CrmError Error { get; set; }
    }
}
