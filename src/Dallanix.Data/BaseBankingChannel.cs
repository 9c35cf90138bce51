namespace Dallanix.Data
{
    public class BaseBankingChannel
    {
    }
}
