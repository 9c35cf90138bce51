/*
 * Names five draft document kinds, each member prefixed with Draft.
 */
namespace Dallanix.Data
{
    public enum DraftJournalEntryPrefix
    {
        DraftJournalVoucher,
        DraftBillVouchure,
        DraftInvoice,
        DraftElectricVoucherPayment,
        DraftElectricVoucherReceipt
    }
}
