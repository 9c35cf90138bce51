namespace Dallanix.Logic.Models
{
    public class TaxSearchTypes
    {
    }
}
