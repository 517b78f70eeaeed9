/*
 * Declares listing external organizations, getting a TokenRetrieval for an organization URL and a
 * business unit Guid, and saving an ExternalUser.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface IExternalUserService
	{
		Task<List<ExternalOrganization>> RetrieveOrganizations();

		Task<TokenRetrieval> RetrieveAccessToken(string organizationUrl, Guid businessUnitId);

		Task SaveExternalUserAsync(ExternalUser user);
	}
}
