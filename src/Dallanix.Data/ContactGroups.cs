namespace Dallanix.Data
{
    public enum ContactGroups
    {
        None,
        CORPORATE,
        Corporation,
        Customer,
        INDIVIDUAL,
        Individual,
        Juristic,
        Others,
        Personal,
        Seller,
        Suppiler,
        Supplier
    }
}
