using System;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// Body of the Task/{id}/TimeSpent calls: the task's total and today's minutes.
    /// </summary>
    [DataContract]
    public class TimeSpent
    {
        [DataMember]
        public DateTime Today { get; set; }

        [DataMember]
        public int TimeSpentTotal { get; set; }

        [DataMember]
        public int TimeSpentToday { get; set; }
    }
}
