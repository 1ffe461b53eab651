/*
 * Log search result: the matching entries plus per-level counts, both initialised empty so an
 * empty result needs no null checks.
 */
using SeldeLia.DevKit.Monitoring.Domain;
using System.Collections.Generic;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class SearchLogsOutputDto
{
    public SearchLogsOutputDto()
    {
        Logs = new List<GetLogDto>();
        LogLevels = new Dictionary<LogLevel, long>();
    }

    public IEnumerable<GetLogDto> Logs { get; set; }
    public Dictionary<LogLevel, long> LogLevels { get; set; }
}
