namespace Dallanix.Data
{
    /// <summary>
    /// Status numbers compared with the int status fields of document references and documents
    /// (DocumentReference.DocumentStatus, RefDocumentStatus, StatusInt), on the numbering the document
    /// status enums share (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3, Partial 30, Paid 40,
    /// Void 80, Cancelled 90, Deleted 100).
    /// </summary>
    public static class DocumentStatus
    {
        public const int Draft = 0;
        public const int Waiting = 1;
        public const int PENDING = Waiting;
        public const int Approved = 2;
        public const int Processing = 3;
        public const int UNPAID = 3;
        public const int Paid = 40;
        public const int COLLECTED = Paid;
        public const int Normal = Draft;
        public const int Cancelled = 90;
        public const int Canceled = Cancelled;
        public const int DELETED = 100;
    }
}
