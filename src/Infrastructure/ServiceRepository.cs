/*
 * Repository for service documents. It adds name-based lookups and a list of distinct names to the
 * generic base repository, all on the same Services collection the base receives.
 */
using SeldeLia.DevKit.Monitoring.Domain;
using MongoDB.Driver;
using SeldeLia.DevKit.Infrastructure.Database;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal class ServiceRepository : MongoDbBaseRepository<Service>, IServiceRepository
{
    private readonly IMongoCollection<Service> _services;

    public ServiceRepository(MonitoringDbContext dbContext) : base(dbContext.Services)
    {
        _services = dbContext.Services;
    }

    public async Task<Service?> GetByNameAsync(string name)
    {
        // Returns the first match or null. The unique Name index means there is at most one match.
        return await _services.Find(t => t.Name == name).FirstOrDefaultAsync();
    }

    public Service? GetByName(string name)
    {
        return _services.Find(t => t.Name == name).FirstOrDefault();
    }

    public async Task<IEnumerable<string>> GetServiceNames()
    {
        // The field is given as the string "Name", so it must match the stored element name; the
        // empty filter collects names from the whole collection.
        return await _services.Distinct<string>("Name", FilterDefinition<Service>.Empty).ToListAsync();
    }
}
