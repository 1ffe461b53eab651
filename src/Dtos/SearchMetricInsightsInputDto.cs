/*
 * Selects one service metric over a trailing window in minutes, defaulting to one minute.
 */
namespace SeldeLia.DevKit.Monitoring.Dtos;

public class SearchMetricInsightsInputDto
{
    public SearchMetricInsightsInputDto()
    {
        FromLastMinutes = 1;
    }

    public string ServiceName { get; set; }
    public string MetricName { get; set; }
    public int FromLastMinutes { get; set; }
}
