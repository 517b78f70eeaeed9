/*
 * Declares a single async lookup of a field by its id.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.DataStores.Interfaces
{
    public interface IFieldDataStore
    {
        Task<Field> GetFieldById(Guid fieldId);
    }
}
