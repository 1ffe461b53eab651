/*
 * Persists exported log records as Log entries, attaching each to a Trace so logs can be grouped.
 * A record with no current Activity goes to a shared system trace; one whose activity trace id has
 * no stored trace gets a new trace built from the activity; otherwise it attaches to the stored
 * trace, or to its child for the current span when one exists.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Infrastructure;
using MongoDB.Bson.Serialization;
using OpenTelemetry;
using OpenTelemetry.Logs;
using System;
using System.Diagnostics;
using System.Linq;
using Trace = SeldeLia.DevKit.Monitoring.Domain.Trace;

namespace SeldeLia.DevKit.Monitoring.Exporters;

using SeldeLia.DevKit.Monitoring.Extensions;

internal class MongoLogExporter : BaseExporter<LogRecord>
{
    private const string SYSTEM_OPERATION_NAME = "SeldeLia.DevKit.Monitoring.SystemOperations";
    private const string SYSTEM_TRACE_NAME = "System Operations";
    private readonly ITraceRepository _traceRepository;
    /// <summary>
    /// Id of the last saved system trace, kept between batches so background logs accumulate under
    /// one trace.
    /// </summary>
    private string sharedSystemTraceId;
    private readonly ILogRepository _logRepository;
    private readonly MonitoringSettings _monitoringSettings;
    private readonly ICurrentUser _currentUser;

    public MongoLogExporter(ITraceRepository traceRepository,
                            MonitoringSettings monitoringSettings,
                            ICurrentUser currentUser,
                            ILogRepository logRepository)
    {
        this._traceRepository = traceRepository;
        this._monitoringSettings = monitoringSettings;
        this._currentUser = currentUser;
        this._logRepository = logRepository;
    }

    public override ExportResult Export(in Batch<LogRecord> batch)
    {
        foreach (var log in batch)
        {
            var currentActivity = Activity.Current;
            if (currentActivity == null) // if log not added in a request context
            {
                CreateSystemTraceAndAddLogs(log);
                continue;
            }

            // Traces are stored with their trace id as entity id, so the activity's trace id
            // string works directly as the key.
            var parentTrace = _traceRepository.GetById(currentActivity.TraceId.ToString());
            if (parentTrace == null)
            {
                // if log added within a async operation 
                CreateTraceAndAddLogs(log, currentActivity);
            }
            else
            {
                // if log added in a request 
                var child = _traceRepository.GetChildTrace(parentTrace.Id, currentActivity.SpanId.ToString());
                // A child trace matching the current span takes the log instead of the root;
                // without one the root keeps it.
                if (child != null)
                    parentTrace = child;

                CreateLog(log, parentTrace);
                _traceRepository.Update(parentTrace);
            }
        }

        return ExportResult.Success;
    }

    private void CreateSystemTraceAndAddLogs(LogRecord log)
    {
        Trace trace = null;
        // An empty id means this exporter has saved no system trace yet; a failed lookup also
        // leads to a fresh one.
        if (!string.IsNullOrEmpty(this.sharedSystemTraceId))
        {
            trace = _traceRepository.GetById(this.sharedSystemTraceId);
        }

        if (trace == null)
        {
            trace = Trace.Start(this._monitoringSettings.Service.Name, RequestMethod.Unknown, SYSTEM_TRACE_NAME, SYSTEM_OPERATION_NAME, Guid.NewGuid().ToString(), this._currentUser.GetUserId(), null);
        }

        CreateLog(log, trace);
        // Runs on every call, so the shared trace's end time and duration are restamped to cover
        // the latest log.
        trace.Complete();
        _traceRepository.AddOrUpdate(trace);
        this.sharedSystemTraceId = trace.Id;
    }

    private void CreateTraceAndAddLogs(LogRecord log, Activity activity)
    {
        var serviceName = _monitoringSettings.Service.Name;
        var method = RequestMethod.Unknown;
        var path = activity.DisplayName;
        var operationName = activity.OperationName;
        var traceId = activity.TraceId.ToString();
        var actorId = _currentUser.GetUserId();
        // Activity tags become attributes; null Tags gives null, which the Trace constructor
        // replaces with an empty map.
        var attributes = activity.Tags?.ToDictionary(t => t.Key, t => t.Value);
        var trace = Trace.Start(serviceName, method, path, operationName, traceId, actorId, attributes);
        _traceRepository.AddOrUpdate(trace);
        CreateLog(log, trace);
    }

    private void CreateLog(LogRecord logRecord, Trace trace)
    {
        // The entry takes the trace's id, actor and service, and the logging level is cast to the
        // domain LogLevel by numeric value.
        var log = Log.Create(trace.Id, trace.ActorId, trace.ServiceName, logRecord.FormattedMessage, (LogLevel)logRecord.LogLevel, logRecord.Exception?.ToString(), logRecord.CategoryName);
        log.SetDuration(logRecord.GetLogDuration());

        _logRepository.Add(log);
    }
}
