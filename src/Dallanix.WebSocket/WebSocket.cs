using System.Threading.Tasks;
using Core.Util;
using Dallanix.APIClient;
using Dallanix.Data;
using Newtonsoft.Json;

namespace Dallanix.WebSocket
{
    /// <summary>
    /// Puts each message, as JSON, at the tail of the Redis list (setting "WebSocketQueueKey") that
    /// the websocket service reads.
    /// </summary>
    public class WebSocket : IWebSocket
    {
        public Task EnqueueMessageAsync(OptionKey optionKey, string optionValue, MessageTag tag, MessageMode mode, string data)
        {
            var message = JsonConvert.SerializeObject(new
            {
                OptionKey = optionKey.ToString(),
                OptionValue = optionValue,
                Tag = tag.ToString(),
                Mode = mode.ToString(),
                Data = data
            });
            return RedisService.Connect().ListRightPushAsync(ConfigurationManager.GetAppSetting("WebSocketQueueKey"), message);
        }
    }
}
