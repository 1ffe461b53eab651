/*
 * Exposes log queries as an application service: each method wraps its arguments in a request
 * object and hands it to the inherited request dispatcher, returning the dispatcher's Result
 * unchanged. No filtering or validation happens here; search and insight inputs are copied field
 * by field into their requests.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.UseCases.Logs.GetLogLevelInsights;
using SeldeLia.DevKit.Monitoring.UseCases.Logs.GetLogsByTraceId;
using SeldeLia.DevKit.Monitoring.UseCases.Logs.SearchLogs;

namespace SeldeLia.DevKit.Monitoring.Services.Logs
{
    internal class LogService(
        IRequestDispatcher requestDispatcher) : ApplicationService(requestDispatcher), ILogService
    {
        public async Task<Result<IEnumerable<GetLogDto>>> GetLogsByTraceId(string traceId)
        {
            return await _requestDispatcher.SendQuery(new GetLogsByTraceIdRequest(traceId));
        }

        public async Task<Result<SearchLogsOutputDto>> SearchLogs(SearchLogsInputDto input)
        {
            return await _requestDispatcher.SendQuery(new SearchLogsRequest(input.ServiceName, input.LogLevel, input.Term, input.TakeCount, input.FromDateTime, input.ToDateTime));
        }

        public async Task<Result<IEnumerable<GetLogLevelInsightsDto>>> GetLogLevelInsights(SearchInsightsInputDto input)
        {
            // Only the insights query carries query options; the argument given here is true.
            var options = new QueryOptions(true);
            return await _requestDispatcher.SendQuery(new GetLogLevelInsightsRequest(input.ServiceName, input.FromDateTime, input.ToDateTime, options));
        }
    }
}
