/*
 * Describes the 63-bit layout used by the serializer and by HybridTimestamp, and range-checks
 * values. Default builds a fresh copy on each access.
 */
namespace QuaveTia.Utilities.Clock
{
    internal struct MaskConfig
    {
        public byte TimestampBits { get; private set; }
        public byte DeviceIndexBits { get; private set; }
        public byte CounterBits { get; private set; }

        public int TotalBits => TimestampBits + DeviceIndexBits + CounterBits;

        public long MaxTimestamp => (1L << TimestampBits) - 1L;
        public int MaxCounter => (int)((1L << CounterBits) - 1L);
        public int MaxDeviceIndex => (int)((1L << DeviceIndexBits) - 1L);

        /// <summary>
        /// The arguments go in the order timestamp, counter, device index, giving limits of
        /// 2199023255551 ms, counter 4095 and device index 1023.
        /// </summary>
        public static MaskConfig Default =>  new MaskConfig(41, 12, 10);

        private MaskConfig (byte timestampBits, byte counterBits, byte deviceIndexBits)
        {
            TimestampBits = timestampBits;
            CounterBits = counterBits;
            DeviceIndexBits = deviceIndexBits;
        }

        public bool IsValidDeviceIndex(long deviceIndex)
        {
            return deviceIndex >= 0 && deviceIndex <= MaxDeviceIndex;
        }

        public bool IsValidCounter(long counter)
        {
            // Uses strictly less than because it is applied to the previous counter, so one more
            // increment to MaxCounter is still allowed.
            return counter < MaxCounter;
        }

        public bool IsValidTimestamp(long ms)
        {
            return ms >= 0 && ms <= MaxTimestamp;
        }
    }
}
