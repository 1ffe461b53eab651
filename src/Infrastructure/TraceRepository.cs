/*
 * Reads, counts, groups and deletes Trace documents in a MongoDB collection taken from
 * MonitoringDbContext. Most queries build a list of filters, adding a service-name match only when
 * a non-blank name is given and bounds on CreationTime, then join them with And before a Find,
 * count or aggregation runs. Search and the six-argument TracesCount apply identical filter rules,
 * so a page of results and its total agree when given the same arguments. Search orders results
 * through BuildSortDefinition before paging.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Models;
using System.Text.RegularExpressions;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal class TraceRepository : MongoDbBaseRepository<Trace>, ITraceRepository
{
    /// <summary>
    /// Holds the same collection handed to the base constructor, so queries here can run against it
    /// directly.
    /// </summary>
    private readonly IMongoCollection<Trace> _traces;
    public TraceRepository(MonitoringDbContext dbContext) : base(dbContext.Traces)
    {
        _traces = dbContext.Traces;
    }

    /// <summary>
    /// Returns one model per distinct status code found among matching traces, with how many traces
    /// carry it; a blank serviceName covers every service.
    /// </summary>
    public async Task<IEnumerable<StatusCodeInsightsModel>> GetStatusCodeInsights(string serviceName,
        DateTime fromDateTime, DateTime toDateTime)
    {
        var filterBuilder = Builders<Trace>.Filter;
        var filters = new List<FilterDefinition<Trace>>();

        if (!string.IsNullOrWhiteSpace(serviceName)) filters.Add(filterBuilder.Eq(t => t.ServiceName, serviceName));
        // Both bounds are inclusive and are used as passed, with no conversion to UTC, unlike the
        // optional bounds in Search.
        filters.Add(filterBuilder.Gte(t => t.CreationTime.DateTime, fromDateTime));
        filters.Add(filterBuilder.Lte(t => t.CreationTime.DateTime, toDateTime));

        var filter = filterBuilder.And(filters);

        return await _traces
            .Aggregate()
            .Match(filter)
            .Group(t => t.StatusCode,
                g => new StatusCodeInsightsModel
                {
                    StatusCode = g.Key,
                    Count = g.Count()
                })
            .ToListAsync();
    }

    /// <summary>
    /// FirstOrDefault yields null when no trace has both this parent and this span id.
    /// </summary>
    public Trace GetChildTrace(string parentId, string spanId)
    {
        return _traces.Find(e => e.ParentId == parentId && e.SpanId == spanId).FirstOrDefault();
    }

    public IEnumerable<Trace> GetChildTraces(string parentId)
    {
        return _traces.Find(e => e.ParentId == parentId).ToList();
    }

    /// <summary>
    /// Lt is strict: with daysRetentionLimit 30, only traces created earlier than the current UTC
    /// time minus 30 days are deleted. The delete task is returned without being awaited here.
    /// </summary>
    public Task RemoveOldTraces(int daysRetentionLimit)
    {
        var filter = Builders<Trace>.Filter.Lt(e => e.CreationTime.DateTime,
            DateTime.UtcNow.AddDays(-daysRetentionLimit));
        return _traces.DeleteManyAsync(filter);
    }

    /// <summary>
    /// Groups the whole collection with no filter, so each status code appears once; no sort stage
    /// is applied, so result order is not set.
    /// </summary>
    public async Task<IEnumerable<int>> GetStatusCodes()
    {
        return await _traces.Aggregate()
            .Group(t => t.StatusCode, g => new { StatusCode = g.Key })
            .Project(g => g.StatusCode)
            .ToListAsync();
    }

    public async Task<IEnumerable<Trace>> Search(string serviceName, string actorId, string term,
        RequestMethod? requestMethod,
        int pageNumber, int recordsPerPage, TraceSortBy sortBy, SortOrder sortOrder, DateTime? fromDateTime = null,
        DateTime? toDateTime = null)
    {
        var filterBuilder = Builders<Trace>.Filter;
        var filters = new List<FilterDefinition<Trace>>();

        if (!string.IsNullOrWhiteSpace(serviceName)) filters.Add(filterBuilder.Eq(t => t.ServiceName, serviceName));
        if (!string.IsNullOrWhiteSpace(actorId)) filters.Add(filterBuilder.Eq(t => t.ActorId, actorId));
        // ToUniversalTime leaves a Utc value unchanged and treats Local or Unspecified values as
        // local time before converting.
        if (fromDateTime is not null) filters.Add(filterBuilder.Gte(t => t.CreationTime.DateTime, fromDateTime.Value.ToUniversalTime()));
        if (toDateTime is not null) filters.Add(filterBuilder.Lte(t => t.CreationTime.DateTime, toDateTime.Value.ToUniversalTime()));
        if (!string.IsNullOrWhiteSpace(term))
        {
            // Escaping makes the term match literally, so "a.b" matches only the text "a.b", not
            // "axb"; the "i" option ignores case, and the Or accepts a hit in any of the three
            // fields.
            var pattern = Regex.Escape(term);
            filters.Add(filterBuilder.Or(
                filterBuilder.Regex(t => t.OperationName, new MongoDB.Bson.BsonRegularExpression(pattern, "i")),
                filterBuilder.Regex(t => t.ActorId, new MongoDB.Bson.BsonRegularExpression(pattern, "i")),
                filterBuilder.Regex(t => t.Path, new MongoDB.Bson.BsonRegularExpression(pattern, "i"))));
        }

        if (requestMethod is not null) filters.Add(filterBuilder.Eq(t => t.Method, requestMethod));

        // With no filters added, Empty matches every document in the collection.
        var filter = filters.Any() ? filterBuilder.And(filters) : filterBuilder.Empty;

        // pageNumber counts from 1: page 3 with 20 records per page skips 40 documents and returns
        // at most 20.
        return await _traces.Find(filter)
            .Sort(BuildSortDefinition(sortBy, sortOrder))
            .Skip(recordsPerPage * (pageNumber - 1))
            .Limit(recordsPerPage)
            .ToListAsync();
    }

    /// <summary>
    /// Builds the same filters as Search so the total fits the pages Search returns for the same
    /// arguments.
    /// </summary>
    public async Task<long> TracesCount(string serviceName, string actorId, string term,
        RequestMethod? requestMethod, DateTime? fromDateTime = null,
        DateTime? toDateTime = null)
    {
        var filterBuilder = Builders<Trace>.Filter;
        var filters = new List<FilterDefinition<Trace>>();

        if (!string.IsNullOrWhiteSpace(serviceName)) filters.Add(filterBuilder.Eq(t => t.ServiceName, serviceName));
        if (!string.IsNullOrWhiteSpace(actorId)) filters.Add(filterBuilder.Eq(t => t.ActorId, actorId));
        if (fromDateTime is not null) filters.Add(filterBuilder.Gte(t => t.CreationTime.DateTime, fromDateTime.Value.ToUniversalTime()));
        if (toDateTime is not null) filters.Add(filterBuilder.Lte(t => t.CreationTime.DateTime, toDateTime.Value.ToUniversalTime()));        
        if (!string.IsNullOrWhiteSpace(term))
        {
            var pattern = Regex.Escape(term);
            filters.Add(filterBuilder.Or(
                filterBuilder.Regex(t => t.OperationName, new MongoDB.Bson.BsonRegularExpression(pattern, "i")),
                filterBuilder.Regex(t => t.ActorId, new MongoDB.Bson.BsonRegularExpression(pattern, "i")),
                filterBuilder.Regex(t => t.Path, new MongoDB.Bson.BsonRegularExpression(pattern, "i"))));
        }

        if (requestMethod is not null) filters.Add(filterBuilder.Eq(t => t.Method, requestMethod));

        var filter = filters.Any() ? filterBuilder.And(filters) : filterBuilder.Empty;

        return await _traces.CountDocumentsAsync(filter);
    }

    /// <summary>
    /// Counts traces with exactly this status code whose creation time falls inside the inclusive
    /// window.
    /// </summary>
    public async Task<long> TracesCount(string serviceName, int statusCode, DateTime fromDateTime, DateTime toDateTime)
    {
        var filterBuilder = Builders<Trace>.Filter;
        var filters = new List<FilterDefinition<Trace>>();

        if (!string.IsNullOrWhiteSpace(serviceName)) filters.Add(filterBuilder.Eq(t => t.ServiceName, serviceName));
        filters.Add(filterBuilder.Gte(t => t.CreationTime.DateTime, fromDateTime));
        filters.Add(filterBuilder.Lte(t => t.CreationTime.DateTime, toDateTime));
        filters.Add(filterBuilder.Eq(t => t.StatusCode, statusCode));
        var filter = filterBuilder.And(filters);

        return await _traces.CountDocumentsAsync(filter);
    }

    /// <summary>
    /// Groups matching traces by the year, month and day of CreationTime, so every key is a date at
    /// midnight; days without traces are absent rather than zero.
    /// </summary>
    public async Task<Dictionary<DateTime, long>> GetTracesCountByDay(string serviceName, DateTime fromDateTime,
        DateTime toDateTime)
    {
        var filterBuilder = Builders<Trace>.Filter;
        var filters = new List<FilterDefinition<Trace>>();

        if (!string.IsNullOrWhiteSpace(serviceName)) filters.Add(filterBuilder.Eq(t => t.ServiceName, serviceName));
        filters.Add(filterBuilder.Gte(t => t.CreationTime.DateTime, fromDateTime));
        filters.Add(filterBuilder.Lte(t => t.CreationTime.DateTime, toDateTime));

        var filter = filterBuilder.And(filters);

        var result = await _traces.Aggregate()
            .Match(filter)
            .Group(
                t => new
                {
                    t.CreationTime.Year,
                    t.CreationTime.Month,
                    t.CreationTime.Day
                },
                g => new { Date = new DateTime(g.Key.Year, g.Key.Month, g.Key.Day), Count = g.LongCount() })
            .SortBy(g => g.Date)
            .ToListAsync();

        // Each day forms one group, so keys are unique and ToDictionary does not meet duplicates.
        return result.ToDictionary(r => r.Date, r => r.Count);
    }

    /// <summary>
    /// An unlisted sortBy falls back to ascending creation time and ignores sortOrder.
    /// </summary>
    private SortDefinition<Trace> BuildSortDefinition(TraceSortBy sortBy, SortOrder sortOrder)
    {
        return sortBy switch
        {
            TraceSortBy.StartDateTime => sortOrder == SortOrder.Descending
                ? Builders<Trace>.Sort.Descending(t => t.StartDateTime.DateTime)
                : Builders<Trace>.Sort.Ascending(t => t.StartDateTime.DateTime),
            TraceSortBy.Duration => sortOrder == SortOrder.Descending
                ? Builders<Trace>.Sort.Descending(t => t.Duration)
                : Builders<Trace>.Sort.Ascending(t => t.Duration),
            _ => Builders<Trace>.Sort.Ascending(t => t.CreationTime.DateTime)
        };
    }
}
