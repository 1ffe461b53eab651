/*
 * Parameterless query for a list of service name strings, with optional QueryOptions.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Services.GetServiceNames;

[DoNotLogQueryResult]
internal class GetServiceNamesRequest(QueryOptions? options = null) : BaseQuery<IEnumerable<string>>(options)
{
}
