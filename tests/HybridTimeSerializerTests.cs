/*
 * Checks that the serializer packs a timestamp into one long and unpacks it unchanged, rejects any
 * field outside its range, and matches the HybridTimestamp constructor that decodes a long. It
 * also checks that Compare orders by time, then counter, then device.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaveTia.Utilities.Clock.Exceptions;
using System;
using System.Collections.Generic;
using Xunit;

namespace QuaveTia.Utilities.Clock.Tests
{
    public class HybridTimeSerializerTests
    {
        /// <summary>
        /// This is 41 bits of milliseconds since the epoch, and with 12 counter bits and 10 device
        /// bits it fills the 63 non-sign bits of a long.
        /// </summary>
        private const long MaxTimestamp = (1L << 41) - 1;

        private readonly IHybridTimeSerializer _serializer =
            TestServices.Build(new TestWallClock(), s => s.AddHybridClockServices()).GetRequiredService<IHybridTimeSerializer>();

        /// <summary>
        /// Worked case: 1000 &lt;&lt; 22 = 4194304000, plus counter 2 &lt;&lt; 10 = 2048, plus
        /// device 3, gives 4194306051. The second row sets every field to its maximum and so packs
        /// to long.MaxValue.
        /// </summary>
        [Theory]
        [InlineData(1000L, 2, 3, 4194306051L)]
        [InlineData(MaxTimestamp, 4095, 1023, long.MaxValue)]
        public void Serialize_PacksAndDeserializeUnpacks(long ms, int counter, int device, long packed)
        {
            var id = new HybridTimestamp(TestServices.Epoch.AddMilliseconds(ms), device, counter);

            Assert.Equal(packed, _serializer.Serialize(id));
            var back = _serializer.Deserialize(packed);
            Assert.Equal(id.DeviceDate, back.DeviceDate);
            Assert.Equal(DateTimeKind.Utc, back.DeviceDate.Kind);
            Assert.Equal(counter, back.Counter);
            Assert.Equal(device, back.DeviceIndex);
        }

        /// <summary>
        /// Each row breaks a single field: counter 4096, device 1024, or a date one millisecond
        /// before the epoch.
        /// </summary>
        [Theory]
        [InlineData(0L, 4096, 0, typeof(CounterOutOfRangeException))]
        [InlineData(0L, 0, 1024, typeof(DeviceIndexOutOfRangeException))]
        [InlineData(-1L, 0, 0, typeof(TimestampOutOfRangeException))]
        public void Serialize_OutOfRange_Throws(long ms, int counter, int device, Type exception)
        {
            var id = new HybridTimestamp(TestServices.Epoch.AddMilliseconds(ms), device, counter);

            Assert.Throws(exception, () => _serializer.Serialize(id));
        }

        [Fact]
        public void HybridTimestampFromLong_DecodesAsDeserialize()
        {
            var expected = _serializer.Deserialize(4194306051L);

            var decoded = new HybridTimestamp(4194306051L);

            Assert.Equal(expected.DeviceDate, decoded.DeviceDate);
            Assert.Equal(DateTimeKind.Utc, decoded.DeviceDate.Kind);
            Assert.Equal(expected.Counter, decoded.Counter);
            Assert.Equal(expected.DeviceIndex, decoded.DeviceIndex);
        }

        [Fact]
        public void Compare_OrdersByTimeThenCounterThenDevice()
        {
            var time = TestServices.Epoch.AddDays(1);
            // These are listed in the expected order, and the constructor takes the device before
            // the counter, so device 5 with counter 1 sorts before device 0 with counter 2.
            var ordered = new[]
            {
                new HybridTimestamp(time, 3, 1),
                new HybridTimestamp(time, 5, 1),
                new HybridTimestamp(time, 0, 2),
                new HybridTimestamp(time.AddMilliseconds(1), 0, 0),
            };
            var list = new List<HybridTimestamp> { ordered[3], ordered[1], ordered[2], ordered[0] };

            list.Sort(HybridTimestamp.Compare);

            Assert.Equal(ordered, list);
        }
    }
}
