namespace Dallanix.Logic.Models
{
    /// <summary>
    /// The tax kind of a document body (its TaxType number).
    /// </summary>
    public enum TaxTypes
    {
    }
}
