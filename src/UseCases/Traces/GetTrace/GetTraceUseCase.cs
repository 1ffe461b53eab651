/*
 * Loads a single trace, throws TraceNotFound when the id matches nothing, maps it to GetTraceDto
 * and then sets two fields from other sources: the actor's email from the user accessor and the
 * number of logs stored for the trace.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.GetTrace;

internal class GetTraceUseCase:BaseQueryHandler, IRequestHandler<GetTraceRequest, GetTraceDto>
{
    private readonly ITraceRepository _traceRepository;
    private readonly ILogRepository _logRepository;
    private readonly IUserAccessorService _userAccessorService;

    public GetTraceUseCase(IMapper mapper,
                           ITraceRepository traceRepository,
                           ILogger<GetTraceUseCase> logger,
                           IUserAccessorService userAccessorService,
                           ILogRepository logRepository) : base(mapper, logger) 
    { 
        _traceRepository = traceRepository;
        _userAccessorService = userAccessorService;
        _logRepository = logRepository;
    }

    public async Task<GetTraceDto> Handle(GetTraceRequest request, CancellationToken cancellationToken)
    {
        var trace = await _traceRepository.GetByIdAsync(request.TraceId);

        if (trace is null)
            throw MonitoringExceptions.TraceNotFound(request.TraceId);

        var traceDto = _mapper.Map<GetTraceDto>(trace);

        // The two lookups are awaited one after the other; the email lookup takes trace.ActorId as
        // stored, and the log count uses trace.Id.
        traceDto.ActorEmail = await _userAccessorService.GetEmailByUserIdIfExists(trace.ActorId);
        traceDto.LogsCount = await _logRepository.LogsCount(trace.Id);

        return traceDto;
    }
}
