/*
 * Query with no filters that asks for all metric names; it is marked DoNotLogQueryResult.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetricNames;

[DoNotLogQueryResult]
internal class GetMetricNamesRequest : BaseQuery<IEnumerable<string>>
{
    public GetMetricNamesRequest(QueryOptions options = null)
        : base(options)
    {
    }
}
