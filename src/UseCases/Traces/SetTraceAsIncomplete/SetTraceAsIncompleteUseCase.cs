/*
 * Marks one trace incomplete: it loads the trace, raises TraceNotFound when the id is unknown,
 * calls SetAsIncomplete on the loaded object and writes it back, returning a CommandResult with
 * the trace id.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.SetTraceAsIncomplete;

internal class SetTraceAsIncompleteUseCase(ITraceRepository traceRepository,
                                  IRequestDispatcher requestDispatcher,
                                  ILogger<SetTraceAsIncompleteUseCase> logger) : BaseCommandHandler(requestDispatcher, logger),
    IRequestHandler<SetTraceAsIncompleteRequest, CommandResult>
{
    private readonly ITraceRepository _traceRepository = traceRepository;

    public async Task<CommandResult> Handle(SetTraceAsIncompleteRequest request, CancellationToken cancellationToken)
    {
        var trace = await _traceRepository.GetByIdAsync(request.TraceId);

        if (trace is null)
            throw MonitoringExceptions.TraceNotFound(request.TraceId);

        trace.SetAsIncomplete();

        // The state change exists only on the in-memory object until this update stores it.
        await _traceRepository.UpdateAsync(trace);
        
        return CommandResult.Create("", trace.Id);
    }
}
