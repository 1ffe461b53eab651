/*
 * Handles the metric-names query by returning the repository's list of metric names as is. The
 * mapper and logger only go to BaseQueryHandler, and the request carries nothing the handler
 * reads.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Monitoring.Domain;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetricNames;

internal class GetMetricNamesUseCase : BaseQueryHandler, IRequestHandler<GetMetricNamesRequest, IEnumerable<string>>
{
    private readonly IMetricRepository _metricRepository;

    public GetMetricNamesUseCase(
        IMapper mapper,
        IMetricRepository metricRepository,
        ILogger<GetMetricNamesUseCase> logger)
        : base(mapper, logger)
    {
        _metricRepository = metricRepository;
    }

    public async Task<IEnumerable<string>> Handle(GetMetricNamesRequest request, CancellationToken cancellationToken)
    {
        return await _metricRepository.GetMetricNames();
    }
}
