namespace Dallanix.Data
{
    public partial class TransactionJournal
    {
    }
}
