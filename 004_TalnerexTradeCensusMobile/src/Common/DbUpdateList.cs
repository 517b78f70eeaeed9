/*
 * Lists the schema updates the app knows about. Each DbUpdate pairs a fixed GUID string with a
 * number, the target database (the SEM store or the document store) and one SQL statement.
 */
using System.Collections.Generic;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public static class DbUpdateList
    {
        public static List<DbUpdate> GetDbUpdates()
        {
            // Returns a new list on every call. DbUpdateComparer treats updates as equal when
            // their Ids match, so each GUID must stay unique and unchanged.
            return new List<DbUpdate>()
            {
                new DbUpdate("E3330899-00D8-4217-8336-12BFD6E2ADEE", 1, DbUpdateType.SemDb, "ALTER TABLE 'Operation' ADD COLUMN 'ExceptionType' TEXT default null"),
                new DbUpdate("4531AA7B-04C3-4A0D-BD1A-A8E0BBA15AD1", 2, DbUpdateType.SemDb, "CREATE TABLE 'PictureSyncItem' ('AnswerId' varchar(36), 'FileId' varchar(36), 'CreatedOn' bigint, 'ModifiedOn' bigint, 'Id' varchar(36) primary key not null)"),
                new DbUpdate("F94AE792-C970-4346-93FF-CAC445146009", 3, DbUpdateType.DocumentDb, "CREATE TABLE 'UploadResult' ('Id' varchar(36) primary key not null, 'FileId' varchar(36), 'Value' varchar)")
            };
        }
    }
}
