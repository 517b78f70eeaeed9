/*
 * Adds SQLite helpers for the sync jobs: checking through sqlite_master whether a type's table
 * exists, dropping every table except the operation table, and bulk insert-or-replace. Table names
 * come from the type's short Name.
 */
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.Extensions
{
    public static class SQLiteAsyncConnectionExtensions
    {
        public static async Task<bool> TableExistsAsync(this SQLiteAsyncConnection sqliteConnection, Type type)
        {
            List<SQLiteMaster> result = await sqliteConnection.QueryAsync<SQLiteMaster>(string.Format("select * from sqlite_master where type = 'table' and tbl_name = '{0}'", type.Name));
            // A null list is treated as a failed database call and raises a generic exception
            // carrying a resource message.
            if (result == null)
            {
                throw new Exception(Messages.DatabaseTransactionFailed);
            }
            return result.Count > 0;
        }

        public static Task<bool> TableExistsAsync<T>(this SQLiteAsyncConnection sqliteConnection)
        {
            return sqliteConnection.TableExistsAsync(typeof(T));
        }

        public static async Task CleanAsync(this SQLiteAsyncConnection sqliteConnection)
        {
            // The Operation table is excluded, so queued operations survive the clean while every
            // other table is dropped.
            List<SQLiteMaster> tables = await sqliteConnection.QueryAsync<SQLiteMaster>(string.Format("select * from sqlite_master where type = 'table' and tbl_name != '{0}'", typeof(Operation).Name));
            foreach (SQLiteMaster table in tables)
            {
                await sqliteConnection.ExecuteAsync(string.Format("drop table '{0}'", table.tbl_name));
            }
        }
        
        /// <summary>
        /// A failing item stops the loop with its exception, so the returned number is the number
        /// of rows stored.
        /// </summary>
        public static async Task<int> InsertOrReplaceAllAsync(this SQLiteAsyncConnection sqliteConnection, IEnumerable items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            int rowCount = 0;

            foreach (object item in items)
            {
                // Insert-or-replace overwrites a row that has the same primary key, so running it
                // again over the same items adds no duplicates.
                await sqliteConnection.InsertOrReplaceAsync(item);

                rowCount++;
            }

            return rowCount;
        }
    }

    /// <summary>
    /// Row shape of sqlite_master; the lower-case property names match its columns, so the query
    /// maps onto them.
    /// </summary>
    internal sealed class SQLiteMaster
    {
        public string type { get; set; }
        public string name { get; set; }
        public string tbl_name { get; set; }
    }
}
