/*
 * Declares async storage of database update records: initialization, reading all of them, and
 * inserting one or a whole list.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.DataStores.Interfaces
{
    public interface IDbUpdateDataStore
    {
        Task InitializeAsync();

        Task<IList<DbUpdate>> GetAll();

        Task Insert(DbUpdate update);

        Task InsertAll(List<DbUpdate> updates);
    }
}
