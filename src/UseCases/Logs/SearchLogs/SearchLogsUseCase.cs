/*
 * Runs a log search and reports a count for every log level alongside the matching logs. The term
 * is normalised first, and when it is the email address of a known user it is swapped for that
 * user's ID. The same term then drives both the search and the per-level counts.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;
using LogLevel = SeldeLia.DevKit.Monitoring.Domain.LogLevel;

namespace SeldeLia.DevKit.Monitoring.UseCases.Logs.SearchLogs;

internal class SearchLogsUseCase : BaseQueryHandler, IRequestHandler<SearchLogsRequest, SearchLogsOutputDto>
{
    private readonly ILogRepository _logRepository;
    private readonly IUserAccessorService _userAccessorService;

    public SearchLogsUseCase(
        ILogRepository logRepository,
        IMapper mapper,
        IUserAccessorService userAccessorService,
        ILogger<SearchLogsUseCase> logger)
        : base(mapper, logger)
    {
        _logRepository = logRepository;
        _userAccessorService = userAccessorService;
    }

    public async Task<SearchLogsOutputDto> Handle(SearchLogsRequest request, CancellationToken cancellationToken)
    {
        var term = await ReplaceSearchedActorEmailWithActorId(request.Term);

        var logs = await _logRepository.Search(
            request.ServiceName,
            request.LogLevel,
            term,
            request.TakeCount,
            request.FromDateTime,
            request.ToDateTime);

        // The counts use only the service name and term, not the level, take count or dates, so
        // they show how the matches spread over all levels.
        var levelCounts = await _logRepository.LogsCount(request.ServiceName, term);

        return new SearchLogsOutputDto
        {
            Logs = _mapper.Map<IEnumerable<GetLogDto>>(logs),
            LogLevels = Enum.GetValues<LogLevel>()
                .ToDictionary(
                l => l, 
                l => levelCounts.TryGetValue(l, out var count) ? count : 0)
        };
    }

    /// <summary>
    /// If the term is a valid email address, it should be replaced with the user ID if it exists.
    /// </summary>
    private async Task<string> ReplaceSearchedActorEmailWithActorId(string term)
    {
        // Null, empty or blank terms become an empty string, so the term returned from this method
        // is never null.
        if (term.IsNullOrEmptyOrWhiteSpace())
        {
            return string.Empty;
        }

        term = term.Trim();

        if (InputValidator.IsValidEmail(term))
        {
            var userId = await _userAccessorService.GetUserIdByEmailIfExists(term);

            // When no user matches, the trimmed email itself stays the search term.
            if (!userId.IsNullOrEmptyOrWhiteSpace())
            {
                term = userId;
            }
        }

        return term;
    }
}
