/*
 * Command naming, by id, the trace to mark as incomplete.
 */
using SeldeLia.DevKit.Application.Commands;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Traces.SetTraceAsIncomplete;

internal class SetTraceAsIncompleteRequest(string traceId) : BaseCommand
{
    public string TraceId { get; } = traceId;
}
