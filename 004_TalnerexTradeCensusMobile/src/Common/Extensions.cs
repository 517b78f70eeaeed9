/*
 * Copies any sequence into a new ObservableCollection, enumerating the source once; a null source
 * throws ArgumentNullException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public static class Extensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> collection)
        {
            return new ObservableCollection<T>(collection);
        }
    }
}
