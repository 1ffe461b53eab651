/*
 * Query for a log search with an optional service name, level and free-text term, a take count and
 * an optional time window, with QueryOptions passed to BaseQuery. The nullable level and dates are
 * stored as given and reach the repository unchanged, and the class carries the DoNotLog
 * attribute.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.UseCases.Logs.SearchLogs;

[DoNotLog]
internal class SearchLogsRequest : BaseQuery<SearchLogsOutputDto>
{
    public SearchLogsRequest(
        string serviceName,
        LogLevel? logLevel,
        string term,
        int takeCount,
        DateTime? fromDateTime,
        DateTime? toDateTime,
        QueryOptions options = null)
        : base(options)
    {
        ServiceName = serviceName;
        LogLevel = logLevel;
        Term = term;
        TakeCount = takeCount;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
    }

    public string ServiceName { get; }
    public LogLevel? LogLevel { get; }
    public string Term { get; }
    public int TakeCount { get; }
    public DateTime? FromDateTime { get; }
    public DateTime? ToDateTime { get; }
}
