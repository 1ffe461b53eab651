/*
 * Declares trace storage over the base repository: lookup of child spans by parent id, filtered
 * and paged search, counts, per-day and per-status-code aggregates, and retention cleanup by day
 * count.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Monitoring.Models;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Monitoring.Domain;

public interface ITraceRepository : IBaseRepository<Trace>
{
    Task RemoveOldTraces(int daysRetentionLimit);
    Trace GetChildTrace(string parentId, string spanId);
    IEnumerable<Trace> GetChildTraces(string parentId);
    /// <summary>
    /// Search and the first TracesCount overload take the same filter parameters, which lets a
    /// caller pair one page of results with its total count; the nullable method and dates let
    /// those filters be left open.
    /// </summary>
    Task<IEnumerable<Trace>> Search(
               string serviceName,
               string actorId,
               string term,
               RequestMethod? requestMethod,
               int pageNumber,
               int recordsPerPage,
               TraceSortBy sortBy,
               SortOrder sortOrder,
               DateTime? fromDateTime,
               DateTime? toDateTime);
    Task<long> TracesCount(
               string serviceName,
               string actorId,
               string term,
               RequestMethod? requestMethod,
               DateTime? fromDateTime,
               DateTime? toDateTime);
    /// <summary>
    /// This overload counts by a single status code instead, and its time range is required, not
    /// nullable.
    /// </summary>
    Task<long> TracesCount(
       string serviceName,
       int statusCode,
       DateTime fromDateTime,
       DateTime toDateTime);
    Task<IEnumerable<int>> GetStatusCodes();
    Task<Dictionary<DateTime, long>> GetTracesCountByDay(
         string serviceName,
         DateTime fromDateTime,
         DateTime toDateTime);
    Task<IEnumerable<StatusCodeInsightsModel>> GetStatusCodeInsights(
         string serviceName,
         DateTime fromDateTime,
         DateTime toDateTime);
}
