namespace Dallanix.Data
{
    public enum ContactGroups
    {
        CORPORATE,
        Corporation,
        Customer,
        INDIVIDUAL,
        Individual,
        Juristic,
        None,
        Others,
        Personal,
        Seller,
        Suppiler,
        Supplier
    }
}
