/*
 * Contract for stored Log entries beyond the base repository: lookup by trace, filtered search,
 * counts, level counts by date and removal by retention days.
 */
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Monitoring.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Monitoring.Domain;

public interface ILogRepository : IBaseRepository<Log>
{
    Task<IEnumerable<Log>> GetLogsByTraceId(string traceId);
    Task<IEnumerable<Log>> Search(string serviceName, LogLevel? logLevel, string term, int takeCount, DateTime? fromDateTime, DateTime? toDateTime);
    /// <summary>
    /// The two LogsCount overloads differ by parameters: this one returns a count per level, the
    /// next a single total for a trace.
    /// </summary>
    Task<Dictionary<LogLevel, long>> LogsCount(string serviceName, string term);
    Task<long> LogsCount(string traceId);
    Task<IEnumerable<LogLevelDateCountModel>> GetLogLevelDateCounts(string serviceName, DateTime fromDateTime, DateTime toDateTime);
    Task RemoveOldLogs(int daysRetentionLimit);
}
