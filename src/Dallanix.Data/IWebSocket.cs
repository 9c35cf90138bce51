using System.Threading.Tasks;

namespace Dallanix.Data
{
    /// <summary>Queues messages for the websocket service, which pushes them to the clients.</summary>
    public interface IWebSocket
    {
        Task EnqueueMessageAsync(OptionKey optionKey, string optionValue, MessageTag tag, MessageMode mode, string data);
    }
}
