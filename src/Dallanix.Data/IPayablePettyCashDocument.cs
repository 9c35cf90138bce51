namespace Dallanix.Data
{
    public interface IPayablePettyCashDocument
    {
    }
}
