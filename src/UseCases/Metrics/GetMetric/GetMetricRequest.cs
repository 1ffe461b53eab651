/*
 * Query naming the metric to fetch, with optional QueryOptions forwarded to BaseQuery; it is
 * marked DoNotLogQueryResult.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetric;

[DoNotLogQueryResult]
internal class GetMetricRequest : BaseQuery<GetMetricDto>
{
    public GetMetricRequest(string metricName, QueryOptions options = null)
        : base(options)
    {
        MetricName = metricName;
    }

    public string MetricName { get; }
}
