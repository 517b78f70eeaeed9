/*
 * Row model for one name/value metadata pair, where FileId holds the Id of the owning File and is
 * the column GetMetadataAsync filters on.
 */
using SQLite;
using System;

namespace Talnerex.SEM.SharePoint.Models
{
    public sealed class Metadata
    {
        #region Public Properties

        [PrimaryKey]
        public Guid Id
        {
            get;
            set;
        }

        public Guid FileId
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        #endregion
    }
}
