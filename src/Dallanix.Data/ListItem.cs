namespace Dallanix.Data
{
    public class ListItem
    {
    }
}
