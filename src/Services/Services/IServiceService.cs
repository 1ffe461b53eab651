/*
 * Service management wrapped in a Result: removal by id returning a CommandResult, plus listing
 * services and their names.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.Services.Services;

public interface IServiceService
{
    Task<Result<CommandResult>> RemoveService(string id);
    Task<Result<IEnumerable<GetServiceDto>>> GetServices();
    Task<Result<IEnumerable<string>>> GetServiceNames();
}
