/*
 * Holds the data-access handlers that the migration logic works through. Some are relational
 * handlers over an Entity Framework context of type InvoicingEntities. Others are MongoDB handlers
 * over a document database and a general-ledger database. The constructor stores injected handlers
 * and takes the relational context from the chart-of-accounts handler. InitContexts can later
 * rebuild most of them from connection settings around new contexts. Subclasses reach everything
 * through the fields, so after InitContexts runs, the fields it assigns point at its new contexts.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Handlers.Mongo;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Helpers;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using Dallanix.Data.Mongo;
using System.Data.Entity;
using Core.Interface;
using Core.Util;

namespace Dallanix.Logic.MigrateProject.Logics
{
    /// <summary>
    /// Abstract, so it is only used through a subclass; it defines no migration steps itself, only
    /// the shared state those steps read.
    /// </summary>
    public abstract class BaseMigrateLogic
    {

        public ICurrentProfile _currentProfile;
        /// <summary>
        /// Relational handlers; after InitContexts, each of these that it rebuilds shares the
        /// single InvoicingEntities instance held in _context.
        /// </summary>
        protected IDataHandler<Data.SystemChartOfAccount> _systemChartOfAccountHandler;
        protected IDataHandler<ChartOfAccount> _coaHandler;
        protected IDataHandler<ProductList> _productHandler;
        protected IDataHandler<CompanyProduct> _companyProductHandler;
        protected IDataHandler<ProductInventory> _productInventoryHandler;
        protected IDataHandler<User> _userHandler;
        protected IDataHandler<JournalEntry> _journalHandler;
        protected IDataHandler<CreditNote> _creditNoteHandler;
        protected IDataHandler<DebitNote> _debitNoteHandler;
        protected IDataHandler<Invoice> _invoiceHandler;
        protected IDataHandler<DocumentReference> _docRefHandler;
        /// <summary>
        /// Mongo handlers typed on IMongoDBContext use the document database, while those typed on
        /// IGLMongoDBContext use the general-ledger database; InitContexts keeps this split when it
        /// rebuilds them.
        /// </summary>
        protected IMongoDataHandler<MongoDocument, IMongoDBContext> _mongoHandler;
        protected SettingMongoDataHandler _settingGlobalHandler;
        protected IMongoDataHandler<TaxDocument, IMongoDBContext> _taxMongoHandler;
        protected IMongoDataHandler<MongoProductInventory, IGLMongoDBContext> _inventoryMongoHandler;
        protected IMongoDataHandler<BookOfAccount, IGLMongoDBContext> _bookOfAccountHandler;
        protected IDataHandler<DocumentSerialTicket> _docSerialTicketHandler;
        protected IBookOfAccountService<Data.Invoice, MongoDocument> _boaService;
        protected BookOfAccountMongoHandler _bookOfAccountMongoHandler;
        protected IDataHandler<Data.Models.CompanyMigrations> _companyMigrationsHandler;
        protected IDataHandler<CompanySubscription> _companySubscriptionHandler;
        protected IDataHandler<WithholdingTax> _wtHandler;


        /// <summary>
        /// Whole-number VAT rate parsed from the VATRate setting, so a setting of "12" yields 12;
        /// fractional rates cannot be held here.
        /// </summary>
        protected int _vatRate;
        /// <summary>
        /// Public so that code outside the hierarchy can reach the relational context directly;
        /// InitContexts replaces it with a new instance.
        /// </summary>
        public InvoicingEntities _context;
        protected Helper _helpers;
        public BaseMigrateLogic(ICurrentProfile currentProfile, IDataHandler<ChartOfAccount> coaHandler
            , IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler
            , IMongoDataHandler<TaxDocument, IMongoDBContext> taxMongoHandler
            , IMongoDataHandler<MongoProductInventory, IGLMongoDBContext> inventoryMongoHandler
            , IMongoDataHandler<BookOfAccount, IGLMongoDBContext> bookOfAccountHandler
            , IDataHandler<ProductInventory> productInventoryHandler
            , IDataHandler<User> userHandler
            , IDataHandler<JournalEntry> journalHandler
            , IDataHandler<Receipt> receiptHandler
            , IDataHandler<Invoice> invoiceHandler
            , IDataHandler<CreditNote> creditNoteHandler
            , IDataHandler<DebitNote> debitNoteHandler
            , IDataHandler<DocumentReference> documentReferenceHandler
            , IDataHandler<DocumentSerialTicket> docSerialTicketHandler
            , IBookOfAccountService<Data.Invoice, MongoDocument> invoiceBoaService
            , IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler
            , BookOfAccountMongoHandler bookOfAccountMongoHandler
            , IDataHandler<Data.Models.CompanyMigrations> companyMigrationsHandler
            , IDataHandler<ProductList> productHandler
            , IDataHandler<CompanyProduct> companyProductHandler
            , SettingMongoDataHandler settingGlobalHandler
            , IDataHandler<CompanySubscription> companySubscriptionHandler
            , IDataHandler<WithholdingTax> wtHandler
            )
        {
            _currentProfile = currentProfile;
            _coaHandler = coaHandler;
            _mongoHandler = mongoHandler;
            _taxMongoHandler = taxMongoHandler;
            _inventoryMongoHandler = inventoryMongoHandler;
            _creditNoteHandler = creditNoteHandler;
            _debitNoteHandler = debitNoteHandler;
            _invoiceHandler = invoiceHandler;
            _productInventoryHandler = productInventoryHandler;
            _userHandler = userHandler;
            _bookOfAccountHandler = bookOfAccountHandler;
            _journalHandler = journalHandler;
            _docRefHandler = documentReferenceHandler;
            _docSerialTicketHandler = docSerialTicketHandler;
            _boaService = invoiceBoaService;

            _systemChartOfAccountHandler = systemChartOfAccountHandler;
            _bookOfAccountMongoHandler = bookOfAccountMongoHandler;
            _companyMigrationsHandler = companyMigrationsHandler;
            _productHandler = productHandler;
            _companyProductHandler = companyProductHandler;

            _settingGlobalHandler = settingGlobalHandler;

            // int.Parse throws on text that is not an integer, such as "12.5", so a bad VATRate
            // setting makes construction itself fail.
            _vatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());

            // The relational context is not injected directly but taken from the chart-of-accounts
            // handler; the explicit cast throws InvalidCastException if that handler exposes a
            // context of another type.
            _context = (InvoicingEntities)_coaHandler.Context();
            _helpers = new Helper();
            _companySubscriptionHandler = companySubscriptionHandler;
            _wtHandler = wtHandler;
        }


        /// <summary>
        /// Rebuilds the handlers from configuration instead of using injected ones, giving this
        /// object its own fresh contexts while keeping the same instance.
        /// </summary>
        public BaseMigrateLogic InitContexts(ICurrentProfile currentProfile)
        {
            // One context created here is passed to every DataHandler below, so their tracked
            // changes live in a single unit of work.
            var context = new InvoicingEntities();
            // Document, tax and settings handlers are built on this connection.
            var mongoDBContext = new MongoDBContext(ConfigurationManager.GetAppSetting("MongodbConnectionString"), ConfigurationManager.GetAppSetting("MongodbName"));

            // A second connection, read from the GL settings, serves inventory and book-of-account
            // data; it is declared as IGLMongoDBContext so it fits the handlers typed on that
            // interface.
            IGLMongoDBContext glMongoDbContext = new MongoDBContext(ConfigurationManager.GetAppSetting("GLMongodbConnectionString"), ConfigurationManager.GetAppSetting("GLMongodbName"));

            // Assigned before the handlers are built because each DataHandler takes _context, so
            // reordering would bind them to the previous context.
            _context = context;
            _currentProfile = currentProfile;
            _coaHandler = new DataHandler<ChartOfAccount>(_context);
            _mongoHandler = new MongoDataHandler<MongoDocument, IMongoDBContext>(mongoDBContext, MongoDBCollection.DOCUMENT_COLLECTION_NAME.ToString());
            _taxMongoHandler = new MongoDataHandler<TaxDocument, IMongoDBContext>(mongoDBContext, MongoDBCollection.TAX_COLLECTION_NAME.ToString());
            _inventoryMongoHandler = new SimpleMongoHandler<MongoProductInventory, IGLMongoDBContext>(glMongoDbContext, MongoDBCollection.INVENTORY_COLLECTION_NAME.ToString());
            _creditNoteHandler = new DataHandler<CreditNote>(_context);
            _debitNoteHandler = new DataHandler<DebitNote>(_context);
            _invoiceHandler = new DataHandler<Invoice>(_context);
            _productInventoryHandler = new DataHandler<ProductInventory>(_context);
            _userHandler = new DataHandler<User>(_context);
            _bookOfAccountHandler = new SimpleMongoHandler<BookOfAccount, IGLMongoDBContext>(glMongoDbContext, MongoDBCollection.BOOKOFACCOUNT_COLLECTION_NAME.ToString());
            _journalHandler = new DataHandler<JournalEntry>(_context);
            _docRefHandler = new DataHandler<DocumentReference>(_context);
            _docSerialTicketHandler = new DataHandler<DocumentSerialTicket>(_context);
            _boaService = new BookAccountService<Invoice, MongoDocument>(null, null);

            _systemChartOfAccountHandler = new DataHandler<Data.SystemChartOfAccount>(_context);
            _bookOfAccountMongoHandler = new BookOfAccountMongoHandler(glMongoDbContext);
            _companyMigrationsHandler = new DataHandler<Data.Models.CompanyMigrations>(_context);
            _productHandler = new DataHandler<ProductList>(_context);
            _companyProductHandler = new DataHandler<CompanyProduct>(_context);
            _settingGlobalHandler = new SettingMongoDataHandler(mongoDBContext);
            // Re-read on each call, so a changed VATRate setting is picked up here; the same parse
            // rules as in the constructor apply.
            _vatRate = int.Parse(ConfigurationManager.GetAppSetting("VATRate").ToString());
            _helpers = new Helper();
            // Returning the same instance lets a caller chain InitContexts onto construction or
            // resolution in one expression.
            return this;
        }
    }


}
