/*
 * Hands out increasing hybrid timestamps per device index by pairing wall-clock milliseconds with
 * a counter that grows while the clock does not move forward. Next resolves and checks the device
 * index and current time, then, under one lock, compares against the last value stored for that
 * device and stores the new one. Last reads or seeds that same record, and the serialized variants
 * pack either result into a long.
 */
using Microsoft.Extensions.Options;
using QuaveTia.Utilities.Clock.Exceptions;
using System.Collections.Generic;

namespace QuaveTia.Utilities.Clock
{
    public class HybridClock : IHybridClock
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Last value handed out per device index, shared across threads behind _lock and, because
        /// the class is registered as a singleton, across the container.
        /// </summary>
        private readonly Dictionary<long, HybridTimestamp> _lastGeneratedByDevice = new Dictionary<long, HybridTimestamp>(5);
        private readonly IWallDateTimeService _timeService;
        private readonly IHybridTimeSerializer _serializer;
        /// <summary>
        /// Read through CurrentValue on every call, so a reloaded DefaultDeviceIndex takes effect
        /// without rebuilding the clock.
        /// </summary>
        private readonly IOptionsMonitor<HybridClockOptions> _options;

        protected HybridClockOptions Options => _options.CurrentValue;

        public HybridClock(IWallDateTimeService timeService, IHybridTimeSerializer serializer, IOptionsMonitor<HybridClockOptions> options)
        {
            _timeService = timeService;
            _serializer = serializer;
            _options = options;
        }

        public HybridTimestamp Next(int? deviceIndex = null)
        {
            int device = TryDetectDeviceIndex(deviceIndex);

            if (!MaskConfig.Default.IsValidDeviceIndex(device))
            {
                throw new DeviceIndexOutOfRangeException(
                    $"Device index should be between 0 and {MaskConfig.Default.MaxDeviceIndex}, but was {device}!"
                );
            }

            var nowDate = _timeService.GetUtcNow();
            var nowTimestamp = _timeService.ToEpochMs(nowDate);

            if (!MaskConfig.Default.IsValidTimestamp(nowTimestamp))
            {
                throw new TimestampOutOfRangeException($"Timestamp should be within epoch range, but was {nowTimestamp}!");
            }

            HybridTimestamp next;

            lock (_lock)
            {
                // A first-seen device is seeded with the current time and counter 0. For example,
                // with seed and now both at ms 1000 the result is counter 1, while now at ms 1001
                // gives (1001, 0).
                if (!_lastGeneratedByDevice.TryGetValue(device, out var last))
                {
                    last = _lastGeneratedByDevice[device] = new HybridTimestamp(_timeService.GetUtcNow(), device, 0);
                }

                var lastTimestamp = _timeService.ToEpochMs(last.DeviceDate);

                // Compares whole milliseconds. If the clock stood still or went back, the previous
                // date is kept and only the counter grows, so each device's values rise under
                // Compare.
                if (lastTimestamp < nowTimestamp)
                {
                    next = new HybridTimestamp(nowDate, device, 0);
                }
                else
                {
                    // Checks the previous counter. With 12 bits, 4094 may still become 4095, but
                    // 4095 throws, which allows 4096 values per device per millisecond.
                    if (!MaskConfig.Default.IsValidCounter(last.Counter))
                    {
                        throw new CounterOverflowException(
                            $"Counter value should be less than {MaskConfig.Default.MaxCounter} but was {last.Counter}"
                        );
                    }

                    next = new HybridTimestamp(last.DeviceDate, device, last.Counter + 1);
                }

                _lastGeneratedByDevice[device] = next;
            }

            return next;
        }

        public long NextSerialized(int? deviceIndex = null) =>
            _serializer.Serialize(Next(deviceIndex));

        public HybridTimestamp Last(int? deviceIndex = null)
        {
            int device = TryDetectDeviceIndex(deviceIndex);
            // Uses the same lock and seeding as Next, so calling Last first stores a counter-0
            // seed that a later Next in the same millisecond increments.
            lock (_lock)
            {
                if (!_lastGeneratedByDevice.TryGetValue(device, out var last))
                {
                    last = _lastGeneratedByDevice[device] = new HybridTimestamp(_timeService.GetUtcNow(), device, 0);
                }

                return last;
            }
        }

        public long LastSerialized(int? deviceIndex = null) =>
            _serializer.Serialize(Last(deviceIndex));

        private int TryDetectDeviceIndex(int? deviceIndex)
        {
            // Uses the explicit argument first, then the configured default, and throws if neither
            // is set.
            return deviceIndex ?? Options.DefaultDeviceIndex ?? throw new HybridClockConfigurationException("Device index argument is null and no default device index has been configured!");
        }
    }
}
