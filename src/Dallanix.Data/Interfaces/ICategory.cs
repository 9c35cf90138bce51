namespace Dallanix.Data.Interfaces
{
    public interface ICategory
    {
    }
}
