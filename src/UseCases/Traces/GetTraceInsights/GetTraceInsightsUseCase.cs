using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.GetTraceInsights;

internal class GetTraceInsightsUseCase(IMapper mapper,
                                            ITraceRepository traceRepository,
                                            ILogger<GetTraceInsightsUseCase> logger) : BaseQueryHandler(mapper, logger),
    IRequestHandler<GetTraceInsightsRequest, IEnumerable<GetTraceInsightsDto>>
{
    private readonly ITraceRepository _traceRepository = traceRepository;

    public async Task<IEnumerable<GetTraceInsightsDto>> Handle(GetTraceInsightsRequest request,
        CancellationToken cancellationToken)
    {
        var insights = new List<GetTraceInsightsDto>();

        // One entry per calendar day, from the start date to the end date inclusive. For example,
        // 1st 10:00 to 3rd 09:00 is 2 days between the dates, +1 gives 3 dates: the 1st to the 3rd.
        // A range within one day yields one date, and an end before the start makes Range throw.
        var allDates = Enumerable.Range(0, (request.ToDateTime.Date - request.FromDateTime.Date).Days + 1)
            .Select(offset => request.FromDateTime.AddDays(offset).Date)
            .ToList();

        var tracesCount = await _traceRepository.GetTracesCountByDay(request.ServiceName, request.FromDateTime, request.ToDateTime);

        // Keys are reduced to dates so they match the generated days. Two keys on the same day
        // would make ToDictionary throw.
        var tracesCountDict = tracesCount.ToDictionary(kv => kv.Key.Date, kv => kv.Value);

        foreach (var date in allDates)
        {
            insights.Add(new GetTraceInsightsDto
            {
                Date = date.ToShortDateString(request.FromDateTime, request.ToDateTime), 
                Count = tracesCountDict.TryGetValue(date, out var count) ? count : 0
            });
        }

        return insights;
    }
}
