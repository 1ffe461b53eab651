/*
 * Builds a per-second series of one metric for a recent window. Handle checks the window and lists
 * every whole second from its start to now. It then fetches the metric's type and its values per
 * second, and fills the series by carrying the last seen value forward.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetricInsights;

internal class GetMetricInsightsUseCase : BaseQueryHandler, IRequestHandler<GetMetricInsightsRequest, IEnumerable<GetMetricInsightsDto>>
{
    private readonly IMetricRepository _metricRepository;
    private const int METRIC_TIMERANGE_MIN_IN_MINUTES = 1;
    private const int METRIC_TIMERANGE_MAX_IN_MINUTES = 20;

    public GetMetricInsightsUseCase(IMapper mapper, IMetricRepository metricRepository, ILogger<GetMetricInsightsUseCase> logger)
        : base(mapper, logger)
    {
        _metricRepository = metricRepository;
    }

    public async Task<IEnumerable<GetMetricInsightsDto>> Handle(GetMetricInsightsRequest request, CancellationToken cancellationToken)
    {
        // Both bounds are inclusive, so 1 and 20 minutes pass while 0 or 21 throw.
        if (request.FromLastMinutes < METRIC_TIMERANGE_MIN_IN_MINUTES || request.FromLastMinutes > METRIC_TIMERANGE_MAX_IN_MINUTES)
        {
            throw MonitoringExceptions.MetricInsightsTimeRangeIsLimited(METRIC_TIMERANGE_MIN_IN_MINUTES, METRIC_TIMERANGE_MAX_IN_MINUTES);
        }

        var insights = new List<GetMetricInsightsDto>();
        var fromTime = DateTime.UtcNow.AddMinutes(-request.FromLastMinutes);
        var toTime = DateTime.UtcNow;

        // With 5 minutes, the span is just over 300 seconds because UtcNow is read twice. The cast
        // truncates it to 300, and the +1 gives 301 slots. Each slot drops its sub-second ticks,
        // so 12:00:00.7 becomes 12:00:00 and can match the repository's per-second keys.
        var allSeconds = Enumerable.Range(0, (int)(toTime - fromTime).TotalSeconds + 1)
            .Select(offset =>
            {
                var time = fromTime.AddSeconds(offset);
                return time.AddTicks(-time.Ticks % TimeSpan.TicksPerSecond);
            })
            .ToList();

        var metricType = await _metricRepository.GetMetricType(request.MetricName);
        var metricsBySecond = await _metricRepository.GetMetricsBySecond(request.ServiceName, request.MetricName, fromTime, toTime, metricType);

        // Seconds before the first sample report 0, and later gaps repeat the previous value.
        var lastKnownValue = 0d;
        foreach (var second in allSeconds)
        {
            if (metricsBySecond.TryGetValue(second, out var value))
            {
                lastKnownValue = value;
            }

            insights.Add(new GetMetricInsightsDto
            {
                Time = second.ToString("HH:mm:ss"),
                Value = lastKnownValue
            });
        }

        return insights;
    }
}
