/*
 * Configures a Json.NET serializer either for sending operations or for reading query results.
 * Both paths install the mapping contract resolver and differ only in the flag passed to it. They
 * then skip default-valued members and treat dates as UTC.
 */
using Talnerex.SEM.Synchronization.OData.Serialization;
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.Extensions
{
    public static class JsonSerializerExtensions
    {
        public static void SetOperationSettings(this JsonSerializer serializer)
        {
            serializer.ContractResolver = new MappingContractResolver(true);
            SetDefaultSettings(serializer);
        }

        public static void SetQuerySettings(this JsonSerializer serializer)
        {
            serializer.ContractResolver = new MappingContractResolver(false);
            SetDefaultSettings(serializer);
        }

        /// <summary>
        /// Both other methods call this one after setting the resolver, so the shared settings are
        /// applied every time.
        /// </summary>
        public static void SetDefaultSettings(this JsonSerializer serializer)
        {
            serializer.DefaultValueHandling = DefaultValueHandling.Ignore;
            serializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
        }
    }
}
