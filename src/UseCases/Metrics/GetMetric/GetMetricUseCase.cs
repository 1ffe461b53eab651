/*
 * Fetches one metric by name from the metric repository and maps it to GetMetricDto. A missing
 * metric is not returned as null; it is raised as the MetricNotFound exception carrying the
 * requested name, so callers receive either a mapped metric or that exception.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;
using SeldeLia.DevKit.Monitoring.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.UseCases.Metrics.GetMetric;

internal class GetMetricUseCase : BaseQueryHandler, IRequestHandler<GetMetricRequest, GetMetricDto>
{
    private readonly IMetricRepository _metricRepository;

    public GetMetricUseCase(
        IMapper mapper,
        IMetricRepository metricRepository,
        ILogger<GetMetricUseCase> logger)
        : base(mapper, logger)
    {
        _metricRepository = metricRepository;
    }

    public async Task<GetMetricDto> Handle(GetMetricRequest request, CancellationToken cancellationToken)
    {
        var metric = await _metricRepository.GetByNameAsync(request.MetricName);

        if (metric is null)
        {
            throw MonitoringExceptions.MetricNotFound(request.MetricName);
        }

        return _mapper.Map<GetMetricDto>(metric);
    }
}
