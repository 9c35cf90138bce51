namespace Dallanix.Logic.Models
{
    /// <summary>
    /// A product of a filing's documents; BatchTaxFilingLogic.GetInitialFormAsync keeps an
    /// (unused) list of them.
    /// </summary>
    public class Product
    {
    }
}
