// Stand-in for the SeldeLia.DevKit framework: object mapping, the licence check and web filters.
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Infrastructure.Mapping
{
    public static class MappingExtensions
    {
        /// <summary>Registers AutoMapper with the profiles of T's assembly and the framework's own maps.</summary>
        public static IServiceCollection AddMappingProfileFromAssemblyContaining<T>(this IServiceCollection services) =>
            services.AddAutoMapper(configuration => configuration.CreateMap<Timestamp, TimestampDto>(), typeof(T).Assembly);
    }
}

namespace SeldeLia.DevKit.Infrastructure.Services.LicenseValidator
{
    /// <summary>
    /// Stand-in for the licence check. There is no licence server here, so it always refuses: no key, setting,
    /// date or class passes it.
    /// </summary>
    public static class LicenseValidatorService
    {
        public static bool ValidateLicense(IServiceCollection services, int productId, string moduleName)
        {
            Console.WriteLine($"Licence check refused: the {moduleName} module has no licence and is not registered.");
            return false;
        }
    }
}

namespace SeldeLia.DevKit.Web.Filters
{
    /// <summary>Marks an endpoint whose request body and form are not logged.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class DoNotLogRequestBodyAttribute : Attribute
    {
    }
}
