using System;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// Minutes spent on a task on one calendar day.
    /// </summary>
    [DataContract]
    public class TimeLog
    {
        public TimeLog(DateTime date, int timeSpent)
        {
            Date = date;
            TimeSpent = timeSpent;
        }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// Minutes spent on that day.
        /// </summary>
        [DataMember]
        public int TimeSpent { get; set; }
    }
}
