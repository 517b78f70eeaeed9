/*
 * Declares prospect queries by status, by Guid or in full, a coverage ratio as an int, an
 * existence check as a bool, saving, and reading prefilled field values.
 */
using Talnerex.TradeCensus.Mobile.Models;
using enums = Talnerex.TradeCensus.Mobile.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface IProspectService
	{
		Task<IList<Prospect>> RetrieveProspectsByState(enums.Prospect.StatusCode status);

		Task<IList<Prospect>> RetrieveAllProspects();

		Task<int> CalculateCoverageRatio();

		Task<Prospect> RetrieveProspectById(Guid id);

		Task<bool> HasAnyProspects();

		Task SaveProspect(Prospect prospect);

		/// <summary>
		/// The value is keyed by a prospect Guid and a field Guid and returned as object, so
		/// callers must cast it.
		/// </summary>
		Task<object> GetPrefilledValue(Guid prospectId, Guid fieldId);
	}
}
