/*
 * Builds service providers for tests around a wall clock whose current time each test sets
 * directly.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace QuaveTia.Utilities.Clock.Tests
{
    /// <summary>
    /// Settable wall clock, registered before AddHybridClockServices so its TryAdd keeps it.
    /// </summary>
    internal sealed class TestWallClock : IWallClock
    {
        /// <summary>
        /// One day after the epoch, so a fresh clock can issue IDs without a timestamp range error.
        /// </summary>
        public DateTime Now { get; set; } = TestServices.Epoch.AddDays(1);

        public DateTime GetUtcNow() => Now;
    }

    internal static class TestServices
    {
        /// <summary>
        /// Tests that register without an Epoch option compute expected values from this date, so
        /// it must equal the epoch the registration uses by default.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(2020, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        public static ServiceProvider Build(TestWallClock wallClock, Func<IServiceCollection, IServiceCollection> register)
        {
            var services = new ServiceCollection();
            services.AddSingleton<IWallClock>(wallClock);
            return register(services).BuildServiceProvider();
        }
    }
}
