namespace Talnerex.SEM.SharePoint
{
    using Talnerex.SEM.SharePoint.Models;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    ///   Main document context for document and metadata save
    /// </summary>
    /// <remarks>
    ///   Usage: 1. Create instance. 2. Initialize().
    /// </remarks>
    public interface IDocumentContext
    {
        #region Public Methods

        /// <summary>
        ///   Initializes this instance
        /// </summary>
        /// <returns> Asynchronous operation. </returns>
        Task InitializeAsync();

        /// <summary>
        /// Adds the file to the cache.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="content">The content.</param>
        /// <param name="metadata">The metadata.</param>
        /// <returns>Added file.</returns>
        Task<File> AddFileAsync(string filePath, Byte[] content, Dictionary<string, string> metadata = null);

        /// <summary>
        ///   Gets the cached files.
        /// </summary>
        /// <returns>List of file names.</returns>
        Task<IList<File>> GetFilesAsync();

        /// <summary>
        /// Synchronizes the unsyncronized cached files with backend.
        /// </summary>
        /// <param name="saveSuccesfullUploads">if set to <c>true</c> [save succesfull uploads].</param>
        /// <returns> Dictionary filled with ID-value pairs for uploaded files. </returns>
        Task<IDictionary<Guid, Uri>> SynchronizeAsync(bool saveSuccesfullUploads = false);

        /// <summary>
        /// Resets this instance.
        /// </summary>
        Task ResetAsync();

        /// <summary>
        /// Deletes the upload result.
        /// </summary>
        /// <param name="result">The result.</param>
        Task DeleteUploadResult(UploadResult result);

        /// <summary>
        /// Gets all upload results.
        /// </summary>
        Task<IList<UploadResult>> GetAllUploadResults();

        #endregion Public Methods
    }
}
