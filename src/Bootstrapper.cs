/*
 * Sets up the Nancy host and its TinyIoC dependency container. Nancy reads InternalConfiguration
 * to load views from embedded resources, and calls ConfigureApplicationContainer once to set up
 * AutoMapper and the app-wide Redis and feature-toggle services. It calls
 * ConfigureRequestContainer for each request to fill a request-scoped container. Those request
 * registrations bind each business document type (quotations, invoices, receipts, purchases,
 * notes, expenses, withholding tax, fixed assets, bank transfers) to its data handler, serial
 * numbering, logic, payment, conversion, ledger-posting and rule services. They also add plain
 * data handlers for master data, payroll, the general ledger and migration. Each entry is looked
 * up by its exact type arguments, so WithholdingTax entries are keyed with TaxDocument where the
 * other documents use MongoDocument.
 */
using Dallanix.APIClient;
using Dallanix.Data;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Interfaces.GeneralLedger;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Logics.Documents;
using Dallanix.Logic.Models;
using Dallanix.Logic.Models.Grids;
using Dallanix.Logic.Services;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.TinyIoc;
using Nancy.ViewEngines;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Data.Handlers;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.MigrateProject.Logics;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Logics.Documents.BatchDocuments;
using Dallanix.Logic.Logics.Payments;
using Dallanix.Logic.Logics.Dashboard;
using Dallanix.Logic.Logics.Charts;
using Dallanix.Logic.GeneralLedger.Rules.OpenAPIRules;
using Dallanix.Data.Handlers.Mongo;
using Dallanix.Logic.Autokey;
using Dallanix.Logic.Services.Document;
using Dallanix.Logic.Services.Redis;
using Dallanix.Logic.Decorators;
using Dallanix.Logic.Services.Document.PayableDocumentService;
using Dallanix.Logic.GeneralLedger.Rules;
using DepreciationDetail = Dallanix.Data.Models.DepreciationDetail;

namespace Dallanix.Logic
{
    /// <summary>
    /// Overrides three hooks of DefaultNancyBootstrapper; anything not overridden keeps Nancy's
    /// default behaviour. Each container hook calls its base first, so Nancy's own registrations
    /// are in place before these are added.
    /// </summary>
    public class Bootstrapper : DefaultNancyBootstrapper
    {
        /// <summary>
        /// Replaces only the view location provider in Nancy's internal configuration.
        /// WithOverrides starts from the default configuration, so every other internal service
        /// stays as Nancy ships it.
        /// </summary>
        protected override NancyInternalConfiguration InternalConfiguration
        {
            get
            {
                return NancyInternalConfiguration.WithOverrides(nic =>
                {
                    // ResourceViewLocationProvider looks views up among embedded assembly
                    // resources instead of files on disk, so a view must be compiled into an
                    // assembly for the view engine to find it.
                    nic.ViewLocationProvider = typeof(ResourceViewLocationProvider);
                });
            }
        }

        /// <summary>
        /// Runs once when the application starts and fills the root container. Its registrations
        /// outlive any single request and can be resolved from every request container created
        /// beneath it.
        /// </summary>
        protected override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
            // The base call keeps Nancy's own application-level registrations, which the lines
            // below then add to.
            base.ConfigureApplicationContainer(container);
            // AutoMapper is configured in this once-only hook, so the mappings exist before the
            // first request and are not rebuilt on every request.
            AutoMapperConfig.Initialize();

            // No lifetime is given here, so this Redis service gets TinyIoC's default lifetime for
            // an interface-to-class registration. The feature toggle and Redis cluster below it
            // are explicitly made shared singletons with AsSingleton.
            container.Register<IRedisService, RedisService2>();

            //Feature Toggle
            container.Register<IFeatureToggle, FeatureToggle>().AsSingleton();

            //Redis Cluster
            container.Register<IRedisCluster, RedisCluster>().AsSingleton();
        }

        /// <summary>
        /// Nancy calls this for every request on a child of the application container. The
        /// registrations below are therefore rebuilt each request and can depend on per-request
        /// services such as the current profile. They can still resolve application-level services
        /// like the Redis cluster.
        /// </summary>
        protected override void ConfigureRequestContainer(TinyIoCContainer container, NancyContext context)
        {
            // Nancy's base registrations for the request container are applied first, and the
            // lines after it add to or replace them.
            base.ConfigureRequestContainer(container, context);
            // These three data handlers, and the IContactService and three serial services just
            // below, are registered again further down with the same implementations. TinyIoC
            // keeps the last registration for a given type, so an edit made only to these earlier
            // lines has no effect.
            container.Register<IDataHandler<Contact>, DataHandler<Contact>>();
            container.Register<IDataHandler<ProductInventory>, DataHandler<ProductInventory>>();
            container.Register<IDataHandler<CompanyProductStockOnHand>, DataHandler<CompanyProductStockOnHand>>();
            container.Register<IContactService, ContactService>();
            container.Register<IDocumentSerialService<Quotation>, DocumentSerialService<Quotation>>();
            container.Register<IDocumentSerialService<Invoice>, DocumentSerialService<Invoice>>();
            container.Register<IDocumentSerialService<CashInvoice>, DocumentSerialService<CashInvoice>>();
            container.Register<Dallanix.Data.Mongo.IMongoDocument, MongoDocument>();
            // Registers a ready-made handler instance rather than a type, because the handler
            // needs a collection name the container cannot supply. The instance is built while
            // this method runs, so the Mongo context is resolved from the container at that moment
            // and must already be resolvable. Each request builds a new handler bound to
            // "DocumentCollection", whether or not anything asks for it.
            container.Register<Dallanix.Data.Interfaces.MongoDocument.IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext>,
                Dallanix.Data.Handlers.MongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext>>(
                    new MongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext>(
                        (Core.Interface.IMongoDBContext)container.Resolve(typeof(Core.Interface.IMongoDBContext)), "DocumentCollection"));
            // Same instance pattern for tax documents on the same Mongo context, stored in
            // "TaxDocumentCollection". TaxDocument is the storage type paired with WithholdingTax
            // throughout the rest of this method.
            container.Register<IMongoDataHandler<TaxDocument, Core.Interface.IMongoDBContext>,
                Dallanix.Data.Handlers.MongoDataHandler<TaxDocument, Core.Interface.IMongoDBContext>>(
            new MongoDataHandler<TaxDocument, Core.Interface.IMongoDBContext>((Core.Interface.IMongoDBContext)container.Resolve(typeof(Core.Interface.IMongoDBContext)), "TaxDocumentCollection"));
            // Uses SimpleMongoHandler with IGLMongoDBContext rather than IMongoDBContext. Product
            // inventory records are therefore read and written through the general-ledger context,
            // not the document context used by the two handlers above.
            container.Register<IMongoDataHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext>,
                Data.Handlers.Mongo.SimpleMongoHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext>>(
            new Data.Handlers.Mongo.SimpleMongoHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext>((Core.Interface.IGLMongoDBContext)container.Resolve(typeof(Core.Interface.IGLMongoDBContext)), "ProductInventoryCollection"));

            // Book of account entries also go through the general-ledger context, in a collection
            // named "BookOfAccount". The IDataHandler<BookOfAccount> registered further down is a
            // separate entry for the same model type.
            container.Register<IMongoDataHandler<BookOfAccount, Core.Interface.IGLMongoDBContext>,
                Data.Handlers.Mongo.SimpleMongoHandler<BookOfAccount, Core.Interface.IGLMongoDBContext>>(
            new Data.Handlers.Mongo.SimpleMongoHandler<BookOfAccount, Core.Interface.IGLMongoDBContext>((Core.Interface.IGLMongoDBContext)container.Resolve(typeof(Core.Interface.IGLMongoDBContext)), "BookOfAccount"));

            // From here on, IDataHandler<T> is bound to the generic DataHandler<T> one closed type
            // at a time. A consumer asking for IDataHandler<X> is matched only against an X listed
            // in these lines.
            container.Register<IDataHandler<Company>, DataHandler<Company>>();

            container.Register<IDataHandler<ContactBankAccount>, DataHandler<ContactBankAccount>>();

            container.Register<IDataHandler<PackageList>, DataHandler<PackageList>>();

            container.Register<IDataHandler<CompanySubscription>, DataHandler<CompanySubscription>>();

            container.Register<IDataHandler<Coupon>, DataHandler<Coupon>>();

            container.Register<IDataHandler<User>, DataHandler<User>>();

            // Bank is registered again in the ledger section with the same handler, and that later
            // line is the one TinyIoC keeps.
            container.Register<IDataHandler<Bank>, DataHandler<Bank>>();

            container.Register<IDataHandler<BankAccount>, DataHandler<BankAccount>>();
            
            //register data handler for [tag]search
            container.Register<IDataHandler<CompanyTag>, DataHandler<CompanyTag>>();
            

            container.Register<IDataHandler<CompanyPreferences>, DataHandler<CompanyPreferences>>();
            container.Register<IDataHandler<UserPreferences>, DataHandler<UserPreferences>>();
            
            container.Register<IDataHandler<CompanyUser>, DataHandler<CompanyUser>>();

            // Quotation, Invoice and CashInvoice are sales documents that also get serial
            // numbering, a document data handler, a logic class and a document model further down.
            container.Register<IDataHandler<Quotation>, DataHandler<Quotation>>();
            container.Register<IDataHandler<Invoice>, DataHandler<Invoice>>();
            container.Register<IDataHandler<CashInvoice>, DataHandler<CashInvoice>>();
            // These repeat the three registrations at the start of the method; being later, these
            // are the ones in force.
            container.Register<IDataHandler<Contact>, DataHandler<Contact>>();
            container.Register<IDataHandler<ProductInventory>, DataHandler<ProductInventory>>();
            container.Register<IDataHandler<CompanyProductStockOnHand>, DataHandler<CompanyProductStockOnHand>>();
            container.Register<IDataHandler<ExpenseCategory>, DataHandler<ExpenseCategory>>();
            container.Register<IDataHandler<DocumentReference>, DataHandler<DocumentReference>>();
            container.Register<IDataHandler<CompanyProduct>, DataHandler<CompanyProduct>>();
            container.Register<IDataHandler<ProductList>, DataHandler<ProductList>>();
            container.Register<IDataHandler<CompanyExpenseCategory>, DataHandler<CompanyExpenseCategory>>();
            // Each document type from BillingNote down to WithholdingTax reappears in the serial,
            // document-data-handler and ledger-posting groups below.
            container.Register<IDataHandler<BillingNote>, DataHandler<BillingNote>>();
            container.Register<IDataHandler<ReceivableInvoice>, DataHandler<ReceivableInvoice>>();
            container.Register<IDataHandler<Purchase>, DataHandler<Purchase>>();
            container.Register<IDataHandler<Receipt>, DataHandler<Receipt>>();
            container.Register<IDataHandler<PurchaseOrder>, DataHandler<PurchaseOrder>>();
            container.Register<IDataHandler<CreditNote>, DataHandler<CreditNote>>();
            container.Register<IDataHandler<DebitNote>, DataHandler<DebitNote>>();
            container.Register<IDataHandler<WithholdingTax>, DataHandler<WithholdingTax>>();
            container.Register<IDataHandler<ExpenseList>, DataHandler<ExpenseList>>();
            container.Register<IDataHandler<ProductCategory>, DataHandler<ProductCategory>>();
            container.Register<IDataHandler<CompanyProductCategory>, DataHandler<CompanyProductCategory>>();
            container.Register<IDataHandler<ProductUnit>, DataHandler<ProductUnit>>();
            container.Register<IDataHandler<CompanyProductUnit>, DataHandler<CompanyProductUnit>>();
            container.Register<IDataHandler<CompanyContacts>, DataHandler<CompanyContacts>>();

            container.Register<IDataHandler<Gallery>, DataHandler<Gallery>>();
            container.Register<IDataHandler<Media>, DataHandler<Media>>();
            container.Register<IDataHandler<UserLogin>, DataHandler<UserLogin>>();
            container.Register<IDataHandler<Culture>, DataHandler<Culture>>();
            // SupplierInvoice has a data handler here and its own ISupplierInvoiceLogic below,
            // rather than the generic IDocumentLogic used by the other documents.
            container.Register<IDataHandler<SupplierInvoice>, DataHandler<SupplierInvoice>>();
            // View and report types are registered with the same DataHandler<T> as the writable
            // models; the container draws no distinction between them.
            container.Register<IDataHandler<PurchaseTaxDocumentView>, DataHandler<PurchaseTaxDocumentView>>();
            container.Register<IDataHandler<BatchTaxFiling>, DataHandler<BatchTaxFiling>>();
            container.Register<IDataHandler<SaleCashReportView>, DataHandler<SaleCashReportView>>();

            //Payroll
            container.Register<IDataHandler<PayrollDetail>, DataHandler<PayrollDetail>>();
            // The payroll types get data handlers only; no serial, logic or ledger service is
            // registered for them in this method.
            container.Register<IDataHandler<Payroll>, DataHandler<Payroll>>();
            container.Register<IDataHandler<Employee>, DataHandler<Employee>>();
            container.Register<IDataHandler<PayrollPreferences>, DataHandler<PayrollPreferences>>();

            // Serial numbering is bound per document type. The Quotation, Invoice and CashInvoice
            // lines repeat those near the top, and being later they are the ones that take effect.
            container.Register<IDocumentSerialService<Quotation>, DocumentSerialService<Quotation>>();
            container.Register<IDocumentSerialService<BillingNote>, DocumentSerialService<BillingNote>>();
            container.Register<IDocumentSerialService<ReceivableInvoice>, DocumentSerialService<ReceivableInvoice>>();
            container.Register<IDocumentSerialService<Invoice>, DocumentSerialService<Invoice>>();
            container.Register<IDocumentSerialService<CashInvoice>, DocumentSerialService<CashInvoice>>();
            container.Register<IDocumentSerialService<Purchase>, DocumentSerialService<Purchase>>();
            container.Register<IDocumentSerialService<Receipt>, DocumentSerialService<Receipt>>();
            container.Register<IDocumentSerialService<PurchaseOrder>, DocumentSerialService<PurchaseOrder>>();
            container.Register<IDocumentSerialService<CreditNote>, DocumentSerialService<CreditNote>>();
            container.Register<IDocumentSerialService<DebitNote>, DocumentSerialService<DebitNote>>();
            container.Register<IDocumentSerialService<ExpenseList>, DocumentSerialService<ExpenseList>>();
            container.Register<IDocumentSerialService<WithholdingTax>, DocumentSerialService<WithholdingTax>>();

            // Document data handlers cover the same twelve types as the serial services, plus
            // BatchTaxFiling, which has no serial service of its own here.
            container.Register<IDocumentDataHandler<Quotation>, DocumentDataHandler<Quotation>>();
            container.Register<IDocumentDataHandler<BillingNote>, DocumentDataHandler<BillingNote>>();
            container.Register<IDocumentDataHandler<ReceivableInvoice>, DocumentDataHandler<ReceivableInvoice>>();
            container.Register<IDocumentDataHandler<Invoice>, DocumentDataHandler<Invoice>>();
            container.Register<IDocumentDataHandler<CashInvoice>, DocumentDataHandler<CashInvoice>>();
            container.Register<IDocumentDataHandler<Receipt>, DocumentDataHandler<Receipt>>();
            container.Register<IDocumentDataHandler<PurchaseOrder>, DocumentDataHandler<PurchaseOrder>>();
            container.Register<IDocumentDataHandler<Purchase>, DocumentDataHandler<Purchase>>();
            container.Register<IDocumentDataHandler<CreditNote>, DocumentDataHandler<CreditNote>>();
            container.Register<IDocumentDataHandler<DebitNote>, DocumentDataHandler<DebitNote>>();
            container.Register<IDocumentDataHandler<ExpenseList>, DocumentDataHandler<ExpenseList>>();
            container.Register<IDocumentDataHandler<WithholdingTax>, DocumentDataHandler<WithholdingTax>>();
            container.Register<IDocumentDataHandler<BatchTaxFiling>, DocumentDataHandler<BatchTaxFiling>>();

            // Each document's logic is keyed by IDocumentLogic<IDocumentModel<T, MongoDocument>>,
            // so both the document type and its storage type are part of the lookup key.
            // WithholdingTax and ExpenseList logic are bound further down, the first with
            // TaxDocument.
            container.Register<IDocumentLogic<IDocumentModel<Quotation, MongoDocument>>, QuotationLogic>();
            container.Register<IDocumentLogic<IDocumentModel<BillingNote, MongoDocument>>, BillingNoteLogic>();
            container.Register<IDocumentLogic<IDocumentModel<ReceivableInvoice, MongoDocument>>, ReceivableInvoiceLogic>();
            container.Register<IDocumentLogic<IDocumentModel<Invoice, MongoDocument>>, InvoiceLogic>();
            container.Register<IDocumentLogic<IDocumentModel<CashInvoice, MongoDocument>>, CashInvoiceLogic>();
            container.Register<IDocumentLogic<IDocumentModel<Receipt, MongoDocument>>, ReceiptLogic>();
            container.Register<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>, PurchaseLogic>();
            container.Register<IDocumentLogic<IDocumentModel<PurchaseOrder, MongoDocument>>, PurchaseOrderLogic>();
            container.Register<IDocumentLogic<IDocumentModel<CreditNote, MongoDocument>>, CreditNoteLogic>();
            container.Register<IDocumentLogic<IDocumentModel<DebitNote, MongoDocument>>, DebitNoteLogic>();
            container.Register<ISupplierInvoiceLogic, SupplierInvoiceLogic>();

            // Document models are bound per pair of document type and storage type. WithholdingTax
            // is the only one paired with TaxDocument, matching the tax collection handler
            // registered above.
            container.Register<IDocumentModel<Quotation, MongoDocument>, DocumentModel<Quotation, MongoDocument>>();
            container.Register<IDocumentModel<BillingNote, MongoDocument>, DocumentModel<BillingNote, MongoDocument>>();
            container.Register<IDocumentModel<ReceivableInvoice, MongoDocument>, DocumentModel<ReceivableInvoice, MongoDocument>>();
            container.Register<IDocumentModel<Invoice, MongoDocument>, DocumentModel<Invoice, MongoDocument>>();
            container.Register<IDocumentModel<CashInvoice, MongoDocument>, DocumentModel<CashInvoice, MongoDocument>>();
            container.Register<IDocumentModel<Receipt, MongoDocument>, DocumentModel<Receipt, MongoDocument>>();
            container.Register<IDocumentModel<PurchaseOrder, MongoDocument>, DocumentModel<PurchaseOrder, MongoDocument>>();
            container.Register<IDocumentModel<Purchase, MongoDocument>, DocumentModel<Purchase, MongoDocument>>();
            container.Register<IDocumentModel<CreditNote, MongoDocument>, DocumentModel<CreditNote, MongoDocument>>();
            container.Register<IDocumentModel<DebitNote, MongoDocument>, DocumentModel<DebitNote, MongoDocument>>();
            container.Register<IDocumentModel<WithholdingTax, TaxDocument>, DocumentModel<WithholdingTax, TaxDocument>>();
            container.Register<Adapters.IInventoryAdapter, Adapters.InventoryAdapter>();
            container.Register<IInventoryService, InventoryService>();
            container.Register<IStockOnHandService, StockOnHandService>();
            container.Register<IFileManagementService, FileManagementService>();
            // CompanyService is registered under its own class here and under ICompanyService
            // below. These are two independent entries, so code asking for the class and code
            // asking for the interface are served by separate registrations.
            container.Register<CompanyService, CompanyService>();
            container.Register<IMyCompanyLogic, MyCompanyLogic>();
            container.Register<IMyCompanyMemberLogic, MyCompanyMemberLogic>();
            container.Register<IMyCompanySubscriptionLogic, MyCompanySubscriptionLogic>();
            // Withholding tax logic is keyed with TaxDocument as its storage type, so a lookup
            // using MongoDocument would not find it.
            container.Register<IDocumentLogic<IDocumentModel<WithholdingTax, TaxDocument>>, WithholdingTaxLogic>();
            // ExpenseLogic is reached two ways: directly as IExpenseLogic, and through the next
            // line as the document logic for ExpenseList.
            container.Register<IExpenseLogic, ExpenseLogic>();
            // A factory delegate makes the ExpenseList document logic whatever object the
            // IExpenseLogic registration returns, cast with as. If that object did not implement
            // the document-logic interface, the delegate would yield null instead of throwing.
            // Changing the IExpenseLogic registration therefore changes this one too.
            container.Register<IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>>((c, p) => c.Resolve<IExpenseLogic>() as IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>);

            // Contacts can be read through both the full DataHandler and the SimpleDataHandler,
            // for the Contact model and for its view type.
            container.Register<IDataHandler<ContactView>, DataHandler<ContactView>>();
            container.Register<ISimpleDataHandler<Contact>, SimpleDataHandler<Contact>>();
            container.Register<ISimpleDataHandler<ContactView>, SimpleDataHandler<ContactView>>();
            container.Register<ISimpleListResult<ContactResult>, SimpleListResult<ContactResult>>();

            container.Register<ISimpleDataHandler<ProductList>, SimpleDataHandler<ProductList>>();
            container.Register<ISimpleDataHandler<ProductListView>, SimpleDataHandler<ProductListView>>();
            container.Register<ISimpleDataHandler<ProductCategory>, SimpleDataHandler<ProductCategory>>();
            container.Register<ISimpleDataHandler<ProductUnit>, SimpleDataHandler<ProductUnit>>();
            container.Register<ISimpleDataHandler<ChartOfAccount>, SimpleDataHandler<ChartOfAccount>>();
            // ExpenseCategoryService is bound under ICategoryService<ExpenseCategory> here and
            // under IExpenseCategoryService two lines down. These are separate entries for the
            // same class.
            container.Register<ICategoryService<ExpenseCategory>, ExpenseCategoryService>();
            
            container.Register<IExpenseCategoryService, ExpenseCategoryService>();
            
            // Product categories and units each use their own category service through the same
            // generic ICategoryService<T> interface.
            container.Register<ICategoryService<ProductCategory>, ProductCategoryService>();
            container.Register<ICategoryService<ProductUnit>, ProductUnitService>();
            container.Register<ICompanyService, CompanyService>();
            // This repeats the IContactService line near the top; this later one is the one kept.
            container.Register<IContactService, ContactService>();
            // The Revenue Department lookup keeps its answers per signed-in user, so it is made from the
            // request's profile.
            container.Register<APIHandlers.RdWebServiceHandler>((c, p) => new APIHandlers.RdWebServiceHandler(c.Resolve<ICurrentProfile>().Company, c.Resolve<ICurrentProfile>().User, c.Resolve<Core.Interface.IMongoDBContext>()));
            container.Register<IProductService, ProductService>();
            // Payment handling is bound per document type to a dedicated class rather than a
            // generic one. IPayableDocumentService<T> is registered here for these six document
            // types only.
            container.Register<IPayableDocumentService<Invoice>, PayableInvoiceService>();
            container.Register<IPayableDocumentService<CashInvoice>, PayableCashInvoiceService>();
            container.Register<IPayableDocumentService<Receipt>, PayableReceiptService>();
            container.Register<IPayableDocumentService<Purchase>, PayablePurchaseService>();
            container.Register<IPayableDocumentService<ExpenseList>, PayableExpenseService>();
            container.Register<IPayableDocumentService<CreditNote>, PayableCreditNoteService>();

            // Batch services combine a document type with a second type, and both registered pairs
            // take Invoice as the second type.
            container.Register<IBatchDocumentService<BillingNote, Invoice>, BatchDocumentService<BillingNote, Invoice>>();
            container.Register<IBatchDocumentService<Receipt, Invoice>, BatchDocumentService<Receipt, Invoice>>();

            // Conversion services take two document types and then their two storage types in the
            // same order. Each storage type must therefore sit in the position matching its
            // document. WithholdingTax comes first with TaxDocument third on the next line, and
            // comes second with TaxDocument fourth in the PurchaseOrder and Purchase entries.
            container.Register<IUpgradeDocumentService<ExpenseList, PurchaseOrder, MongoDocument, MongoDocument>, UpgradeDocumentService<ExpenseList, PurchaseOrder, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<WithholdingTax, ExpenseList, TaxDocument, MongoDocument>, UpgradeDocumentService<WithholdingTax, ExpenseList, TaxDocument, MongoDocument>>();

            // Each conversion is its own closed type, so the order of the two document types
            // matters. For example, Invoice with Quotation is registered below, but Quotation with
            // Invoice is not.
            container.Register<IUpgradeDocumentService<Invoice, ReceivableInvoice, MongoDocument, MongoDocument>, UpgradeDocumentService<Invoice, ReceivableInvoice, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<ReceivableInvoice, Quotation, MongoDocument, MongoDocument>, UpgradeDocumentService<ReceivableInvoice, Quotation, MongoDocument, MongoDocument>>();

            container.Register<IUpgradeDocumentService<BillingNote, Quotation, MongoDocument, MongoDocument>, UpgradeDocumentService<BillingNote, Quotation, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<BillingNote, Invoice, MongoDocument, MongoDocument>, UpgradeDocumentService<BillingNote, Invoice, MongoDocument, MongoDocument>>();

            container.Register<IUpgradeDocumentService<Invoice, Quotation, MongoDocument, MongoDocument>, UpgradeDocumentService<Invoice, Quotation, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<Invoice, BillingNote, MongoDocument, MongoDocument>, UpgradeDocumentService<Invoice, BillingNote, MongoDocument, MongoDocument>>();
            

            container.Register<IUpgradeDocumentService<CashInvoice, Quotation, MongoDocument, MongoDocument>, UpgradeDocumentService<CashInvoice, Quotation, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<CashInvoice, BillingNote, MongoDocument, MongoDocument>, UpgradeDocumentService<CashInvoice, BillingNote, MongoDocument, MongoDocument>>();

            container.Register<IUpgradeDocumentService<Receipt, Invoice, MongoDocument, MongoDocument>, UpgradeDocumentService<Receipt, Invoice, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<Receipt, BillingNote, MongoDocument, MongoDocument>, UpgradeDocumentService<Receipt, BillingNote, MongoDocument, MongoDocument>>();

            container.Register<IUpgradeDocumentService<PurchaseOrder, Quotation, MongoDocument, MongoDocument>, UpgradeDocumentService<PurchaseOrder, Quotation, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<PurchaseOrder, WithholdingTax, MongoDocument, TaxDocument>, UpgradeDocumentService<PurchaseOrder, WithholdingTax, MongoDocument, TaxDocument>>();

            container.Register<IUpgradeDocumentService<Purchase, PurchaseOrder, MongoDocument, MongoDocument>, UpgradeDocumentService<Purchase, PurchaseOrder, MongoDocument, MongoDocument>>();
            container.Register<IUpgradeDocumentService<Purchase, WithholdingTax, MongoDocument, TaxDocument>, UpgradeDocumentService<Purchase, WithholdingTax, MongoDocument, TaxDocument>>();

            container.Register<IUpgradeDocumentService<CreditNote, Invoice, MongoDocument, MongoDocument>, UpgradeDocumentService<CreditNote, Invoice, MongoDocument, MongoDocument>>();

            container.Register<IUpgradeDocumentService<DebitNote, Invoice, MongoDocument, MongoDocument>, UpgradeDocumentService<DebitNote, Invoice, MongoDocument, MongoDocument>>();

            container.Register<IDocumentReferenceCacheService, DocumentReferenceCacheService>();
            container.Register<IDocumentReferenceService, DocumentReferenceService>();
            // DataService is registered as its own concrete class, so consumers take it by class
            // rather than through an interface.
            container.Register<DataService, DataService>();

            //GL
            container.Register<IBookOfAccountService<Invoice, MongoDocument>, BookAccountService<Invoice, MongoDocument>>();
            // This group binds ledger posting per document type through BookAccountService<T,
            // Storage>, with WithholdingTax again paired with TaxDocument. Every type here except
            // BatchTaxFiling also has a rules compiler below; BatchTaxFiling has an external rule
            // instead.
            container.Register<IBookOfAccountService<CashInvoice, MongoDocument>, BookAccountService<CashInvoice, MongoDocument>>();
            container.Register<IBookOfAccountService<ReceivableInvoice, MongoDocument>, BookAccountService<ReceivableInvoice, MongoDocument>>();
            container.Register<IBookOfAccountService<Receipt, MongoDocument>, BookAccountService<Receipt, MongoDocument>>();
            container.Register<IBookOfAccountService<ExpenseList, MongoDocument>, BookAccountService<ExpenseList, MongoDocument>>();
            container.Register<IBookOfAccountService<WithholdingTax, TaxDocument>, BookAccountService<WithholdingTax, TaxDocument>>();
            container.Register<IBookOfAccountService<Purchase, MongoDocument>, BookAccountService<Purchase, MongoDocument>>();
            container.Register<IBookOfAccountService<DebitNote, MongoDocument>, BookAccountService<DebitNote, MongoDocument>>();
            container.Register<IBookOfAccountService<CreditNote, MongoDocument>, BookAccountService<CreditNote, MongoDocument>>();
            container.Register<IBookOfAccountService<PurchaseOrder, MongoDocument>, BookAccountService<PurchaseOrder, MongoDocument>>();
            container.Register<IBookOfAccountService<BillingNote, MongoDocument>, BookAccountService<BillingNote, MongoDocument>>();
            container.Register<IBookOfAccountService<Quotation, MongoDocument>, BookAccountService<Quotation, MongoDocument>>();
            container.Register<IBookOfAccountService<BatchTaxFiling, MongoDocument>, BookAccountService<BatchTaxFiling, MongoDocument>>();

            // Rule compilers are separate classes per document type, and their class names do not
            // always follow the document name. Invoice uses TaxInvoiceRulesComplierService, and
            // the PurchaseOrder and Quotation entries use classes with a Temp prefix.
            container.Register<IRulesComplierService<ReceivableInvoice, MongoDocument>, ReceivableInvoiceRulesComplierService>();
            container.Register<IRulesComplierService<Invoice, MongoDocument>, TaxInvoiceRulesComplierService>();
            container.Register<IRulesComplierService<CashInvoice, MongoDocument>, CashInvoiceRulesComplierService>();
            container.Register<IRulesComplierService<Receipt, MongoDocument>, ReceiptRulesComplierService>();
            container.Register<IRulesComplierService<ExpenseList, MongoDocument>, ExpenseRulesComplierService>();
            container.Register<IRulesComplierService<Purchase, MongoDocument>, PurchaseRulesComplierService>();
            container.Register<IRulesComplierService<DebitNote, MongoDocument>, DebitNoteRulesComplierService>();
            container.Register<IRulesComplierService<CreditNote, MongoDocument>, CreditNoteRulesComplierService>();
            container.Register<IRulesComplierService<WithholdingTax, TaxDocument>, WithholdingTaxRulesComplierService>();
            container.Register<IRulesComplierService<PurchaseOrder, MongoDocument>, TempPurchaseOrderRulesComplierService>();
            container.Register<IRulesComplierService<BillingNote, MongoDocument>, BillingNoteRulesComplierService>();
            container.Register<IRulesComplierService<Quotation, MongoDocument>, TempQuotationRulesComplierService>();

            // External rules use a different interface from the rules compilers. Purchase and
            // ExpenseList have both kinds, and BatchTaxFiling has only the external one.
            container.Register<IExternalRuleComplierService<Purchase, MongoDocument>, PurchaseSupplierInvoiceRule>();
            container.Register<IExternalRuleComplierService<ExpenseList, MongoDocument>, ExpenseSupplierInvoiceRule>();
            container.Register<IExternalRuleComplierService<BatchTaxFiling, MongoDocument>, BatchTaxFilingHistoryRule>();

            // The two reset rules are bound through their own non-generic interfaces, not the
            // generic rule interfaces above.
            container.Register<IExpenseSupplierInvoiceResetNoRefundRule, ExpenseSupplierInvoiceResetNoRefundRule>();
            container.Register<IPurchaseSupplierInvoiceResetNoRefundRule, PurchaseSupplierInvoiceResetNoRefundRule>();

            container.Register<IDataHandler<CompanyUserPermission>, DataHandler<CompanyUserPermission>>();

            // Only the CashInvoice and Purchase forms are registered, each under the exact closed
            // type OpenAPIRulesComplierService<T, MongoDocument>. A consumer must request that
            // exact type to receive these implementations.
            container.Register<OpenAPIRulesComplierService<CashInvoice, MongoDocument>, CashInvoiceOpenAPIRulesComplierService>();
            container.Register<OpenAPIRulesComplierService<Purchase, MongoDocument>, PurchaseOpenAPIRuleComplierService>();


            //GL
            container.Register<BankAccountLogic, BankAccountLogic>();
            // JournalEntryLogic is registered both as its class and as IJournalLogic. These are
            // separate entries, so the class and the interface do not share a registration.
            container.Register<JournalEntryLogic, JournalEntryLogic>();
            container.Register<IJournalLogic, JournalEntryLogic>();
            // Ledger logic classes without an interface are registered as themselves so they can
            // be injected by class.
            container.Register<ChartOfAccountLogic, ChartOfAccountLogic>();
            container.Register<BookOfAccountLogic, BookOfAccountLogic>();
            container.Register<ConversionBalanceLogic, ConversionBalanceLogic>();
            // FiscalYearLogic and PeriodSettingLogic are bound again further down, to
            // IFiscalYearLogic and IPeriodSettingLogic.
            container.Register<FiscalYearLogic, FiscalYearLogic>();
            container.Register<PeriodSettingLogic, PeriodSettingLogic>();
            container.Register<TrialBalanceLogic, TrialBalanceLogic>();

            //Light GL
            container.Register<IDataHandler<ChartOfAccount>, DataHandler<ChartOfAccount>>();

            // Ledger data is bound in two ways: a generic DataHandler<T> per model here, and
            // specialised handlers through their own interfaces just below.
            container.Register<IDataHandler<JournalEntry>, DataHandler<JournalEntry>>();
            container.Register<IDataHandler<BookOfAccount>, DataHandler<BookOfAccount>>();
            container.Register<IDataHandler<FiscalYear>, DataHandler<FiscalYear>>();
            container.Register<IDataHandler<PeriodSetting>, DataHandler<PeriodSetting>>();
            container.Register<Dallanix.Data.Interfaces.ITransactionDataHandler, Dallanix.Data.Handlers.TransactionDataHandler>();
            container.Register<Dallanix.Data.Interfaces.IBookOfAccountDataHandler, Dallanix.Data.Handlers.BookOfAccountDataHandler>();
            container.Register<Dallanix.Data.Interfaces.IJournalEntryDataHandler, Dallanix.Data.Handlers.JournalEntryDataHandler>();
            // The chart-of-account handler line is repeated. The second, identical registration
            // replaces the first with no change in behaviour.
            container.Register<Dallanix.Data.Interfaces.IChartOfAccountDataHandler, Dallanix.Data.Handlers.ChartOfAccountDataHandler>();
            container.Register<Dallanix.Data.Interfaces.IChartOfAccountDataHandler, Dallanix.Data.Handlers.ChartOfAccountDataHandler>();
            // TrialBalanceDataHandler has no interface here and is registered as its own class.
            container.Register<Dallanix.Data.Handlers.TrialBalanceDataHandler, Dallanix.Data.Handlers.TrialBalanceDataHandler>();
            container.Register<BankLogic, BankLogic>();
            container.Register<UserLogic, UserLogic>();
            container.Register<ISimpleDataHandler<JournalEntry>, SimpleDataHandler<JournalEntry>>();
            container.Register<IJournalResult, JournalResult>();

            // This is the last registration for Bank, and so the one in force.
            container.Register<IDataHandler<Bank>, DataHandler<Bank>>();

            // BookOfAccountMongoHandler is available both by interface and by class, through two
            // independent entries.
            container.Register<IBookOfAccountMongoHandler, BookOfAccountMongoHandler>();

            container.Register<BookOfAccountMongoHandler, BookOfAccountMongoHandler>();

            container.Register<IDataHandler<DocumentSerialTicket>, DataHandler<DocumentSerialTicket>>();

            //[GL] System Chart Of Account
            container.Register<IDataHandler<SystemChartOfAccount>, DataHandler<SystemChartOfAccount>>();

            //[GL] Chart
            container.Register<IChartLogic, ChartLogic>();

            //[Core] Dashboard
            container.Register<IOutstandingDocumentLogic, OutstandingDocumentLogic>();

            container.Register<IProductInventoryLogic, ProductInventoryLogic>();

            //For Migrate
            container.Register<Dallanix.Data.IDataHandler<CompanyMigrations>, Dallanix.Data.Handlers.DataHandler<CompanyMigrations>>();
            // The migration registrations spell out the Dallanix.Data namespace in full, and bind
            // the partial-payment models alongside the company migration model.
            container.Register<Dallanix.Data.IDataHandler<QuotationBillingNotePartialPayment>, Dallanix.Data.Handlers.DataHandler<QuotationBillingNotePartialPayment>>();
            container.Register<Dallanix.Data.IDataHandler<QuotationInvoicePartialPayment>, Dallanix.Data.Handlers.DataHandler<QuotationInvoicePartialPayment>>();
            // The migration logics are concrete classes, resolved by class.
            container.Register<MigrateCoreLogic, MigrateCoreLogic>();
            container.Register<MigrateAccountingLogic, MigrateAccountingLogic>();
            container.Register<MigrateBusinessDocumentLogic, MigrateBusinessDocumentLogic>();
            container.Register<MigrateStockCardLogic, MigrateStockCardLogic>();

            container.Register<IDocumentAttachmentService, DocumentAttachmentService>();
            container.Register<ICumulativeBLCAndRECReferenceService, CumulativeBLCAndRECReferenceService>();

            //Fixed Asset
            container.Register<IDataHandler<FixedAsset>, DataHandler<FixedAsset>>();
            // Fixed assets and depreciation get the same kind of service set as documents. They
            // have data handlers here, then a rule compiler, ledger posting and a document data
            // handler below, all with MongoDocument storage.
            container.Register<IDataHandler<Depreciation>, DataHandler<Depreciation>>();
            // DepreciationDetail resolves through the using alias at the top of the file to
            // Dallanix.Data.Models.DepreciationDetail.
            container.Register<IDataHandler<DepreciationDetail>, DataHandler<DepreciationDetail>>();
            container.Register<IDataHandler<DepreciationDetailHistory>, DataHandler<DepreciationDetailHistory>>();

            container.Register<IFixedAssetLogic, FixedAssetLogic>();
            container.Register<IFixedAssetHandleExpenseService, FixedAssetHandleExpenseService>();
            // The depreciation calculator is registered twice with the same class, and the second
            // line replaces the first with the same result.
            container.Register<IDepreciationCalculatorService, DepreciationCalculatorService>();
            container.Register<IDepreciationCalculatorService, DepreciationCalculatorService>();
            container.Register<IRulesComplierService<Depreciation, MongoDocument>, DepreciationRulesComplierService>();
            container.Register<IRulesComplierService<FixedAsset, MongoDocument>, FixedAssetRuleRulesComplierService>();
            container.Register<IBookOfAccountService<Depreciation, MongoDocument>, BookAccountService<Depreciation, MongoDocument>>();
            container.Register<IBookOfAccountService<FixedAsset, MongoDocument>, BookAccountService<FixedAsset, MongoDocument>>();
            container.Register<IDocumentDataHandler<Depreciation>, DocumentDataHandler<Depreciation>>();
            container.Register<IDocumentDataHandler<FixedAsset>, DocumentDataHandler<FixedAsset>>();
            container.Register<IDepreciationLogic, DepreciationLogic>();

            // Autokey
            container.Register<IHistoryLogic, HistoryLogic>();
            container.Register<IHistoryGalleryLogic, HistoryGalleryLogic>();

            container.Register<ISimpleDataHandler<AutoKeyHistory>, SimpleDataHandler<AutoKeyHistory>>();
            container.Register<ISimpleDataHandler<AutoKeyHistoryGallery>, SimpleDataHandler<AutoKeyHistoryGallery>>();

            //General Ledger 2019
            container.Register<IFiscalYearLogic, FiscalYearLogic>();
            // These bind the same fiscal-year and period-setting classes already registered by
            // class in the ledger section, now under their interfaces.
            container.Register<IPeriodSettingLogic, PeriodSettingLogic>();

            #region BankingChannels
            // Each banking-channel model gets a generic data handler. The Redis services that
            // follow are registered per request, unlike IRedisCluster, which the application
            // container holds as a singleton.
            container.Register<IDataHandler<PettyCash>, DataHandler<PettyCash>>();
            container.Register<IDataHandler<Cheque>, DataHandler<Cheque>>();
            container.Register<IDataHandler<CreditCard>, DataHandler<CreditCard>>();
            container.Register<IDataHandler<OtherChannels>, DataHandler<OtherChannels>>();
            container.Register<IRedisBankingChannelsService, RedisBankingChannelsService>();
            container.Register<IRedisExpenseCategoriesService, RedisExpenseCategoriesService>();
            container.Register<IRedisProductService, RedisProductService>();
            container.Register<IRedisDashboardsService, RedisDashboardsService>();
            container.Register<IRedisChartOfAccountProductService, RedisChartOfAccountProductService>();
            // This is the last entry in the banking-channel region. Bank transfers follow with the
            // same data-handler, rule-compiler, ledger-posting and document-handler set used for
            // fixed assets, and then their own service.
            container.Register<IRedisBankService, RedisBankService>();
            #endregion

            //Bank Transfer
            container.Register<IDataHandler<BankTransfer>, DataHandler<BankTransfer>>();

            //Rules + Bank Transfer
            container.Register<IRulesComplierService<BankTransfer, MongoDocument>, BankTransferRuleRulesComplierService>();

            //Book Account + Bank Transfer
            container.Register<IBookOfAccountService<BankTransfer, MongoDocument>, BookAccountService<BankTransfer, MongoDocument>>();

            //Document + Bank Transfer
            container.Register<IDocumentDataHandler<BankTransfer>, DocumentDataHandler<BankTransfer>>();

            //[Logic] Bank Transfer Logic
            container.Register<IBankTransferService, BankTransferService>();

        }
    }
}
