/*
 * Command carrying the id of the service to delete.
 */
using SeldeLia.DevKit.Application.Commands;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Services.RemoveService;

internal class RemoveServiceRequest(string id) : BaseCommand
{
    public string Id { get; } = id;
}
