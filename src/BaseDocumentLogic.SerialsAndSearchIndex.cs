/*
 * Handles several document follow-up jobs: it copies document details onto inventory rows, reads
 * serial numbers and pending serials, builds a search-index model and puts it on an SQS queue, and
 * looks up contacts or a single document. Inventory rows are stamped with the current document's
 * contact and identity before they go to the product inventory logic. The search update first maps
 * the relational and Mongo documents into one model with MapElasticModel, then serializes it with
 * the document type. Most methods read the current profile's company, so a profile must be loaded
 * before any of them is called.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using Elastic.Apm.Api;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson> where T : class, IDocument where TJson : class, IMongoDocument, new()
    {
        /// <summary>
        /// Needs the document's Current and CurrentJson to be filled, since every row takes its
        /// contact, serial, id and creation time from them.
        /// </summary>
        protected void _handleUpdateInventory(CreateUpdateMode mode, IDocumentModel<T, TJson> document,
            MongoProductInventory[] productInventory)
        {
            // Rows are changed in place, so the caller's array holds the stamped values
            // afterwards.
            foreach (var model in productInventory)
            {
                model.ContactId = document.CurrentJson.ContactId;
                model.ContactName = document.CurrentJson.ContactName;
                model.DocumentSerial = document.Current.DocumentSerial;
                model.DocumentId = document.Current.Id;
                model.DocumentCreatedOn = document.CurrentJson.CreatedOn;
            }

            // The whole array goes over in one call, with the create or update mode unchanged.
            _productInventoryLogic.CreateUpdateProductInventory(mode, productInventory);
        }

        /// <summary>
        /// Completes at once on the calling thread, and any change made to documentDate by the
        /// synchronous method is passed back through the ref.
        /// </summary>
        public Task<string> GetLastDocumentSerialAsync(ref DateTime documentDate)
        {
            return Task.FromResult(GetLastDocumentSerial(ref documentDate));
        }

        public virtual string GetLastDocumentSerial(ref DateTime documentDate)
        {
            var objName = typeof(T).Name;
            // Asks the company for a serial in Free mode, using the entity type name and the
            // document type. The date goes by ref, so the callee may change the caller's date.
            var result = _currentProfile.Company.InitDocumentSerialTicket(_documentDataHandler.Context(), _documentType,
                ref documentDate, objName, DocumentSerialMode.Free);

            return result;
        }


        /// <summary>
        /// Returns the highest serial, without prefix, of each numbering period among the company's
        /// unapproved, undeleted documents. Document types outside the list below get an empty
        /// list.
        /// </summary>
        public List<long> GetLatestDocument()
        {
            var result = new List<long>();
            if (new List<DocumentTypes>
            {
                DocumentTypes.Receipt,
                DocumentTypes.GoodsIssued,
                DocumentTypes.DeliveryOrder,
                DocumentTypes.WithholdingTax,
                DocumentTypes.GoodsReceived,
                DocumentTypes.BillingNote,
                DocumentTypes.GoodsReceivedNote
            }.Contains(_documentType))
            {
                // Serials are read without their prefix so they can be compared as numbers; Month
                // and Year are kept for grouping.
                var col = _documentDataHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete
                                                                                                       && !c.Approved)
                    .Select(s => new DeletableQuery()
                    {
                        Month = s.DocumentDate.Month,
                        Year = s.DocumentDate.Year,
                        DocumentSerial = s.DocumentSerialNoPrefix,
                        Id = s.Id
                    });

                switch (_currentProfile.Company.CompanyPreferences.RunningNumberType)
                {
                    case RunningNumberType.MonthlyAndGlobal:
                        // One maximum per calendar month. For example, January serials 3 and 5 and
                        // February serial 2 give [5, 2]. Groups with no serial are dropped.
                        result = col.GroupBy(g => new { g.Month, g.Year })
                            .Select(doc => new { docSerial = doc.Max(k => k.DocumentSerial) })
                            .Where(c => c.docSerial.HasValue)
                            .Select(doc => (long)doc.docSerial)
                            .ToList();
                        break;
                    case RunningNumberType.YearlyAndGlobal:
                        // Same as above, but per year, so every month of a year falls into one
                        // group.
                        result = col.GroupBy(g => new { g.Year })
                            .Select(doc => new { docSerial = doc.Max(k => k.DocumentSerial) })
                            .Where(c => c.docSerial.HasValue)
                            .Select(doc => (long)doc.docSerial)
                            .ToList();
                        break;
                    default:
                        // For any other numbering type there is one maximum over all matching
                        // documents, added only when one exists.
                        var tuple = col.Max(m => m.DocumentSerial);
                        if (tuple != null)
                        {
                            result.Add((long)tuple);
                        }

                        break;
                }
            }

            return result;
        }

        protected void SendMessageUpdateES(IDocument document, IMongoDocument mongoDocument)
        {
            // The span is opened whether or not search indexing is on, and it is stopped at the
            // end in both cases.
            var docESSpan = ApmHelper.GetSpan("BaseDocumentLogic:SendMessageUpdateES");
            if (_documentESHandler.IsTakeEs())
            {
                var documentModel = MapElasticModel(document, mongoDocument);

                AmazonSQSConfig con = new AmazonSQSConfig();
                con.ServiceURL = Core.Util.ConfigurationManager.GetAppSetting("SQSURL");
                string accessKeyID = Core.Util.ConfigurationManager.GetAppSetting("AwsAccessKeyIdSetProfileRedisProd");
                string secretAccessKeyID =
                    Core.Util.ConfigurationManager.GetAppSetting("AwsSecretAccessKeySetProfileRedisProd");
                var randomizer = new Random();
                // Next(100) gives 0 to 99, and this value is added to the deduplication id below.
                var rnd = randomizer.Next(100);
                var s_client = new AmazonSQSClient(accessKeyID, secretAccessKeyID, con);
                SendMessageRequest sendMessageRequest = new SendMessageRequest();
                sendMessageRequest.QueueUrl = Core.Util.ConfigurationManager.GetAppSetting("DocuemntElasticSearchQueueURL");
                sendMessageRequest.MessageBody = Newtonsoft.Json.JsonConvert.SerializeObject(new
                { type = _documentType.ToString().ToLower(), document = documentModel });
                // Company id and document id are joined as text, for example company 7 and
                // document 42 give "742". Messages for the same document share one group.
                sendMessageRequest.MessageGroupId = _currentProfile.Company.Id.ToString() + documentModel.Id;
                // Adds the random number, so with rnd 5 the id becomes "7425" and repeated sends
                // for one document usually get different ids.
                sendMessageRequest.MessageDeduplicationId = _currentProfile.Company.Id.ToString() + documentModel.Id +
                                                            rnd.ToString();
                // Blocks until SQS accepts the message, so the caller waits for the network round
                // trip.
                s_client.SendMessageAsync(sendMessageRequest).GetAwaiter().GetResult();
            }

            ApmHelper.StopSpan(docESSpan);
        }

        protected Elasticsearch.DocumentESModel MapElasticModel(IDocument document, IMongoDocument mongoDocument)
        {
            // ShareLink is always empty here, and CompanyId comes from the current profile, not
            // from the document.
            var result = new Elasticsearch.DocumentESModel();
            result.CompanyId = _currentProfile.Company.Id.ToString();
            result.Id = document.Id.ToString();
            result.MongoDocumentId = document.DocumentId;
            result.ShareLink = string.Empty;
            result.DocumentSerial = document.DocumentSerial;
            result.IsDelete = document.IsDelete;
            result.CreatedBy = document.CreatedBy.ToString();
            // Only a MongoDocument has a Reference; every other Mongo type leaves it null.
            if (mongoDocument is MongoDocument)
            {
                result.Reference = (mongoDocument as MongoDocument).Reference;
            }
            else
            {
                result.Reference = null;
            }

            result.PublishedOn = document.PublishedOn;
            // One contact name fills the plain, ICU and Standard fields, so each index analyzer
            // gets the same text.
            result.ContactName = result.ContactNameICU = result.ContactNameStandard = mongoDocument.ContactName;
            // The project fields take the document's Name.
            result.Project = result.ProjectICU = result.ProjectStandard = document.Name;
            result.Remarks = mongoDocument.Remarks;
            result.InternalNotes = mongoDocument.InternalNotes;
            return result;
        }

        public Task<Contact> GetContactByIdAsync(long contactId)
        {
            return Task.FromResult(GetContactById(contactId));
        }

        /// <summary>
        /// Passes the id straight to the contact service, with no extra filtering here.
        /// </summary>
        public Contact GetContactById(long contactId)
        {
            return _contactService.GetContact(contactId);
        }

        private IDocumentListResult _getDocumentList(long documentId)
        {
            // Builds a one-row query, sorted by Id descending, for a single undeleted document.
            var query = new DocumentQuery();
            Data.Handlers.Documents.SimpleQueryExtensions.Filter<IDocument>(query,
                 _documentDataHandler.GetQuery(c => c.Id == documentId && !c.IsDelete));
            query.PageSize = 1;
            query.CurrentPage = 1;
            query.SortBy = new List<SortOptions>
            {
                new SortOptions {name = "Id", sortOrder = OrderBy.Descending}
            };
            // The explicit Id and IsDelete filters are added only for a non-zero id. With 0,
            // Filter keeps whatever the extension call set.
            if (documentId != 0)
            {
                query.Filter = new List<FilterOptions>()
                {
                    new FilterOptions
                    {
                        ColumnName = "Id",
                        ColumnValue = documentId.ToString(),
                        ColumnPredicateOperator = PredicateOperator.Equal
                    },
                    new FilterOptions
                    {
                        ColumnName = "IsDelete",
                        ColumnValue = "false",
                        ColumnPredicateOperator = PredicateOperator.Equal
                    }
                };
            }

            // The finished query goes to FindResultBy, which does the lookup.
            return FindResultBy(query);
        }
    }
}
