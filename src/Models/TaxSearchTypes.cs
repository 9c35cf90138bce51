namespace Dallanix.Logic.Models
{
    /// <summary>
    /// What a Revenue Department company search looks by: the two searches of RdWebServiceHandler.
    /// </summary>
    public enum TaxSearchTypes
    {
        TaxID,
        CompanyName
    }
}
