/*
 * Deletes a service by id after confirming it exists; an unknown id raises ServiceNotFound and
 * nothing is deleted, otherwise the record is removed and a CommandResult carrying the id is
 * returned.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Services.RemoveService;

internal class RemoveServiceUseCase(IServiceRepository serviceRepository,
                                  IRequestDispatcher requestDispatcher,
                                  ILogger<RemoveServiceUseCase> logger) : BaseCommandHandler(requestDispatcher, logger),
    IRequestHandler<RemoveServiceRequest, CommandResult>
{
    private readonly IServiceRepository _serviceRepository = serviceRepository;

    public async Task<CommandResult> Handle(RemoveServiceRequest request, CancellationToken cancellationToken)
    {
        // The loaded service serves only as an existence check; nothing else reads it.
        var service = await _serviceRepository.GetByIdAsync(request.Id);

        if (service is null)
            throw MonitoringExceptions.ServiceNotFound(request.Id);

        await _serviceRepository.DeleteAsync(request.Id);

        return CommandResult.Create("", request.Id);
    }
}
