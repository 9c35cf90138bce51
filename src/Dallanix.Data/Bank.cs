namespace Dallanix.Data
{
    public partial class Bank
    {
        /// <summary>
        /// Id is an int, matching the int BankId on BankAccount.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string BankCode { get; set; }
        public string CountryCode { get; set; }
        public string Url { get; set; }
        public int OrderNumber { get; set; }
        public bool IsCustomBank { get; set; }
        public bool IsDelete { get; set; }
    }
}
