namespace Dallanix.Logic.Models
{
    /// <summary>
    /// A party of a filing's documents; BatchTaxFilingLogic.GetInitialFormAsync keeps an (unused)
    /// list of them.
    /// </summary>
    public class Party
    {
    }
}
