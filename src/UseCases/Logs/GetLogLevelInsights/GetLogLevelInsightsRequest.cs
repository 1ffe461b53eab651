/*
 * Query for per-day counts of each log level for one service between two dates. It carries the
 * service name and range plus optional QueryOptions that go to BaseQuery, and it is marked with
 * DoNotLogQueryResult.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.UseCases.Logs.GetLogLevelInsights;

[DoNotLogQueryResult]
internal class GetLogLevelInsightsRequest : BaseQuery<IEnumerable<GetLogLevelInsightsDto>>
{
    public GetLogLevelInsightsRequest(string serviceName, DateTime fromDateTime, DateTime toDateTime, QueryOptions options = null)
        : base(options)
    {
        ServiceName = serviceName;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
    }

    public string ServiceName { get; }
    public DateTime FromDateTime { get; }
    public DateTime ToDateTime { get; }
}
