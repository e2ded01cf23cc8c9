using System;

namespace LanvoNia
{
    /// <summary>
    /// Date sentinels and calendar-day comparisons shared by the models and the app.
    /// </summary>
    public static class DateTimeEx
    {
        #region Properties

        /// <summary>
        /// "No date". Kept as UTC so that it survives JSON serialization in any time zone.
        /// </summary>
        public static readonly DateTime MinValue = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        /// <summary>
        /// "Open-ended" or "no next occurrence". Kept as UTC for the same reason as MinValue, and
        /// in whole milliseconds, as JSON keeps it, so that it reads back equal.
        /// </summary>
        public static readonly DateTime MaxValue = new DateTime(9999, 12, 31, 23, 59, 59, 999, DateTimeKind.Utc);

        #endregion

        #region Methods

        /// <summary>
        /// Compares the calendar days of two dates, both taken in local time: less than zero when
        /// a falls before b, zero on the same day, greater than zero after.
        /// </summary>
        public static int CompareTo(DateTime a, DateTime b)
        {
            return ToLocal(a).Date.CompareTo(ToLocal(b).Date);
        }

        /// <summary>
        /// True when both dates fall on the same calendar day.
        /// </summary>
        public static bool Equals(DateTime a, DateTime b)
        {
            return CompareTo(a, b) == 0;
        }

        private static DateTime ToLocal(DateTime date)
        {
            return date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
        }

        #endregion
    }
}
