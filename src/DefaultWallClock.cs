/*
 * Supplies the system's current time as a UTC DateTime.
 */
using System;

namespace QuaveTia.Utilities.Clock
{
    public class DefaultWallClock: IWallClock
    {
        public DateTime GetUtcNow() => DateTime.UtcNow;
    }
}
