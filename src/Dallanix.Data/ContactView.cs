namespace Dallanix.Data
{
    public class ContactView
    {
    }
}
