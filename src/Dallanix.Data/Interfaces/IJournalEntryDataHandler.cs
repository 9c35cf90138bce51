namespace Dallanix.Data.Interfaces
{
    public interface IJournalEntryDataHandler
    {
    }
}
