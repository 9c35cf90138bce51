namespace Dallanix.Data
{
    public interface IBatchTaxFilingItem
    {
    }
}
