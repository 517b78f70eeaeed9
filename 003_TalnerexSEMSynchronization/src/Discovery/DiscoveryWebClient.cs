/*
 * Fetches the list of organization instances from a discovery endpoint. The constructor checks its
 * arguments and registers how Organization maps onto the OData "Instances" collection.
 * GetOrganizationsAsync then runs an OData query for Organization through a new ODataClient and
 * returns the results as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Talnerex.SEM.Synchronization.Platform;
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.Discovery
{
	internal sealed class DiscoveryWebClient
	{
		private readonly string discoveryUrl;
		private readonly ISynchronizationPlatform platform;

		public DiscoveryWebClient(string discoveryUrl, ISynchronizationPlatform platform)
		{
			// A null or empty URL throws ArgumentNullException; a non-empty string that is not a
			// well-formed absolute URI throws ArgumentException.
			if (string.IsNullOrEmpty(discoveryUrl))
			{
				throw new ArgumentNullException(nameof(discoveryUrl));
			}

			if (!Uri.IsWellFormedUriString(discoveryUrl, UriKind.Absolute))
			{
				throw new ArgumentException(nameof(discoveryUrl));
			}

			if (platform == null)
			{
				throw new ArgumentNullException(nameof(platform));
			}

			// Each property maps to an attribute of the same name; CRMBusinessUnitId is left out,
			// so discovery never fills it.
			Mapper.RegisterType<Organization>(new Mapping
			{
				Collection = "Instances",
				Attributes = new Dictionary<string, string>
				{
					{ "Id", "Id" },
					{ "UniqueName", "UniqueName" },
					{ "FriendlyName", "FriendlyName" },
					{ "Url", "Url" },
					{ "ApiUrl", "ApiUrl" }
				}
			});
			this.discoveryUrl = discoveryUrl;
			this.platform = platform;
		}

		public async Task<IList<Organization>> GetOrganizationsAsync()
		{
			var client = new ODataClient(new Uri(this.discoveryUrl), this.platform);
			var query = new ODataQuery<Organization>();

			try
			{
				var message = await client.ExecuteAsync(query) as ODataQuery<Organization>;
				return message.Response.ToList();
			}
			catch (CrmPrivilegeException)
			{
				// A privilege failure yields an empty list rather than an error; any other
				// exception reaches the caller.
				return new List<Organization>();
			}
		}
	}
}
