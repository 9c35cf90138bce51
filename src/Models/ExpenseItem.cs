/*
 * One expense line. It holds a description and its category with local and foreign names. It holds
 * the credit and debit account ids with their codes, names and categories. It also holds the
 * quantity, unit, price, discount, VAT rate and total.
 */
namespace Dallanix.Logic.Models
{
    public class ExpenseItem
    {
        public string Description { get; set; }

        public long CategoryId { get; set; }
        public string NameForeign { get; set; }
        public string NameLocal { get; set; }
        public decimal SystemCode { get; set; }
        public decimal CreditCategory { get; set; }

        public long CreditId { get; set; }
        public decimal CreditCode { get; set; }
        public decimal CreditNameForeign { get; set; }
        public decimal CreditNameLocal { get; set; }
        public decimal DebitCategory { get; set; }
        public long DebitId { get; set; }
        public decimal DebitCode { get; set; }
        public decimal DebitNameForeign { get; set; }
        public decimal DebitNameLocal { get; set; }
        /// <summary>
        /// Total is stored as given; nothing in this class works it out from the quantity, price,
        /// discount or VAT rate.
        /// </summary>
        public decimal Quantity { get; set; }
        public string UnitName { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal VatRate { get; set; }
        public decimal Total { get; set; }
    }
}
