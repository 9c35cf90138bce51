/*
 * Manages withholding-tax certificates on top of BaseDocumentLogic, which here receives a rules
 * compiler: batch status changes, a contact's certificates paired with their TaxDocument bodies,
 * numbering settings from company preferences, and upgrade from an expense. ChangeStatus loads
 * each certificate within the current company, saves the batch in one call, enqueues one update
 * message per certificate and then clears the dashboard cache. Upgrade passes the certificate to
 * the expense upgrade service only when its first reference is an expense, and turns CompileRules
 * off for that call. GetCreateBy and StatusIntFoCalTotalSum give the base class a creator filter
 * from view permissions and the status values other than Deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.Mongo;
using MongoDB.Bson;
using DocumentReference = Dallanix.Data.DocumentReference;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.GeneralLedger;
using Dallanix.CurrentProfile;
using Core.Interface;
using System.Threading.Tasks;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch;
using Dallanix.WebSocket;

namespace Dallanix.Logic
{
    public class WithholdingTaxLogic : BaseDocumentLogic<WithholdingTax, TaxDocument>,
         IDocumentLogic<IDocumentModel<WithholdingTax, TaxDocument>>
    {
        /// <summary>
        /// Used only by Upgrade, for certificates whose first reference is an expense.
        /// </summary>
        private IUpgradeDocumentService<WithholdingTax, ExpenseList, TaxDocument, MongoDocument> _upgradeWithholdingTaxByExpense;

        public WithholdingTaxLogic(ICurrentProfile currentProfile
        , IDocumentDataHandler<WithholdingTax> dataHandler
            , IProductService productService
            , IDocumentReferenceService documentReferenceService
            , Dallanix.Data.Interfaces.MongoDocument.IMongoDataHandler<TaxDocument, IMongoDBContext> mongoHandler
            , IDataHandler<CompanyUser> companyUserHandler
            , IDocumentSerialService<WithholdingTax> documentSerialService
            , IContactService contactService
            , IInventoryAdapter inventoryAdapter
            , Dallanix.Logic.GeneralLedger.IRulesComplierService<WithholdingTax, TaxDocument> rulesComplierService
            , IUpgradeDocumentService<WithholdingTax, ExpenseList, TaxDocument, MongoDocument> upgradeWithholdingTaxByExpense
            , ProductInventoryLogic productInventoryLogic
            , ChartOfAccountLogic chartOfAccountLogic
            , IWebSocket webSocket
            , IDocumentESHandler<DocumentESModel> documentESModel
            , IRedisDashboardsService redisDashboardsService
            ) : base(currentProfile, DocumentTypes.WithHoldingTax, dataHandler, mongoHandler, documentSerialService,
            companyUserHandler
            , productService, contactService, documentReferenceService, inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {
            this._upgradeWithholdingTaxByExpense = upgradeWithholdingTaxByExpense;
        }
        /// <summary>
        /// ChangeStatus runs synchronously before Task.FromResult wraps its result, so its
        /// exceptions surface from this call rather than from the returned task.
        /// </summary>
        public Task<bool> ChangeStatusAsync(Dictionary<long, Enum> _statuses)
        {
            return Task.FromResult(ChangeStatus(_statuses));
        }
        public bool ChangeStatus(Dictionary<long, Enum> _statuses)
        {
            List<WithholdingTax> document = new List<WithholdingTax>();
            _statuses.ToList().ForEach(pair =>
            {
                // The lookup is limited to the current company and skips soft-deleted rows; one
                // unknown id throws before Save runs, so this method saves none of the batch.
                var taxDocument = _documentDataHandler.Find(c => c.Id == pair.Key && c.CompanyId == _currentProfile.Company.Id && !c.IsDelete);
                if (taxDocument == null)
                {
                    throw new Exception("Document does not exists.");
                }

                taxDocument.Status = (WithholdingTaxStatus)pair.Value;
                _setDeletePartialReference((WithholdingTaxStatus)pair.Value, ref taxDocument);
                document.Add(taxDocument);
            });

            // The batch is saved in one call; update messages are queued before the dashboard
            // cache is cleared, the reverse of the order in PurchaseOrderLogic.
            var ret = _documentDataHandler.Save(CreateUpdateMode.Update, document.ToArray());
            document.ForEach(doc => EnqueueMessage(doc, MessageMode.Update, DocumentTypes.WithHoldingTax));
            _redisDashboardsService.Remove();
            // True only when Save reports one result per requested id; a shorter count gives false
            // without undoing what was saved.
            return ret == _statuses.Count;
        }

        private void _setDeletePartialReference(WithholdingTaxStatus status, ref WithholdingTax item)
        {
        }
        public IList<IDocumentModel<WithholdingTax, TaxDocument>> FindByContact(long id, DocumentQuery _searchQuery)
        {
            List<WithholdingTax> referenceDoc = _contactService.GetContact(id, nav => nav.WithholdingTax).WithholdingTax.ToList();
            List<IDocumentModel<WithholdingTax, TaxDocument>> _result = new List<IDocumentModel<WithholdingTax, TaxDocument>>();
            // Fetches all TaxDocument bodies in one query by turning each DocumentId into an
            // ObjectId; a DocumentId that is not a valid ObjectId string makes that constructor
            // throw.
            var _mongoList = _mongoHandler.FindDocuments(referenceDoc.Select(d => new ObjectId(d.DocumentId)).ToList());

            referenceDoc.ForEach(doc =>
            {
                // Each row is paired with the fetched body whose Id text equals its DocumentId;
                // First throws when no fetched body matches.
                _result.Add(new DocumentModel<WithholdingTax, TaxDocument>
                {
                    Current = doc,
                    CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.DocumentId).First()
                });
            });
            return _result;
        }

        /// <summary>
        /// Reads the company-wide RunningNumberSettingsModifiedOn, whereas the starting number,
        /// month, year and prefix below come from withholding-tax fields.
        /// </summary>
        public override DateTime? GetRunningNumberModifiedOn()
        {
            return _currentProfile.Company.CompanyPreferences.RunningNumberSettingsModifiedOn;
        }
        public long GetStartingNumber()
        {
            return _currentProfile.Company.CompanyPreferences.WithHoldingTaxStartingNumber;
        }
        public int? GetStartingMonth()
        {
            return _currentProfile.Company.CompanyPreferences.WithHoldingTaxStartingMonth;
        }

        public int? GetStartingYear()
        {
            return _currentProfile.Company.CompanyPreferences.WithHoldingTaxStartingYear;
        }

        public string GetPrefix()
        {
            return _currentProfile.Company.CompanyPreferences.WithHoldingTaxPrefix;
        }

        /// <summary>
        /// An int not defined in WithholdingTaxStatus still casts, and ToString then returns its
        /// digits, so 99 gives "99".
        /// </summary>
        public override string GetStatusString(int status)
        {
            return ((WithholdingTaxStatus)status).ToString();
        }

        public void OnUpgradeSuccess(IDocumentModel<WithholdingTax, TaxDocument> _document
            , DocumentTypes _toDocumentType)
        {
        }

        public Task<bool> UpgradeAsync(IDocumentModel<WithholdingTax, TaxDocument> _document)
        {
            return Task.FromResult(Upgrade(_document));
        }

        /// <summary>
        /// No references returns true without an upgrade. Only an expense as the first reference
        /// creates an upgrade; other types return true without one.
        /// </summary>
        public bool Upgrade(IDocumentModel<WithholdingTax, TaxDocument> _document)
        {
            // The ?. operators make a null DocumentReferences list act like an empty one, so
            // neither case throws.
            var referenceDoc = _document.Current.DocumentReferences?.FirstOrDefault();

            if (referenceDoc?.ReferenceDocumentType == DocumentTypes.Expense)
            {
                // Its save would run the rules before its link to the expense is stored, and the expense's
                // payment carries the tax: a certificate made from an expense posts nothing.
                CompileRules = false;
                _upgradeWithholdingTaxByExpense.CreateUpgrade(this, _document);
                // Restored right after the call so that later saves through this same instance
                // compile rules again.
                CompileRules = true;
            }

            return true;
        }

        /// <summary>
        /// Returns the user's id only when VIEW_WITHHOLDINGTAX_OWN is set and VIEW_WITHHOLDINGTAX
        /// is not: full view gives null; own-only gives the id; neither permission also gives null.
        /// </summary>
        protected override long? GetCreateBy()
        {
            var permissions = _currentProfile.GetPermissions();
            long? createByUserId = _currentProfile.User.Id;

            if (permissions[ModulePermissionAdvance.VIEW_WITHHOLDINGTAX])
            {
                return null;
            }
            else if (permissions[ModulePermissionAdvance.VIEW_WITHHOLDINGTAX_OWN] == false)
            {
                return null;
            }

            return createByUserId;
        }

        /// <summary>
        /// Lists every WithholdingTaxStatus value as an int except Deleted; Cast&lt;int&gt; on the
        /// boxed values requires an int underlying type.
        /// </summary>
        protected override List<int> StatusIntFoCalTotalSum()
        {
            return Enum.GetValues(typeof(WithholdingTaxStatus)).Cast<int>().Where(c => c != (int)WithholdingTaxStatus.Deleted).ToList();
        }
    }
}
