namespace TimeRecorderSite.Models
{
    using System;
    using LanvoNia;

    /// <summary>
    /// Base of the recurrence rules; on its own it means "does not repeat".
    /// </summary>
    public class TaskRecurrence
    {
        #region Construction

        /// <summary>
        /// Creates a recurrence that does not repeat.
        /// </summary>
        public TaskRecurrence()
            : this(RecurrenceType.None)
        {
        }

        /// <summary>
        /// Creates a recurrence of the given type.
        /// </summary>
        public TaskRecurrence(RecurrenceType type)
        {
            Type = type;
        }

        #endregion

        #region Methods

        public override bool Equals(object obj)
        {
            TaskRecurrence r = obj as TaskRecurrence;
            return r != null && Type == r.Type;
        }

        public override int GetHashCode()
        {
            return (int)Type;
        }

        /// <summary>
        /// The occurrence after dt; DateTimeEx.MaxValue when there is none.
        /// </summary>
        public virtual DateTime GetNextOccurrence(DateTime dt)
        {
            return DateTimeEx.MaxValue;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the kind of recurrence
        /// </summary>
        public RecurrenceType Type { get; set; }

        #endregion
    }
}
