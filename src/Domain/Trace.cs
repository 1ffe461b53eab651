/*
 * Models one traced operation that starts Pending with a UTC start time and later becomes
 * Completed or Incomplete. Complete stamps the end time and derives Duration, SetAsChildTrace
 * re-identifies it under a parent span, and Attributes is a mutable map that is never null after
 * construction.
 */
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Monitoring.Domain;
public sealed class Trace : Entity
{
    public Trace(string serviceName, RequestMethod method, string path, string operationName, string traceId, string actorId, Dictionary<string, string> attributes)
    {
        // The caller's trace id becomes the entity id, so a lookup by trace id finds this record
        // until SetAsChildTrace replaces it.
        SetId(traceId);
        ServiceName = serviceName;
        Path = path;
        Method = method;
        OperationName = operationName;
        Status = TraceStatus.Pending;
        Attributes = attributes ?? new Dictionary<string, string>();
        StartDateTime = Timestamp.CreateUtcNow();
        ActorId = actorId;
    }

    public string ParentId { get; private set; }
    public string SpanId { get; private set; }
    public string ActorId { get; private set; }
    public string Path { get; private set; }
    public int StatusCode { get; private set; }
    public RequestMethod Method { get; private set; }
    public string ServiceName { get; private set; }
    public string OperationName { get; private set; }
    public Timestamp StartDateTime { get; private set; }
    public Timestamp EndDateTime { get; private set; }
    public TraceStatus Status { get; private set; }
    public double Duration { get; private set; }
    public Dictionary<string, string> Attributes { get; private set; }

    public static Trace Start(string serviceName, RequestMethod method, string path, string operationName, string traceId, string actorId, Dictionary<string, string> attributes)
    {
        return new Trace(serviceName, method, path, operationName, traceId, actorId, attributes);
    }

    public void Complete()
    {
        Status = TraceStatus.Completed;
        EndDateTime = Timestamp.CreateUtcNow();
        // Milliseconds: a start at 10:00:00.000 and end at 10:00:01.250 give 1250; calling
        // Complete again restamps the end and recomputes from the original start.
        Duration = (EndDateTime.DateTime -  StartDateTime.DateTime).TotalMilliseconds;
    }

    public void SetAsIncomplete()
    {
        Status = TraceStatus.Incomplete;
    }

    public void SetAsChildTrace(string parentId, string spanId)
    {
        // A fresh GUID keeps the child from colliding with the parent, whose id is the trace id
        // itself.
        SetId(Guid.NewGuid().ToString());
        ParentId = parentId;
        SpanId = spanId;
    }

    public void AddAttribute(string key, string value)
    {
        if (Attributes.ContainsKey(key))
        {
            Attributes[key] = value;
            return;
        }

        Attributes.Add(key, value);
    }

    public void SetStatusCode(int statusCode)
    {
        StatusCode = statusCode;
    }
}
