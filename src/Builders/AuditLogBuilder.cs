/*
 * Collects one audit record per builder instance and sends it as a structured log event.
 * Initialize must run first: it creates the record from the current profile's company and user,
 * and every setter and save dereferences that record. Each Set method stores one processing
 * stage's state and, except for the failure setter, stamps it with local time. SaveDocumentSource
 * copies a snapshot of the document onto the record and then calls SaveAuditLog. SaveAuditLog
 * writes through the static Logger, which InitLogger points at an Amazon Kinesis stream.
 */
using Amazon;
using Amazon.Kinesis;
using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Mongo;
using Nancy;
using Serilog;
using Serilog.Configuration;
using Serilog.Formatting;
using Serilog.Sinks.Amazon.Kinesis.Stream;
using System;

namespace Dallanix.Logic.Builders
{
    public class AuditLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// Created by the first Initialize call and then kept. Every later setter and save works on
        /// this same record.
        /// </summary>
        AuditLog _auditLog;
        ICurrentProfile _currentProfile;
        IDataHandler<AuditLog> _auditLogDataHandler;
        /// <summary>
        /// Shared by all builder instances. Only InitLogger assigns it, and only when the stream is
        /// available; until then it stays null.
        /// </summary>
        public static ILogger Logger;

        public AuditLogBuilder(ICurrentProfile currentProfile, IDataHandler<AuditLog> auditLogDataHandler)
        {
            _currentProfile = currentProfile;



            _auditLogDataHandler = auditLogDataHandler;
        }

        public void Initialize(DocumentTypes type, CreateUpdateMode mode, long docId = 0)
        {
            // All three must be present because the record takes its company and creator ids from
            // them. The exception message says which of them was null.
            if (_currentProfile == null || _currentProfile.Company == null || _currentProfile.User == null)
            {

                throw DallaNixException.CreateSystemException(ErrorLevel.Error, LogType.Audit, new Exception("Current profile or company or user is null"), "CurrentProfile Null:" + (_currentProfile == null) + ", Company Null:" + (_currentProfile?.Company == null) + ", User Null:" + (_currentProfile?.User == null));
            }

            // Only the first call builds the record, so later calls change nothing. For example,
            // Initialize(A, Create, 5) followed by Initialize(B, Update, 9) keeps A, Create and 5.
            if (_auditLog == null)
            {
                _auditLog = new AuditLog
                {
                    Guid = Guid.NewGuid().ToString(),
                    CompanyId = _currentProfile.Company.Id,
                    CreatedById = _currentProfile.User.Id,
                    DocumentType = type,
                    CreatedOn = DateTime.Now,
                    DocumentAction = mode,
                    DocumentId = docId
                };
            }
        }

        /// <summary>
        /// Like the other setters, this needs Initialize to have run first, or _auditLog is null.
        /// </summary>
        public void SetAuditState(AuditState state)
        {
            _auditLog.AuditState = state;
            _auditLog.AuditStateModifiedOn = DateTime.Now;
        }

        /// <summary>
        /// Unlike SetDocumentCreateUpdateState, this records a reason and leaves the modified-on
        /// time as it was.
        /// </summary>
        public void SetDocumentCreateUpdateFailed(string failedReason)
        {
            _auditLog.DocumentCreateUpdateState = DocumentCreateUpdateState.Failed;
            _auditLog.FailedReason = failedReason;
        }

        public void SetDocumentCreateUpdateState(DocumentCreateUpdateState state)
        {
            _auditLog.DocumentCreateUpdateState = state;
            _auditLog.DocumentCreateUpdateStateModifiedOn = DateTime.Now;
        }

        public void SetDocumentElasticsearchState(DocumentElasticsearchState state)
        {
            _auditLog.DocumentElasticsearchState = state;
            _auditLog.DocumentElasticsearchStateModifiedOn = DateTime.Now;
        }

        public void SetDocumentReferenceRedisState(DocumentReferenceRedisState state)
        {
            _auditLog.DocumentReferenceRedisState = state;
            _auditLog.DocumentReferenceRedisStateModifiedOn = DateTime.Now;
        }

        public void SetDocumentChangeStatusState(DocumentChangeStatusState state)
        {
            _auditLog.DocumentChangeStatusState = state;
            _auditLog.DocumentChangeStatusStateModifiedOn = DateTime.Now;
        }

        public void SetDocumentSource(SourceDocument source)
        {
            _auditLog.SourceDocument = source;
        }

        /// <summary>
        /// Builds a new mapper configuration on each call. It first maps the Mongo document into a
        /// fresh SourceDocument, then maps the IDocument onto that same object, so values from
        /// documentsource overwrite same-named ones from mongosource. After that it saves the
        /// record.
        /// </summary>
        public void SaveDocumentSource(IDocument documentsource, IMongoDocument mongosource)
        {
            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<IDocument, SourceDocument>(MemberList.Destination);
                // Only business documents get an explicit map for ProductItems taken from the
                // source.
                if (mongosource is IBusinessDocument)
                {
                    cfg.CreateMap<IBusinessDocument, SourceDocument>(MemberList.Destination).ForMember(d => d.ProductItems, opt => opt.MapFrom(s => s.ProductItems));
                }
                else
                {
                    cfg.CreateMap<IMongoDocument, SourceDocument>(MemberList.Destination);
                }
            }).CreateMapper();

            var sourcedocument = mapper.Map<SourceDocument>(mongosource);
            sourcedocument = mapper.Map<IDocument, SourceDocument>(documentsource, sourcedocument);

            _auditLog.SourceDocument = sourcedocument;


            SaveAuditLog();
        }

        /// <summary>
        /// Creates a Kinesis client for the given region and asks the sink library to create the
        /// stream with shardCount shards and wait until it is available. Logger is replaced only
        /// when that call returns true; otherwise it keeps its previous value.
        /// </summary>
        public static void InitLogger(string streamName, int shardCount, RegionEndpoint regionEndpoint)
        {

            var cfg = new AmazonKinesisConfig();
            cfg.RegionEndpoint = regionEndpoint;
            var client = new AmazonKinesisClient(cfg);
            if (Serilog.Sinks.Amazon.Kinesis.Stream.Sinks.KinesisApi.CreateAndWaitForStreamToBecomeAvailable(client, streamName,
            shardCount))
            {
                // Events are sent in batches on a two-second period and formatted with the sink's
                // JSON formatter.
                Logger = new LoggerConfiguration()
                   .WriteTo.AmazonKinesis(client, streamName, (string)null, default(int?), default(int?),
                       TimeSpan.FromSeconds(2), default(Serilog.Events.LogEventLevel?),
                       new Serilog.Sinks.Amazon.Kinesis.Common.CustomJsonFormatter(false, string.Empty, false),
                       (EventHandler<Serilog.Sinks.Amazon.Kinesis.Common.LogSendErrorEventArgs>)null, false).CreateLogger();
            }
        }

        /// <summary>
        /// Any exception, including a null Logger, is caught and logged as an audit system
        /// exception and is not rethrown, so a failed send does not stop the caller.
        /// </summary>
        public void SaveAuditLog()
        {
            try
            {
                // When environmentName is "DEV", nothing is sent.
                if (Core.Util.ConfigurationManager.GetAppSetting("environmentName") != "DEV")
                {
                    //upload source document guid
                    if (_auditLog?.SourceDocument != null)
                    {
                        // Copies the source document's id onto the record so the event carries it
                        // in a field of its own.
                        _auditLog.DocumentIdStr = _auditLog.SourceDocument.DocumentId;
                    }

                    // The @ tells Serilog to serialise the record's properties as structured data
                    // rather than calling ToString.
                    Logger.Information("{@AuditLog}", _auditLog);
                }
            }
            catch (Exception ex)
            {
                DallaNixException.LogSystemException(ErrorLevel.Error, LogType.Audit, ex, "");
            }
        }
    }
}
