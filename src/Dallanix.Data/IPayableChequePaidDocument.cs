namespace Dallanix.Data
{
    public interface IPayableChequePaidDocument
    {
    }
}
