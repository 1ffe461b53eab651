using System.Diagnostics;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Hangfire;
using Hangfire.Storage;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MeterProvider = OpenTelemetry.Metrics.MeterProvider;
using MeterProviderExtensions = OpenTelemetry.Metrics.MeterProviderExtensions;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Web.Filters;
using Xunit;
using LogLevel = SeldeLia.DevKit.Monitoring.Domain.LogLevel;
using Trace = SeldeLia.DevKit.Monitoring.Domain.Trace;

namespace SeldeLia.DevKit.Monitoring.Tests;

/// <summary>Jobs 1 to 9: the host's start, the request pipeline, the exporters and the cleanup jobs.</summary>
[Collection("Monitoring")]
public class PipelineTests(MongoStandIn mongo)
{
    /// <summary>
    /// Serve sends this as the trace-id field of the traceparent header, so the hosting layer
    /// continues this trace and the stored trace and logs can be fetched by this id.
    /// </summary>
    private const string TraceId = "0af7651916cd43dd8448eb211c80319c";

    /// <summary>Whether the hosting layer's activity was already stopped when the module handed the request back.</summary>
    private bool _hostingActivityStoppedByTheModule;

    /// <summary>Starts the host on a free port, with a signed-in user, and sends it one request.</summary>
    private async Task<(WebApplication App, HttpResponseMessage Response)> Serve(HttpRequestMessage request)
    {
        // The middleware runs before the module, so the module sees the signed-in user; that is
        // why traces and logs carry "user-1" as actor.
        var app = mongo.BuildApp(beforeModule: app => app.Use(async (context, next) =>
        {
            context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, "user-1")], "Test"));
            await next(context);
            // This runs after the module and the endpoint have returned, so it records whether the
            // current activity had already been stopped by then; the trace test expects false.
            _hostingActivityStoppedByTheModule = Activity.Current!.IsStopped;
        }));
        // Echoes the body back with a 200, giving the logging test a request body and a successful
        // response.
        app.MapPost("/orders", async (HttpRequest r) => await new StreamReader(r.Body).ReadToEndAsync());
        app.MapPost("/login", () => "ok").WithMetadata(new DoNotLogRequestBodyAttribute());
        // The explicit string return type is needed because a lambda whose body is only a throw
        // has no return type to infer; the throw makes the server answer 500.
        app.MapGet("/fail", string () => throw new InvalidOperationException("fails"));
        await app.StartAsync();

        // Read only after StartAsync, once the server has bound an address.
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var http = new HttpClient { BaseAddress = new Uri(address) };
        // Version 00 with the sampled flag 01, so the request's activity takes TraceId as its
        // trace id.
        request.Headers.Add("traceparent", $"00-{TraceId}-b7ad6b7169203331-01");
        // The logging test checks that this token never reaches the stored request log.
        request.Headers.Add("Authorization", "Bearer secret-token");
        // Expected back as the trace's http.user_agent attribute.
        request.Headers.Add("User-Agent", "tests");
        // The app is returned still running; each caller disposes it with await using.
        return (app, await http.SendAsync(request));
    }

    /// <summary>
    /// A new scope per call lets scoped repositories be resolved outside any request.
    /// </summary>
    private static T Get<T>(WebApplication app) => app.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    private static string CaptureConsole(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally so a throwing action cannot leave later tests writing into the
            // StringWriter.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void AddMonitoringModule_registers_nothing_when_the_licence_is_refused()
    {
        var builder = WebApplication.CreateBuilder();
        var registered = builder.Services.Count;

        // The builder has no licence configured, so the module prints its refusal and must leave
        // the service count unchanged.
        var printed = CaptureConsole(builder.AddMonitoringModule);

        Assert.Equal(registered, builder.Services.Count);
        Assert.Contains("Licence check refused: the Monitoring module has no licence", printed);
    }

    [Fact]
    public async Task The_health_check_answers_healthy()
    {
        // Serve maps no /health route, so a 200 with "Healthy" can only come from the module's
        // health check.
        var (app, response) = await Serve(new HttpRequestMessage(HttpMethod.Get, "/health"));
        await using var _ = app;

        Assert.Equal(200, (int)response.StatusCode);
        Assert.Equal("Healthy", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_request_is_traced_and_completed_with_its_status_code()
    {
        // No route matches, so the server answers 404; the query string is expected to stay in the
        // stored Path.
        var (app, _) = await Serve(new HttpRequestMessage(HttpMethod.Get, "/missing?page=2"));
        await using var __ = app;

        var trace = await Get<ITraceRepository>(app).GetByIdAsync(TraceId);

        Assert.Equal(("Tests", RequestMethod.Get, "/missing?page=2", "user-1"), (trace.ServiceName, trace.Method, trace.Path, trace.ActorId));
        Assert.Equal((TraceStatus.Completed, 404), (trace.Status, trace.StatusCode));
        Assert.True(trace.Duration > 0);
        Assert.Equal("Microsoft.AspNetCore.Hosting.HttpRequestIn", trace.OperationName);
        Assert.Equal(("GET", "tests", "user-1", "404"), (trace.Attributes["http.method"], trace.Attributes["http.user_agent"],
            trace.Attributes["user.claim.nameidentifier"], trace.Attributes["http.status_code"]));
        // The module hands the request back before the hosting activity is stopped.
        Assert.False(_hostingActivityStoppedByTheModule);

        // A request whose endpoint throws is completed too, with the 500 the server answers.
        var (failing, response) = await Serve(new HttpRequestMessage(HttpMethod.Get, "/fail"));
        await using var ___ = failing;
        var failed = await Get<ITraceRepository>(failing).GetByIdAsync(TraceId);
        Assert.Equal((500, TraceStatus.Completed, 500, "500"), ((int)response.StatusCode, failed.Status, failed.StatusCode, failed.Attributes.GetValueOrDefault("http.status_code")));
    }

    [Fact]
    public async Task A_request_and_its_response_are_logged_on_the_requests_trace()
    {
        // A POST with both a body and a query string, so one request log can show both, followed
        // by one response log.
        var (app, _) = await Serve(new HttpRequestMessage(HttpMethod.Post, "/orders?x=1") { Content = new StringContent("the body") });
        await using var __ = app;

        var logs = (await Get<ILogRepository>(app).GetLogsByTraceId(TraceId)).ToList();

        Assert.Equal(2, logs.Count);
        Assert.StartsWith("Received Http request: POST:/orders?x=1:", logs[0].Message);
        Assert.Contains("the body", logs[0].Message);
        // The query string is logged as JSON pairs, so x=1 shows up as "x": "1".
        Assert.Contains("\"x\": \"1\"", logs[0].Message);
        // Headers such as Authorization are replaced by this marker in the request log, which is
        // why the token is absent.
        Assert.Contains("Sensitive data redacted", logs[0].Message);
        Assert.DoesNotContain("secret-token", logs[0].Message);
        Assert.StartsWith("Processed Http Request successfully with StatusCode: 200", logs[1].Message);
        Assert.True(logs[1].Duration > 0);
        // Only the response log carries a duration; the request log has 0.
        Assert.Equal((0d, "user-1"), (logs[0].Duration, logs[1].ActorId));
    }

    [Fact]
    public async Task The_body_of_an_endpoint_marked_DoNotLogRequestBody_is_not_logged()
    {
        var (app, _) = await Serve(new HttpRequestMessage(HttpMethod.Post, "/login") { Content = new StringContent("password") });
        await using var __ = app;

        // The first log on the trace is the request log, and it must not contain the body of a
        // DoNotLogRequestBody endpoint.
        var request = (await Get<ILogRepository>(app).GetLogsByTraceId(TraceId)).First();

        Assert.DoesNotContain("password", request.Message);
    }

    [Fact]
    public async Task Logs_join_the_system_trace_the_activitys_trace_or_its_spans_child_trace()
    {
        await using var app = mongo.BuildApp();
        var logger = app.Services.GetRequiredService<ILogger<PipelineTests>>();
        var traces = Get<ITraceRepository>(app);

        // No activity is current here, so both warnings go to one shared trace whose Path is
        // "System Operations".
        logger.LogWarning("outside one");
        logger.LogWarning("outside two");
        // With no parent, starting this activity begins a new trace, which the module stores as
        // Pending, with the activity's name as Path and its tags as attributes.
        using (var activity = new Activity("background work").AddTag("job", "import").Start())
        {
            logger.LogInformation("inside");
            var child = Trace.Start("Tests", RequestMethod.Unknown, "child", "op", "x", null, null);
            // The child trace is bound to the activity's trace id and span id, so logs written
            // after it is added go to the child trace, not to the activity's trace.
            child.SetAsChildTrace(activity.TraceId.ToString(), activity.SpanId.ToString());
            traces.Add(child);
            logger.LogInformation("in the span");

            var started = await traces.GetByIdAsync(activity.TraceId.ToString());
            Assert.Equal((TraceStatus.Pending, "background work", "import"), (started.Status, started.Path, started.Attributes["job"]));
            Assert.Equal(["inside"], (await Get<ILogRepository>(app).GetLogsByTraceId(started.Id)).Select(l => l.Message));
            Assert.Equal(["in the span"], (await Get<ILogRepository>(app).GetLogsByTraceId(child.Id)).Select(l => l.Message));
        }

        // After the activity is disposed, the system trace is expected to be Completed and to hold
        // only the two logs written outside it.
        var system = (await traces.GetListAsync()).Single(t => t.Path == "System Operations");
        Assert.Equal(TraceStatus.Completed, system.Status);
        Assert.Equal(["outside one", "outside two"], (await Get<ILogRepository>(app).GetLogsByTraceId(system.Id)).Select(l => l.Message));
    }

    [Fact]
    public async Task Each_log_is_printed_with_level_time_category_duration_message_and_exception()
    {
        await using var app = mongo.BuildApp();
        var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Orders");

        var printed = CaptureConsole(() =>
        {
            // The CbLogDuration placeholder is printed as the "(12.5 ms)" segment after the
            // category.
            logger.LogWarning(new InvalidOperationException("boom"), "Imported in {CbLogDuration} ms", 12.5);
            logger.LogError("No duration");
        });

        // Expected layout: yellow level, magenta UTC time with a +00:00 offset, cyan category,
        // green duration, then the message on a new line and the exception in colour 88.
        Assert.Matches(new Regex(@"\e\[33mwarning\e\[0m \e\[35m\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \+00:00\e\[0m \e\[36mOrders\e\[0m" +
                                 @"\e\[32m \(12\.5 ms\)\e\[0m:\r?\nImported in 12\.5 ms\r?\n\e\[38;5;88mSystem\.InvalidOperationException: boom"), printed);
        // Without a duration, the green segment is printed empty.
        Assert.Matches(new Regex(@"\e\[31merror\e\[0m .*\e\[36mOrders\e\[0m\e\[32m\e\[0m:\r?\nNo duration\r?\n"), printed);
    }

    [Fact]
    public async Task Metrics_are_stored_with_the_service_name_type_and_unit_once_flushed()
    {
        var (app, _) = await Serve(new HttpRequestMessage(HttpMethod.Get, "/health"));
        await using var __ = app;

        // Forces export now instead of waiting for the periodic export, so the request-duration
        // histogram is stored before it is read.
        MeterProviderExtensions.ForceFlush(app.Services.GetRequiredService<MeterProvider>());

        var duration = (await Get<IMetricRepository>(app).GetListAsync()).First(m => m.Name == "http.server.request.duration");
        Assert.Equal(("Tests", MetricType.Histogram, MetricUnit.Seconds), (duration.ServiceName, duration.Type, duration.Unit));
        Assert.True(duration.Value > 0);
    }

    [Fact]
    public async Task The_service_record_is_created_then_updated_on_the_next_start()
    {
        // A fresh database name makes the service collection start empty; both hosts share the
        // dictionary, so the second one opens the same database.
        var database = new Dictionary<string, string> { ["MongoDb:DatabaseName"] = "Tests" + Guid.NewGuid().ToString("N") };
        Service first;
        await using (var app = mongo.BuildApp(database))
            first = (await Get<IServiceRepository>(app).GetListAsync()).Single();

        database["Application:Default:Url"] = "http://moved";
        database["Monitoring:Service:HealthCheckPath"] = "/alive";
        await using var restarted = mongo.BuildApp(database);
        var updated = (await Get<IServiceRepository>(restarted).GetListAsync()).Single();

        Assert.Equal(("Tests", "http://127.0.0.1", "/health"), (first.Name, first.Url, first.HealthCheckPath));
        // The same Id shows that the restart updated the record in place, with the new URL and
        // health path, instead of inserting a second one.
        Assert.Equal((first.Id, "Tests", "http://moved", "/alive"), (updated.Id, updated.Name, updated.Url, updated.HealthCheckPath));
    }

    [Fact]
    public async Task The_daily_cleanup_jobs_remove_records_past_their_retention_limits()
    {
        await using var app = mongo.BuildApp();
        await app.StartAsync();
        var (traces, logs, metrics) = (Get<ITraceRepository>(app), Get<ILogRepository>(app), Get<IMetricRepository>(app));
        // Traces and logs aged 31 and 29 days: only the 29-day ones are expected to survive, so
        // their limit lies between the two.
        foreach (var days in new[] { 31, 29 })
        {
            traces.Add(Trace.Start("Tests", RequestMethod.Get, "/", "op", $"trace-{days}", null, null).Aged(TimeSpan.FromDays(days)));
            logs.Add(Log.Create($"trace-{days}", null, "Tests", $"log-{days}", LogLevel.Information, null, "c").Aged(TimeSpan.FromDays(days)));
        }
        // Metrics aged 8 and 6 days bracket the metric limit the same way.
        foreach (var days in new[] { 8, 6 })
            metrics.Add(Metric.Create($"metric-{days}", "Tests", 1, MetricUnit.Count, MetricType.Gauge, "").Aged(TimeSpan.FromDays(days)));

        app.Services.RunMonitoringRecurringJobs();
        var jobs = app.Services.GetRequiredService<JobStorage>().GetConnection().GetRecurringJobs();
        // No job for logs is registered, yet log-31 is expected to be removed as well.
        Assert.Equal(["OldMetricsRemover", "OldTracesRemover"], jobs.Select(j => j.Id).Order());
        Assert.All(jobs, j => Assert.Equal(Cron.Daily(), j.Cron));
        foreach (var job in jobs)
            app.Services.GetRequiredService<IRecurringJobManager>().Trigger(job.Id);

        // The jobs finish in the background, so this polls every 100 ms, at most 100 times, until
        // only the three surviving records remain.
        for (var i = 0; i < 100 && (await traces.GetListAsync()).Count() + (await logs.GetListAsync()).Count() + (await metrics.GetListAsync()).Count() > 3; i++)
            await Task.Delay(100);

        Assert.Equal(["trace-29"], (await traces.GetListAsync()).Select(t => t.Id));
        Assert.Equal(["log-29"], (await logs.GetListAsync()).Select(l => l.Message));
        Assert.Equal(["metric-6"], (await metrics.GetListAsync()).Select(m => m.Name));
    }
}
