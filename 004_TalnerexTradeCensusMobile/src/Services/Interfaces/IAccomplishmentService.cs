/*
 * Declares reading, updating and recalculating accomplishments. Only the read returns a value, an
 * Accomplishment.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface IAccomplishmentService
	{
		Task<Accomplishment> GetAccomplishmentsForCurrentUser();

		Task UpdateAccomplishmentAsync(Accomplishment accomplishment);

		Task RecalculateAccomplishmentsForUserAsync();
	}
}
