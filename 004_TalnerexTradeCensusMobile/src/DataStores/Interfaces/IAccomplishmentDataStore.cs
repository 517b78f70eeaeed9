/*
 * Declares async lookups of accomplishments for the logged-in user, one keyed by the external user
 * id and one by the internal user id.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.DataStores.Interfaces
{
    public interface IAccomplishmentDataStore
    {
        Task<IList<Accomplishment>> GetAccomplishmentsByExternalUserIdAsync(Guid? loggedInUserId);

        Task<IList<Accomplishment>> GetAccomplishmentsByInternalUserIdAsync(Guid? loggedInUserId);
    }
}
