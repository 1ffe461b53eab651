/*
 * Holds one stored log entry tied to a trace id and service; every field is set once through the
 * constructor or Create, except Duration, which only SetDuration changes.
 */
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Monitoring.Domain;

public sealed class Log : SeldeLia.DevKit.Domain.Entities.Entity
{
    public Log(string traceId, string actorId, string serviceName, string message, LogLevel logLevel, string exception, string categoryName)
    {
        TraceId = traceId;
        ActorId = actorId;
        ServiceName = serviceName;
        Message = message;
        Exception = exception;
        LogLevel = logLevel;
        CategoryName = categoryName;
    }

    public string TraceId { get; private set; }
    public string ActorId { get; private set; }
    public string ServiceName { get; private set; }
    public string CategoryName { get; private set; }
    public string Message { get; private set; }
    public string Exception { get; private set; }
    public LogLevel LogLevel { get; private set; }
    /// <summary>
    /// Not a constructor argument, so it stays 0 until SetDuration is called.
    /// </summary>
    public double Duration { get; private set; }

    /// <summary>
    /// Static factory that only forwards its arguments to the constructor, so both paths produce
    /// identical entries.
    /// </summary>
    public static Log Create(string traceId, string actorId, string serviceName, string message, LogLevel logLevel, string exception, string categoryName)
    {
        return new Log(traceId, actorId, serviceName, message, logLevel, exception, categoryName);
    }

    public void SetDuration(double duration)
    {
        Duration = duration;
    }
}
