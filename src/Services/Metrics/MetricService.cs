/*
 * Exposes metric queries as an application service: each method builds a request from its
 * arguments and sends it through the inherited request dispatcher, returning the Result it
 * produces without further processing.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetric;
using SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetricInsights;
using SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetricNames;

namespace SeldeLia.DevKit.Monitoring.Services.Metrics
{
    internal class MetricService(
        IRequestDispatcher requestDispatcher) : ApplicationService(requestDispatcher), IMetricService
    {
        public async Task<Result<GetMetricDto>> GetMetric(string metricName)
        {
            return await _requestDispatcher.SendQuery(new GetMetricRequest(metricName));
        }

        public async Task<Result<IEnumerable<string>>> GetMetricNames()
        {
            return await _requestDispatcher.SendQuery(new GetMetricNamesRequest());
        }

        public async Task<Result<IEnumerable<GetMetricInsightsDto>>> GetMetricInsights(SearchMetricInsightsInputDto input)
        {
            // The insight window is passed as a count of recent minutes rather than the from/to
            // range used by the log queries.
            return await _requestDispatcher.SendQuery(new GetMetricInsightsRequest(input.ServiceName, input.MetricName, input.FromLastMinutes));
        }
    }
}
