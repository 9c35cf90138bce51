/*
 * Names the two template types a journal entry's TemplateType can hold.
 */
namespace Dallanix.Data
{
    public enum JournalEntryTemplateType
    {
        BackEndLogic,
        Freedom
    }
}
