/*
 * Contract for producing and reading per-device hybrid timestamps, as values or packed longs.
 */
namespace QuaveTia.Utilities.Clock
{
    public interface IHybridClock
    {
        HybridTimestamp Next(int? deviceIndex = null);
        HybridTimestamp Last(int? deviceIndex = null);
        long NextSerialized(int? deviceIndex = null);
        long LastSerialized(int? deviceIndex = null);
    }
}
