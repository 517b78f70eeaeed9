using Talnerex.SEM.SharePoint.DataStores;
using Talnerex.SEM.SharePoint.Exceptions;
using Talnerex.SEM.SharePoint.Extensions;
using Talnerex.SEM.SharePoint.Models;
using Talnerex.SEM.SharePoint.Providers;
using Talnerex.SEM.SharePoint.Webservices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.SEM.SharePoint.Services
{
    /// <summary>
    /// Service over local document storage and the SharePoint upload. SaveMetadataAsync takes a
    /// dictionary, so a metadata name can occur only once per call. DeleteMetadataAsync takes the
    /// file rather than single items. UploadFileAsync returns the file's absolute URI on
    /// SharePoint. SetMetadataAsync takes an already built list of Metadata items for that file.
    /// </summary>
    public interface IDocumentService
    {
        #region Public Methods

        /// <summary>
        ///   Initializes the document service.
        /// </summary>
        /// <returns>Asynchornous operation.</returns>
        Task InitializeAsync();

        /// <summary>
        ///   Gets the files.
        /// </summary>
        /// <returns> Collection of files. </returns>
        Task<IList<File>> GetFilesAsync();

        /// <summary>
        ///   Saves the file.
        /// </summary>
        /// <param name="filePath"> The file path. </param>
        /// <param name="content"> The content. </param>
        /// <returns> Saved file. </returns>
        Task<File> SaveFileAsync(string filePath, byte[] content);

        /// <summary>
        ///   Deletes the file.
        /// </summary>
        /// <param name="file"> The file. </param>
        Task DeleteFileAsync(File file);

        /// <summary>
        ///   Gets the metadata.
        /// </summary>
        /// <param name="file"> The file. </param>
        /// <returns> Collection of metadata items. </returns>
        Task<IList<Metadata>> GetMetadataAsync(File file);

        /// <summary>
        ///   Saves the metadata.
        /// </summary>
        /// <param name="file"> The file. </param>
        /// <param name="metadata"> The metadata. </param>
        /// <returns> Saved metadata items. </returns>
        Task<IList<Metadata>> SaveMetadataAsync(File file, Dictionary<string, string> metadata);

        /// <summary>
        ///   Deletes the metadata.
        /// </summary>
        /// <param name="file"> The file. </param>
        Task DeleteMetadataAsync(File file);

        /// <summary>
        ///   Uploads the file.
        /// </summary>
        /// <param name="file"> The file. </param>
        /// <returns> Uploaded file identifier (absolute URI of the file on SharePoint). </returns>
        Task<Uri> UploadFileAsync(File file);

        /// <summary>
        ///   Sets the metadata.
        /// </summary>
        /// <param name="file"> The file. </param>
        /// <param name="metadata"> The metadata. </param>
        /// <returns> Asynchornous operation. </returns>
        Task SetMetadataAsync(File file, IList<Metadata> metadata);

        /// <summary>
        ///   Gets the succesfull uploads.
        /// </summary>
        /// <returns>Containing collection of succesfull uploads.</returns>
        Task<IList<UploadResult>> GetSuccesfullUploadsAsync();

        /// <summary>
        ///   Inserts the succesfull upload.
        /// </summary>
        /// <param name="uploadResult">The upload result.</param>
        /// <returns>Id of inserted object.</returns>
        Task<Guid> InsertSuccesfullUploadAsync(UploadResult uploadResult);

        /// <summary>
        ///   Deletes the succesfull upload.
        /// </summary>
        /// <param name="uploadResult">The result.</param>
        Task DeleteSuccesfullUploadAsync(UploadResult uploadResult);

        #endregion Public Methods
    }
}
