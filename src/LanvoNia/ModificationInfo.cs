using System;
using System.Runtime.Serialization;
using System.Threading;

namespace LanvoNia
{
    /// <summary>
    /// A local edit waiting to be sent (Yours), and the service's differing version while the two
    /// are in conflict (Theirs).
    /// </summary>
    [DataContract]
    public class ModificationInfo<T>
    {
        private static long _lastTimestamp;

        public ModificationInfo(T yours, bool isNew)
            : this(NextTimestamp(), isNew, yours)
        {
        }

        public ModificationInfo(long timestamp, bool isNew, T yours)
        {
            Timestamp = timestamp;
            IsNew = isNew;
            Yours = yours;
        }

        /// <summary>
        /// Orders the edits as they were made.
        /// </summary>
        [DataMember]
        public long Timestamp { get; set; }

        [DataMember]
        public bool IsNew { get; set; }

        [DataMember]
        public T Yours { get; private set; }

        [DataMember]
        public T Theirs { get; set; }

        public void SetYours(T yours)
        {
            Yours = yours;
        }

        /// <summary>
        /// The clock's ticks, made to grow even when two edits fall within one tick.
        /// </summary>
        private static long NextTimestamp()
        {
            long last, next;
            do
            {
                last = Interlocked.Read(ref _lastTimestamp);
                next = Math.Max(DateTime.UtcNow.Ticks, last + 1);
            }
            while (Interlocked.CompareExchange(ref _lastTimestamp, next, last) != last);
            return next;
        }
    }
}
