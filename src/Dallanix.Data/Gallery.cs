namespace Dallanix.Data
{
    public class Gallery
    {
    }
}
