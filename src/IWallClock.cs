/*
 * Abstracts the current UTC time so that another clock source can be registered.
 */
using System;

namespace QuaveTia.Utilities.Clock
{
    public interface IWallClock
    {
        DateTime GetUtcNow();
    }
}
