namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes (SystemChartOfAccount.SystemCode) of the default sell and
    /// buy accounts of products and services.
    /// </summary>
    public enum SystemCode
    {
        SalesRevenue = 102,
        SalesServicesRevenue = 103,
        CostOfSale = 103,
        CostOfSalesCogs = 1008
    }
}
