/*
 * Runs hybrid clock registration and ID issuing against a settable wall clock, so each test
 * controls the time the clock reads. RegistrationTests covers registering with no options, with an
 * options callback and with a configuration section. xUnit creates a new instance of
 * HybridClockTests for each test, so clock state never carries from one test to the next. Together
 * the cases fix the counter rules: counting per device within a millisecond, reset in a later
 * millisecond, holding the last date when time goes back, and overflow after 4095.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuaveTia.Utilities.Clock.Exceptions;
using System;
using System.Collections.Generic;
using Xunit;

namespace QuaveTia.Utilities.Clock.Tests
{
    public class RegistrationTests
    {
        private readonly TestWallClock _wallClock = new TestWallClock();

        [Fact]
        public void WithoutOptions_DeviceIndexIsPassedOnEachCall()
        {
            var clock = TestServices.Build(_wallClock, s => s.AddHybridClockServices()).GetRequiredService<IHybridClock>();

            Assert.Equal(3, clock.Next(3).DeviceIndex);
            // With no default device set, only the overload that takes an explicit index works,
            // and the parameterless overload throws.
            Assert.Throws<HybridClockConfigurationException>(() => clock.Next());
        }

        [Fact]
        public void WithAction_DefaultDeviceIndexIsUsed()
        {
            var clock = TestServices.Build(_wallClock, s => s.AddHybridClockServices(o => o.DefaultDeviceIndex = 5)).GetRequiredService<IHybridClock>();

            Assert.Equal(5, clock.Next().DeviceIndex);
        }

        [Fact]
        public void WithConfigurationSection_DeviceIndexAndEpochAreBound()
        {
            var section = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["Clock:DefaultDeviceIndex"] = "7",
                    ["Clock:Epoch"] = "2021-01-01T00:00:00Z",
                })
                .Build()
                .GetSection("Clock");
            // One second after the configured epoch, so ToEpochMs returns 1000 only if Epoch was
            // bound from the section.
            _wallClock.Now = new DateTime(2021, 1, 1, 0, 0, 1, DateTimeKind.Utc);
            var provider = TestServices.Build(_wallClock, s => s.AddHybridClockServices(section));

            Assert.Equal(7, provider.GetRequiredService<IHybridClock>().Next().DeviceIndex);
            Assert.Equal(1000, provider.GetRequiredService<IWallDateTimeService>().ToEpochMs(_wallClock.Now));
        }
    }

    public class HybridClockTests
    {
        private readonly TestWallClock _wallClock = new TestWallClock();
        private readonly ServiceProvider _provider;
        private readonly IHybridClock _clock;

        public HybridClockTests()
        {
            _provider = TestServices.Build(_wallClock, s => s.AddHybridClockServices(o => o.DefaultDeviceIndex = 1));
            _clock = _provider.GetRequiredService<IHybridClock>();
        }

        [Fact]
        public void Next_WithinOneMillisecond_RaisesCounter()
        {
            var first = _clock.Next(1);
            var second = _clock.Next(1);

            // A fresh clock issues counter 1 on its first call, not 0; only a move to a later
            // millisecond resets the counter to 0, as the next test shows.
            Assert.Equal(1, first.Counter);
            Assert.Equal(2, second.Counter);
            Assert.Equal(_wallClock.Now, second.DeviceDate);
        }

        [Fact]
        public void Next_InLaterMillisecond_StartsCounterAtZero()
        {
            _clock.Next(1);
            _wallClock.Now = _wallClock.Now.AddMilliseconds(1);

            var next = _clock.Next(1);

            Assert.Equal(0, next.Counter);
            Assert.Equal(_wallClock.Now, next.DeviceDate);
        }

        [Fact]
        public void Next_WhenWallClockGoesBack_KeepsLastDateAndRaisesCounter()
        {
            var first = _clock.Next(1);
            // Moving the wall clock back must not let IDs go backwards: the clock keeps the last
            // issued date and keeps counting, so the counter reaches 2.
            _wallClock.Now = _wallClock.Now.AddSeconds(-1);

            var next = _clock.Next(1);

            Assert.Equal(first.DeviceDate, next.DeviceDate);
            Assert.Equal(2, next.Counter);
        }

        [Fact]
        public void Next_CountsEachDeviceApart()
        {
            _clock.Next(1);
            _clock.Next(1);

            // Device 1 has already used counters 1 and 2 in this millisecond, yet device 2 starts
            // at 1, so counters are kept per device.
            var other = _clock.Next(2);

            Assert.Equal(2, other.DeviceIndex);
            Assert.Equal(1, other.Counter);
        }

        [Fact]
        public void Next_AfterCounterOverflow_StartsAgainInLaterMillisecond()
        {
            HybridTimestamp last = default;
            // From a fresh clock these calls issue counters 1 through 4095, the largest counter
            // the serializer accepts, so one more call in the same millisecond must throw.
            for (var i = 0; i < 4095; i++)
            {
                last = _clock.Next(1);
            }

            Assert.Equal(4095, last.Counter);
            Assert.Throws<CounterOverflowException>(() => _clock.Next(1));

            // After an overflow the clock stays usable, and the next millisecond starts the
            // counter again at 0.
            _wallClock.Now = _wallClock.Now.AddMilliseconds(1);
            var next = _clock.Next(1);

            Assert.Equal(0, next.Counter);
            Assert.Equal(_wallClock.Now, next.DeviceDate);
        }

        /// <summary>
        /// Valid device indexes run from 0 to 1023, and these two values sit just outside each end.
        /// </summary>
        [Theory]
        [InlineData(-1)]
        [InlineData(1024)]
        public void Next_DeviceIndexOutOfRange_Throws(int device)
        {
            Assert.Throws<DeviceIndexOutOfRangeException>(() => _clock.Next(device));
        }

        [Fact]
        public void Next_BeforeEpoch_Throws()
        {
            _wallClock.Now = TestServices.Epoch.AddMilliseconds(-1);

            Assert.Throws<TimestampOutOfRangeException>(() => _clock.Next(1));
        }

        [Fact]
        public void NextSerialized_IncreasesAndUnpacks()
        {
            var first = _clock.NextSerialized();
            var second = _clock.NextSerialized();
            _wallClock.Now = _wallClock.Now.AddMilliseconds(1);
            var third = _clock.NextSerialized();

            // Packed values rise both within a millisecond (counter 1 to 2) and across one
            // (counter back to 0), because time occupies higher bits than the counter.
            Assert.True(first < second && second < third);
            var id = _provider.GetRequiredService<IHybridTimeSerializer>().Deserialize(third);
            Assert.Equal(1, id.DeviceIndex);
            Assert.Equal(0, id.Counter);
            Assert.Equal(_wallClock.Now, id.DeviceDate);
            Assert.Equal(DateTimeKind.Utc, id.DeviceDate.Kind);
        }

        [Fact]
        public void Last_ReturnsLastIssuedForDevice()
        {
            _clock.Next(2);
            var issued = _clock.Next(2);
            _clock.Next(3);

            Assert.Equal(0, HybridTimestamp.Compare(issued, _clock.Last(2)));
            Assert.Equal(_provider.GetRequiredService<IHybridTimeSerializer>().Serialize(issued), _clock.LastSerialized(2));
        }
    }
}
