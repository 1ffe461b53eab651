/*
 * Query for trace counts per calendar day between two date-times, optionally filtered to one
 * service name; days without traces get a count of zero.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.GetTraceInsights;

[DoNotLogQueryResult]
internal class GetTraceInsightsRequest(string? serviceName,
                                      DateTime fromDateTime,
                                      DateTime toDateTime,
                                      QueryOptions? options = null) : BaseQuery<IEnumerable<GetTraceInsightsDto>>(options)
{
    public string? ServiceName { get; } = serviceName;
    public DateTime FromDateTime { get; } = fromDateTime;
    public DateTime ToDateTime { get; } = toDateTime;
}
