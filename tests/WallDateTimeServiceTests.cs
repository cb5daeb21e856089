/*
 * Checks that the wall date-time service converts between UTC dates and milliseconds counted from
 * a configured epoch, and reads the current time through the registered wall clock.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using Xunit;

namespace QuaveTia.Utilities.Clock.Tests
{
    public class WallDateTimeServiceTests
    {
        /// <summary>
        /// This differs from TestServices.Epoch, so the 1500 ms and 2000 ms results hold only if
        /// the configured epoch replaced the default.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly TestWallClock _wallClock = new TestWallClock();
        private readonly IWallDateTimeService _service;

        public WallDateTimeServiceTests()
        {
            _service = TestServices.Build(_wallClock, s => s.AddHybridClockServices(o => o.Epoch = Epoch))
                .GetRequiredService<IWallDateTimeService>();
        }

        [Fact]
        public void ToEpochMsAndFromEpochMs_UseConfiguredEpoch()
        {
            Assert.Equal(1500, _service.ToEpochMs(Epoch.AddMilliseconds(1500)));
            var date = _service.FromEpochMs(1500);
            Assert.Equal(Epoch.AddMilliseconds(1500), date);
            Assert.Equal(DateTimeKind.Utc, date.Kind);
        }

        [Fact]
        public void GetUtcNowMs_ReadsWallClock()
        {
            _wallClock.Now = Epoch.AddMilliseconds(2000);

            Assert.Equal(2000, _service.GetUtcNowMs());
        }
    }
}
