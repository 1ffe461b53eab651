// Stand-in for the SeldeLia.DevKit framework: queries, commands and their dispatch through MediatR.
using System.Reflection;
using System.Resources;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Application.Queries
{
    public abstract class BaseQuery<T>(QueryOptions options) : IRequest<T>
    {
        public QueryOptions Options { get; } = options ?? new QueryOptions();
    }

    public abstract class BaseQueryHandler(IMapper mapper, ILogger logger)
    {
        protected readonly IMapper _mapper = mapper;
        protected readonly ILogger _logger = logger;
    }

    /// <summary>Keeps a query's result out of the request logs.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DoNotLogQueryResultAttribute : Attribute
    {
    }
}

namespace SeldeLia.DevKit.Application.Commands
{
    public abstract class BaseCommand : IRequest<CommandResult>
    {
    }

    public abstract class BaseCommandHandler(IRequestDispatcher requestDispatcher, ILogger logger)
    {
        protected readonly IRequestDispatcher _requestDispatcher = requestDispatcher;
        protected readonly ILogger _logger = logger;
    }
}

namespace SeldeLia.DevKit.Application.Exceptions
{
    /// <summary>An error for the user: the text of a resource key, filled with the placeholders in order.</summary>
    public class ApplicationException(string messageKey, Type resourceType, List<MessagePlaceholder> placeholders)
        : Exception(string.Format(new ResourceManager(resourceType).GetString(messageKey) ?? messageKey,
            placeholders.Select(p => (object)p.GetText()).ToArray()))
    {
    }
}

namespace SeldeLia.DevKit.Application.Srvices
{
    public interface IRequestDispatcher
    {
        Task<Result<T>> SendQuery<T>(BaseQuery<T> query);
        Task<Result<CommandResult>> SendCommand(BaseCommand command);
    }

    /// <summary>Sends requests to their MediatR handlers; an ApplicationException becomes a failed result.</summary>
    internal class RequestDispatcher(IMediator mediator) : IRequestDispatcher
    {
        public Task<Result<T>> SendQuery<T>(BaseQuery<T> query) => Send(query);

        public Task<Result<CommandResult>> SendCommand(BaseCommand command) => Send(command);

        private async Task<Result<T>> Send<T>(IRequest<T> request)
        {
            try
            {
                return Result<T>.Success(await mediator.Send(request));
            }
            catch (Exceptions.ApplicationException exception)
            {
                return Result<T>.Failure(exception.Message);
            }
        }
    }

    public abstract class ApplicationService(IRequestDispatcher requestDispatcher)
    {
        protected readonly IRequestDispatcher _requestDispatcher = requestDispatcher;
    }

    /// <summary>The signed-in user, handed in by the host.</summary>
    public interface ICurrentUser
    {
        string GetUserId();
    }
}

namespace SeldeLia.DevKit.Application.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>Registers MediatR with the request handlers of the assembly that holds the type.</summary>
        public static IServiceCollection RegisterHandlers(this IServiceCollection services, Type type) =>
            services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(type.Assembly));

        /// <summary>Registers what every module shares: the request dispatcher.</summary>
        public static IServiceCollection RegisterBaseModule(this IServiceCollection services, Assembly assembly)
        {
            services.TryAddScoped<IRequestDispatcher, RequestDispatcher>();
            return services;
        }
    }
}
