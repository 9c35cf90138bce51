namespace Dallanix.Data
{
    public interface ICurrentContext
    {
    }
}
