/*
 * Contract for local storage of cached files, their metadata and upload records, implemented over
 * SQLite by DocumentDataStore; InitializeAsync is meant to run first so the tables exist.
 */
using Talnerex.SEM.SharePoint.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.SEM.SharePoint.DataStores
{
    public interface IDocumentDataStore
    {
        Task InitializeAsync();

        Task<IList<File>> GetFilesAsync();

        Task<IList<Metadata>> GetMetadataAsync(File file);

        Task<Guid> InsertFileAsync(File file);

        Task<Guid> InsertMetadataAsync(Metadata metadata);

        Task DeleteFileAsync(File file);

        Task DeleteMetadataAsync(Metadata metadata);

        Task<IList<UploadResult>> GetSuccesfullUploadsAsync();

        Task<Guid> InsertSuccesfullUploadAsync(UploadResult uploadResult);

        Task DeleteSuccesfullUploadAsync(UploadResult uploadResult);
    }
}
