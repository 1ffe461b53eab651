using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Domain;
using Xunit;

namespace SeldeLia.DevKit.Monitoring.Tests;

/// <summary>The repository rules the jobs rest on, against the MongoDB stand-in.</summary>
[Collection("Monitoring")]
public sealed class RepositoryTests(MongoStandIn mongo) : ModuleScope(mongo)
{
    [Fact]
    public async Task Trace_search_pages_from_1_sorts_either_way_and_filters_as_TracesCount_counts()
    {
        var traces = Get<ITraceRepository>();
        foreach (var (id, path, method, seconds) in new[]
                 {
                     ("a", "/a.b", RequestMethod.Get, 3), ("b", "/A.B/x", RequestMethod.Post, 1),
                     ("c", "/axb", RequestMethod.Get, 2), ("d", "/other", RequestMethod.Get, 4)
                 })
        {
            var trace = Trace.Start("Tests", method, path, "op", id, "user", null);
            // Shifting the start back by the given seconds sets each duration before Complete: d 4
            // s, a 3 s, c 2 s, b 1 s, so duration descending gives d,a then c,b. The latest start
            // has the smallest shift, so start time descending begins with b,c.
            trace.StartDateTime.Shift(TimeSpan.FromSeconds(seconds));
            trace.Complete();
            traces.Add(trace);
        }

        // The page size is 2, and pages count from 1.
        async Task<IEnumerable<string>> Search(string term, RequestMethod? method, int page, TraceSortBy sortBy, SortOrder order) =>
            (await traces.Search("Tests", null, term, method, page, 2, sortBy, order, null, null)).Select(t => t.Id);

        Assert.Equal(["d", "a"], await Search(null, null, 1, TraceSortBy.Duration, SortOrder.Descending));
        Assert.Equal(["c", "b"], await Search(null, null, 2, TraceSortBy.Duration, SortOrder.Descending));
        Assert.Equal(["b", "c"], await Search(null, null, 1, TraceSortBy.StartDateTime, SortOrder.Descending));
        Assert.Equal(["d", "a"], await Search(null, null, 1, TraceSortBy.StartDateTime, SortOrder.Ascending));
        // "a.B" matches "/a.b" and "/A.B/x" but not "/axb": the match ignores case and treats the
        // dot literally. TracesCount applies the same filter and gives 2.
        Assert.Equal(["a", "b"], await Search("a.B", null, 1, TraceSortBy.Duration, SortOrder.Descending));
        Assert.Equal(["a"], await Search("a.b", RequestMethod.Get, 1, TraceSortBy.Duration, SortOrder.Descending));

        Assert.Equal(4, await traces.TracesCount("Tests", null, null, null, null, null));
        Assert.Equal(2, await traces.TracesCount("Tests", null, "a.B", null, null, null));
        // A null service name counts across all services: the three Get traces.
        Assert.Equal(3, await traces.TracesCount(null, null, null, RequestMethod.Get, null, null));
        Assert.Equal(0, await traces.TracesCount("Other", null, null, null, null, null));
        // A start bound one minute ahead excludes every trace.
        Assert.Equal(0, await traces.TracesCount("Tests", null, null, null, DateTime.UtcNow.AddMinutes(1), null));
        Assert.Equal(4, await traces.TracesCount("Tests", null, null, null, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow));
    }

    [Fact]
    public async Task Traces_and_logs_are_counted_on_the_day_of_their_creation()
    {
        // Thirty seconds before and after the start of yesterday, so the two times fall on
        // different UTC days.
        var lastMinute = DateTime.UtcNow.Date.AddDays(-1).AddSeconds(-30);
        var firstMinute = DateTime.UtcNow.Date.AddDays(-1).AddSeconds(30);
        foreach (var (id, time) in new[] { ("late", lastMinute), ("early", firstMinute), ("early2", firstMinute) })
        {
            Get<ITraceRepository>().Add(Trace.Start("Tests", RequestMethod.Get, "/", "op", id, "user", null).Aged(DateTime.UtcNow - time));
            Get<ILogRepository>().Add(Log.Create(id, "user", "Tests", "m", LogLevel.Error, null, "c").Aged(DateTime.UtcNow - time));
        }
        Get<ILogRepository>().Add(Log.Create("x", "user", "Tests", "m", LogLevel.Warning, null, "c").Aged(DateTime.UtcNow - firstMinute));

        var from = DateTime.UtcNow.Date.AddDays(-3);
        var tracesByDay = await Get<ITraceRepository>().GetTracesCountByDay("Tests", from, DateTime.UtcNow);
        var logsByDay = await Get<ILogRepository>().GetLogLevelDateCounts("Tests", from, DateTime.UtcNow);

        // Counts group by the UTC day of creation: the day before yesterday has 1 trace ("late")
        // and yesterday has 2 ("early", "early2").
        Assert.Equal([(lastMinute.Date, 1L), (firstMinute.Date, 2L)], tracesByDay.Select(kv => (kv.Key, kv.Value)));
        // Logs group by level and day, so yesterday's extra Warning is counted apart from its two
        // Errors.
        Assert.Equal([(LogLevel.Error, lastMinute.Date, 1L), (LogLevel.Warning, firstMinute.Date, 1L), (LogLevel.Error, firstMinute.Date, 2L)],
            logsByDay.Select(c => (c.LogLevel, c.Date, c.Count)).OrderBy(c => c.Date).ThenBy(c => c.LogLevel));
    }

    [Theory]
    [InlineData(MetricType.Counter, 9)]
    [InlineData(MetricType.Gauge, 3)]
    [InlineData(MetricType.Histogram, 5)]
    [InlineData(MetricType.Summary, 3)]
    [InlineData(MetricType.Custom, 0)]
    public async Task Metrics_by_second_are_shaped_by_the_metric_type(MetricType type, double expected)
    {
        var metrics = Get<IMetricRepository>();
        var second = DateTime.UtcNow.AddSeconds(-10);
        // Truncated to a whole second, ten seconds back, so all three values fall inside that one
        // second.
        second = second.AddTicks(-(second.Ticks % TimeSpan.TicksPerSecond));
        // With values 1, 5 and 3 in one second, the expected results are: Counter sums to 9,
        // Histogram gives the largest (5), Gauge and Summary give 3, and Custom gives 0.
        foreach (var (value, milliseconds) in new[] { (1d, 100), (5d, 900), (3d, 500) })
            metrics.Add(Metric.Create("m", "Tests", value, MetricUnit.Count, type, "").Aged(DateTime.UtcNow - second.AddMilliseconds(milliseconds)));
        // Stored for another service, so its value of 100 must not enter the Tests result.
        metrics.Add(Metric.Create("m", "Other", 100, MetricUnit.Count, type, "").Aged(DateTime.UtcNow - second));

        var bySecond = await metrics.GetMetricsBySecond("Tests", "m", DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow, type);

        Assert.Equal([(second, expected)], bySecond.Select(kv => (kv.Key, kv.Value)));
    }
}
