/*
 * Holds one database update: its id, an ordering number, an app version, an update type and the
 * query text.
 */
using System;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// represents a database update
    /// </summary>
    public class DbUpdate
    {
        public DbUpdate()
        {
        }

        public DbUpdate(string guid, int order, DbUpdateType type, string query)
        {
            // Guid.Parse throws if guid is null or not a valid GUID string; AppVersion is left
            // unset here.
            Id = Guid.Parse(guid);
            Order = order;
            UpdateType = type;
            UpdateQuery = query;
        }

        public Guid Id { get; set; }
        public Int32 Order { get; set; }
        public string AppVersion { get; set; }

        public DbUpdateType UpdateType { get; set; }
        public string UpdateQuery { get; set; }
    }
}
