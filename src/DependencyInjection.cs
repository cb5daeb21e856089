/*
 * Registers the clock services in a dependency-injection container, with options given in code or
 * bound from configuration. The two option-taking overloads first attach HybridClockOptions setup
 * and then call the parameterless overload, which adds the services.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System;

namespace QuaveTia.Utilities.Clock
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddHybridClockServices(this IServiceCollection services)
        {
            services.AddOptions();
            // TryAdd keeps any earlier registration, so a custom IWallClock or other service added
            // before this call is kept, and repeated calls add no duplicates.
            services.TryAddTransient<IWallClock, DefaultWallClock>();
            services.TryAddTransient<IWallDateTimeService, WallDateTimeService>();
            services.TryAddTransient<IHybridTimeSerializer, HybridTimeSerializer>();
            services.TryAddSingleton<IHybridClock, HybridClock>();
            return services;
        }

        public static IServiceCollection AddHybridClockServices(this IServiceCollection services, Action<HybridClockOptions> configOptions) =>
            services
                .AddOptions<HybridClockOptions>()
                .Configure(configOptions)
                .Services
                .AddHybridClockServices();

        public static IServiceCollection AddHybridClockServices(this IServiceCollection services, IConfigurationSection section) =>
            services
                .AddOptions<HybridClockOptions>()
                .Bind(section)
                .Services
                .AddHybridClockServices();
    }
}
