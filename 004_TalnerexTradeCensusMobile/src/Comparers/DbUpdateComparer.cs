using System.Collections.Generic;
using Talnerex.TradeCensus.Mobile.Models;

namespace Talnerex.TradeCensus.Mobile.Comparers
{
    /// <summary>
    /// Two updates count as equal when their Id matches, whatever their other fields hold.
    /// </summary>
    public class DbUpdateComparer : IEqualityComparer<DbUpdate>
    {
        public bool Equals(DbUpdate x, DbUpdate y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            //Check whether any of the compared objects is null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            //Check whether the ids are equal.
            return x.Id == y.Id;
        }

        /// <summary>
        /// Must agree with Equals: hashing only Id keeps equal updates in the same bucket. Null
        /// hashes to 0 so null entries do not throw.
        /// </summary>
        public int GetHashCode(DbUpdate obj)
        {
            //Check whether the object is null 
            if (ReferenceEquals(obj, null))
            {
                return 0;
            }

            //Calculate the hash code for the object.
            return obj.Id.GetHashCode();
        }
    }
}
