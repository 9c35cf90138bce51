namespace Dallanix.Data
{
    public enum BatchTaxFilingStatus
    {
        // On the numbering the document statuses share (DocumentStatus): the payment reset rule
        // takes Unpaid as 1 and a paid filing as DocumentStatus.Paid, and a filing whose status
        // comes after Submitted takes no payment (PayableBatchTaxFilingService).
        Filing = DocumentStatus.Draft,
        Unpaid = DocumentStatus.Waiting,
        Submitted = DocumentStatus.Approved,
        Paid = DocumentStatus.Paid,
        Filed,
        Completed
    }
}
