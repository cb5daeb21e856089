/*
 * Packs a hybrid timestamp into one long and unpacks it using MaskConfig.Default widths: epoch
 * milliseconds in the high bits, then the counter, then the device index in the low bits. Masks
 * and shifts are computed once in the constructor, and epoch conversion goes through
 * IWallDateTimeService.
 */
using QuaveTia.Utilities.Clock.Exceptions;

namespace QuaveTia.Utilities.Clock
{
    public class HybridTimeSerializer : IHybridTimeSerializer
    {
        protected long MASK_COUNTER;
        protected long MASK_TIMESTAMP;
        protected long MASK_DEVICEINDEX;

        protected int SHIFT_TIMESTAMP;
        protected int SHIFT_COUNTER;

        private readonly IWallDateTimeService _wallDateTimeService;

        public HybridTimeSerializer(IWallDateTimeService wallDateTimeService)
        {
            _wallDateTimeService = wallDateTimeService;
            SetUpFromMask();
        }

        public long Serialize(HybridTimestamp id)
        {
            // ToEpochMs drops sub-millisecond ticks, so a Deserialize round trip returns the date
            // truncated to the millisecond.
            long epoc = _wallDateTimeService.ToEpochMs(id.DeviceDate);
            if (id.Counter < 0 || id.Counter > MaskConfig.Default.MaxCounter)
            {
                throw new CounterOutOfRangeException();
            }

            if (id.DeviceIndex < 0 || id.DeviceIndex > MaskConfig.Default.MaxDeviceIndex)
            {
                throw new DeviceIndexOutOfRangeException();
            }

            if (epoc < 0 || epoc > MaskConfig.Default.MaxTimestamp)
            {
                throw new TimestampOutOfRangeException();
            }

            // With 12 counter and 10 device bits, ms 1000, counter 3 and device 5 give 1000<<22 |
            // 3<<10 | 5 = 4194307077.
            return epoc << SHIFT_TIMESTAMP | id.Counter << SHIFT_COUNTER | id.DeviceIndex;
        }

        public HybridTimestamp Deserialize(long serialized)
        {
            var deviceIndex = (int)(serialized & MASK_DEVICEINDEX);
            // Shift binds tighter than &, so each field is shifted down and then masked to its
            // width.
            var counter = (int)(serialized >> SHIFT_COUNTER & MASK_COUNTER);
            var epoc = serialized >> SHIFT_TIMESTAMP & MASK_TIMESTAMP;
            return new HybridTimestamp(_wallDateTimeService.FromEpochMs(epoc), deviceIndex, counter);
        }

        private static long GetMask(byte bits) => (1L << bits) - 1L;

        private void SetUpFromMask()
        {
            MASK_TIMESTAMP = GetMask(MaskConfig.Default.TimestampBits);
            MASK_COUNTER = GetMask(MaskConfig.Default.CounterBits);
            MASK_DEVICEINDEX = GetMask(MaskConfig.Default.DeviceIndexBits);

            SHIFT_TIMESTAMP = MaskConfig.Default.CounterBits + MaskConfig.Default.DeviceIndexBits;
            SHIFT_COUNTER = MaskConfig.Default.DeviceIndexBits;
        }
    }
}
