namespace Dallanix.Data
{
    public enum ContactGroups
    {
        None,
        Juristic = 2,
        Others,
        Personal,

        // Other spellings the files use for the same values.
        Corporation = Juristic,
        CORPORATE = Juristic,
        Individual = Personal,
        INDIVIDUAL = Personal,
        // The withholding-tax rules credit juristic withholding (121) to a "Customer" and personal
        // withholding (122) to any other group, a "Supplier" or "Seller" among them.
        Customer = Juristic,
        Seller = Personal,
        Suppiler = Personal,
        Supplier = Personal
    }
}
