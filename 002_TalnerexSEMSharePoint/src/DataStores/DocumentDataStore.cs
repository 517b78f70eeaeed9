/*
 * Persists cached files, their name/value metadata and upload records in a local SQLite database,
 * reached through the connection the platform exposes. InitializeAsync creates whichever of the
 * three tables are missing and should run before the other methods, which assume those tables
 * exist. Metadata rows link to a file only through FileId, so a file is inserted first and its new
 * id is then used for its metadata. Each insert method gives the passed object a fresh Guid before
 * storing it, and each delete removes only the given row.
 */
using Talnerex.SEM.SharePoint.Extensions;
using Talnerex.SEM.SharePoint.Models;
using Talnerex.SEM.SharePoint.Platform;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Talnerex.SEM.SharePoint.DataStores
{
    /// <summary>
    /// Holds no state besides the platform reference, and each call reads DatabaseConnection from
    /// it.
    /// </summary>
    public sealed class DocumentDataStore : IDocumentDataStore
    {
        #region Private Fields

        private readonly IDocumentPlatform platform;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="DocumentDataStore" /> class.
        /// </summary>
        /// <param name="platform">The platform.</param>
        public DocumentDataStore(IDocumentPlatform platform)
        {
            this.platform = platform;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        ///   Initializes the datastore async.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task InitializeAsync()
        {
            // Each table is looked up by its type's name in sqlite_master and created only when
            // absent, so repeated calls leave existing tables and rows untouched.
            bool fileTableExist = await platform.DatabaseConnection.TableExistsAsync<File>();
            if (fileTableExist == false)
            {
                await platform.DatabaseConnection.CreateTableAsync<File>();
            }

            bool metadataTableExist = await platform.DatabaseConnection.TableExistsAsync<Metadata>();
            if (metadataTableExist == false)
            {
                await platform.DatabaseConnection.CreateTableAsync<Metadata>();
            }

            // Tables are handled one after another, so if a creation throws, the exception
            // propagates and the later tables are not checked.
            bool uploadResultExists = await platform.DatabaseConnection.TableExistsAsync<UploadResult>();
            if (uploadResultExists == false)
            {
                await platform.DatabaseConnection.CreateTableAsync<UploadResult>();
            }
        }

        /// <summary>
        ///   Gets the files.
        /// </summary>
        /// <returns>List of files.</returns>
        public async Task<IList<File>> GetFilesAsync()
        {
            // Loads every File row, including its Data bytes, into one list, which is empty when
            // the table has no rows.
            List<File> files = await platform.DatabaseConnection.Table<File>().ToListAsync();
            return files;
        }

        /// <summary>
        ///   Gets the metadata.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>List of Metadata.</returns>
        public async Task<IList<Metadata>> GetMetadataAsync(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // sqlite-net turns the lambda into a query on FileId, matching rows whose FileId
            // equals file.Id, and a file with no metadata yields an empty list.
            List<Metadata> metadata = await platform.DatabaseConnection.Table<Metadata>()
                .Where(m => m.FileId == file.Id)
                .ToListAsync();

            return metadata;
        }

        /// <summary>
        ///   Inserts the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>Inserted id.</returns>
        public async Task<Guid> InsertFileAsync(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // Any Id already on the file is replaced, and the new id is written to the caller's
            // object before the insert so that a later GetMetadataAsync(file) queries with the
            // stored key.
            Guid id = Guid.NewGuid();
            file.Id = id;
            await platform.DatabaseConnection.InsertAsync(file);
            return id;
        }

        /// <summary>
        ///   Inserts the metadata item.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <returns>Inscered id.</returns>
        public async Task<Guid> InsertMetadataAsync(Metadata metadata)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            // FileId is stored as given, so it must already hold the owning file's id for
            // GetMetadataAsync to find this row.
            Guid id = Guid.NewGuid();
            metadata.Id = id;
            await platform.DatabaseConnection.InsertAsync(metadata);
            return id;
        }

        /// <summary>
        ///   Deletes the file.
        /// </summary>
        /// <param name="file">The file.</param>
        public async Task DeleteFileAsync(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // Deletes by the primary key Id, and metadata rows whose FileId is this file's id
            // remain in their table unless deleted separately.
            await platform.DatabaseConnection.DeleteAsync(file);
        }

        /// <summary>
        ///   Deletes the metadata.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public async Task DeleteMetadataAsync(Metadata metadata)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            await platform.DatabaseConnection.DeleteAsync(metadata);
        }

        /// <summary>
        ///   Gets the succesfull uploads.
        /// </summary>
        /// <returns>Containing collection of succesfull uploads.</returns>
        public async Task<IList<UploadResult>> GetSuccesfullUploadsAsync()
        {
            // Returns every stored UploadResult row, without filtering by file.
            List<UploadResult> uploads = await platform.DatabaseConnection.Table<UploadResult>().ToListAsync();
            return uploads;
        }

        /// <summary>
        ///   Inserts the succesfull upload.
        /// </summary>
        /// <param name="uploadResult">The upload result.</param>
        /// <returns>Id of inserted object.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "uploadResult",
            Justification = "Will be validated.")]
        public async Task<Guid> InsertSuccesfullUploadAsync(UploadResult uploadResult)
        {
            if (uploadResult == null)
            {
                throw new ArgumentNullException("uploadResult");
            }

            // The Id is regenerated here, as it is for files and metadata.
            Guid id = Guid.NewGuid();
            uploadResult.Id = id;
            await platform.DatabaseConnection.InsertAsync(uploadResult);
            return id;
        }

        /// <summary>
        ///   Deletes the succesfull upload.
        /// </summary>
        /// <param name="uploadResult">The result.</param>
        public async Task DeleteSuccesfullUploadAsync(UploadResult uploadResult)
        {
            if (uploadResult == null)
            {
                throw new ArgumentNullException("result");
            }

            await platform.DatabaseConnection.DeleteAsync(uploadResult);
        }

        #endregion Public Methods
    }
}
