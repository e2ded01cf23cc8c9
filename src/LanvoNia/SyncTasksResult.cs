using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// The answer of SyncTasks: all tasks, picks and the balance on a full sync, otherwise what
    /// changed since the given time.
    /// </summary>
    [DataContract]
    public class SyncTasksResult
    {
        [DataMember]
        public bool IsFullSync { get; set; }

        [DataMember]
        public long SyncTime { get; set; }

        [DataMember]
        public List<Task> Tasks { get; set; }

        [DataMember]
        public List<TodayTasks> TodayTasks { get; set; }

        /// <summary>
        /// Null when it did not change.
        /// </summary>
        [DataMember]
        public Balance Balance { get; set; }
    }
}
