namespace Dallanix.Data
{
    public partial class BankLocation
    {
        public long Id { get; set; }
    }
}
