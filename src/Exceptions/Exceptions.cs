/*
 * Defines the exceptions raised by the clock and its serializer: range failures for counter,
 * device index and timestamp, counter overflow and a missing device index. Each keeps the
 * protected SerializationInfo constructor that runtime serialization needs.
 */
using System;
using System.Runtime.Serialization;

namespace QuaveTia.Utilities.Clock.Exceptions
{

    /// <summary>
    /// Thrown by HybridTimeSerializer.Serialize when a counter is negative or above
    /// MaskConfig.Default.MaxCounter.
    /// </summary>
    [Serializable]
    public class CounterOutOfRangeException : Exception
    {
        public CounterOutOfRangeException(string message) : this(message, null) { }
        public CounterOutOfRangeException() : this("Counter is out of range") { }

        public CounterOutOfRangeException(string message, Exception innerException)
            : base(message, innerException) { }

        protected CounterOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown by HybridClock.Next when a device's counter has already reached MaxCounter within one
    /// millisecond, so no further value fits the counter bits.
    /// </summary>
    [Serializable]
    public class CounterOverflowException : Exception
    {
        public CounterOverflowException(string message) : this(message, null) { }
        public CounterOverflowException() : this("Counter overflow") { }

        public CounterOverflowException(string message, Exception innerException)
            : base(message, innerException) { }

        protected CounterOverflowException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown by HybridClock.Next and by Serialize when a device index falls outside 0 to
    /// MaxDeviceIndex.
    /// </summary>
    [Serializable]
    public class DeviceIndexOutOfRangeException : Exception
    {
        public DeviceIndexOutOfRangeException(string message) : this(message, null) { }
        public DeviceIndexOutOfRangeException() : this("Device Index is out of range") { }
        public DeviceIndexOutOfRangeException(string message, Exception innerException)
            : base(message, innerException) { }

        protected DeviceIndexOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown when epoch milliseconds are negative or above MaxTimestamp, that is, the time is
    /// before the epoch or beyond what the timestamp bits can hold.
    /// </summary>
    [Serializable]
    public class TimestampOutOfRangeException : Exception
    {
        public TimestampOutOfRangeException(string message) : this(message, null) { }
        public TimestampOutOfRangeException() : this("Timestamp out of range") { }
        public TimestampOutOfRangeException(string message, Exception innerException)
            : base(message, innerException) { }

        protected TimestampOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown when neither an argument nor DefaultDeviceIndex supplies a device index; its
    /// parameterless constructor sets no message of its own.
    /// </summary>
    [Serializable]
    public class HybridClockConfigurationException : Exception
    {
        public HybridClockConfigurationException() { }
        public HybridClockConfigurationException(string message) : base(message) { }
        public HybridClockConfigurationException(string message, Exception innerException) : base(message, innerException) { }
        protected HybridClockConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
