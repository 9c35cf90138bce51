
/*
 * Numeric error codes for business-rule and infrastructure failures, grouped under comments that
 * name a number range per package. Every value is explicit, so a code keeps its number wherever it
 * sits in the list.
 */
namespace Dallanix.Logic.Exceptions
{
    public enum ExceptionCode
    {
        /// <summary>
        /// Zero is the enum's default value, so an uninitialized ExceptionCode reads as
        /// MongoConnectionError.
        /// </summary>
        MongoConnectionError = 0,

        /*Package 20000 - 29999 (Chart of Accounts)*/
        CoaAlreadyUsedInAnEntry = 20001,
        CoaAlreadyUsedInAPayroll = 20002,
        CoaAlreadyUsedInACheque = 20003,

        /*Package 30000 - 39999 (Access Rights)*/
        ToView = 30001,
        ToCreate = 30003,
        ToUpdate = 30005,
        ToDelete = 30007,

        /* Package 40000 - 49999 (Gallery)*/
        GalleryNotFound = 40000,
        ParentNotFound = 40001,
        ChildrenNotFound = 40002,
        NoParent = 40003,
        NoChildren = 40004,
        /* Package 50000 - 59999 (Product) */
        ProductCodeDuplicate = 50001,

        ProductUndeleteable = 50002,

        ProductBroughtForwardDate = 50003,
        ProductIdNotFound = 50004,

        /*Package 60000 - 69999 (Inventory)*/
        InventoryNotEnough = 60001,
        InventoryBroughtForwardDate = 60002,

        /*Package 70000 - 79999 (GeneralDocument)*/
        DocumentCannotBeSaved = 70000,
        DocumentBroughtForwardDate = 70001,
        DocumentIsNotUpgradable = 70002,
        TotalPartialAmountMaxExceeded = 70003,
        DocumentAndReferenceDocumentNotMatch = 70004,
        DocumentBatchFilingCreated = 70005,
        DocumentHasRefSuplierInvoice = 70006,
        DocumentCannotBeDeleted = 70007,
        GenerateDocumentSerialFail = 70008,
        /// <summary>
        /// Codes from 70101 form a sub-block inside the document range, each named for a check of
        /// an item against its original values.
        /// </summary>
        PricePerUnitMustBeMoreThanZero = 70101,
        PricePerUnitMustBeLessThanTheOriginalPrice = 70102,
        QuantityMustBeMoreThanZero = 70103,
        QuantityMustBeLessThanTheOriginalQuantity = 70104,
        DateMustBeMoreThanOriginalDate = 70105,
        InlineItemTotalMustBeLessThanOrEqualToOriginalTotal = 70106,
        DiscountMustBeLessThanTheOriginalDiscount = 70107,
        CannotResetCNDNwithINVRefBLCRECAlready = 70108,
        /* Package 80000 - 89999 (Contact)*/
        ContactCodeDuplicate = 1,

        ContactIdNotFound = 80002,
        //RD search
        ContactRDSearchNotConnect = 80100,
        ContactRDSearchMoreThan100 = 80101,
        ContactRDSearchTaxIdAbove13 = 80102,
        /* Package 110000 - 119999 (Asset Registration) */
        AssetCodeDuplicate = 110001,
        AssetYearDuplicate = 110002
    }


}
