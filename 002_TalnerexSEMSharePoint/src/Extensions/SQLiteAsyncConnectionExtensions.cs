using Talnerex.SEM.SharePoint.Resources;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Talnerex.SEM.SharePoint.Extensions
{
    public static class SQLiteAsyncConnectionExtensions
    {
        #region Public Static Methods

        /// <summary>
        /// Checks whether a table given by its type exists in the Sqlite database.
        /// </summary>
        /// <param name="sqliteConnection">Sqlite database connection.</param>>
        /// <param name="type">Type of the table.</param>
        /// <returns>true if table exists, false if not.</returns>
        public async static Task<bool> TableExistsAsync(this SQLiteAsyncConnection sqliteConnection, Type type)
        {
            // Matches sqlite_master on the CLR class name, which is the table name only under
            // SQLite-net's default naming; a [Table] attribute with another name reads as missing.
            // The '=' comparison is case-sensitive.
            List<SQLiteMaster> tableInfo = await sqliteConnection.QueryAsync<SQLiteMaster>("select * from sqlite_master where type = 'table' and tbl_name = ?", type.Name);

            // No matching rows gives an empty list and false; only null counts as a failed query.
            if (tableInfo == null)
            {
                throw new Exception(SharePoint.Resources.Resources.DatabaseTransactionFailed);
            }

            return tableInfo.Count > 0;
        }

        /// <summary>
        /// Checks whether a table exists in the Sqlite database.
        /// </summary>
        /// <typeparam name="T">Type of the table.</typeparam>
        /// <param name="sqliteConnection">Sqlite database connection.</param>>
        /// <returns>true if table exists, false if not.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Nested generics type are required for this method.")]
        public static Task<bool> TableExistsAsync<T>(this SQLiteAsyncConnection sqliteConnection)
        {
            Type type = typeof(T);
            return TableExistsAsync(sqliteConnection, type);
        }

        #endregion
    }
}
