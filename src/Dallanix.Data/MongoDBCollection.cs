namespace Dallanix.Data
{
    /// <summary>
    /// Collection names: a handler bound through this enum uses the member's name.
    /// </summary>
    public enum MongoDBCollection
    {
        BOOKOFACCOUNT_COLLECTION_NAME,
        BookOfAccount,
        BookOfAccounts,
        DOCUMENT_COLLECTION_NAME,
        INVENTORY_COLLECTION_NAME,
        MONGODATA,
        RdCompanies,
        TAX_COLLECTION_NAME
    }
}
