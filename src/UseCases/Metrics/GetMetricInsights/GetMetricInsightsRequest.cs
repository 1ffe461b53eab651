/*
 * Query for a per-second series of one metric in one service over the last FromLastMinutes
 * minutes; the handler accepts only 1 to 20 minutes. It is marked DoNotLog and passes QueryOptions
 * to BaseQuery.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetricInsights;

[DoNotLog]
internal class GetMetricInsightsRequest : BaseQuery<IEnumerable<GetMetricInsightsDto>>
{
    public GetMetricInsightsRequest(string serviceName, string metricName, int fromLastMinutes, QueryOptions options = null)
        : base(options)
    {
        ServiceName = serviceName;
        MetricName = metricName;
        FromLastMinutes = fromLastMinutes;
    }

    public string ServiceName { get; }
    public string MetricName { get; }
    public int FromLastMinutes { get; }
}
