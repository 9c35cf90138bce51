namespace Dallanix.Data
{
    public enum SupplierInvoiceStatus
    {
        Conflict,
        Hilight,
        Match,
        NOREFUND,
        None,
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
