/*
 * Covers the life of a fixed asset, with create or update, delete, status change and search.
 * Attachments and the asset image each have their own upload, download and delete members. Assets
 * can also be created and updated in bulk and found by id or by expense id, with or without
 * deleted rows. Payments and donate-or-destroy events are recorded by asset id, and history is
 * written for an update type.
 */
using System.Collections.Generic;
using System.IO;
using Nancy;
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;
using Dallanix.APIClient;
using Dallanix.APIClient.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Services;

namespace Dallanix.Logic.Interfaces
{
    public interface IFixedAssetLogic
    {
        //FixedAsset

        Task<FixedAssetResult> CreateUpdateAsync(CreateUpdateMode mode, FixedAssetResult model);
        Task<bool> DeleteAsync(long documentId);

        Task<bool> ChangeStatusAsync(long refDocumentId, FixedAssetStatus newStatus);

        Task<FixedAssetListResult> FindResultByAsync(DocumentQuery _searchQuery);

        List<Media> UploadAttachment(long documentId, List<HttpFile> files);
        Stream DowloadAttachment(long mediaId, out string filename);
        Task<bool> DeleteAttachment(long mediaId, string fileName);

        /// <summary>
        /// Unlike UploadAttachment, which returns a list, this takes a list of files but returns a
        /// single Media.
        /// </summary>
        Media UploadAssetImage(long documentId, List<HttpFile> files);
        Stream DowloadAssetImage(long mediaId, out string filename);
        Task<bool> DeleteAssetImage(long mediaId, string fileName);

        List<FixedAsset> CreateAssets(List<FixedAsset> items);
        List<FixedAsset> FindAssetsFromExpense(long expenseId);
        List<FixedAsset> FindAssetsFromExpenseWithDelete(long expenseId); 
        List<FixedAsset> UpdateAssets(List<FixedAsset> items);
        FixedAsset FindAssetsById(long assetId);
        Task<bool> AddPayment(long assetId, FixedAsset fixedAssetModel);
        Task<bool> AddDonateDestroy(long assetId, FixedAsset fixedAssetModel);
        void HandleFixedAssetHistory(FixedAsset fixedAsset, FixedAssetUpdateType fixedAssetUpdateType);
    }
}
