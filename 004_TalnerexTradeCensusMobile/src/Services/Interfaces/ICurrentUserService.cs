/*
 * Declares asynchronous access to the logged-in user, returned as an IUser, and to that user's
 * name, business unit and trade census territory.
 */
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface ICurrentUserService
	{
		Task<IUser> GetCurrentLoggedInUser();

		Task<string> GetCurrentLoggedInUserName();

		Task<BusinessUnit> GetCurrentUserBusinessUnitAsync();

		Task<TradeCensusTerritory> GetCurrentUserTradeCensusTerritoryAsync();

		Task HasCurrentUserTCTerritoryAssignedAsync();
	}
}
