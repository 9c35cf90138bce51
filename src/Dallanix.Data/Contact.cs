namespace Dallanix.Data
{
    public class Contact
    {
    }
}
