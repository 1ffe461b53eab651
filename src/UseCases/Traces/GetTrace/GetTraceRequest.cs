/*
 * Query for one trace by its id, returning GetTraceDto, with optional QueryOptions.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.GetTrace;

[DoNotLogQueryResult]
internal class GetTraceRequest(string traceId, QueryOptions? options = null) : BaseQuery<GetTraceDto>(options)
{
    public string TraceId { get; } = traceId;
}
