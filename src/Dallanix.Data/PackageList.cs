namespace Dallanix.Data
{
    public class PackageList
    {
    }
}
