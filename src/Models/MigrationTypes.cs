/*
 * Migration and maintenance job kinds with explicit numbers grouped in ranges: 1–40 general data
 * and documents, 61–67 inventory, 81–89 payroll, 101–103 accounting setup, 1000–1001 backup and
 * restore, 2000–2001 generation tasks. Description attributes give display text that can differ
 * from the member name.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Dallanix.Logic.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum MigrationTypes
    {
        [Description("Contacts")] Contacts = 1,
        [Description("Products")] Products = 3,
        [Description("Brought forwards")] BroughtForwards = 5,
        [Description("Settings")] Settings = 6,
        [Description("Roles")] Roles = 7,
        [Description("Cumulatives")] Cumulatives = 21,
        [Description("PartialQuotations")] PartialQuotations = 23,
        [Description("DebitNotes")] DebitNotes = 25,
        [Description("CreditNotes")] CreditNotes = 27,
        [Description("Expenses")] Expenses = 29,
        [Description("Withholding Taxes")] WithholdingTaxes = 31,
        [Description("Simple Summary")] SimpleSummary = 33,
        [Description("Bank Fees")] BankFees = 35,
        /// <summary>
        /// The description text here differs from the member name, so lookups by description and by
        /// name give different strings.
        /// </summary>
        [Description("Update Migration Flag")] MigrationFlag = 37,
        [Description("Migrate Credit Type")] MigrateCreditType = 39,
        [Description("Migrate Mapping Status")] MigrateMappingStatus = 40,
        /// <summary>
        /// These four inventory members carry no Description attribute, so code reading
        /// DescriptionAttribute finds none for them.
        /// </summary>
        InventoryStockCards = 61,
        InventoryCnNoReturn = 63,
        InventoryCnItemNonRefInv = 65,
        InventoryDnPriceAdjustment = 67,
        [Description("Migrate Payroll")] Payroll = 81,
        [Description("Migrate Payroll Detail")] PayrollDetail = 83,
        [Description("Migrate Employees")] Employees = 85,
        [Description("Migrate Payroll Payments")] PayrollPayments = 87,
        [Description("Migrate Update PaymentId")] UpdatePaymentId = 89,
        [Description("Chart of account")] ChartOfAccount = 101,
        [Description("Accounting Rules")] AccountingRules = 103,

        [Description("Backup")] Backup = 1000,
        [Description("Restore")] Restore = 1001,

        [Description("Generate Support Code")] GenerateSupportCode = 2000,
        [Description("Generate Subscription")] GeneareteSubscription = 2001
    }
}
