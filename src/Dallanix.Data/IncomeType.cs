/*
 * Has no named values; a field of this type defaults to 0, which names nothing.
 */
namespace Dallanix.Data
{
    public enum IncomeType
    {
    }
}
