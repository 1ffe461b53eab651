/*
 * Searches traces page by page. SearchTracesRequest carries the filters, paging and sort settings;
 * SearchTracesUseCase first rewrites the free-text term, then asks the repository for one page
 * and, with the same filters, for the total match count. Each trace on the page is mapped to
 * GetTraceDto and given the actor's email and its log count before being returned with the total.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.SearchTraces;

[DoNotLogQueryResult]
internal class SearchTracesRequest(string serviceName,
                          string actorId,
                          string term,
                          RequestMethod? requestMethod,
                          int pageNumber,
                          int recordsPerPage,
                          SortOrder sortOrder,
                          TraceSortBy sortBy,
                          DateTime? fromDateTime,
                          DateTime? toDateTime,
                          QueryOptions? options = null) : BaseQuery<SearchOutputDto<GetTraceDto>>(options)
{
    public string ServiceName { get; } = serviceName;
    public string ActorId { get; } = actorId;
    public string Term { get; } = term;
    public int RecordsPerPage { get; } = recordsPerPage;
    public int PageNumber { get; } = pageNumber;
    public SortOrder SortOrder { get; } = sortOrder;
    public RequestMethod? RequestMethod { get; } = requestMethod;
    public TraceSortBy SortBy { get; } = sortBy;
    public DateTime? FromDateTime { get; } = fromDateTime;
    public DateTime? ToDateTime { get; } = toDateTime;
}

internal class SearchTracesUseCase(ITraceRepository traceRepository,
                                  IMapper mapper,
                                  IUserAccessorService userAccessorService,
                                  ILogger<SearchTracesUseCase> logger,
                                  ILogRepository logRepository) : BaseQueryHandler(mapper, logger), IRequestHandler<SearchTracesRequest, SearchOutputDto<GetTraceDto>>
{
    private readonly ITraceRepository _traceRepository = traceRepository;
    private readonly IUserAccessorService _userAccessorService = userAccessorService;
    private readonly ILogRepository _logRepository = logRepository;

    public async Task<SearchOutputDto<GetTraceDto>> Handle(SearchTracesRequest request, CancellationToken cancellationToken)
    {
        // The rewritten term, not request.Term, goes to both the page query and the count, so the
        // total describes the same search.
        var term = await ReplaceSearchedActorEmailWithActorId(request.Term);

        var traces = await _traceRepository.Search(request.ServiceName, request.ActorId, term, request.RequestMethod, request.PageNumber,
                                              request.RecordsPerPage, request.SortBy, request.SortOrder, request.FromDateTime, request.ToDateTime);

        // Same filters as the page query but no paging or sort arguments, giving the total that
        // the page alone cannot report.
        var totalRecords = await _traceRepository.TracesCount(request.ServiceName, request.ActorId, term, request.RequestMethod, request.FromDateTime, request.ToDateTime);

        var tracesDto = _mapper.Map<IEnumerable<GetTraceDto>>(traces);

        // Two awaited lookups per item, one after the other, so a page of N traces makes 2N extra
        // calls.
        foreach (var item in tracesDto)
        {
            item.ActorEmail = await _userAccessorService.GetEmailByUserIdIfExists(item.ActorId);
            item.LogsCount = await _logRepository.LogsCount(item.Id);
        }

        return new SearchOutputDto<GetTraceDto>
        {
            TotalRecords = totalRecords,
            Items = tracesDto
        };
    }

    /// <summary>
    /// Lets a user search by email: a blank term becomes an empty string, a valid email that
    /// resolves to a user id is replaced by that id, and any other term is returned trimmed; for
    /// example "  abc  " becomes "abc" with no lookup, since it is not an email.
    /// </summary>
    private async Task<string> ReplaceSearchedActorEmailWithActorId(string term)
    {
        if (term.IsNullOrEmptyOrWhiteSpace())
            return string.Empty;

        term = term.Trim();

        // The email check and the lookup both see the trimmed term.
        if (InputValidator.IsValidEmail(term))
        {
            var userId = await _userAccessorService.GetUserIdByEmailIfExists(term);

            // If the lookup gives a blank id, the trimmed email stays the search term.
            if (!userId.IsNullOrEmptyOrWhiteSpace())
                term = userId;
        }
        return term;
    }
}
