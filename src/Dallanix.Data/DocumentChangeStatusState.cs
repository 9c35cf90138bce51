namespace Dallanix.Data
{
    public class DocumentChangeStatusState
    {
    }
}
