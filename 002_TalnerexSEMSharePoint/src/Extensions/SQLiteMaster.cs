using SQLite;

namespace Talnerex.SEM.SharePoint.Extensions
{
    /// <summary>
    ///   SQLite master table data model.
    /// </summary>
    internal sealed class SQLiteMaster
    {
        #region Public Properties

        /// <summary>
        ///   Gets or sets the type of the sqlite master table entry.
        /// </summary>
        /// <value>
        ///   The type.
        /// </value>
        public string type
        {
            // Lowercase names match the sqlite_master columns. SQLite-net fills properties by
            // column name, so renaming them leaves the values null.
            get;
            set;
        }

        /// <summary>
        ///   Gets or sets the name of the sqlite master table entry.
        /// </summary>
        /// <value>
        ///   The name.
        /// </value>
        public string name
        {
            get;
            set;
        }

        /// <summary>
        ///   Gets or sets the name of the db table.
        /// </summary>
        /// <value>
        ///   The name of the tbl.
        /// </value>
        public string tbl_name
        {
            // For a table row this equals name; for an index it names the indexed table.
            get;
            set;
        }

        #endregion Public Properties
    }
}
