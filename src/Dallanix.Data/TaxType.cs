/*
 * Its single member, other, is 0, so every TaxType field defaults to it.
 */
namespace Dallanix.Data
{
    public enum TaxType
    {
        other
    }
}
