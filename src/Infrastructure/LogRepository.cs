/*
 * Reads and maintains a MongoDB collection of Log documents: lookup by trace id, filtered text
 * search, counts per level and per level and day, and deletion past a retention window. Most query
 * methods collect filter definitions only for the arguments that are supplied, then join them with
 * And, or use an empty filter when there are none. The result then runs through Find,
 * CountDocuments, DeleteMany or an aggregation pipeline. Every method uses the one collection
 * handle taken from the context at construction, and no call order is required.
 */
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Models;
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal class LogRepository : MongoDbBaseRepository<Log>, ILogRepository
{
    /// <summary>
    /// Holds the same collection passed to the base constructor, so inherited operations and these
    /// queries act on one collection.
    /// </summary>
    private readonly IMongoCollection<Log> _logs;

    public LogRepository(MonitoringDbContext dbContext) : base(dbContext.Logs)
    {
        _logs = dbContext.Logs;
    }

    public async Task<IEnumerable<Log>> GetLogsByTraceId(string traceId)
    {
        return await _logs.Find(log => log.TraceId == traceId).ToListAsync();
    }

    public async Task<IEnumerable<Log>> Search(string serviceName, LogLevel? logLevel, string term, int takeCount, DateTime? fromDateTime, DateTime? toDateTime)
    {
        var builder = Builders<Log>.Filter;
        var filters = new List<FilterDefinition<Log>>();

        if (logLevel != null)
        {
            filters.Add(builder.Eq(log => log.LogLevel, logLevel));
        }

        if (!string.IsNullOrWhiteSpace(serviceName))
        {
            filters.Add(builder.Eq(log => log.ServiceName, serviceName));
        }

        if (fromDateTime != null)
        {
            // Bounds are converted to UTC before comparing with CreationTime.DateTime, and both
            // ends are inclusive.
            filters.Add(builder.Gte(t => t.CreationTime.DateTime, fromDateTime.Value.ToUniversalTime()));
        }

        if (toDateTime != null)
        {
            filters.Add(builder.Lte(t => t.CreationTime.DateTime, toDateTime.Value.ToUniversalTime()));
        }

        if (!string.IsNullOrWhiteSpace(term))
        {
            // Regex.Escape makes the term match literally, and "i" makes it case-insensitive, so
            // "a.b" matches "A.B" inside any of the four fields but not "axb".
            var pattern = new BsonRegularExpression(Regex.Escape(term), "i");
            filters.Add(builder.Or(
                builder.Regex(log => log.ActorId, pattern),
                builder.Regex(log => log.CategoryName, pattern),
                builder.Regex(log => log.Message, pattern),
                builder.Regex(log => log.Exception, pattern)
            ));
        }

        // With no filters the empty filter matches every document. Sorting newest first before
        // Limit returns the takeCount most recent matches.
        var filterDefinition = filters.Any() ? builder.And(filters) : builder.Empty;
        return await _logs.Aggregate()
            .Match(filterDefinition)
            .SortByDescending(log => log.CreationTime.DateTime)
            .Limit(takeCount)
            .ToListAsync();
    }

    /// <summary>
    /// Only levels with at least one matching log appear as keys. Unlike Search, no date range is
    /// applied.
    /// </summary>
    public async Task<Dictionary<LogLevel, long>> LogsCount(string? serviceName, string? term)
    {
        var builder = Builders<Log>.Filter;
        var filters = new List<FilterDefinition<Log>>();

        if (!string.IsNullOrWhiteSpace(serviceName))
        {
            filters.Add(builder.Eq(log => log.ServiceName, serviceName));
        }

        if (!string.IsNullOrWhiteSpace(term))
        {
            var pattern = new BsonRegularExpression(Regex.Escape(term), "i");
            filters.Add(builder.Or(
                builder.Regex(log => log.ActorId, pattern),
                builder.Regex(log => log.CategoryName, pattern),
                builder.Regex(log => log.Message, pattern),
                builder.Regex(log => log.Exception, pattern)
            ));
        }

        var filterDefinition = filters.Any() ? builder.And(filters) : builder.Empty;

        var result = await _logs.Aggregate()
           .Match(filterDefinition)
           .Group(
                log => log.LogLevel,
                group => new
                {
                    LogLevel = group.Key,
                    Count = group.Count()
                }
            )
           .ToListAsync();

        // The group count is an int and is widened to long for the dictionary values.
        return result.ToDictionary(x => x.LogLevel, y => (long)y.Count);
    }

    public async Task<long> LogsCount(string traceId)
    {
        var filter = Builders<Log>.Filter.Eq(log => log.TraceId, traceId);
        return await _logs.CountDocumentsAsync(filter);
    }

    public async Task<IEnumerable<LogLevelDateCountModel>> GetLogLevelDateCounts(string serviceName, DateTime fromDateTime, DateTime toDateTime)
    {
        var builder = Builders<Log>.Filter;
        var filters = new List<FilterDefinition<Log>>();

        if (!string.IsNullOrWhiteSpace(serviceName))
        {
            filters.Add(builder.Eq(t => t.ServiceName, serviceName));
        }

        // Both date bounds are always applied here, so only the service name is optional.
        filters.Add(builder.Gte(t => t.CreationTime.DateTime, fromDateTime.ToUniversalTime()));
        filters.Add(builder.Lte(t => t.CreationTime.DateTime, toDateTime.ToUniversalTime()));
        var filter = builder.And(filters);

        // Groups on level plus the calendar day of CreationTime, and the date is rebuilt at
        // midnight. For example, two Error logs and one Warning on one day give two models with
        // counts 2 and 1. The order of levels within the same date is not set.
        return await _logs.Aggregate()
            .Match(filter)
            .Group(
                t => new
                {
                    t.LogLevel,
                    t.CreationTime.Year,
                    t.CreationTime.Month,
                    t.CreationTime.Day
                },
                g => new LogLevelDateCountModel()
                {
                    LogLevel = g.Key.LogLevel,
                    Date = new DateTime(g.Key.Year, g.Key.Month, g.Key.Day),
                    Count = g.LongCount()
                }
            )
            .SortBy(x => x.Date)
            .ToListAsync();
    }

    public Task RemoveOldLogs(int daysRetentionLimit)
    {
        // The cutoff is the current UTC time minus the given days, and only strictly older logs
        // are deleted, so a limit of 0 removes everything created before now. The task is returned
        // unawaited for the caller to await.
        var filter = Builders<Log>.Filter.Lt(e => e.CreationTime.DateTime, DateTime.UtcNow.AddDays(-daysRetentionLimit));
        return _logs.DeleteManyAsync(filter);
    }
}
