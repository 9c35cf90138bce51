/*
 * Keeps expense documents in step with fixed assets by copying an asset's expense category, debit
 * and credit accounts onto the matching line item of its expense. The expense row is read through
 * the data handler, and its item list is read from the MongoDB document whose id the row holds.
 * The two are joined in a DocumentModel and saved through the expense logic, and an edit message
 * is queued for that expense. Equipment updates take a save path that skips fixed-asset handling;
 * category updates take the full save path. A separate method calls an AWS Lambda function to
 * migrate fixed-asset documents for the current company.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Core.Util;
using MongoDB.Bson;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.Services
{
    public class FixedAssetHandleExpenseService : IFixedAssetHandleExpenseService
    {
        private IFixedAssetLogic _fixedAssetLogic;
        private ICurrentProfile _currentProfile;
        private IDataHandler<ExpenseList> _documentHandler;
        private IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> _mongoHandler;
        private IExpenseLogic _expenseLogic;
        public FixedAssetHandleExpenseService(IFixedAssetLogic fixedAssetLogic, ICurrentProfile currentProfile,
            IDataHandler<ExpenseList> documentHandler, IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler,
            IExpenseLogic expenseLogic)
        {
            this._fixedAssetLogic = fixedAssetLogic;
            this._currentProfile = currentProfile;
            this._documentHandler = documentHandler;
            this._mongoHandler = mongoHandler;
            this._expenseLogic = expenseLogic;
        }

        /// <summary>
        /// Does nothing for any asset type other than EQUIPMENTS.
        /// </summary>
        public void HandleAfterUpdateAsset(FixedAssetResult fixedAssetResult)
        {
            // update expense only equipment
            if (fixedAssetResult.Type == FixedAssetType.EQUIPMENTS)
            {
                _updateExpenseFromAsset(fixedAssetResult, true);
            }
        }

        public void UpdateAssetCategory(long assetId, FixedAssetResult fixedAssetResult)
        {
            // The expense id and item UUID come from the stored asset, so the lookup below uses
            // the asset's saved links instead of whatever the caller put in those fields.
            var fixedAsset = this._fixedAssetLogic.FindAssetsById(assetId);
            fixedAssetResult.ExpenseItemUUID = fixedAsset.ExpenseItemUUID;
            fixedAssetResult.ExpenseId = fixedAsset.ExpenseId;
            _updateExpenseFromAsset(fixedAssetResult, false);
        }

        /// <summary>
        /// <para> ในกรณี assetType เป็น equipment จะไม่ update ตารางบัญชีค่าใช้จ่าย ให้ fixedAssetOnLy เป็น true</para>
        /// <para> ในกรณีที่ type เป็น product หรือ service เราจะ update ตารางบัญชีด้วย</para>
        /// </summary>
        /// <param name="fixedAssetResult"></param>
        /// <param name="fixedAssetOnLy"></param>
        private void _updateExpenseFromAsset(FixedAssetResult fixedAssetResult, bool fixedAssetOnLy)
        {
            // The expense must belong to the current company and not be deleted; the result is
            // used without a null check, so a missing row fails on the next line.
            var expenseList = this._documentHandler.Find(c => c.CompanyId == this._currentProfile.Company.Id && c.Id == fixedAssetResult.ExpenseId && c.IsDelete == false);
            var mongoHandleId = new ObjectId(expenseList.DocumentId);
            var document = this._mongoHandler.FindDocument(mongoHandleId);
            DocumentModel<ExpenseList,MongoDocument> result = new DocumentModel<ExpenseList, MongoDocument>();
            result.Current = expenseList;
            result.CurrentJson = document;
            // Items are matched by ExpenseItemUUID. If no item matches, the method returns without
            // saving or queueing anything.
            var productItem = result.CurrentJson.ProductItems.Where(c => c.ExpenseItemUUID == fixedAssetResult.ExpenseItemUUID).FirstOrDefault();
            if (productItem != null)
            {
                // Nothing is saved unless the category or debit account id changed; a change to
                // the credit account alone is ignored.
                if (fixedAssetResult.ExpenseCategoryId != productItem.ExpenseCategoryId || fixedAssetResult.ExpenseDebitId != productItem.ExpenseDebitId)
                {
                    productItem.ExpenseCategoryId = fixedAssetResult.ExpenseCategoryId;
                    productItem.ExpenseCategoryNameLocal = fixedAssetResult.ExpenseCategoryNameLocal;
                    productItem.ExpenseCategoryNameForeign = fixedAssetResult.ExpenseCategoryNameForeign;
                    productItem.ExpenseSystemCode = fixedAssetResult.ExpenseSystemCode;

                    productItem.ExpenseDebitId = fixedAssetResult.ExpenseDebitId;
                    productItem.ExpenseDebitCode = fixedAssetResult.ExpenseDebitCode;
                    // The debit names get the code in front, so code "1201" and name "Equipment"
                    // become "1201 / Equipment". Credit names are copied as they are.
                    productItem.ExpenseDebitNameLocal = fixedAssetResult.ExpenseDebitCode + " / " + fixedAssetResult.ExpenseDebitNameLocal;
                    productItem.ExpenseDebitNameForeign = fixedAssetResult.ExpenseDebitCode + " / " + fixedAssetResult.ExpenseDebitNameForeign;

                    productItem.ExpenseCreditId = fixedAssetResult.ExpenseCreditId;
                    productItem.ExpenseCreditCode = fixedAssetResult.ExpenseCreditCode;
                    productItem.ExpenseCreditNameLocal = fixedAssetResult.ExpenseCreditNameLocal;
                    productItem.ExpenseCreditNameForeign = fixedAssetResult.ExpenseCreditNameForeign;
                    // True on the equipment path from HandleAfterUpdateAsset; false from
                    // UpdateAssetCategory, which goes through the full CreateUpdate.
                    if (fixedAssetOnLy)
                    {
                        this._expenseLogic.CreateUpdateWithoutHandleFixedAsset(CreateUpdateMode.UPDATE, result, false);
                    }
                    else
                    {
                        this._expenseLogic.CreateUpdate(CreateUpdateMode.UPDATE, result, false);
                    }
                    // Queued only after a save, and only when a change was found above.
                    this._expenseLogic.EnqueueMessage(result.Current.Id, MessageMode.EDIT_MESSAGE, DocumentTypes.EXPENSE, false);
                }
            }
        }

        public void CreateQueueAsync()
        {
            // AWS credentials and the function name come from app settings; the client is created
            // for the Asia Pacific Southeast 1 region.
            var profileKey = Core.Util.ConfigurationManager.GetAppSetting("AwsAccessKeyIdSetProfileRedisProd");
            var secretKey = Core.Util.ConfigurationManager.GetAppSetting("AwsSecretAccessKeySetProfileRedisProd");
            var lambdaClient = new Amazon.Lambda.AmazonLambdaClient(profileKey, secretKey, Amazon.RegionEndpoint.APSoutheast1);
            // The highest non-deleted expense id of the company is sent along; a company with no
            // expenses sends 0.
            var lastExpense = this._documentHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false).OrderByDescending(c => c.Id).FirstOrDefault();
            long lastExpenseId = 0;
            if (lastExpense != null)
            {
                lastExpenseId = lastExpense.Id;
            }
            // The payload is the JSON of the company id, the user id and that last expense id.
            var modelTuple = Newtonsoft.Json.JsonConvert.SerializeObject(new MigrateDocFixedAsset(this._currentProfile.Company.Id, this._currentProfile.User.Id, lastExpenseId));
            var request = new Amazon.Lambda.Model.InvokeRequest
            {
                FunctionName = Core.Util.ConfigurationManager.GetAppSetting("FixedAssetMigrateDocFunctionName"),
                InvocationType = Amazon.Lambda.InvocationType.RequestResponse,
                Payload = modelTuple
            };
            // RequestResponse makes the call wait until the function returns.
            var rs = lambdaClient.Invoke(request);
        }
        
    }
}
