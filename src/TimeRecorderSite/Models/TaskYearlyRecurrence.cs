namespace TimeRecorderSite.Models
{
    using System;

    /// <summary>
    /// Represents a recurrence of a given task, eg "Repeat this task every n year(s) on date"
    /// </summary>
    public class TaskYearlyRecurrence : TaskRecurrence
    {
        #region Construction

        /// <summary>
        /// Creates a new TaskYearlyRecurrence instance.
        /// </summary>
        public TaskYearlyRecurrence()
        {
        }

        /// <summary>
        /// Creates a new TaskYearlyRecurrence instance.
        /// </summary>
        /// <param name="years">Number of years between occurrences.</param>
        /// <param name="date">Date on which to occur.</param>
        public TaskYearlyRecurrence(int years, DateTime date)
            : base(RecurrenceType.Yearly)
        {
            if (years <= 0)
            {
                throw new ArgumentException("years must be greater than zero");
            }

            Years = years;
            Date = date;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // The text shows the month and day only, because the year of Date plays no part in the
            // rule.
            return String.Format("Every {0} year(s) on {1}/{2}", Years, Date.Month, Date.Day);
        }

        public override bool Equals(object obj)
        {
            TaskYearlyRecurrence r = obj as TaskYearlyRecurrence;
            if (r == null)
            {
                return false;
            }

            // The year of Date is ignored, so the same month and day in different years count as
            // equal.
            return base.Equals(r) && Years == r.Years && Date.Month == r.Date.Month && Date.Day == r.Date.Day;
        }

        public override DateTime GetNextOccurrence(DateTime dt)
        {
            // The time of day is dropped. If Date is Feb 29 and the target year is not a leap
            // year, the day is clamped to Feb 28, as a monthly rule clamps. The month and day
            // of dt are ignored, so only the year changes: for example, Years = 1 and dt in 2010
            // gives the 2011 date.
            return new DateTime(dt.Year + Years, Date.Month, Math.Min(Date.Day, DateTime.DaysInMonth(dt.Year + Years, Date.Month)));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets number of years between occurrences.
        /// </summary>
        public int Years { get; set; }

        /// <summary>
        /// Gets/sets date on which to occur
        /// </summary>
        public DateTime Date { get; set; }
        #endregion
    }
}
