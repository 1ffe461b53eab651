/*
 * Metric queries wrapped in a Result: one metric by name, all metric names, and insights for a
 * search input.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.Services.Metrics;

public interface IMetricService
{
    Task<Result<GetMetricDto>> GetMetric(string metricName);
    Task<Result<IEnumerable<string>>> GetMetricNames();
    Task<Result<IEnumerable<GetMetricInsightsDto>>> GetMetricInsights(
        SearchMetricInsightsInputDto input);
}
