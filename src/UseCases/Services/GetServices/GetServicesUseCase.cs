/*
 * Handles GetServicesRequest by loading the service list from the repository with no filter and
 * mapping it to GetServiceDto.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Services.GetServices;

internal class GetServicesUseCase(IMapper mapper, IServiceRepository serviceRepository, ILogger<GetServicesUseCase> logger) : BaseQueryHandler(mapper, logger),
    IRequestHandler<GetServicesRequest, IEnumerable<GetServiceDto>>
{
    private readonly IServiceRepository _serviceRepository = serviceRepository;

    public async Task<IEnumerable<GetServiceDto>> Handle(GetServicesRequest request, CancellationToken cancellationToken)
    {
        var services = await _serviceRepository.GetListAsync();

        // The mapper comes from BaseQueryHandler; its profiles are registered in Startup.
        return _mapper.Map<IEnumerable<GetServiceDto>>(services);
    }
}
