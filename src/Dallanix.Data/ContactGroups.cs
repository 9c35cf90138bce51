namespace Dallanix.Data
{
    public enum ContactGroups
    {
        None,
        Customer,
        Juristic,
        Others,
        Personal,
        Seller,
        Suppiler,
        Supplier,

        // Other spellings the files use for the same values.
        Corporation = Juristic,
        CORPORATE = Juristic,
        Individual = Personal,
        INDIVIDUAL = Personal
    }
}
