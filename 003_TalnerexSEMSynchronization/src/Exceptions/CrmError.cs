/*
 * Error body returned by the CRM service, mapped from the JSON fields code, message and
 * innererror.
 */
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.Exceptions
{
    [JsonObject(Title = "error")]
    public class CrmError
    {
        [JsonProperty(PropertyName="code")]
        public string Code { get; set; }

        /// <summary>
        /// CrmException appends this text to its own message when present.
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "innererror")]
        public CrmInnerError InnerError { get; set; }
    }
}
