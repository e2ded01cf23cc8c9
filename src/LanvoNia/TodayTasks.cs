/*
 * Holds one date's six ranked task ids and a deleted flag for serialization. Equality compares the
 * date, the flag and the ids in order, with a null array equal to an empty one. The hash uses only
 * the date, so equal objects always hash alike.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace LanvoNia
{
    /// <summary>
    /// The six most important tasks of one date, in order; Guid.Empty marks a free slot.
    /// </summary>
    [DataContract]
    public class TodayTasks
    {
        /// <summary>
        /// The array is stored as given: it is not copied and its length is not checked against
        /// six.
        /// </summary>
        public TodayTasks(DateTime date, Guid[] sixTaskIds)
        {
            Date = date;
            SixTaskIds = sixTaskIds;
        }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public Guid[] SixTaskIds { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        public override bool Equals(object obj)
        {
            TodayTasks other = obj as TodayTasks;
            if (other == null)
                return false;
            return Date == other.Date && IsDeleted == other.IsDeleted &&
                (SixTaskIds ?? new Guid[0]).SequenceEqual(other.SixTaskIds ?? new Guid[0]);
        }

        public override int GetHashCode()
        {
            return Date.GetHashCode();
        }
    }
}
