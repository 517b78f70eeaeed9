/*
 * Extends the platform with the async SQLite connection on which the document data store runs all
 * its queries.
 */
using Talnerex.SEM.Platform;
using SQLite;

namespace Talnerex.SEM.SharePoint.Platform
{
    public interface IDocumentPlatform : IPlatform
    {
        #region Public Properties

        SQLiteAsyncConnection DatabaseConnection
        {
            get;
        }

        #endregion Public Properties
    }
}
