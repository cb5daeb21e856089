/*
 * Reads the current UTC time and converts between dates and epoch milliseconds.
 */
using System;

namespace QuaveTia.Utilities.Clock
{
    public interface IWallDateTimeService
    {
        DateTime GetUtcNow();
        long GetUtcNowMs();
        long ToEpochMs(DateTime utcDateTime);
        DateTime FromEpochMs(long ms);
    }
}
