/*
 * Output shape for one log entry; it carries the trace, service, category, message, exception
 * text, level and duration fields of Log but not ActorId.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Monitoring.Domain;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class GetLogDto : GetEntityDto
{
    public GetLogDto()
    {
    }

    public string TraceId { get; set; }
    public string ServiceName { get; set; }
    public string CategoryName { get; set; }
    public string Message { get; set; }
    public string Exception { get; set; }
    public LogLevel LogLevel { get; set; }
    public double Duration { get; set; }
}
