using Talnerex.SEM.SharePoint.DataStores;
using Talnerex.SEM.SharePoint.Exceptions;
using Talnerex.SEM.SharePoint.Platform;
using Talnerex.SEM.SharePoint.Providers;
using Talnerex.SEM.SharePoint.Webservices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.SharePoint.Models;

namespace Talnerex.SEM.SharePoint.Services
{
    /// <summary>
    /// The document service.
    /// </summary>
    public sealed class DocumentService : IDocumentService
    {
        /// <summary>
        /// The document data store.
        /// </summary>
        private readonly IDocumentDataStore documentDataStore;

        /// <summary>
        /// The document platform.
        /// </summary>
        private readonly IDocumentPlatform documentPlatform;

        /// <summary>
        /// The share point provider.
        /// </summary>
        private readonly ISharePointProvider sharePointProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentService"/> class.
        /// </summary>
        /// <param name="platform">
        /// The platform.
        /// </param>
        /// <param name="documentDataStore">
        /// The document data store.
        /// </param>
        /// <param name="sharePointProvider"></param>
        public DocumentService(
            IDocumentPlatform platform, IDocumentDataStore documentDataStore, ISharePointProvider sharePointProvider)
        {
            this.documentPlatform = platform;
            this.documentDataStore = documentDataStore;
            this.sharePointProvider = sharePointProvider;
        }

        /// <summary>
        /// Gets the share point webservice.
        /// </summary>
        /// <exception cref="SharePointException">
        /// If the configuration is not set.
        /// </exception>
        public ISharePointWebservice SharePointWebservice
        {
            get
            {
                // A webservice is built on every access, so changes to the provider's url take
                // effect on the next call, and a missing url fails only when an upload or metadata
                // update is attempted.
                if (this.sharePointProvider == null || string.IsNullOrEmpty(this.sharePointProvider.WebserviceUrl))
                {
                    throw new SharePointException(Resources.Resources.InvalidConfiguration, null);
                }

                return new SharePointWebservice(
                    this.documentPlatform.AuthenticationService, this.sharePointProvider.WebserviceUrl);
            }
        }

        #region IDocumentService Members

        /// <summary>
        /// The initialize async.
        /// </summary>
        public async Task InitializeAsync()
        {
            await this.documentDataStore.InitializeAsync();
        }

        /// <summary>
        /// Get files async from the database.
        /// </summary>
        /// <returns>All stored files.</returns>
        public Task<IList<File>> GetFilesAsync()
        {
            var filesFromDataStore = this.documentDataStore.GetFilesAsync();
            return filesFromDataStore;
        }

        /// <summary>
        /// Get meta data async.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <returns>
        /// All metadata saved for the specified file.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The null argument exception.
        /// </exception>
        public Task<IList<Metadata>> GetMetadataAsync(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            var metadata = this.documentDataStore.GetMetadataAsync(file);

            return metadata;
        }

        /// <summary>
        /// Save file async,
        /// </summary>
        /// <param name="filePath">
        /// The file name.
        /// </param>
        /// <param name="content">
        /// Content of the file.
        /// </param>
        /// <returns>
        /// The desired file.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The null argument exception.
        /// </exception>
        public async Task<File> SaveFileAsync(string filePath, byte[] content)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            // The stored path is the directory part of the given path. The upload later uses it as
            // the list title and the metadata update uses it as a folder, so it must work for
            // both.
            var fileName = System.IO.Path.GetFileName(filePath);
            // For a path with no directory part this is empty, and the later upload then throws
            // for the empty path, which leaves the file stored.
            var path = System.IO.Path.GetDirectoryName(filePath);

            var file = new File
            {
                FileName = fileName, 
                Path = path, 
                CreatedOn = DateTime.Now,
                Data = content
            };

            // The data store assigns the id, so the File object has no valid Id until this insert
            // returns.
            var id = await this.documentDataStore.InsertFileAsync(file);
            file.Id = id;
            return file;
        }

        /// <summary>
        /// Save metadata async.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <param name="metadata">
        /// The metadata.
        /// </param>
        /// <returns>
        /// The saved metadata.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The null argument exception.
        /// </exception>
        public async Task<IList<Metadata>> SaveMetadataAsync(File file, Dictionary<string, string> metadata)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            var savedMetadata = new List<Metadata>();

            foreach (var metadataItem in metadata)
            {
                var meta = new Metadata
                {
                    FileId = file.Id,
                    Name = metadataItem.Key,
                    Value = metadataItem.Value
                };
                // Each pair is inserted on its own, so a failure partway leaves the earlier rows
                // stored without the rest.
                meta.Id = await this.documentDataStore.InsertMetadataAsync(meta);
                savedMetadata.Add(meta);
            }

            return savedMetadata;
        }

        /// <summary>
        /// Delete file async.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The null argument exception.
        /// </exception>
        public async Task DeleteFileAsync(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            await this.documentDataStore.DeleteFileAsync(file);
        }

        /// <summary>
        /// The delete meta data async.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The null argument exception.
        /// </exception>
        public async Task DeleteMetadataAsync(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            var metadata = await this.documentDataStore.GetMetadataAsync(file);

            // Deletes each metadata row of the file one at a time; a file with no metadata needs
            // no deletes.
            foreach (var metadataItem in metadata)
            {
                await this.documentDataStore.DeleteMetadataAsync(metadataItem);
            }
        }

        /// <summary>
        /// Upload file async to SharePoint.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <returns>
        /// The result url.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The null argument exception.
        /// </exception>
        public async Task<Uri> UploadFileAsync(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            var uri = await this.SharePointWebservice.UploadFileAsync(file.FileName, file.Path, file.Data);

            return uri;
        }

        /// <summary>
        /// The set meta data async.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <param name="metadata">
        /// The meta data.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The null argument exception.
        /// </exception>
        public async Task SetMetadataAsync(File file, IList<Metadata> metadata)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            // An empty list returns without a request, because the webservice rejects empty
            // metadata with an exception.
            if (!metadata.Any())
            {
                return;
            }

            // The stored file name and path must match where UploadFileAsync put the file, or the
            // server cannot find the item to update.
            await this.SharePointWebservice.SetMetadataAsync(file.FileName, file.Path, metadata);
        }

        /// <summary>
        /// Get succesfull uploads async from the database.
        /// </summary>
        /// <returns>All stored succesfull uploads.</returns>
        public async Task<IList<UploadResult>> GetSuccesfullUploadsAsync()
        {
            var succesfullUploads = await this.documentDataStore.GetSuccesfullUploadsAsync();

            return succesfullUploads;
        }

        /// <summary>
        /// Insert succesfull upload async in the database.
        /// </summary>
        /// <param name="uploadResult">
        ///  The uploadResult.
        /// </param>
        /// <returns>The id of the inserted succesfull upload.</returns>
        public async Task<Guid> InsertSuccesfullUploadAsync(UploadResult uploadResult)
        {
            var succesfullUploadId = await this.documentDataStore.InsertSuccesfullUploadAsync(uploadResult);

            return succesfullUploadId;
        }
        
        /// <summary>
        /// Delete succesfull upload async from the database.
        /// </summary>
        /// <param name="uploadResult">
        /// The uploadResult.
        /// </param>
        public async Task DeleteSuccesfullUploadAsync(UploadResult uploadResult)
        {
            await this.documentDataStore.DeleteSuccesfullUploadAsync(uploadResult);
        }

        #endregion

        /// <summary>
        /// The get file content async.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the file parameter is null.
        /// </exception>
        private async Task<byte[]> GetFileContent(File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            return file.Data;
        }
    }
}
