/*
 * Factory methods that build localized ApplicationExceptions for monitoring errors. Each pairs a
 * message key and the resource type holding it with ordered placeholders to fill into that
 * message. The three not-found variants share the core Record_Not_Found message and differ only in
 * the first placeholder, a resource-backed entity name, followed by the searched key as plain
 * text.
 */
using SeldeLia.DevKit.Application.Exceptions;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Resources;
using System;
using System.Collections.Generic;
using ApplicationException = SeldeLia.DevKit.Application.Exceptions.ApplicationException;

namespace SeldeLia.DevKit.Monitoring.Exceptions;

internal class MonitoringExceptions
{
    /// <summary>
    /// The two bounds become plain-text placeholders in order, min first then max, for the limit
    /// message kept in MonitoringResource.
    /// </summary>
    public static ApplicationException MetricInsightsTimeRangeIsLimited(int min, int max) => new ApplicationException(nameof(MonitoringResource.Metric_Insights_TimeRange_Is_Limited), typeof(MonitoringResource),
        new List<MessagePlaceholder>
        {
            MessagePlaceholder.CreatePlainText(min.ToString()),
            MessagePlaceholder.CreatePlainText(max.ToString())
        });

    /// <summary>
    /// The message text comes from CoreResource, while the entity-name placeholder is resolved from
    /// MonitoringResource.
    /// </summary>
    public static ApplicationException ServiceNotFound(string searchedKey) => new ApplicationException(nameof(CoreMessageKeys.Record_Not_Found), typeof(CoreResource),
        new List<MessagePlaceholder>
        {
            MessagePlaceholder.CreateResource(MonitoringResource.Service, typeof(MonitoringResource)),
            MessagePlaceholder.CreatePlainText(searchedKey)
        });
    public static ApplicationException MetricNotFound(string searchedKey) => new ApplicationException(nameof(CoreMessageKeys.Record_Not_Found), typeof(CoreResource),
        new List<MessagePlaceholder>
        {
            MessagePlaceholder.CreateResource(MonitoringResource.Metric, typeof(MonitoringResource)),
            MessagePlaceholder.CreatePlainText(searchedKey)
        });
    public static ApplicationException TraceNotFound(string searchedKey) => new ApplicationException(nameof(CoreMessageKeys.Record_Not_Found), typeof(CoreResource),
        new List<MessagePlaceholder>
        {
            MessagePlaceholder.CreateResource(MonitoringResource.Trace, typeof(MonitoringResource)),
            MessagePlaceholder.CreatePlainText(searchedKey)
        });
}
