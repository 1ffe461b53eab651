/*
 * Serves trace reads through the request dispatcher and marks stalled traces on the way out.
 * GetTrace and SearchTraces pass each successfully returned trace through HandleIncompleteTrace.
 * That method may send a SetTraceAsIncompleteRequest command and then change Status on the DTO
 * being returned, so callers see the new status without querying again. The two insight methods
 * only forward the service name and time window, with paging skipped.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.UseCases.Traces.GetStatusCodeInsights;
using SeldeLia.DevKit.Monitoring.UseCases.Traces.GetTrace;
using SeldeLia.DevKit.Monitoring.UseCases.Traces.GetTraceInsights;
using SeldeLia.DevKit.Monitoring.UseCases.Traces.SearchTraces;
using SeldeLia.DevKit.Monitoring.UseCases.Traces.SetTraceAsIncomplete;

namespace SeldeLia.DevKit.Monitoring.Services.Traces;

internal class TraceService : ApplicationService, ITraceService
{
    public TraceService(IRequestDispatcher requestDispatcher)
        : base(requestDispatcher)
    {
    }

    public async Task<Result<GetTraceDto>> GetTrace(string traceId)
    {
        var getTraceResult = await _requestDispatcher.SendQuery(new GetTraceRequest(traceId));

        // Only a successful lookup carries a trace to inspect; a failed Result is returned as is.
        if (getTraceResult.IsSuccess)
        {
            await HandleIncompleteTrace(getTraceResult.Value);
        }

        return getTraceResult;
    }

    public async Task<Result<IEnumerable<GetStatusCodeInsightsDto>>> GetStatusCodeInsights(SearchInsightsInputDto input)
    {
        return await _requestDispatcher.SendQuery(new GetStatusCodeInsightsRequest(
            input.ServiceName, input.FromDateTime, input.ToDateTime, new QueryOptions(skipPaging: true)));
    }

    public async Task<Result<IEnumerable<GetTraceInsightsDto>>> GetTraceInsights(SearchInsightsInputDto input)
    {
        return await _requestDispatcher.SendQuery(new GetTraceInsightsRequest(
            input.ServiceName, input.FromDateTime, input.ToDateTime, new QueryOptions(skipPaging: true)));
    }

    public async Task<Result<SearchOutputDto<GetTraceDto>>> SearchTraces(SearchTracesInputDto input)
    {
        var searchTracesResult = await _requestDispatcher.SendQuery(new SearchTracesRequest(
            input.ServiceName, input.ActorId, input.Term, input.RequestMethod, input.PageNumber, input.RecordsPerPage, input.SortOrder, input.SortBy, input.FromDateTime, input.ToDateTime));

        if (searchTracesResult.IsSuccess)
        {
            // Items are checked one at a time, so a page holding three stale pending traces sends
            // three commands in sequence before the page is returned.
            foreach (var trace in searchTracesResult.Value.Items)
            {
                await HandleIncompleteTrace(trace);
            }
        }

        return searchTracesResult;
    }

    private async Task HandleIncompleteTrace(GetTraceDto trace)
    {
        // Completed traces are returned without any age check or command.
        if (trace.Status == Domain.TraceStatus.Completed)
        {
            return;
        }

        // A trace that is not completed and is older than 20 seconds counts as incomplete. The
        // creation time is UTC, so the age is measured against UTC.
        if (trace.CreationTime.DateTime < DateTime.UtcNow.AddSeconds(-20))
        {
            // The stored status is changed first, and the DTO's Status is then set to match, so
            // the caller sees Incomplete in this same response.
            await _requestDispatcher.SendCommand(new SetTraceAsIncompleteRequest(trace.Id));
            trace.Status = Domain.TraceStatus.Incomplete;
        }
    }
}
