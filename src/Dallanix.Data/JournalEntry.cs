namespace Dallanix.Data
{
    public class JournalEntry
    {
    }
}
