namespace Dallanix.Data
{
    public class Coupon
    {
    }
}
