/*
 * Output shape for a trace, mirroring the Trace entity's fields and adding ActorEmail and
 * LogsCount, neither of which the entity holds. The constructor fills Attributes and both
 * timestamps with empty objects, so a freshly constructed instance has none of them null even
 * before any mapping sets values.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Domain.ValueObjects;
using SeldeLia.DevKit.Monitoring.Domain;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class GetTraceDto : GetEntityDto
{
    public GetTraceDto()
    {
        Attributes = new Dictionary<string, string>();
        StartDateTime = new TimestampDto();
        EndDateTime = new TimestampDto();
    }

    public string ParentId { get; set; }
    public string SpanId { get; set; }
    public string ActorId { get; set; }
    public string ActorEmail { get; set; }
    public RequestMethod Method { get; set; }
    public int StatusCode { get; set; }
    public string Path { get; set; }
    public string ServiceName { get; set; }
    public string OperationName { get; set; }
    public TimestampDto StartDateTime { get; set; }
    public TimestampDto EndDateTime { get; set; }
    public TraceStatus Status { get; set; }
    public double Duration { get; set; }
    public long LogsCount { get; set; }
    public Dictionary<string, string> Attributes { get; set; }
}
