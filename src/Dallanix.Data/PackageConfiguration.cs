namespace Dallanix.Data
{
    public class PackageConfiguration
    {
    }
}
