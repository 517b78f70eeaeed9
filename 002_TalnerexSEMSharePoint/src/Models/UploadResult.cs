/*
 * Row model recording an upload, which stores the uploaded File's Id and a string Value under its
 * own Guid primary key.
 */
using SQLite;
using System;

namespace Talnerex.SEM.SharePoint.Models
{
    public class UploadResult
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

        public string Value
        {
            get;
            set;
        }

        #endregion
    }
}
