namespace Dallanix.Data
{
    public interface ISimpleDataHandler<T>
    {
    }
}
