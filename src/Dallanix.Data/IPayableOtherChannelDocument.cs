namespace Dallanix.Data
{
    public interface IPayableOtherChannelDocument
    {
    }
}
