/*
 * Records each HTTP request as a persisted trace: before the rest of the pipeline runs it gathers
 * request, user-claim and activity tags and stores a started trace. Afterwards it reloads that
 * trace by id, completes it with the response status code and saves it again. A current diagnostic
 * activity is reused if there is one; otherwise one is created and started here, then stopped
 * after the pipeline, even when the pipeline throws.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Security.Claims;
using Trace = SeldeLia.DevKit.Monitoring.Domain.Trace;

namespace SeldeLia.DevKit.Monitoring.Middlewares
{
    internal class TracingMiddleware(ILogger<TracingMiddleware> logger, 
        ITraceRepository traceRepository, 
        MonitoringSettings monitoringSettings,
        ICurrentUser currentUser) : IMiddleware
    {
        /// <summary>
        /// Marks activities created by this middleware; the start and stop checks compare against
        /// it.
        /// </summary>
        private const string OPERATION_NAME = "SeldeLia.DevKit.Monitoring.HttpRequestIn";

        private readonly ILogger<TracingMiddleware> _logger = logger;
        private readonly ITraceRepository _traceRepository = traceRepository;
        private readonly MonitoringSettings _monitoringSettings = monitoringSettings;
        private readonly ICurrentUser _currentUser = currentUser;

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            // Only an activity started here is stopped here; the hosting layer stops its own.
            var activity = Activity.Current ?? new Activity(OPERATION_NAME);
            if(activity.OperationName == OPERATION_NAME)
            {
                activity.Start();
            }

            var tags = ExtractTags(context, activity);
            // The trace is saved before the downstream pipeline runs, and only its id is carried
            // to the finally block, which reloads it from the repository.
            var trace = await CreateAndLogTraceAsync(context, activity, tags);

            try
            {
                await next(context);
            }
            catch when (!context.Response.HasStarted)
            {
                // The server answers an unhandled exception with 500, so the trace records that.
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                throw;
            }
            finally
            {
                if (activity.OperationName == OPERATION_NAME)
                {
                    activity.Stop();
                }
                // Runs after any catch, so a 500 set there is the code recorded; it also runs on
                // success and when an exception occurs after the response started, recording
                // whatever status was already sent.
                await CompleteAndLogTraceAsync(context, trace.Id);
            }
        }

        /// <summary>
        /// Builds tags in priority order: the four request tags first, then user claims, then
        /// activity tags. A later source never overwrites a key already present, and a missing
        /// client IP or User-Agent becomes "Unknown".
        /// </summary>
        private Dictionary<string, string> ExtractTags(HttpContext context, Activity activity)
        {
            var tags = new Dictionary<string, string>
            {
                { "http.method", context.Request.Method },
                { "http.url", GetPath(context) },
                { "http.client_ip", context.Connection.RemoteIpAddress?.ToString() ?? "Unknown" },
                { "http.user_agent", context.Request.Headers["User-Agent"].FirstOrDefault() ?? "Unknown" }
            };

            AddUserClaimsToTags(context, tags);

            foreach(var tag in activity.Tags)
            {
                if (!tags.ContainsKey(tag.Key))
                {
                    tags[tag.Key] = tag.Value;
                }
            }

            return tags;
        }

        private void AddUserClaimsToTags(HttpContext context, Dictionary<string, string> tags)
        {
            var user = context.User;
            if (user?.Identity?.IsAuthenticated == true)
            {
                foreach (var claim in user.Claims)
                {
                    // Keeps only the part after the last slash, so a claim type "a/b/role" becomes
                    // the tag "user.claim.role"; a type without a slash is used whole.
                    var simplifiedClaimType = claim.Type.Contains("/")
                        ? claim.Type.Substring(claim.Type.LastIndexOf('/') + 1)
                        : claim.Type;

                    // When several claims map to the same key, the first one seen wins.
                    if (!tags.ContainsKey($"user.claim.{simplifiedClaimType}"))
                    {
                        tags[$"user.claim.{simplifiedClaimType}"] = claim.Value;
                    }
                }
            }
        }

        private async Task<Trace> CreateAndLogTraceAsync(HttpContext context, Activity activity, Dictionary<string, string> tags)
        {
            var trace = Trace.Start(
                _monitoringSettings.Service.Name,
                GetRequestMethod(context.Request.Method),
                GetPath(context),
                activity.OperationName,
                activity.TraceId.ToString(),
                _currentUser.GetUserId(),
                tags);

            await _traceRepository.AddOrUpdateAsync(trace);
            _logger.LogDebug($"Created trace id: {trace.Id} for {trace.Path}");
            return trace;
        }

        private async Task CompleteAndLogTraceAsync(HttpContext context, string traceId)
        {
            var trace = await _traceRepository.GetByIdAsync(traceId);
            trace.Complete();
            trace.SetStatusCode(context.Response.StatusCode);
            trace.AddAttribute("http.status_code", context.Response.StatusCode.ToString());
            await _traceRepository.UpdateAsync(trace);
        }

        /// <summary>
        /// Concatenates path and query string, e.g. "/orders" and "?page=2" give "/orders?page=2";
        /// with no query only the path remains.
        /// </summary>
        private static string GetPath(HttpContext context)
            => $"{context.Request.Path}{context.Request.QueryString}";

        private RequestMethod GetRequestMethod(string method)
        {
            // Matches exact uppercase names; anything else, such as HEAD or OPTIONS, maps to
            // Unknown.
            return method switch
            {
                "GET" => RequestMethod.Get,
                "POST" => RequestMethod.Post,
                "PUT" => RequestMethod.Put,
                "DELETE" => RequestMethod.Delete,
                "PATCH" => RequestMethod.Patch,
                _ => RequestMethod.Unknown,
            };
        }
    }
}
