namespace Dallanix.Data
{
    public interface IDataHandler<T>
    {
    }
}
