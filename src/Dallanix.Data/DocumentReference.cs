namespace Dallanix.Data
{
    public class DocumentReference
    {
    }
}
