namespace Dallanix.Data
{
    public class ModulePermission
    {
    }
}
