/*
 * Trace queries wrapped in a Result: one trace by id, a search returning a SearchOutputDto of
 * traces, and trace and status-code insights that take the same SearchInsightsInputDto.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.Services.Traces;

public interface ITraceService
{
    Task<Result<GetTraceDto>> GetTrace(string traceId);
    Task<Result<SearchOutputDto<GetTraceDto>>> SearchTraces(SearchTracesInputDto input);
    Task<Result<IEnumerable<GetTraceInsightsDto>>> GetTraceInsights(SearchInsightsInputDto input);
    Task<Result<IEnumerable<GetStatusCodeInsightsDto>>> GetStatusCodeInsights(
         SearchInsightsInputDto input);
}
