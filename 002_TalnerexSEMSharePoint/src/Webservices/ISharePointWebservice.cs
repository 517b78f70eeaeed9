using Talnerex.SEM.SharePoint.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.SEM.SharePoint.Webservices
{
    /// <summary>
    ///   Webservice for sharepoint interactions.
    /// </summary>
    public interface ISharePointWebservice
    {
        #region Public Methods

        /// <summary>
        ///   Uploads the file async.
        /// </summary>
        /// <param name="fileName"> Name of the file. </param>
        /// <param name="path"> The path. </param>
        /// <param name="content"> The content. </param>
        /// <returns> Uploaded file identifier (absolute URI of the file on SharePoint). </returns>
        Task<Uri> UploadFileAsync(
            string fileName,
            string path,
            byte[] content);

        /// <summary>
        ///   Sets the meta data async.
        /// </summary>
        /// <param name="fileName"> Name of the file. </param>
        /// <param name="path"> The path. </param>
        /// <param name="metadata"> The meta data. </param>
        Task SetMetadataAsync(
            string fileName,
            string path,
            IEnumerable<Metadata> metadata);

        #endregion Public Methods
    }
}
