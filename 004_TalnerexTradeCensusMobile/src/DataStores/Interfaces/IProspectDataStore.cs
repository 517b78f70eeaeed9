/*
 * Declares async reads of stored prospects: by status code, all of them, one by id, and a check
 * whether any exist.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.DataStores.Interfaces
{
    public interface IProspectDataStore
    {
        Task<IList<Prospect>> RetrieveProspectsByState(Models.Enums.Prospect.StatusCode status);

        Task<IList<Prospect>> RetrieveAllProspects();

        Task<Prospect> RetrieveProspectsById(Guid id);

        Task<bool> HasAnyProspects();
    }
}
