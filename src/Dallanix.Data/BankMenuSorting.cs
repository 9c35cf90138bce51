namespace Dallanix.Data
{
    /// <summary>
    /// Position of one banking channel within a bank menu grouping, kept in the user's settings.
    /// </summary>
    public class BankMenuSorting
    {
        public long Id { get; set; }
        public int BankMenuGrouping { get; set; }
        public int Order { get; set; }
    }
}
