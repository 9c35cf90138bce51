namespace Dallanix.Data.Models.SimpleModel
{
    public class SimpleList<T>
    {
    }
}
