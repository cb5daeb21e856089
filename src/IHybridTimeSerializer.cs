/*
 * Contract for converting hybrid timestamps to and from a long.
 */
namespace QuaveTia.Utilities.Clock
{
    public interface IHybridTimeSerializer
    {
        long Serialize(HybridTimestamp id);
        HybridTimestamp Deserialize(long serialized);
    }
}
