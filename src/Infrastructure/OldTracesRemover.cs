/*
 * Deletes old traces and old logs from storage, passing one configured day limit to both
 * repositories in turn.
 */
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Monitoring.Domain;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal class OldTracesRemover : IOldTracesRemover
{
    private readonly ILogger<OldTracesRemover> _logger;
    private readonly ITraceRepository _traceRepository;
    private readonly ILogRepository _logRepository;

    protected readonly ISettingAccessorService _settingAccessorService;

    public OldTracesRemover(ISettingAccessorService settingAccessorService, ILogger<OldTracesRemover> logger, ITraceRepository traceRepository, ILogRepository logRepository)
    {
        _settingAccessorService = settingAccessorService;
        _logger = logger;
        _traceRepository = traceRepository;
        _logRepository = logRepository;
    }

    public async Task Remove()
    {
        _logger.LogDebug("Removing old traces and logs ...");

        // Both deletions use LogsDaysRetentionLimit, so traces and logs share one retention
        // window. They are awaited one after the other, traces first, so if trace removal throws,
        // log removal does not run.
        await _traceRepository.RemoveOldTraces(_settingAccessorService.Settings.Monitoring.LogsDaysRetentionLimit);
        await _logRepository.RemoveOldLogs(_settingAccessorService.Settings.Monitoring.LogsDaysRetentionLimit);
    }
}
