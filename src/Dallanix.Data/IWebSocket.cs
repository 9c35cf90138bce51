namespace Dallanix.Data
{
    public interface IWebSocket
    {
    }
}
