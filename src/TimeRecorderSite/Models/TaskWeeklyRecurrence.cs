namespace TimeRecorderSite.Models
{
    using System;
    using LanvoNia;
    using System.Text;

    /// <summary>
    /// Represents a recurrence of a given task, eg "Repeat this task every n week(s) on weekday(s)"
    /// </summary>
    public class TaskWeeklyRecurrence : TaskRecurrence
    {
        #region Construction

        /// <summary>
        /// Creates a new TaskWeeklyRecurrence instance.
        /// </summary>
        public TaskWeeklyRecurrence()
            : this(1, RecurrenceDayOfWeek.Sunday)
        {
        }

        /// <summary>
        /// Creates a new TaskWeeklyRecurrence instance.
        /// </summary>
        /// <param name="weeks">Number of weeks between occurrences.</param>
        /// <param name="daysOfWeek">Bitfield of days on which to occur.</param>
        public TaskWeeklyRecurrence(int weeks, RecurrenceDayOfWeek daysOfWeek)
            : base(RecurrenceType.Weekly)
        {
            if (weeks <= 0)
            {
                throw new ArgumentException("weeks must be greater than zero");
            }

            this.Weeks = weeks;
            this.DaysOfWeek = daysOfWeek;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Every ");
            sb.Append(Weeks);
            sb.Append(" week(s) on ");

            if ((DaysOfWeek & RecurrenceDayOfWeek.Sunday) != 0)
                sb.Append("Sunday, ");
            if ((DaysOfWeek & RecurrenceDayOfWeek.Monday) != 0)
                sb.Append("Monday, ");
            if ((DaysOfWeek & RecurrenceDayOfWeek.Tuesday) != 0)
                sb.Append("Tuesday, ");
            if ((DaysOfWeek & RecurrenceDayOfWeek.Wednesday) != 0)
                sb.Append("Wednesday, ");
            if ((DaysOfWeek & RecurrenceDayOfWeek.Thursday) != 0)
                sb.Append("Thursday, ");
            if ((DaysOfWeek & RecurrenceDayOfWeek.Friday) != 0)
                sb.Append("Friday, ");
            if ((DaysOfWeek & RecurrenceDayOfWeek.Saturday) != 0)
                sb.Append("Saturday, ");

            string s = sb.ToString();
            // This trims the separator after the last day. With no days chosen, the text ends at
            // "on ".
            if (s.EndsWith(", "))
            {
                s = s.Substring(0, s.Length - 2);
            }

            return s;
        }

        public override bool Equals(object obj)
        {
            TaskWeeklyRecurrence r = obj as TaskWeeklyRecurrence;
            if (r == null)
            {
                return false;
            }

            // DaysOfWeek is compared as a whole bitfield, so the same set of days matches whatever
            // order the days were added in.
            return base.Equals(r) && Weeks == r.Weeks && DaysOfWeek == r.DaysOfWeek;
        }

        public override DateTime GetNextOccurrence(DateTime dt)
        {
            // Each DaysOfWeek bit n stands for DayOfWeek n, since GetNextDayOfWeek tests 1 <<
            // index. DateTimeEx.MaxValue means no occurrence was found.
            DateTime dtNext = DateTime.MinValue;

            // test for a date in current week
            int dayOfWeek = (int)dt.DayOfWeek;
            // Saturday is the last day of the week, so only Sunday to Friday can still have a
            // later day this week. Starting from the following day keeps dt itself from being
            // returned.
            if (dayOfWeek < 6)
            {
                dt = dt.AddDays(1);
                dtNext = GetNextOccurrenceThisWeek(dt);
                if (dtNext != DateTimeEx.MaxValue)
                {
                    return dtNext;
                }
            }

            if (dt.DayOfWeek == DayOfWeek.Sunday)
            {
                return DateTimeEx.MaxValue;
            }

            // move to next week
            int nextDay = 7 - (int)dt.DayOfWeek;
            nextDay += (this.Weeks - 1) * 7;
            dt = dt.AddDays(nextDay);

            // get first day of week for new week
            return GetNextOccurrenceThisWeek(dt);
        }

        // get next occurrence in week for the day in dt
        private DateTime GetNextOccurrenceThisWeek(DateTime dt)
        {
            // Only the chosen days from this day of the week to Saturday are kept.
            RecurrenceDayOfWeek nextDaysOfWeek = GetNextDaysOfWeek(dt.DayOfWeek);
            if (nextDaysOfWeek > 0)
            {
                // get next day or week
                DayOfWeek nextDayOfWeek = GetNextDayOfWeek(nextDaysOfWeek);

                // change date
                return dt.AddDays((int)nextDayOfWeek - (int)dt.DayOfWeek);
            }

            return DateTimeEx.MaxValue;
        }

        // get next day of recurrence for day
        private RecurrenceDayOfWeek GetNextDaysOfWeek(DayOfWeek dayOfWeek)
        {
            // Shifting 0x7f clears the bits for earlier days. For example, Wednesday (3) gives
            // 0x3f8, which keeps Wednesday to Saturday, and the extra high bits match nothing.
            RecurrenceDayOfWeek filter = (RecurrenceDayOfWeek)(0x7f << (int)dayOfWeek);
            return DaysOfWeek & filter;
        }

        // get day of week for lowest day of week in daysOfWeek
        private DayOfWeek GetNextDayOfWeek(RecurrenceDayOfWeek daysOfWeek)
        {
            if ((int)daysOfWeek <= 0)
            {
                throw new ArgumentException("daysOfWeek cannot be less than 0");
            }

            // Only the seven low bits, Sunday to Saturday, are meaningful.
            if ((int)daysOfWeek >= (int)RecurrenceDayOfWeek.Max)
            {
                throw new ArgumentException("daysOfWeek cannot be greater than RecurrenceDayOfWeek.Max");
            }

            // The lowest set bit is returned, which is the earliest chosen day.
            for (int index = 0; index <= 6; index++)
            {
                if (((int)daysOfWeek & (1 << index)) != 0)
                {
                    return (DayOfWeek)index;
                }
            }

            return DayOfWeek.Sunday;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the number of weeks between reoccurrences
        /// </summary>
        public int Weeks { get; set; }

        /// <summary>
        /// Gets/sets the days of the week to recur on
        /// </summary>
        public RecurrenceDayOfWeek DaysOfWeek { get; set; }

        #endregion
    }
}
