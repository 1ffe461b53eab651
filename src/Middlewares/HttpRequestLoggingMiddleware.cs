/*
 * Logs each HTTP request before passing it down the pipeline, and logs the response status,
 * elapsed time and headers once the rest of the pipeline returns. The request entry combines the
 * URL, headers, body, query and form. Credential headers are replaced with a redaction text.
 * Endpoints marked with DoNotLogRequestBodyAttribute also get their body and form redacted. The
 * body is buffered and rewound after reading, so later handlers can still read it.
 */
using SeldeLia.DevKit.Web.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Diagnostics;

namespace SeldeLia.DevKit.Monitoring.Middlewares
{
    internal class HttpRequestLoggingMiddleware(ILogger<HttpRequestLoggingMiddleware> logger) : IMiddleware
    {
        private readonly ILogger<HttpRequestLoggingMiddleware> _logger = logger;

        private static readonly string[] SensitiveHeaders = { "Authorization", "Proxy-Authorization", "Cookie", "Set-Cookie" };

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            var startTime = Stopwatch.GetTimestamp();
            // The endpoint is only set if routing ran earlier in the pipeline; with no endpoint
            // this is false and the body is logged.
            var hasDoNotLogRequestBody = context.GetEndpoint()?.Metadata.GetMetadata<DoNotLogRequestBodyAttribute>() != null;

            _logger.LogInformation($"Received Http request: {context.Request.Method}:{GetRequestUrl(context)}:\n" +
                $"Request Headers:\n{GetHeaders(context.Request.Headers)}\n\n" +
                $"Request Body:\n{(hasDoNotLogRequestBody ? "Sensitive data redacted" : await GetRequestBody(context.Request))}\n\n" +
                $"Request Query:\n{GetQueryData(context.Request)}\n\n" +
                $"Request Form:\n{(hasDoNotLogRequestBody ? "Sensitive data redacted" : GetFormData(context.Request))}");

            await next.Invoke(context);
            
            // The timing includes the request logging above; if next throws, no response entry is
            // written.
            var elapsed = Stopwatch.GetElapsedTime(startTime).TotalMilliseconds;

            _logger.LogInformation("Processed Http Request successfully with StatusCode: {StatusCode} in {CbLogDuration} ms:\n" +
                "Response Headers:\n{Headers}", context.Response.StatusCode, elapsed, GetHeaders(context.Response.Headers));
        }

        #region privates

        private static string GetRequestUrl(HttpContext context) =>
            $"{context.Request.Path}{context.Request.QueryString}";

        private static string GetHeaders(IHeaderDictionary headers) =>
            JsonConvert.SerializeObject(headers.ToDictionary(h => h.Key,
                h => SensitiveHeaders.Contains(h.Key, StringComparer.OrdinalIgnoreCase) ? new StringValues("Sensitive data redacted") : h.Value),
                Formatting.Indented);

        private static async Task<string> GetRequestBody(HttpRequest request)
        {
            var bodyStr = string.Empty;
            // Buffering makes the body seekable so it can be rewound; the final leaveOpen argument
            // keeps disposing the reader from closing the body.
            request.EnableBuffering();

            using (StreamReader reader = new(request.Body, System.Text.Encoding.UTF8, true, 1024, true))
            {
                bodyStr = await reader.ReadToEndAsync();
            }

            // Without this rewind, model binding downstream would read an empty body.
            request.Body.Position = 0;

            if (string.IsNullOrWhiteSpace(bodyStr))
                return "No Body Data!";

            return bodyStr;
        }

        private static string GetQueryData(HttpRequest request)
        {
            if (!request.Query.Any())
                return "No Query Data!";

            // StringValues.ToString joins repeated keys with commas, so ?a=1&a=2 logs "a": "1,2".
            return JsonConvert.SerializeObject(request.Query.ToDictionary(k => k.Key, v => v.Value.ToString()),
                Formatting.Indented);
        }

        private static string GetFormData(HttpRequest request)
        {
            // The content type is checked first because reading Form on a non-form request throws.
            if (!request.HasFormContentType || !request.Form.Any())
                return "No Form Data!";

            return JsonConvert.SerializeObject(request.Form.ToDictionary(k => k.Key, v => v.Value.ToString()),
                Formatting.Indented);
        }

        #endregion
    }
}
