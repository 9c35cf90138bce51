/*
 * Members are numbered in declaration order from 0 (None), so an unset SupplierInvoice.Status is
 * None; the last two members are 15 and 16.
 */
namespace Dallanix.Data
{
    public enum SupplierInvoiceStatus
    {
        None,
        Conflict,
        Hilight,
        Match,
        NOREFUND,
        NotFiled,
        Open,
        PayAndFiled,
        PendingToReceive,
        RAW,
        Receive,
        Sending,
        Value,
        Wait,
        Waiting,
        เรียกเก็บเงินได้ก่อนกำหนด,
        ไม่สามารถเรียกเก็บเงินได้
    }
}
