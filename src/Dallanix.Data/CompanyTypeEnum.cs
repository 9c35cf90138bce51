/*
 * Company type, where Personal is 0 and Juristic is 1.
 */
namespace Dallanix.Data
{
    public enum CompanyTypeEnum
    {
        Personal,
        Juristic
    }
}
