/*
 * Declares the same user, external user, business unit and territory lookups as IUserDataStore,
 * plus SaveExternalUserAsync. That method has the same signature as the one on
 * IExternalUserService.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface IUserService
	{
		Task<User> GetUserByIdAsync(Guid id);

		Task<ExternalUser> GetExternalUserAsync();

		Task SaveExternalUserAsync(ExternalUser user);

		Task<BusinessUnit> GetBusinessUnitByIdAsync(Guid id);

		Task<TradeCensusTerritory> GetTradeCensusTerritoryByIdAsync(Guid id);
	}
}
