/*
 * Value type holding a device date, counter and device index, ordered by date, then counter, then
 * device index. The long constructor decodes the same MaskConfig layout as HybridTimeSerializer
 * but converts milliseconds against its own static Epoch instead of the configured options.
 */
using System;

namespace QuaveTia.Utilities.Clock
{
    public struct HybridTimestamp : IComparable<HybridTimestamp>
    {
        private static DateTimeOffset Epoch { get; } = new DateTimeOffset(new DateTime(2020, 3, 1, 0, 0, 0, 0, DateTimeKind.Utc));

        private static long MASK_COUNTER = GetMask(MaskConfig.Default.CounterBits);
        private static long MASK_TIMESTAMP = GetMask(MaskConfig.Default.TimestampBits);
        private static long MASK_DEVICEINDEX = GetMask(MaskConfig.Default.DeviceIndexBits);

        private static int SHIFT_TIMESTAMP = MaskConfig.Default.CounterBits + MaskConfig.Default.DeviceIndexBits;
        private static int SHIFT_COUNTER = MaskConfig.Default.DeviceIndexBits;

        public DateTime DeviceDate { get; }
        public int Counter { get; }
        public int DeviceIndex { get; }

        public HybridTimestamp(DateTime deviceDateUtc, int deviceIndex, int counter)
        {
            DeviceDate = deviceDateUtc;
            DeviceIndex = deviceIndex;
            Counter = counter;
        }

        /// <summary>
        /// The low 10 bits give the device index, the next 12 the counter, and the remaining 41 the
        /// milliseconds since Epoch.
        /// </summary>
        public HybridTimestamp(long timestamp)
        {
            DeviceIndex = (int)(timestamp & MASK_DEVICEINDEX);
            Counter = (int)(timestamp >> SHIFT_COUNTER & MASK_COUNTER);
            DeviceDate = FromEpochMs(timestamp >> SHIFT_TIMESTAMP & MASK_TIMESTAMP);
        }

        /// <summary>
        /// Marked obsolete as an error, so direct calls fail to compile, yet calls made through
        /// IComparable&lt;HybridTimestamp&gt; still reach Compare.
        /// </summary>
        [Obsolete("Deprecated API. Instead, use '.Compare(HybridTimestamp first, HybridTimestamp second)'", true)]
        public int CompareTo(HybridTimestamp other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Returns only -1, 0 or 1, comparing DeviceDate at full tick precision before Counter and
        /// DeviceIndex break ties.
        /// </summary>
        public static int Compare(HybridTimestamp first, HybridTimestamp second)
        {
            if (first.DeviceDate == second.DeviceDate)
            {
                if (first.Counter == second.Counter)
                {
                    if (first.DeviceIndex == second.DeviceIndex)
                    {
                        return 0;
                    }
                    if (first.DeviceIndex > second.DeviceIndex)
                    {
                        return 1;
                    }
                    return -1;
                }
                if (first.Counter > second.Counter)
                {
                    return 1;
                }
                return -1;

            } if (first.DeviceDate > second.DeviceDate)
            {
                return 1;
            }
            return -1;
        }

        private static DateTime FromEpochMs(long ms)
        {
            var span = TimeSpan.FromMilliseconds(ms);
            // Adds the span to the fixed Epoch and returns the result as a UTC DateTime.
            return Epoch.Add(span).UtcDateTime;
        }

        private static long GetMask(byte bits) => (1L << bits) - 1L;
    }
}
