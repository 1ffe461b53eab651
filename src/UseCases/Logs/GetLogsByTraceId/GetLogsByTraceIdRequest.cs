/*
 * Query holding the trace ID whose logs are wanted, with optional QueryOptions forwarded to
 * BaseQuery; it is marked DoNotLogQueryResult.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.UseCases.Logs.GetLogsByTraceId;

[DoNotLogQueryResult]
internal class GetLogsByTraceIdRequest : BaseQuery<IEnumerable<GetLogDto>>
{
    public GetLogsByTraceIdRequest(string traceId, QueryOptions options = null)
        : base(options)
    {
        TraceId = traceId;
    }

    public string TraceId { get; }
}
