/*
 * Handles the service-names query by returning the names from the service repository unchanged.
 * The request object is not read, and the mapper and logger are only passed to BaseQueryHandler;
 * ServiceService sends this query from GetServiceNames.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Monitoring.Domain;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Services.GetServiceNames;

internal class GetServiceNamesUseCase : BaseQueryHandler, IRequestHandler<GetServiceNamesRequest, IEnumerable<string>>
{
    private readonly IServiceRepository _serviceRepository;

    public GetServiceNamesUseCase(
        IMapper mapper,
        IServiceRepository serviceRepository,
        ILogger<GetServiceNamesUseCase> logger)
        : base(mapper, logger)
    {
        _serviceRepository = serviceRepository;
    }

    public async Task<IEnumerable<string>> Handle(GetServiceNamesRequest request, CancellationToken cancellationToken)
    {
        return await _serviceRepository.GetServiceNames();
    }
}
