namespace Dallanix.Data.Models
{
    /// <summary>
    /// Row of ufnGetBusinessCategoryView_V2: an expense category with its debit and credit
    /// chart of accounts.
    /// </summary>
    public class BusinessCategoryView
    {
        public int Id { get; set; }
        public long CategoryId { get; set; }
        public string CategoryNameLocal { get; set; }
        public string CategoryNameForeign { get; set; }
        public int? SystemCode { get; set; }
        public long DebitId { get; set; }
        public string DebitCode { get; set; }
        public string DebitNameLocal { get; set; }
        public string DebitNameForeign { get; set; }
        public long CreditId { get; set; }
        public string CreditCode { get; set; }
        public string CreditNameLocal { get; set; }
        public string CreditNameForeign { get; set; }
    }
}
