/*
 * Settings: a fallback device index and the epoch that millisecond offsets count from.
 */
using System;

namespace QuaveTia.Utilities.Clock
{
    public class HybridClockOptions
    {
        public int? DefaultDeviceIndex { get; set; }
        public DateTimeOffset Epoch { get; set; } = new DateTimeOffset(new DateTime(2020, 3, 1, 0, 0, 0, 0, DateTimeKind.Utc));
    }
}
