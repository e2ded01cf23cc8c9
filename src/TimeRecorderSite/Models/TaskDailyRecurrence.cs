namespace TimeRecorderSite.Models
{
    using System;

    /// <summary>
    /// Represents a recurrence of a given task, eg "Repeat this task every n day(s)"
    /// </summary>
    public class TaskDailyRecurrence : TaskRecurrence
    {
        #region Construction

        /// <summary>
        /// Creates a new TaskDailyRecurrence instance.
        /// </summary>
        public TaskDailyRecurrence()
            : this(1)
        {
        }

        /// <summary>
        /// Creates a new TaskDailyRecurrence instance.
        /// </summary>
        /// <param name="days">Number of days between occurrences.</param>
        public TaskDailyRecurrence(int days)
            : base(RecurrenceType.Daily)
        {
            // A zero or negative interval would make GetNextOccurrence return the same or an
            // earlier date, so it is rejected here. Setting the Days property afterwards skips
            // this check.
            if (days <= 0)
            {
                throw new ArgumentException("days must be greater than zero");
            }

            Days = days;
        }

        #endregion

        #region Methods

        public override bool Equals(object obj)
        {
            TaskDailyRecurrence r = obj as TaskDailyRecurrence;
            if (r == null)
            {
                return false;
            }

            // Two daily rules are equal only when the base fields match and both use the same
            // interval.
            return base.Equals(r) && Days == r.Days;
        }

        public override DateTime GetNextOccurrence(DateTime dt)
        {
            // The time of day is kept. For example, Days = 3 turns Mon 09:00 into Thu 09:00.
            return dt.AddDays(Days);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the number of days between occurrences
        /// </summary>
        public int Days { get; set; }

        #endregion
    }
}
