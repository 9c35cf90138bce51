namespace Dallanix.Data
{
    /// <summary>
    /// Status numbers compared with the int status fields of document references and documents
    /// (DocumentReference.DocumentStatus, RefDocumentStatus, StatusInt).
    /// </summary>
    public static class DocumentStatus
    {
        public const int Draft = 0;
        public const int Waiting = 1;
        public const int Approved = 2;
        public const int Processing = 3;
        public const int Paid = 4;
        public const int PENDING = 5;
        public const int UNPAID = 6;
        public const int COLLECTED = 7;
        public const int DELETED = 8;
        public const int Normal = 9;
        public const int Cancelled = 10;
        public const int Canceled = 11;
    }
}
