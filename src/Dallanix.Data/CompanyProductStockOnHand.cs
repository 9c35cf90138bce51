namespace Dallanix.Data
{
    public class CompanyProductStockOnHand
    {
    }
}
