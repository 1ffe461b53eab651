/*
 * Service storage over the base repository, with asynchronous and synchronous lookup by name plus
 * name listing.
 */
using SeldeLia.DevKit.Domain.Services;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Monitoring.Domain;

public interface IServiceRepository : IBaseRepository<Service>
{
    Task<Service> GetByNameAsync(string name);
    Task<IEnumerable<string>> GetServiceNames();
    Service GetByName(string name);

}
