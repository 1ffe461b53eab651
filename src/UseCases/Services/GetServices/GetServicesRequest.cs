/*
 * Parameterless query for the service list as GetServiceDto items, with optional QueryOptions.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Monitoring.Dtos;
using MediatR;

namespace SeldeLia.DevKit.Monitoring.UseCases.Services.GetServices;

[DoNotLogQueryResult]
internal class GetServicesRequest(QueryOptions? options = null) : BaseQuery<IEnumerable<GetServiceDto>>(options)
{
}
