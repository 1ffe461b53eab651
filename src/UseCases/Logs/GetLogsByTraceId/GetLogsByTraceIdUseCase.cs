/*
 * Handles the logs-by-trace query by loading the trace's log entries from the log repository and
 * mapping them with AutoMapper into GetLogDto items. No filtering, ordering or not-found check
 * happens here, so the result holds whatever the repository returns.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Logs.GetLogsByTraceId;

internal class GetLogsByTraceIdUseCase : BaseQueryHandler, IRequestHandler<GetLogsByTraceIdRequest, IEnumerable<GetLogDto>>
{
    private readonly ILogRepository _logRepository;

    public GetLogsByTraceIdUseCase(ILogRepository logRepository, IMapper mapper, ILogger<GetLogsByTraceIdUseCase> logger)
        : base(mapper, logger)
    {
        _logRepository = logRepository;
    }

    public async Task<IEnumerable<GetLogDto>> Handle(GetLogsByTraceIdRequest request, CancellationToken cancellationToken)
    {
        var logs = await _logRepository.GetLogsByTraceId(request.TraceId);
        return _mapper.Map<IEnumerable<GetLogDto>>(logs);
    }
}
