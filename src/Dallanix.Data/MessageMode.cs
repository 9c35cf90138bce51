/*
 * Lists message modes, numbered from zero in the order they are written.
 */
namespace Dallanix.Data
{
    public enum MessageMode
    {
        Add,
        COMMIT,
        Create,
        Delete,
        EDIT_MESSAGE,
        Edit,
        ReCal,
        Update,
        WorkerUpdateRemoveSync,
        change_status
    }
}
