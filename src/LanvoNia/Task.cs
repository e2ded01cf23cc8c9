using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using TimeRecorderSite.Models;

namespace LanvoNia
{
    /// <summary>
    /// A task. Times are kept in minutes and dates in UTC; DateTimeEx.MinValue and MaxValue stand
    /// for "no date". A recurring master task holds the rule, and each occurrence points back to
    /// it through RecurrenceParent.
    /// </summary>
    [DataContract]
    [KnownType(typeof(TaskDailyRecurrence))]
    [KnownType(typeof(TaskWeeklyRecurrence))]
    [KnownType(typeof(TaskMonthlyRecurrence))]
    [KnownType(typeof(TaskYearlyRecurrence))]
    public class Task
    {
        #region Constructors

        public Task()
        {
            Id = Guid.NewGuid();
            StartDate = DateTimeEx.MinValue;
            EndDate = DateTimeEx.MaxValue;
            CompletedDate = DateTimeEx.MinValue;
            ReminderDateTime = DateTimeEx.MinValue;
            RecurrenceProcessedDate = DateTimeEx.MinValue;
            Recurrence = new TaskRecurrence();
            TimeLog = new LanvoNia.TimeLog[0];
            Priority = 1;
            IsLocal = DateTimeEx.MinValue;
        }

        /// <summary>
        /// Builds a task from the editor's values: dates as shown, the budget in hours and the
        /// times spent in hours. An empty id means a new task, which gets a new id.
        /// </summary>
        public Task(Guid id, Guid folderId, string subject, string startDate, string endDate, int priority,
            int timeBudget, double timeSpent, double timeSpentToday, DateTime today, DateTime completedDate,
            string notes, string url, string phone, string location, string reminderTime)
            : this()
        {
            if (id != Guid.Empty)
                Id = id;
            FolderId = folderId;
            Subject = subject;
            StartDate = ToDate(startDate, DateTimeEx.MinValue);
            EndDate = ToDate(endDate, DateTimeEx.MaxValue);
            Priority = priority;
            TimeBudget = timeBudget * 60;
            TimeSpent = (int)Math.Round(timeSpent * 60);
            TimeSpentToday = (int)Math.Round(timeSpentToday * 60);
            // Today's entry is always written, so that it wins over the stored one when merged.
            TimeLog = new[] { new LanvoNia.TimeLog(today, TimeSpentToday) };
            CompletedDate = completedDate.ToUniversalTime();
            Notes = notes;
            Url = url;
            Phone = phone;
            Location = location;
            ReminderDateTime = ToReminderDateTime(reminderTime);
        }

        #endregion

        #region Properties

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid FolderId { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The due date; for a recurring master task, the end of the recurrence.
        /// </summary>
        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public int Priority { get; set; }

        /// <summary>
        /// Minutes.
        /// </summary>
        [DataMember]
        public int TimeBudget { get; set; }

        /// <summary>
        /// Total minutes spent.
        /// </summary>
        [DataMember]
        public int TimeSpent { get; set; }

        /// <summary>
        /// Minutes spent on the app's date; worked out from TimeLog, not stored.
        /// </summary>
        public int TimeSpentToday { get; set; }

        [DataMember]
        public TimeLog[] TimeLog { get; set; }

        [DataMember]
        public DateTime CompletedDate { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public DateTime ReminderDateTime { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// When the task was changed here and not yet confirmed by the service;
        /// default(DateTime) once it is.
        /// </summary>
        [DataMember]
        public DateTime IsLocal { get; set; }

        [DataMember]
        public TaskRecurrence Recurrence { get; set; }

        [DataMember]
        public Guid RecurrenceParent { get; set; }

        /// <summary>
        /// Days from an occurrence's start to its due date.
        /// </summary>
        [DataMember]
        public int RecurrenceDuration { get; set; }

        /// <summary>
        /// Start date of the last occurrence generated from this master.
        /// </summary>
        [DataMember]
        public DateTime RecurrenceProcessedDate { get; set; }

        /// <summary>
        /// True when the task is one of today's six; not stored.
        /// </summary>
        public bool IsTodayTasksToday { get; set; }

        public string Description
        {
            get { return Notes; }
        }

        public bool IsCompleted
        {
            get { return IsTaskCompleted(CompletedDate); }
        }

        public bool HasReminder
        {
            get
            {
                return !IsCompleted && !IsDeleted && ReminderDateTime > DateTimeEx.MinValue && ReminderDateTime < DateTimeEx.MaxValue &&
                    ReminderDateTime.ToUniversalTime() > DateTime.UtcNow;
            }
        }

        public bool IsRecurringMasterTask
        {
            get { return Recurrence != null && Recurrence.Type != RecurrenceType.None && RecurrenceParent == Guid.Empty; }
        }

        public bool IsRecurringTask
        {
            get { return RecurrenceParent != Guid.Empty; }
        }

        #endregion

        #region Methods

        public static bool IsTaskCompleted(DateTime completedDate)
        {
            return completedDate > DateTimeEx.MinValue.AddDays(1);
        }

        public static DateTime ToDate(string date)
        {
            return ToDate(date, DateTimeEx.MinValue);
        }

        /// <summary>
        /// Parses a shown date as UTC; empty or unparsable text gives defaultValue.
        /// </summary>
        public static DateTime ToDate(string date, DateTime defaultValue)
        {
            DateTime parsed;
            return !DateTime.TryParse(date, null, DateTimeStyles.AssumeUniversal, out parsed) ? defaultValue : parsed.ToUniversalTime();
        }

        /// <summary>
        /// The shown reminder time on the task's start day (today when it has none), in UTC.
        /// </summary>
        private DateTime ToReminderDateTime(string reminderTime)
        {
            DateTime time;
            if (string.IsNullOrEmpty(reminderTime) || !DateTime.TryParse(reminderTime, out time))
                return DateTimeEx.MinValue;
            DateTime day = StartDate > DateTimeEx.MinValue && StartDate < DateTimeEx.MaxValue ? StartDate : DateTime.Today;
            return new DateTime(day.Year, day.Month, day.Day, time.Hour, time.Minute, 0, DateTimeKind.Local).ToUniversalTime();
        }

        public bool IsOverdue(DateTime today)
        {
            return !IsCompleted && !IsRecurringMasterTask && EndDate < DateTimeEx.MaxValue && EndDate.Date < today.Date;
        }

        public void SetIsLocal(bool isLocal)
        {
            IsLocal = isLocal ? DateTime.UtcNow : DateTimeEx.MinValue;
        }

        public void SetRecurrence(TaskRecurrence recurrence, Guid recurrenceParent, int duration, DateTime recurrenceProcessedDate)
        {
            Recurrence = recurrence;
            RecurrenceParent = recurrenceParent;
            RecurrenceDuration = duration;
            RecurrenceProcessedDate = recurrenceProcessedDate;
        }

        public TimeLog GetTimeLog(DateTime date)
        {
            return TimeLog == null ? null : TimeLog.FirstOrDefault(item => item.Date == date);
        }

        /// <summary>
        /// Adds the increment, in hours, to the day's entry and to the totals. Returns true when
        /// the day already had an entry.
        /// </summary>
        public bool UpdateTimeLog(DateTime date, double increment)
        {
            int minutes = (int)Math.Round(increment * 60);
            TimeLog log = GetTimeLog(date);
            bool exists = log != null;
            if (!exists)
            {
                log = new LanvoNia.TimeLog(date, 0);
                TimeLog = (TimeLog ?? new LanvoNia.TimeLog[0]).Concat(new[] { log }).ToArray();
            }
            log.TimeSpent += minutes;
            TimeSpent += minutes;
            TimeSpentToday = log.TimeSpent;
            return exists;
        }

        /// <summary>
        /// Adds the other task's entries for days this one has no entry for; this task's entries
        /// win. Returns this task.
        /// </summary>
        public Task MergeTimeLogFrom(Task other)
        {
            if (other != null && other.TimeLog != null && other != this)
            {
                var own = TimeLog ?? new LanvoNia.TimeLog[0];
                TimeLog = own.Concat(other.TimeLog.Where(item => !own.Any(log => log.Date == item.Date))).ToArray();
            }
            return this;
        }

        /// <summary>
        /// A new occurrence of this master starting on startDate; the master records it as the
        /// last one generated.
        /// </summary>
        public Task CreateRecurringTask(DateTime startDate)
        {
            Task task = new Task();
            task.FolderId = FolderId;
            task.Subject = Subject;
            task.StartDate = startDate;
            task.EndDate = startDate.AddDays(RecurrenceDuration);
            task.Priority = Priority;
            task.TimeBudget = TimeBudget;
            task.Notes = Notes;
            task.Url = Url;
            task.Phone = Phone;
            task.Location = Location;
            if (ReminderDateTime > DateTimeEx.MinValue && ReminderDateTime < DateTimeEx.MaxValue && StartDate > DateTimeEx.MinValue)
                task.ReminderDateTime = ReminderDateTime + (startDate - StartDate);
            task.RecurrenceParent = Id;
            RecurrenceProcessedDate = startDate;
            return task;
        }

        /// <summary>
        /// The occurrence after the given one, or null when the recurrence has ended.
        /// </summary>
        public Task GetNextRecurringTask(Task task)
        {
            DateTime next = Recurrence.GetNextOccurrence(task.StartDate);
            if (next >= DateTimeEx.MaxValue || next > EndDate)
                return null;
            return CreateRecurringTask(next);
        }

        /// <summary>
        /// Describes how the service's version differs from the local one; null when there is no
        /// service version.
        /// </summary>
        public static string GetConflictInfo(Task task, Task theirs, TaskCollection tasks, FolderCollection folders)
        {
            if (theirs == null)
                return null;
            var sb = new StringBuilder();
            if (task.Subject != theirs.Subject)
                sb.AppendLine("title: " + theirs.Subject);
            if (task.FolderId != theirs.FolderId)
                sb.AppendLine("folder: " + (folders.ContainsKey(theirs.FolderId) ? folders[theirs.FolderId].Name : string.Empty));
            if (task.StartDate != theirs.StartDate)
                sb.AppendLine("start: " + theirs.StartDate.ToShortDateString());
            if (task.EndDate != theirs.EndDate)
                sb.AppendLine("due: " + theirs.EndDate.ToShortDateString());
            if (task.Priority != theirs.Priority)
                sb.AppendLine("priority: " + theirs.Priority);
            if (task.IsCompleted != theirs.IsCompleted)
                sb.AppendLine(theirs.IsCompleted ? "completed" : "not completed");
            if (task.TimeBudget != theirs.TimeBudget || task.TimeSpent != theirs.TimeSpent)
                sb.AppendLine(string.Format("time: {0} of {1} hrs", theirs.TimeSpent / 60f, theirs.TimeBudget / 60f));
            if (task.Notes != theirs.Notes)
                sb.AppendLine("notes: " + theirs.Notes);
            if (task.Url != theirs.Url || task.Phone != theirs.Phone || task.Location != theirs.Location)
                sb.AppendLine(string.Format("url, phone, location: {0}, {1}, {2}", theirs.Url, theirs.Phone, theirs.Location));
            if (task.ReminderDateTime != theirs.ReminderDateTime || !object.Equals(task.Recurrence, theirs.Recurrence))
                sb.AppendLine("reminder or recurrence changed");
            return sb.ToString().TrimEnd();
        }

        public override bool Equals(object obj)
        {
            Task other = obj as Task;
            return other != null && Id == other.Id && FolderId == other.FolderId && Subject == other.Subject &&
                StartDate == other.StartDate && EndDate == other.EndDate && Priority == other.Priority &&
                TimeBudget == other.TimeBudget && TimeSpent == other.TimeSpent && CompletedDate == other.CompletedDate &&
                Notes == other.Notes && Url == other.Url && Phone == other.Phone && Location == other.Location &&
                ReminderDateTime == other.ReminderDateTime && IsDeleted == other.IsDeleted &&
                object.Equals(Recurrence, other.Recurrence) && RecurrenceParent == other.RecurrenceParent &&
                RecurrenceDuration == other.RecurrenceDuration && RecurrenceProcessedDate == other.RecurrenceProcessedDate;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion
    }
}
