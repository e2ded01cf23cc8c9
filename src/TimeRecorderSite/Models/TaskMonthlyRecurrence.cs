namespace TimeRecorderSite.Models
{
    using System;

    /// <summary>
    /// Represents a recurrence of a given task, eg "Repeat this task every n month(s) on day n"
    /// </summary>
    public class TaskMonthlyRecurrence : TaskRecurrence
    {
        #region Construction

        /// <summary>
        /// Creates a new TaskMonthlyRecurrence instance.
        /// </summary>
        public TaskMonthlyRecurrence()
            : this(1, 1)
        {
        }

        /// <summary>
        /// Creates a new TaskMonthlyRecurrence instance.
        /// </summary>
        /// <param name="months">Number of months between occurrences.</param>
        /// <param name="day">Day of months to occur.</param>
        public TaskMonthlyRecurrence(int months, int day)
            : base(RecurrenceType.Monthly)
        {
            if (months <= 0)
            {
                throw new ArgumentException("months must be greater than zero");
            }

            if (day <= 0)
            {
                throw new ArgumentException("day must be greater than zero");
            }

            // A day of 31 is accepted here. Months with fewer days are handled in
            // GetNextOccurrence by clamping to the last day.
            if (day > 31)
            {
                throw new ArgumentException("day must be less than 31");
            }

            Months = months;
            Day = day;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return String.Format("Every {0} month(s) on day {1}", Months, Day);
        }

        public override bool Equals(object obj)
        {
            TaskMonthlyRecurrence r = obj as TaskMonthlyRecurrence;
            if (r == null)
            {
                return false;
            }

            // Both the interval and the target day of the month must match.
            return base.Equals(r) && Months == r.Months && Day == r.Day;
        }

        public override DateTime GetNextOccurrence(DateTime dt)
        {
            // AddMonths clamps to the end of a short month. This means newDate can fall before
            // Day, and it can also land on another day after an earlier clamp.
            DateTime newDate = dt.AddMonths(Months);
            if (newDate.Day != Day)
            {
                int origMonth = newDate.Month;

                // add to the day to get to our target day of the month
                newDate = newDate.AddDays(Day - newDate.Day);

                // force into prior month if needed
                if (newDate.Month != origMonth)
                {
                    // Stepping back by the day count lands on the last day of the previous month.
                    // In the example, Mar 3 minus 3 days is Feb 28.
                    newDate = newDate.AddDays(-newDate.Day);
                }
            }

            return newDate;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the number of months between occurrences.
        /// </summary>
        public int Months { get; set; }

        /// <summary>
        /// Gets/sets the day of the months to occur.
        /// </summary>
        public int Day { get; set; }
        #endregion
    }
}
