/*
 * Declares the MongoDB context for monitoring data: four typed collections for traces, logs,
 * metrics and services, plus the indexes built on them. The settings and the fixed string "CB_" go
 * straight to the base context, and its code decides how they are used. CreateIndexes is an
 * override, so the base class decides when it runs. It reads all four collection properties, so
 * they must be assigned by then.
 */
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Monitoring.Domain;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal class MonitoringDbContext(MongoDbSettings mongoDbSettings)
    : MongoDbContext(mongoDbSettings, "CB_")
{
    /// <summary>
    /// Initialised to null! so the compiler accepts them as non-nullable; using one before it is
    /// assigned, as CreateIndexes does, throws a NullReferenceException.
    /// </summary>
    public IMongoCollection<Trace> Traces { get; private set; } = null!;
    public IMongoCollection<Log> Logs { get; private set; } = null!;
    public IMongoCollection<Metric> Metrics { get; private set; } = null!;
    public IMongoCollection<Service> Services { get; private set; } = null!;

    /// <summary>
    /// The unique Name index on services makes the server reject a second service with the same
    /// Name with a duplicate key error. The other indexes are non-unique lookups. Index names only
    /// need to be unique within one collection, so Traces and Logs can both use "ActorId" and
    /// "DateTime". MongoDB accepts re-creating an index with the same keys and options. Reusing a
    /// name with different keys or options fails, so changing an index here means dropping the old
    /// one first.
    /// </summary>
    protected override void CreateIndexes()
    {
        // Service indexes
        Services.Indexes.CreateOne(new CreateIndexModel<Service>(Builders<Service>.IndexKeys.Ascending(x => x.Name), new CreateIndexOptions { Name = "Name", Unique = true }));

        // Trace indexes
        Traces.Indexes.CreateOne(new CreateIndexModel<Trace>(Builders<Trace>.IndexKeys.Ascending(x => x.ActorId), new CreateIndexOptions { Name = "ActorId", Unique = false }));
        Traces.Indexes.CreateOne(new CreateIndexModel<Trace>(Builders<Trace>.IndexKeys.Ascending(x => x.StatusCode), new CreateIndexOptions { Name = "StatusCode", Unique = false }));
        Traces.Indexes.CreateOne(new CreateIndexModel<Trace>(Builders<Trace>.IndexKeys.Ascending(x => x.ServiceName), new CreateIndexOptions { Name = "ServiceName", Unique = false }));
        // Indexes the nested DateTime member of CreationTime, which the driver renders as a dotted
        // field path, for queries filtered or sorted by time.
        Traces.Indexes.CreateOne(new CreateIndexModel<Trace>(Builders<Trace>.IndexKeys.Ascending(x => x.CreationTime.DateTime), new CreateIndexOptions { Name = "DateTime", Unique = false }));

        // Log indexes
        Logs.Indexes.CreateOne(new CreateIndexModel<Log>(Builders<Log>.IndexKeys.Ascending(x => x.ActorId), new CreateIndexOptions { Name = "ActorId", Unique = false }));
        Logs.Indexes.CreateOne(new CreateIndexModel<Log>(Builders<Log>.IndexKeys.Ascending(x => x.LogLevel), new CreateIndexOptions { Name = "LogLevel", Unique = false }));
        Logs.Indexes.CreateOne(new CreateIndexModel<Log>(Builders<Log>.IndexKeys.Ascending(x => x.ServiceName), new CreateIndexOptions { Name = "ServiceName", Unique = false }));
        Logs.Indexes.CreateOne(new CreateIndexModel<Log>(Builders<Log>.IndexKeys.Ascending(x => x.CreationTime.DateTime), new CreateIndexOptions { Name = "DateTime", Unique = false }));
        Logs.Indexes.CreateOne(new CreateIndexModel<Log>(Builders<Log>.IndexKeys.Ascending(x => x.TraceId), new CreateIndexOptions { Name = "TraceId", Unique = false }));

        // Metric indexes
        Metrics.Indexes.CreateOne(new CreateIndexModel<Metric>(Builders<Metric>.IndexKeys.Ascending(x => x.ServiceName), new CreateIndexOptions { Name = "ServiceName", Unique = false }));
        Metrics.Indexes.CreateOne(new CreateIndexModel<Metric>(Builders<Metric>.IndexKeys.Ascending(x => x.Name), new CreateIndexOptions { Name = "Name", Unique = false }));
        // This uses the same key path as the trace and log time indexes but is named "Day". The
        // name is only a label, so queries on CreationTime.DateTime can use it all the same.
        Metrics.Indexes.CreateOne(new CreateIndexModel<Metric>(Builders<Metric>.IndexKeys.Ascending(x => x.CreationTime.DateTime), new CreateIndexOptions { Name = "Day", Unique = false }));
    }
}
