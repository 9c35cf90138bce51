/*
 * Module names; the only member, administration, has the value 0.
 */
namespace Dallanix.Data
{
    public enum DallaNixModules
    {
        administration
    }
}
