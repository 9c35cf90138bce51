/*
 * Declares EditableStatus, a class with no members.
 */
namespace Dallanix.Data
{
    public class EditableStatus
    {
    }
}
