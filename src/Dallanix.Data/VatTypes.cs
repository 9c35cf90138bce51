/*
 * Members are numbered in declaration order, from 0 (None) to 4 (ZeroRate).
 */
namespace Dallanix.Data
{
    public enum VatTypes
    {
        None,
        Nonvat,
        Vat7,
        VatSale,
        ZeroRate
    }
}
