/*
 * Converts between UTC dates and milliseconds since the configured epoch, taking the current time
 * from IWallClock. The epoch comes from IOptions.Value, which does not pick up configuration
 * reloads.
 */
using Microsoft.Extensions.Options;
using System;

namespace QuaveTia.Utilities.Clock
{
    public class WallDateTimeService : IWallDateTimeService
    {
        private readonly IWallClock _wallClock;
        private readonly IOptions<HybridClockOptions> _options;
        private HybridClockOptions Options => _options.Value;

        public WallDateTimeService(IWallClock wallClock, IOptions<HybridClockOptions> options)
        {
            _wallClock = wallClock;
            _options = options;
        }

        public DateTime GetUtcNow()
        {
            return _wallClock.GetUtcNow();
        }

        public long GetUtcNowMs()
        {
            var utcDateTime = GetUtcNow();
            return ToEpochMs(utcDateTime);
        }

        public long ToEpochMs(DateTime utcDateTime)
        {
            // A Utc-kind date gets a zero offset, while other kinds get the local offset. The cast
            // truncates, so 1.9 ms becomes 1, and dates before the epoch give negative values.
            return (long)(new DateTimeOffset(utcDateTime)).Subtract(Options.Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Returns the UTC DateTime at the given milliseconds after the epoch.
        /// </summary>
        public DateTime FromEpochMs(long ms)
        {
            var span = TimeSpan.FromMilliseconds(ms);
            return Options.Epoch.Add(span).UtcDateTime;
        }
    }

}
