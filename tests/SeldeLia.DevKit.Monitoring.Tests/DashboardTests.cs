/*
 * Tests the monitoring module's query services as a dashboard would call them. Every class in the
 * "Monitoring" collection shares one MongoStandIn process, and xUnit makes a new instance per
 * test, so through ModuleScope each test gets a freshly built host on a uniquely named database
 * and its own scope. The helpers write traces, logs and metrics straight through the repositories,
 * backdated where needed. Each test then calls a service and checks the Result's value or its
 * failure message.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.Services.Logs;
using SeldeLia.DevKit.Monitoring.Services.Metrics;
using SeldeLia.DevKit.Monitoring.Services.Services;
using SeldeLia.DevKit.Monitoring.Services.Traces;
using Xunit;

namespace SeldeLia.DevKit.Monitoring.Tests;

/// <summary>Jobs 10 to 22: the services a dashboard calls, on records written through the module's code.</summary>
[Collection("Monitoring")]
public sealed class DashboardTests(MongoStandIn mongo) : ModuleScope(mongo)
{
    /// <summary>
    /// Moves both the creation time and the start time back by age, so ordering and day grouping
    /// see the trace as that old. With complete false it skips Complete and SetStatusCode, so the
    /// trace stays pending with no status code.
    /// </summary>
    private Trace AddTrace(string id, string actorId = "user-1", string path = "/orders", int statusCode = 200,
        RequestMethod method = RequestMethod.Get, TimeSpan age = default, bool complete = true)
    {
        var trace = Trace.Start("Tests", method, path, "op", id, actorId, null).Aged(age);
        trace.StartDateTime.Shift(age);
        if (complete)
        {
            trace.Complete();
            trace.SetStatusCode(statusCode);
        }
        Get<ITraceRepository>().Add(trace);
        return trace;
    }

    private void AddLog(string traceId, LogLevel level, string message = "message", string actorId = "user-1", TimeSpan age = default) =>
        Get<ILogRepository>().Add(Log.Create(traceId, actorId, "Tests", message, level, null, "Category").Aged(age));

    private void AddMetric(string name, double value, MetricType type, TimeSpan age = default) =>
        Get<IMetricRepository>().Add(Metric.Create(name, "Tests", value, MetricUnit.Count, type, "").Aged(age));

    /// <summary>
    /// From is local midnight, days back, and To is the last tick of today, so the range spans days
    /// + 1 calendar days: LastDays(3) gives four daily buckets and LastDays(2) gives three.
    /// </summary>
    private static SearchInsightsInputDto LastDays(int days) => new()
    {
        ServiceName = "Tests",
        FromDateTime = DateTime.Today.AddDays(-days),
        ToDateTime = DateTime.Today.AddDays(1).AddTicks(-1)
    };

    [Fact]
    public async Task GetTrace_returns_the_trace_with_actor_email_and_log_count()
    {
        AddTrace("t1");
        AddLog("t1", LogLevel.Information);
        AddLog("t1", LogLevel.Error);

        var result = await Get<ITraceService>().GetTrace("t1");

        Assert.True(result.IsSuccess);
        Assert.Equal(("t1", "/orders", TraceStatus.Completed), (result.Value.Id, result.Value.Path, result.Value.Status));
        // The email comes from looking up "user-1" among the host's users, and the count includes
        // logs of every level.
        Assert.Equal(("ada@example.com", 2L), (result.Value.ActorEmail, result.Value.LogsCount));
        Assert.InRange(result.Value.StartDateTime.DateTime, DateTime.UtcNow.AddMinutes(-1), result.Value.EndDateTime.DateTime);
    }

    [Fact]
    public async Task GetTrace_of_an_unknown_id_fails_with_not_found()
    {
        var result = await Get<ITraceService>().GetTrace("missing");

        Assert.False(result.IsSuccess);
        Assert.Equal("Trace 'missing' was not found.", result.Message);
    }

    [Fact]
    public async Task GetTrace_marks_a_stale_pending_trace_incomplete_and_stores_it()
    {
        // A pending trace 30 seconds old is expected to count as stale, and a brand-new one is
        // not.
        AddTrace("stale", complete: false, age: TimeSpan.FromSeconds(30));
        AddTrace("fresh", complete: false);

        Assert.Equal(TraceStatus.Incomplete, (await Get<ITraceService>().GetTrace("stale")).Value.Status);
        // Reading back through the repository checks that Incomplete was saved, not only set on
        // the returned copy.
        Assert.Equal(TraceStatus.Incomplete, (await Get<ITraceRepository>().GetByIdAsync("stale")).Status);
        Assert.Equal(TraceStatus.Pending, (await Get<ITraceService>().GetTrace("fresh")).Value.Status);

        // On a server ahead of UTC, a fresh trace is still fresh.
        var zone = Environment.GetEnvironmentVariable("TZ");
        // On Unix-like systems .NET takes the local zone from TZ. ClearCachedData makes
        // TimeZoneInfo.Local read it again, and the finally block restores both so later tests run
        // in the original zone. With local time nine hours ahead of UTC, any mixing of local and
        // UTC times in the age check would show up as an age of hours.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
        try
        {
            Assert.Equal(TraceStatus.Pending, (await Get<ITraceService>().GetTrace("fresh")).Value.Status);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public async Task SearchTraces_returns_a_page_with_the_total_marking_stale_traces_incomplete()
    {
        // Start times are 3 s, 2 s and 60 s back. Sorted ascending, page 1 of size 2 holds the
        // 60-second trace and then "a", while TotalRecords counts all three matches.
        AddTrace("a", age: TimeSpan.FromSeconds(3));
        AddTrace("b", age: TimeSpan.FromSeconds(2));
        AddTrace("stale", complete: false, age: TimeSpan.FromMinutes(1));
        AddLog("b", LogLevel.Warning);

        var result = await Get<ITraceService>().SearchTraces(new SearchTracesInputDto
        {
            ServiceName = "Tests", PageNumber = 1, RecordsPerPage = 2, SortBy = TraceSortBy.StartDateTime, SortOrder = SortOrder.Ascending
        });

        Assert.Equal(3, result.Value.TotalRecords);
        Assert.Equal([("stale", TraceStatus.Incomplete), ("a", TraceStatus.Completed)], result.Value.Items.Select(t => (t.Id, t.Status)));
        Assert.Equal(TraceStatus.Incomplete, (await Get<ITraceRepository>().GetByIdAsync("stale")).Status);
        // The last item is "a"; the only log belongs to "b", so "a" counts zero.
        Assert.Equal(("ada@example.com", 0L), (result.Value.Items.Last().ActorEmail, result.Value.Items.Last().LogsCount));
    }

    [Fact]
    public async Task SearchTraces_by_a_known_users_email_finds_that_users_traces()
    {
        AddTrace("mine");
        AddTrace("theirs", actorId: "user-2");

        // Despite its surrounding spaces and capitals, the term is expected to resolve to user-1,
        // whose traces alone come back.
        var result = await Get<ITraceService>().SearchTraces(new SearchTracesInputDto { Term = " ADA@example.com " });

        Assert.Equal(["mine"], result.Value.Items.Select(t => t.Id));
    }

    [Fact]
    public async Task GetTraceInsights_counts_each_day_of_the_range_with_empty_days_zero()
    {
        AddTrace("today");
        AddTrace("two-days-ago", age: TimeSpan.FromDays(2));

        var result = await Get<ITraceService>().GetTraceInsights(LastDays(3));

        // The four days run ascending: three days ago 0, two days ago 1, yesterday 0, today 1.
        Assert.Equal([0L, 1, 0, 1], result.Value.Select(i => i.Count));
        Assert.Equal(DateTime.Today.ToString("dd MMM", System.Globalization.CultureInfo.InvariantCulture), result.Value.Last().Date);

        // A range ending earlier in its day than it starts still holds its last day.
        var endsEarlierInTheDay = await Get<ITraceService>().GetTraceInsights(new SearchInsightsInputDto
        {
            ServiceName = "Tests", FromDateTime = DateTime.Today.AddDays(-2).AddHours(10), ToDateTime = DateTime.Today.AddHours(9)
        });
        // From two days ago at 10:00 to today at 09:00 is 47 hours, only one whole day. It still
        // touches three calendar dates, so three buckets are expected, ending with today.
        Assert.Equal(3, endsEarlierInTheDay.Value.Count());
        Assert.Equal(result.Value.Last().Date, endsEarlierInTheDay.Value.Last().Date);
    }

    [Fact]
    public async Task GetStatusCodeInsights_counts_each_code_in_order_leaving_out_zero()
    {
        AddTrace("a", statusCode: 500);
        AddTrace("b");
        AddTrace("c");
        // This trace never gets a status code, so it is the zero code the result is expected to
        // leave out. The rest come in ascending order of code: 200 twice, 500 once.
        AddTrace("pending", complete: false);

        var result = await Get<ITraceService>().GetStatusCodeInsights(LastDays(1));

        Assert.Equal([(200, 2L), (500, 1L)], result.Value.Select(i => (i.StatusCode, i.Count)));
    }

    [Fact]
    public async Task GetLogsByTraceId_returns_the_traces_logs()
    {
        AddLog("t1", LogLevel.Information, "one");
        AddLog("t2", LogLevel.Information, "other");

        var result = await Get<ILogService>().GetLogsByTraceId("t1");

        Assert.Equal(["one"], result.Value.Select(l => l.Message));
    }

    [Fact]
    public async Task SearchLogs_returns_the_newest_and_counts_every_level()
    {
        AddLog("t", LogLevel.Error, "oldest", age: TimeSpan.FromSeconds(3));
        AddLog("t", LogLevel.Error, "middle", age: TimeSpan.FromSeconds(2));
        AddLog("t", LogLevel.Warning, "newest", age: TimeSpan.FromSeconds(1));
        AddLog("t", LogLevel.Warning, "unrelated");

        // All four messages contain "e". Newest first with TakeCount 2 gives "unrelated" (age
        // zero) and "newest" (one second), while the level counts cover every match, not just the
        // two taken.
        var result = await Get<ILogService>().SearchLogs(new SearchLogsInputDto { Term = "e", TakeCount = 2, ServiceName = "Tests" });

        Assert.Equal(["unrelated", "newest"], result.Value.Logs.Select(l => l.Message));
        // Keys are compared in order, so every LogLevel value is expected in enum order, even
        // those without logs.
        Assert.Equal(Enum.GetValues<LogLevel>(), result.Value.LogLevels.Keys);
        Assert.Equal((2L, 2L, 0L), (result.Value.LogLevels[LogLevel.Error], result.Value.LogLevels[LogLevel.Warning], result.Value.LogLevels[LogLevel.Debug]));

        // Of the two errors only "middle" contains "le", so the term is expected to match without
        // regard to case.
        var errors = await Get<ILogService>().SearchLogs(new SearchLogsInputDto { LogLevel = LogLevel.Error, Term = "LE" });
        Assert.Equal(["middle"], errors.Value.Logs.Select(l => l.Message));
    }

    [Fact]
    public async Task SearchLogs_by_a_known_users_email_finds_that_users_logs()
    {
        AddLog("t", LogLevel.Information, "mine");
        AddLog("t", LogLevel.Information, "theirs", actorId: "user-2");

        var result = await Get<ILogService>().SearchLogs(new SearchLogsInputDto { Term = "ada@example.com" });

        Assert.Equal(["mine"], result.Value.Logs.Select(l => l.Message));
    }

    [Fact]
    public async Task GetLogLevelInsights_gives_a_daily_series_per_level_with_empty_days_zero()
    {
        AddLog("t", LogLevel.Error);
        AddLog("t", LogLevel.Error);
        AddLog("t", LogLevel.Warning, age: TimeSpan.FromDays(1));

        // The two errors written now land in today's bucket and the warning, one day old, in
        // yesterday's. A level without logs still gets an all-zero series.
        var result = (await Get<ILogService>().GetLogLevelInsights(LastDays(2))).Value.ToDictionary(s => s.LogLevel, s => s.Data.Select(p => p.Count));

        Assert.Equal(Enum.GetValues<LogLevel>(), result.Keys);
        Assert.Equal([0L, 0, 2], result[LogLevel.Error]);
        Assert.Equal([0L, 1, 0], result[LogLevel.Warning]);
        Assert.Equal([0L, 0, 0], result[LogLevel.Information]);
    }

    [Fact]
    public async Task GetMetric_returns_the_metric_or_not_found()
    {
        AddMetric("requests", 3, MetricType.Counter);

        var found = await Get<IMetricService>().GetMetric("requests");
        var missing = await Get<IMetricService>().GetMetric("missing");

        Assert.Equal(("requests", 3d, MetricType.Counter), (found.Value.Name, found.Value.Value, found.Value.Type));
        Assert.Equal("Metric 'missing' was not found.", missing.Message);
    }

    [Fact]
    public async Task GetMetricNames_returns_each_name_once()
    {
        AddMetric("a", 1, MetricType.Gauge);
        AddMetric("a", 2, MetricType.Gauge);
        AddMetric("b", 1, MetricType.Gauge);

        var result = await Get<IMetricService>().GetMetricNames();

        Assert.Equal(["a", "b"], result.Value.Order());
    }

    [Fact]
    public async Task GetMetricInsights_gives_a_value_per_second_carrying_the_last_forward()
    {
        // Two values 30 seconds back, with a mean of 5, and a 9 ten seconds back.
        AddMetric("load", 4, MetricType.Gauge, TimeSpan.FromSeconds(30));
        AddMetric("load", 6, MetricType.Gauge, TimeSpan.FromSeconds(30));
        AddMetric("load", 9, MetricType.Gauge, TimeSpan.FromSeconds(10));

        var values = (await Get<IMetricService>().GetMetricInsights(new SearchMetricInsightsInputDto
        {
            ServiceName = "Tests", MetricName = "load", FromLastMinutes = 1
        })).Value.Select(p => p.Value).ToList();

        // One minute at one point per second gives 61 or 62 points, depending on where the second
        // boundaries fall.
        Assert.InRange(values.Count, 61, 62);
        // The first second comes before every write, so it is 0. Twenty points from the end lies
        // between the 30- and 10-second writes and carries forward 5, the mean of 4 and 6. The
        // last point carries 9.
        Assert.Equal(0, values[0]);
        Assert.Equal(5, values[values.Count - 20]);
        Assert.Equal(9, values[^1]);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(21)]
    public async Task GetMetricInsights_outside_1_to_20_minutes_fails_with_the_range_error(int minutes)
    {
        // The values 0 and 21 test each side of the 1 to 20 minute range. Both are expected to
        // come back as a failed Result rather than a thrown exception.
        var result = await Get<IMetricService>().GetMetricInsights(new SearchMetricInsightsInputDto { MetricName = "load", FromLastMinutes = minutes });

        Assert.False(result.IsSuccess);
        Assert.Equal("Insights are limited to a maximum time range of 24 hours.", result.Message);
    }

    [Fact]
    public async Task GetServices_returns_every_service()
    {
        Get<IServiceRepository>().Add(Service.Create("Other", "http://other", "/health"));

        var result = await Get<IServiceService>().GetServices();

        Assert.Equal([("Other", "http://other"), ("Tests", "http://127.0.0.1")], result.Value.Select(s => (s.Name, s.Url)).Order());
    }

    [Fact]
    public async Task GetServiceNames_returns_each_name_once()
    {
        Get<IServiceRepository>().Add(Service.Create("Other", "http://other", "/health"));

        var result = await Get<IServiceService>().GetServiceNames();

        Assert.Equal(["Other", "Tests"], result.Value.Order());
    }

    [Fact]
    public async Task RemoveService_removes_it_or_fails_with_not_found()
    {
        var id = (await Get<IServiceRepository>().GetByNameAsync("Tests")).Id;

        var removed = await Get<IServiceService>().RemoveService(id);
        // Removing the same id a second time is expected to fail with the not-found message.
        var again = await Get<IServiceService>().RemoveService(id);

        Assert.Equal(id, removed.Value.Id);
        // An empty list means "Tests" was the only service stored before the removal.
        Assert.Empty(await Get<IServiceRepository>().GetListAsync());
        Assert.Equal($"Service '{id}' was not found.", again.Message);
    }
}
