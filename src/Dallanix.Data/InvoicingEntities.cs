/*
 * Configures the Entity Framework context over SQLite. One constructor creates and owns its
 * connection; the other borrows the request's shared connection from NancyContext.Items, so all
 * contexts of a request use one connection. OnModelCreating drops members Code First should not
 * map (explicit interface members, reference lists, derived result classes, listed navigations),
 * then sets keys that convention would not find and wires the relationships.
 * SubclassesOutsideModel reads the DbSet properties at the end of the class to know which types
 * are entities, so a new entity needs its DbSet here.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Data
{
    /// <summary>
    /// The SQL database. The connection string is the app setting "InvoicingEntities"; tables
    /// are named after the entity classes.
    /// </summary>
    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public partial class InvoicingEntities : DbContext
    {
        /// <summary>
        /// Passes true as the ownership flag, so this context disposes the connection it creates;
        /// each context built this way uses its own connection, apart from any request's shared
        /// one.
        /// </summary>
        public InvoicingEntities()
            : base(new SQLiteConnection(Core.Util.ConfigurationManager.GetAppSetting("InvoicingEntities")), true)
        {
            // The logic tells documents apart by their exact type (GetType() == typeof(Quotation)) and
            // loads navigations explicitly, so entities are plain objects, not lazy-loading proxies.
            Configuration.ProxyCreationEnabled = false;
        }

        /// <summary>
        /// The contexts of one request share its connection, so a transaction taken on one data
        /// handler's context also holds what the other handlers write (BatchTaxFilingLogic links
        /// its documents so); on SQLite a second connection's write would wait on that transaction.
        /// </summary>
        public InvoicingEntities(Nancy.NancyContext request)
            : base(RequestConnection(request), false)
        {
            // The false passed to the base above leaves the shared connection open when this
            // context is disposed, so other contexts of the same request can keep using it.
            Configuration.ProxyCreationEnabled = false;
        }

        /// <summary>
        /// Stores the connection in request.Items under the context's full type name. The first
        /// call in a request creates it, and every later call in that request returns the same
        /// object.
        /// </summary>
        private static SQLiteConnection RequestConnection(Nancy.NancyContext request)
        {
            object connection;
            if (!request.Items.TryGetValue(typeof(InvoicingEntities).FullName, out connection))
            {
                connection = new SQLiteConnection(Core.Util.ConfigurationManager.GetAppSetting("InvoicingEntities"));
                request.Items[typeof(InvoicingEntities).FullName] = connection;
            }
            // A value of another type stored under that key makes this cast throw
            // InvalidCastException.
            return (SQLiteConnection)connection;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Tables then take the class name as is; for example, Invoice maps to table Invoice,
            // not Invoices.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Otherwise Code First would map such classes into their entity's table with a
            // Discriminator column, its table-per-hierarchy default.
            modelBuilder.Ignore(SubclassesOutsideModel());
            modelBuilder.Types().Configure(c =>
            {
                // NonPublic is included because explicit interface implementations are private
                // properties whose names carry the interface, such as Namespace.IInterface.Member.
                // The dot test drops them along with the listed reference members.
                foreach (var property in c.ClrType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (property.Name.Contains(".") || UnmappedDocumentMembers.Contains(property.Name))
                    {
                        c.Ignore(property);
                    }
                }
            });

            // AuditLog rows are identified by Guid rather than an Id column.
            modelBuilder.Entity<AuditLog>().HasKey(a => a.Guid);
            // These members of AuditLog, BankTransfer, BatchTaxFiling and JournalEntry are left
            // out of the model, so EF neither stores nor loads them.
            modelBuilder.Entity<AuditLog>().Ignore(a => a.SourceDocument);
            modelBuilder.Entity<BankTransfer>().Ignore(b => b.FromBankingChannel);
            modelBuilder.Entity<BankTransfer>().Ignore(b => b.ToBankingChannel);
            modelBuilder.Entity<BatchTaxFiling>().Ignore(b => b.Items);
            modelBuilder.Entity<BatchTaxFiling>().Ignore(b => b.DocItems);
            modelBuilder.Entity<JournalEntry>().Ignore(j => j.BookOfAccounts);

            // The banking channel of an account is found from the channel's ChartOfAccountId.
            modelBuilder.Entity<ChartOfAccount>().Ignore(c => c.BankAccount);
            // Like BankAccount, the petty cash, cheque, credit card and other-channel members of
            // an account stay unmapped, so EF builds no relation from them.
            modelBuilder.Entity<ChartOfAccount>().Ignore(c => c.PettyCash);
            modelBuilder.Entity<ChartOfAccount>().Ignore(c => c.Cheque);
            modelBuilder.Entity<ChartOfAccount>().Ignore(c => c.CreditCard);
            modelBuilder.Entity<ChartOfAccount>().Ignore(c => c.OtherChannels);

            // These views are keyed by Id and document type together, so rows of different
            // document types that share an Id stay separate entities instead of being merged by
            // key.
            modelBuilder.Entity<PurchaseTaxDocumentView>().HasKey(v => new { v.Id, v.DocumentTypes });
            modelBuilder.Entity<SaleCashReportView>().HasKey(v => new { v.Id, v.DocumentTypes });
            // Preferences, period setting and fiscal year each use the company id as their whole
            // key with generation off. A company therefore has at most one row of each, and the
            // key must be set to the company's id before insert.
            modelBuilder.Entity<CompanyPreferences>().HasKey(c => c.CompanyId);
            modelBuilder.Entity<CompanyPreferences>().Property(c => c.CompanyId).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<PayrollPreferences>().HasKey(c => c.CompanyId);
            modelBuilder.Entity<PayrollPreferences>().Property(c => c.CompanyId).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<PeriodSetting>().HasKey(c => c.CompanyId);
            modelBuilder.Entity<PeriodSetting>().Property(c => c.CompanyId).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<FiscalYear>().HasKey(c => c.CompanyId);
            modelBuilder.Entity<FiscalYear>().Property(c => c.CompanyId).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            // Likewise there is at most one preferences row and one login row per user, each keyed
            // by the user id.
            modelBuilder.Entity<UserPreferences>().HasKey(u => u.UserId);
            modelBuilder.Entity<UserPreferences>().Property(u => u.UserId).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<UserLogin>().HasKey(u => u.UserId);
            modelBuilder.Entity<UserLogin>().Property(u => u.UserId).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            // Uses the chart-of-account id as its key, which the one-to-one relation set below
            // shares.
            modelBuilder.Entity<SystemChartOfAccount>().HasKey(s => s.ChartOfAccountId);
            // Link tables keyed by both ids: a company holds a given user, contact, category,
            // product or unit at most once, and stock on hand is one row per company and product.
            modelBuilder.Entity<CompanyUser>().HasKey(c => new { c.CompanyId, c.UserId });
            modelBuilder.Entity<CompanyContacts>().HasKey(c => new { c.CompanyId, c.ContactId });
            modelBuilder.Entity<CompanyExpenseCategory>().HasKey(c => new { c.CompanyId, c.ExpenseCategoryId });
            modelBuilder.Entity<CompanyProduct>().HasKey(c => new { c.CompanyId, c.ProductId });
            modelBuilder.Entity<CompanyProductCategory>().HasKey(c => new { c.CompanyId, c.ProductCategoryId });
            modelBuilder.Entity<CompanyProductStockOnHand>().HasKey(c => new { c.CompanyId, c.ProductId });
            modelBuilder.Entity<CompanyProductUnit>().HasKey(c => new { c.CompanyId, c.ProductUnitId });

            // One-to-zero-or-one on the shared key: a company may have no preferences row, but a
            // preferences row requires its company. The same holds for payroll preferences and for
            // user preferences.
            modelBuilder.Entity<Company>().HasOptional(c => c.CompanyPreferences).WithRequired();
            modelBuilder.Entity<Company>().HasOptional(c => c.PayrollPreferences).WithRequired();
            modelBuilder.Entity<User>().HasOptional(u => u.UserPreferences).WithRequired();
            // Both navigation properties are named, so EF treats them as the two ends of one
            // relation on ChartOfAccountId.
            modelBuilder.Entity<ChartOfAccount>().HasOptional(c => c.SystemChartOfAccount).WithRequired(s => s.ChartOfAccount);
            // WithMany() has no argument, so a package keeps no list of its subscriptions, while
            // each subscription must reference a package through PackageId.
            modelBuilder.Entity<CompanySubscription>().HasRequired(c => c.PackageList).WithMany().HasForeignKey(c => c.PackageId);
            modelBuilder.Entity<PettyCash>().HasRequired(p => p.CashHolder).WithMany().HasForeignKey(p => p.CashHolderId);
            // Optional links, so a product may have no category, main unit or sub unit; each uses
            // its own foreign key.
            modelBuilder.Entity<ProductList>().HasOptional(p => p.ProductCategory).WithMany().HasForeignKey(p => p.CategoryId);
            modelBuilder.Entity<ProductList>().HasOptional(p => p.ProductMainUnit).WithMany().HasForeignKey(p => p.MainUnitId);
            modelBuilder.Entity<ProductList>().HasOptional(p => p.ProductSubUnit).WithMany().HasForeignKey(p => p.SubUnitId);
            // Each CompanyProduct requires its product through ProductId, which is also part of
            // that table's composite key.
            modelBuilder.Entity<ProductList>().HasMany(p => p.CompanyProduct).WithRequired().HasForeignKey(c => c.ProductId);
            // A contact's bank account names its contact in CompanyId (ContactService).
            modelBuilder.Entity<Contact>().HasMany(c => c.ContactBankAccount).WithRequired().HasForeignKey(a => a.CompanyId);
            // An inventory row requires its product through ProductId.
            modelBuilder.Entity<ProductInventory>().HasRequired(p => p.ProductList).WithMany().HasForeignKey(p => p.ProductId);
            // A fixed asset can reference two separate gallery rows, one through GalleryId and one
            // through AssetImageGalleryId.
            modelBuilder.Entity<FixedAsset>().HasOptional(f => f.Gallery).WithMany().HasForeignKey(f => f.GalleryId);
            modelBuilder.Entity<FixedAsset>().HasOptional(f => f.AssetImageGallery).WithMany().HasForeignKey(f => f.AssetImageGalleryId);
        }

        /// <summary>
        /// Matched by name on every entity type, not only on documents, so any entity property with
        /// one of these names is left out of the model.
        /// </summary>
        private static readonly string[] UnmappedDocumentMembers = { "DocumentReferences", "ReferencedByMe", "ReferencedToMe", "RefDocuments" };

        /// <summary>
        /// Classes of other namespaces that derive from an entity (result and view models) are not
        /// entities; Code First would otherwise map them as derived entity types.
        /// </summary>
        private static IEnumerable<Type> SubclassesOutsideModel()
        {
            // Entity types are the type arguments of this class's public DbSet properties; for
            // example, Invoice comes from DbSet<Invoice>.
            var entityTypes = typeof(InvoicingEntities).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GetGenericArguments()[0])
                .ToList();
            // Returns any class of this assembly that is not itself an entity but is assignable to
            // one, whatever its namespace. A class deriving from Invoice is ignored while Invoice
            // stays mapped, and classes in other assemblies are not scanned.
            return typeof(InvoicingEntities).Assembly.GetTypes()
                .Where(t => t.IsClass && !entityTypes.Contains(t) && entityTypes.Any(e => e.IsAssignableFrom(t)))
                .ToList();
        }

        /// <summary>
        /// Each set maps a table named after its type and also tells SubclassesOutsideModel which
        /// types count as entities.
        /// </summary>
        public virtual DbSet<AuditLog> AuditLog { get; set; }

        public virtual DbSet<AutoKeyHistory> AutoKeyHistory { get; set; }

        public virtual DbSet<AutoKeyHistoryGallery> AutoKeyHistoryGallery { get; set; }

        public virtual DbSet<Bank> Bank { get; set; }

        public virtual DbSet<BankLocation> BankLocation { get; set; }

        public virtual DbSet<BankAccount> BankAccount { get; set; }

        public virtual DbSet<BankTransfer> BankTransfer { get; set; }

        public virtual DbSet<BatchTaxFiling> BatchTaxFiling { get; set; }

        public virtual DbSet<BillingNote> BillingNote { get; set; }

        public virtual DbSet<CashInvoice> CashInvoice { get; set; }

        public virtual DbSet<ChartOfAccount> ChartOfAccount { get; set; }

        public virtual DbSet<Cheque> Cheque { get; set; }

        public virtual DbSet<Company> Company { get; set; }

        public virtual DbSet<CompanyContacts> CompanyContacts { get; set; }

        public virtual DbSet<CompanyExpenseCategory> CompanyExpenseCategory { get; set; }

        public virtual DbSet<CompanyMigrations> CompanyMigrations { get; set; }

        public virtual DbSet<CompanyPreferences> CompanyPreferences { get; set; }

        public virtual DbSet<CompanyProduct> CompanyProduct { get; set; }

        public virtual DbSet<CompanyProductCategory> CompanyProductCategory { get; set; }

        public virtual DbSet<CompanyProductStockOnHand> CompanyProductStockOnHand { get; set; }

        public virtual DbSet<CompanyProductUnit> CompanyProductUnit { get; set; }

        public virtual DbSet<CompanySubscription> CompanySubscription { get; set; }

        public virtual DbSet<CompanyTag> CompanyTag { get; set; }

        public virtual DbSet<CompanyUser> CompanyUser { get; set; }

        public virtual DbSet<CompanyUserPermission> CompanyUserPermission { get; set; }

        public virtual DbSet<Contact> Contact { get; set; }

        public virtual DbSet<ContactBankAccount> ContactBankAccount { get; set; }

        /// <summary>
        /// OnModelCreating sets no key for this view, so Code First finds it by naming convention.
        /// </summary>
        public virtual DbSet<ContactView> ContactView { get; set; }

        public virtual DbSet<Coupon> Coupon { get; set; }

        public virtual DbSet<CreditCard> CreditCard { get; set; }

        public virtual DbSet<CreditNote> CreditNote { get; set; }

        public virtual DbSet<Culture> Culture { get; set; }

        public virtual DbSet<DebitNote> DebitNote { get; set; }

        public virtual DbSet<Depreciation> Depreciation { get; set; }

        public virtual DbSet<DepreciationDetail> DepreciationDetail { get; set; }

        public virtual DbSet<DepreciationDetailHistory> DepreciationDetailHistory { get; set; }

        /// <summary>
        /// Reference rows are reached through this set. The document members DocumentReferences,
        /// ReferencedByMe and ReferencedToMe are ignored, so EF does not load or save these rows
        /// through documents.
        /// </summary>
        public virtual DbSet<DocumentReference> DocumentReference { get; set; }

        /// <summary>
        /// GenerateDocumentSerial raises RunningNumber with raw SQL outside change tracking, so a
        /// ticket already loaded through this set keeps its old number until reloaded.
        /// </summary>
        public virtual DbSet<DocumentSerialTicket> DocumentSerialTicket { get; set; }

        public virtual DbSet<Employee> Employee { get; set; }

        public virtual DbSet<ExpenseCategory> ExpenseCategory { get; set; }

        public virtual DbSet<ExpenseList> ExpenseList { get; set; }

        public virtual DbSet<FiscalYear> FiscalYear { get; set; }

        public virtual DbSet<FixedAsset> FixedAsset { get; set; }

        public virtual DbSet<Gallery> Gallery { get; set; }

        public virtual DbSet<Invoice> Invoice { get; set; }

        public virtual DbSet<JournalEntry> JournalEntry { get; set; }

        public virtual DbSet<Media> Media { get; set; }

        public virtual DbSet<OtherChannels> OtherChannels { get; set; }

        /// <summary>
        /// Every CompanySubscription must reference a row here through PackageId.
        /// </summary>
        public virtual DbSet<PackageList> PackageList { get; set; }

        public virtual DbSet<PartialPayment> PartialPayment { get; set; }

        public virtual DbSet<Payroll> Payroll { get; set; }

        public virtual DbSet<PayrollDetail> PayrollDetail { get; set; }

        public virtual DbSet<PayrollPreferences> PayrollPreferences { get; set; }

        public virtual DbSet<PeriodSetting> PeriodSetting { get; set; }

        public virtual DbSet<PettyCash> PettyCash { get; set; }

        public virtual DbSet<ProductCategory> ProductCategory { get; set; }

        public virtual DbSet<ProductInventory> ProductInventory { get; set; }

        public virtual DbSet<ProductItem> ProductItem { get; set; }

        public virtual DbSet<ProductList> ProductList { get; set; }

        public virtual DbSet<ProductListView> ProductListView { get; set; }

        public virtual DbSet<ProductUnit> ProductUnit { get; set; }

        public virtual DbSet<Purchase> Purchase { get; set; }

        public virtual DbSet<PurchaseOrder> PurchaseOrder { get; set; }

        public virtual DbSet<PurchaseTaxDocumentView> PurchaseTaxDocumentView { get; set; }

        public virtual DbSet<Quotation> Quotation { get; set; }

        public virtual DbSet<QuotationBillingNotePartialPayment> QuotationBillingNotePartialPayment { get; set; }

        public virtual DbSet<QuotationInvoicePartialPayment> QuotationInvoicePartialPayment { get; set; }

        public virtual DbSet<Receipt> Receipt { get; set; }

        public virtual DbSet<ReceivableInvoice> ReceivableInvoice { get; set; }

        public virtual DbSet<Role> Role { get; set; }

        public virtual DbSet<SaleCashReportView> SaleCashReportView { get; set; }

        public virtual DbSet<SupplierInvoice> SupplierInvoice { get; set; }

        public virtual DbSet<SystemChartOfAccount> SystemChartOfAccount { get; set; }

        public virtual DbSet<User> User { get; set; }

        public virtual DbSet<UserLogin> UserLogin { get; set; }

        public virtual DbSet<UserPreferences> UserPreferences { get; set; }

        public virtual DbSet<WithholdingTax> WithholdingTax { get; set; }
    }
}
