namespace Dallanix.Data
{
    /// <summary>
    /// Kind of payee of a withholding tax document; its names are the keys of LblWithholdingTax.
    /// </summary>
    public enum Entity
    {
        Person,
        LegalEntity
    }
}
