// Stand-in for Serilog's Amazon Kinesis sink (not served on the package registry): the stream check
// and the WriteTo.AmazonKinesis sink that AuditLogBuilder names, sending each event's formatted text
// as one record through the served AWSSDK.Kinesis client.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using Amazon.Runtime;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;
using Serilog.Sinks.Amazon.Kinesis.Common;
using Serilog.Sinks.Amazon.Kinesis.Stream.Sinks;

namespace Serilog.Sinks.Amazon.Kinesis.Common
{
    public class LogSendErrorEventArgs : EventArgs
    {
        public LogSendErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class CustomJsonFormatter : ITextFormatter
    {
        private readonly JsonFormatter _formatter;

        /// <summary>
        /// This stub ignores the omitEnclosingObject argument; in Serilog's Kinesis sink it chooses
        /// whether the surrounding JSON object is written.
        /// </summary>
        public CustomJsonFormatter(bool omitEnclosingObject, string closingDelimiter, bool renderMessage)
        {
            _formatter = new JsonFormatter(closingDelimiter, renderMessage);
        }

        public void Format(LogEvent logEvent, TextWriter output)
        {
            _formatter.Format(logEvent, output);
        }
    }
}

namespace Serilog.Sinks.Amazon.Kinesis.Stream.Sinks
{
    public static class KinesisApi
    {
        /// <summary>Creates the stream when it is missing and waits until it is active.</summary>
        public static bool CreateAndWaitForStreamToBecomeAvailable(IAmazonKinesis kinesisClient, string streamName, int shardCount)
        {
            try
            {
                try
                {
                    kinesisClient.DescribeStreamAsync(new DescribeStreamRequest { StreamName = streamName }).GetAwaiter().GetResult();
                }
                catch (ResourceNotFoundException)
                {
                    kinesisClient.CreateStreamAsync(new CreateStreamRequest { StreamName = streamName, ShardCount = shardCount }).GetAwaiter().GetResult();
                }
                for (var attempt = 0; attempt < 30; attempt++)
                {
                    var description = kinesisClient.DescribeStreamAsync(new DescribeStreamRequest { StreamName = streamName }).GetAwaiter().GetResult();
                    if (description.StreamDescription.StreamStatus == StreamStatus.ACTIVE)
                    {
                        return true;
                    }
                    Thread.Sleep(1000);
                }
                return false;
            }
            catch (Exception e) when (e is AmazonServiceException || e is AmazonClientException)
            {
                return false;
            }
        }
    }

    public class KinesisSink : ILogEventSink
    {
        private readonly IAmazonKinesis _client;
        private readonly string _streamName;
        private readonly ITextFormatter _formatter;
        private readonly EventHandler<LogSendErrorEventArgs> _onLogSendError;

        public KinesisSink(IAmazonKinesis client, string streamName, ITextFormatter formatter, EventHandler<LogSendErrorEventArgs> onLogSendError)
        {
            _client = client;
            _streamName = streamName;
            _formatter = formatter ?? new CustomJsonFormatter(false, string.Empty, false);
            _onLogSendError = onLogSendError;
        }

        public void Emit(LogEvent logEvent)
        {
            var text = new StringWriter();
            _formatter.Format(logEvent, text);
            var request = new PutRecordRequest
            {
                StreamName = _streamName,
                PartitionKey = Guid.NewGuid().ToString(),
                Data = new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()))
            };
            _client.PutRecordAsync(request).ContinueWith(t =>
            {
                if (t.IsFaulted && _onLogSendError != null)
                {
                    _onLogSendError(this, new LogSendErrorEventArgs(t.Exception.GetBaseException().Message, t.Exception));
                }
            });
        }
    }
}

namespace Serilog
{
    public static class KinesisLoggerConfigurationExtensions
    {
        public static LoggerConfiguration AmazonKinesis(this LoggerSinkConfiguration loggerConfiguration, IAmazonKinesis kinesisClient,
            string streamName, string bufferBaseFilename, int? bufferFileSizeLimitBytes, int? batchPostingLimit, TimeSpan? period,
            LogEventLevel? minimumLogEventLevel, ITextFormatter customFormatter, EventHandler<LogSendErrorEventArgs> onLogSendError,
            bool shared)
        {
            // This stub ignores the buffer file, size limit, batch limit, period and shared
            // arguments and sends each event as its own record as soon as it is emitted; Serilog's
            // Kinesis sink batches events instead, and buffers them in files when a buffer file
            // name is given.
            return loggerConfiguration.Sink(new KinesisSink(kinesisClient, streamName, customFormatter, onLogSendError),
                minimumLogEventLevel ?? LevelAlias.Minimum);
        }
    }
}
