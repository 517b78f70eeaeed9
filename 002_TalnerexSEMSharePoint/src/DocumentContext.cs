/*
 * Keeps files and their name-value metadata in a local store through the document service, and
 * later uploads them to SharePoint in one synchronization pass. The context holds no state beyond
 * the platform and service passed to its constructor, and every operation delegates to that
 * service. InitializeAsync forwards to the service's own initialization. ResetAsync empties the
 * store without uploading. SynchronizeAsync uploads each stored file, moves its metadata to
 * SharePoint and then removes both locally.
 */
using Talnerex.SEM.SharePoint.Extensions;
using Talnerex.SEM.SharePoint.Platform;
using Talnerex.SEM.SharePoint.Exceptions;
using Talnerex.SEM.SharePoint.Models;
using Talnerex.SEM.SharePoint.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.SharePoint.Resources;

namespace Talnerex.SEM.SharePoint
{
    /// <summary>
    /// The ducment context.
    /// </summary>
    public sealed class DocumentContext : IDocumentContext
    {
        /// <summary>
        /// The document platform specific implementations.
        /// </summary>
        private readonly IDocumentPlatform documentPlatform;

        /// <summary>
        /// The document service.
        /// </summary>
        private readonly IDocumentService documentService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentContext"/> class.
        /// </summary>
        /// <param name="documentPlatform">
        /// The document platform.
        /// </param>
        /// <param name="documentService">
        /// The document service.
        /// </param>
        public DocumentContext(IDocumentPlatform documentPlatform, IDocumentService documentService)
        {
            // Both dependencies are stored as given; the platform is exposed through Platform,
            // whose Logger receives the synchronization progress messages.
            this.documentPlatform = documentPlatform;
            this.documentService = documentService;
        }

        #region IDocumentContext Members

        /// <summary>
        /// Gets the document platform.
        /// </summary>
        public IDocumentPlatform Platform
        {
            get
            {
                return this.documentPlatform;
            }
        }

        /// <summary>
        /// The initialize async.
        /// </summary>
        public async Task InitializeAsync()
        {
            await this.documentService.InitializeAsync();
        }

        /// <summary>
        /// The add file async.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <param name="content">
        /// The content.
        /// </param>
        /// <param name="metadata">
        /// The meta data.
        /// </param>
        /// <returns>
        /// The <see cref="File"/>.
        /// </returns>
        public async Task<File> AddFileAsync(string filePath, byte[] content, Dictionary<string, string> metadata = null)
        {
            // The file is saved first so that it receives its store id, which the metadata rows
            // then reference.
            var file = await this.documentService.SaveFileAsync(filePath, content);

            // A null dictionary skips metadata entirely; an empty one still reaches the service,
            // which then inserts nothing.
            if (metadata != null)
            {
                await this.documentService.SaveMetadataAsync(file, metadata);
            }

            return file;
        }

        /// <summary>
        /// Get all documents.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<IList<File>> GetFilesAsync()
        {
            var files = await this.documentService.GetFilesAsync();

            return files;
        }

        /// <summary>
        /// Get all upload results.
        /// </summary>
        /// <returns></returns>
        public async Task<IList<UploadResult>> GetAllUploadResults()
        {
            var uploadResult = await this.documentService.GetSuccesfullUploadsAsync();

            return uploadResult;
        }

        /// <summary>
        /// Delete an upload result.
        /// </summary>
        /// <param name="result">
        /// The result.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task DeleteUploadResult(UploadResult result)
        {
            await this.documentService.DeleteSuccesfullUploadAsync(result);
        }

        /// <summary>
        /// Reset all documents in the context database.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task ResetAsync()
        {
            // Removes every stored file and its metadata without contacting SharePoint; a null
            // file list leaves nothing to do.
            var files = await this.documentService.GetFilesAsync();

            if (files != null)
            {
                foreach (var file in files)
                {
                    // Metadata is deleted before its file because the service looks it up through
                    // that file.
                    await this.documentService.DeleteMetadataAsync(file);
                    await this.documentService.DeleteFileAsync(file);
                }
            }
        }

        /// <summary>
        /// Synchronize all documents in context to SharePoint service.
        /// </summary>
        /// <param name="saveSuccesfullUploads">
        /// The save Successful Uploads.
        /// </param>
        /// <returns>
        /// All synchronized files mapped by id-uri combination.
        /// </returns>
        public async Task<IDictionary<Guid, Uri>> SynchronizeAsync(bool saveSuccesfullUploads = false)
        {
            // Holds only the files whose upload returned an address, keyed by their store id.
            var uriDictionary = new Dictionary<Guid, Uri>();
            var files = await this.documentService.GetFilesAsync();

            if (files != null)
            {
                var numberOfFiles = files.Count;
                // Position for the progress log; the post-increment passes the current value, so
                // with 3 files the messages carry 1, 2 and 3 against 3.
                var fileUploading = 1;
                // Failures are gathered rather than rethrown at once, so one bad file does not
                // stop the remaining files from being tried.
                IList<Exception> exceptions = new List<Exception>();

                this.Platform.Logger.WriteInformation(
                    Resources.Resources.SynchronizationDocuments, numberOfFiles);

                foreach (var file in files)
                {
                    try
                    {
                        this.Platform.Logger.WriteInformation(
                            Resources.Resources.SynchronizationDocument, fileUploading++, numberOfFiles);
                        var uri = await this.documentService.UploadFileAsync(file);

                        // A null address means the upload gave no result; the file and its
                        // metadata stay in the store for a later run, and no exception is recorded
                        // for it.
                        if (uri == null)
                        {
                            this.Platform.Logger.WriteInformation(Resources.Resources.SynchronizationFailed, file.FileName);
                        }
                        else
                        {
                            this.Platform.Logger.WriteInformation(
                                Resources.Resources.FetchingMetaData, file.FileName);
                            var metaData = await this.documentService.GetMetadataAsync(file);

                            if (metaData.Any())
                            {
                                this.Platform.Logger.WriteInformation(
                                    Resources.Resources.NumberOfMetaDataItems, metaData.Count, file.FileName);
                                // Metadata is written to SharePoint before the local rows are
                                // deleted, so a failure while setting it keeps them in the store.
                                await this.documentService.SetMetadataAsync(file, metaData);
                                this.Platform.Logger.WriteInformation(
                                    Resources.Resources.MetaDataSet, file.FileName);
                                await this.documentService.DeleteMetadataAsync(file);
                                this.Platform.Logger.WriteInformation(
                                    Resources.Resources.MetaDataDeleted, file.FileName);
                            }

                            uriDictionary.Add(file.Id, uri);

                            // When requested, the address is also stored as an upload result,
                            // which GetAllUploadResults reads back and DeleteUploadResult removes.
                            if (saveSuccesfullUploads)
                            {
                                await this.documentService.InsertSuccesfullUploadAsync(
                                    new UploadResult { FileId = file.Id, Value = uri.ToString() });
                            }

                            // The file leaves the store only after the upload, the metadata
                            // transfer and the optional upload record have all succeeded; an
                            // exception at any earlier step leaves the file to be tried again.
                            await this.documentService.DeleteFileAsync(file);
                        }
                    }
                    catch (SharePointException ex)
                    {
                        // Both catch blocks log and record the exception in the same way, then go
                        // on to the next file.
                        this.Platform.Logger.WriteInformation(
                            Resources.Resources.SynchronizationFailed, ex.FormatException());
                        exceptions.Add(ex);
                    }
                    catch (Exception ex)
                    {
                        this.Platform.Logger.WriteInformation(
                            Resources.Resources.SynchronizationFailed, ex.FormatException());
                        exceptions.Add(ex);
                    }
                }

                // If any file failed, the method throws instead of returning, so the addresses of
                // the files that did succeed are not passed back, even though those files are
                // already gone from the store. For example, with 3 files where only the second
                // fails, the message is formatted with 1 and 3.
                if (exceptions.Any())
                {
                    this.Platform.Logger.WriteInformation(
                        Resources.Resources.SynchronizationEndResultException,
                        exceptions.Count,
                        numberOfFiles);
                    throw new AggregateException(
                        string.Format(Resources.Resources.SynchronizationEndResultException, exceptions.Count, numberOfFiles),
                        exceptions);
                }
            }

            return uriDictionary;
        }

        #endregion
    }
}
