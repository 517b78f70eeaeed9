/*
 * Row model for a cached file in the local SQLite table, holding the file's bytes along with its
 * name, path, target URI and creation time, and keyed by a Guid.
 */
namespace Talnerex.SEM.SharePoint.Models
{
    using SQLite;
    using System;

    public sealed class File
    {
        #region Public Properties

        [PrimaryKey]
        public Guid Id
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string Uri
        {
            get;
            set;
        }

        public DateTime CreatedOn
        {
            get;
            set;
        }

        public byte[] Data
        {
            get;
            set;
        }

        #endregion
    }
}
