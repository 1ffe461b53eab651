/*
 * Turns repository counts of logs per level and day into a gap-free series for every log level.
 * Handle lists each calendar day in the range, fetches the raw counts and indexes them by level
 * and then by date. It then emits one DTO per LogLevel value with a data point for each day, using
 * 0 wherever the repository returned no row.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using LogLevel = SeldeLia.DevKit.Monitoring.Domain.LogLevel;

namespace SeldeLia.DevKit.Monitoring.UseCases.Logs.GetLogLevelInsights;

internal class GetLogLevelInsightsUseCase : BaseQueryHandler, IRequestHandler<GetLogLevelInsightsRequest, IEnumerable<GetLogLevelInsightsDto>>
{
    private readonly ILogRepository _logRepository;

    public GetLogLevelInsightsUseCase(ILogRepository logRepository, IMapper mapper, ILogger<GetLogLevelInsightsUseCase> logger)
        : base(mapper, logger)
    {
        _logRepository = logRepository;
    }

    public async Task<IEnumerable<GetLogLevelInsightsDto>> Handle(GetLogLevelInsightsRequest request, CancellationToken cancellationToken)
    {
        // Build the full list of dates
        var allDates = Enumerable.Range(0, (request.ToDateTime.Date - request.FromDateTime.Date).Days + 1)
            .Select(offset => request.FromDateTime.AddDays(offset).Date)
            .ToList();

        // Run query
        var rawData = await _logRepository.GetLogLevelDateCounts(
            request.ServiceName, request.FromDateTime, request.ToDateTime);

        // Group by LogLevel, then by date
        var grouped = rawData
            .GroupBy(x => x.LogLevel)
            .ToDictionary(g => g.Key, g => g.ToDictionary(x => x.Date, x => x.Count));

        // Return full result set per log level
        return Enum.GetValues<LogLevel>().Select(logLevel =>
        {
            var dataPoints = allDates.Select(date => new GetLogLevelInsightsDataPointsDto
            {
                Date = date.ToShortDateString(request.FromDateTime, request.ToDateTime),
                Count = grouped.TryGetValue(logLevel, out var levelData) && levelData.TryGetValue(date, out var count)
                    ? count
                    : 0
            }).ToList();

            return new GetLogLevelInsightsDto
            {
                LogLevel = logLevel,
                Data = dataPoints
            };
        });
    }
}
