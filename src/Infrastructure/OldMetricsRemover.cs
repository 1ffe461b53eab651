/*
 * Deletes stored metrics older than a configured number of days by passing the retention limit to
 * the metric repository.
 */
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Monitoring.Domain;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal class OldMetricsRemover : IOldMetricsRemover
{
    private readonly ILogger<OldMetricsRemover> _logger;
    private readonly IMetricRepository _metricRepository;

    protected readonly ISettingAccessorService _settingAccessorService;

    public OldMetricsRemover(ISettingAccessorService settingAccessorService, ILogger<OldMetricsRemover> logger, IMetricRepository metricRepository)
    {
        _logger = logger;
        _metricRepository = metricRepository;
        _settingAccessorService = settingAccessorService;
    }

    public async Task Remove()
    {
        _logger.LogDebug("Removing old metrics ...");

        // The limit is read from the settings accessor on every call rather than stored in the
        // constructor. Each run therefore uses whatever the accessor returns at that moment. The
        // repository decides how the day count becomes a cutoff.
        await _metricRepository.RemoveOldMetrics(_settingAccessorService.Settings.Monitoring.MetricsDaysRetentionLimit);
    }
}
