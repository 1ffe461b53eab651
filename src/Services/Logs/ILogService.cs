/*
 * Log queries, each wrapped in a Result: logs for one trace id, a paged search, and per-level
 * insights for a search input.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.Services.Logs;

public interface ILogService
{
    Task<Result<IEnumerable<GetLogDto>>> GetLogsByTraceId(string traceId);
    Task<Result<SearchLogsOutputDto>> SearchLogs(SearchLogsInputDto input);
    Task<Result<IEnumerable<GetLogLevelInsightsDto>>> GetLogLevelInsights(SearchInsightsInputDto input);
}
