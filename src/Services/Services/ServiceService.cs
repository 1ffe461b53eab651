/*
 * Exposes service operations by wrapping each call in a request object and handing it to the
 * dispatcher inherited from ApplicationService. Removal goes out as a command, while listing
 * services and listing service names go out as queries. Each Result comes back unchanged, so
 * success, failure and values are decided by the matching handlers.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.UseCases.Services.GetServiceNames;
using SeldeLia.DevKit.Monitoring.UseCases.Services.GetServices;
using SeldeLia.DevKit.Monitoring.UseCases.Services.RemoveService;

namespace SeldeLia.DevKit.Monitoring.Services.Services;

internal class ServiceService : ApplicationService, IServiceService
{
    public ServiceService(IRequestDispatcher requestDispatcher)
        : base(requestDispatcher)
    {
    }

    public async Task<Result<CommandResult>> RemoveService(string id)
    {
        return await _requestDispatcher.SendCommand(new RemoveServiceRequest(id));
    }

    public async Task<Result<IEnumerable<GetServiceDto>>> GetServices()
    {
        return await _requestDispatcher.SendQuery(new GetServicesRequest());
    }

    public async Task<Result<IEnumerable<string>>> GetServiceNames()
    {
        return await _requestDispatcher.SendQuery(new GetServiceNamesRequest());
    }
}
