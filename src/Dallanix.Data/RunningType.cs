/*
 * Its single member, TaxDocumentNumber, is 0 and is also the default value.
 */
namespace Dallanix.Data
{
    public enum RunningType
    {
        TaxDocumentNumber
    }
}
