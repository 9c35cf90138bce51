namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes used by the tax invoice entries.
    /// </summary>
    public enum AccountTypeMapping
    {
        THECASH = 100,
        TAXRATE = 104,
        VAT = 105,
        WithHeldTax = 106,
        AccountReceivableCrediteCard = 113,
        DEPOSIT = 154
    }
}
