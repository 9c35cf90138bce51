namespace Dallanix.Data
{
    public class Culture
    {
    }
}
