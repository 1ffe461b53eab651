/*
 * Turns the repository's per-status-code trace counts for a service and time window into
 * GetStatusCodeInsightsDto items sorted by status code.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.GetStatusCodeInsights;

internal class GetStatusCodeInsightsUseCase(IMapper mapper,
                                            ITraceRepository traceRepository,
                                            ILogger<GetStatusCodeInsightsUseCase> logger) : BaseQueryHandler(mapper,
    logger), IRequestHandler<GetStatusCodeInsightsRequest, IEnumerable<GetStatusCodeInsightsDto>>
{
    private readonly ITraceRepository _traceRepository = traceRepository;

    /// <summary>
    /// Entries with status code 0 are dropped before sorting; for example counts for 500, 0 and 200
    /// come back as 200 then 500. ToList runs the filter and sort once, here.
    /// </summary>
    public async Task<IEnumerable<GetStatusCodeInsightsDto>> Handle(GetStatusCodeInsightsRequest request, CancellationToken cancellationToken)
        => (await _traceRepository.GetStatusCodeInsights(request.ServiceName, request.FromDateTime, request.ToDateTime))
            .Where(i => i.StatusCode != 0)
            .OrderBy(i => i.StatusCode)
            .Select(i => new GetStatusCodeInsightsDto
            {
                StatusCode = i.StatusCode,
                Count = i.Count
            }).ToList();
}
