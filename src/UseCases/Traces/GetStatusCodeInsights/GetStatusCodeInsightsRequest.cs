/*
 * Query for trace counts grouped by status code within a date-time window, optionally narrowed to
 * one service name, which may be null and is passed on as is.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.GetStatusCodeInsights;

[DoNotLogQueryResult]
internal class GetStatusCodeInsightsRequest(string? serviceName,
                                      DateTime fromDateTime,
                                      DateTime toDateTime,
                                      QueryOptions? options = null) : BaseQuery<IEnumerable<GetStatusCodeInsightsDto>>(options)
{
    public string? ServiceName { get; } = serviceName;
    public DateTime FromDateTime { get; } = fromDateTime;
    public DateTime ToDateTime { get; } = toDateTime;
}
