/*
 * Backs the form for viewing, creating and editing a single task, and passes the result to a
 * TaskRequest. LoadData(Guid) copies an existing task out of App.TaskCollection, while
 * LoadData(string) fills in defaults for a new task in a folder. Both set _taskId, which
 * SaveDataAsync and DeleteDataAsync later read, so one of them must run first. The form edits
 * dates and times as strings, converted by FromDate, FromDateTime and ToDate, and stored times are
 * divided by 60 on load. The weekday and interval properties are read-only views of Recurrence and
 * are refreshed whenever Recurrence is replaced.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

using LanvoNia;
using TimeRecorderSite.Models;

using Request = LanvoNia.Request; 

namespace MelneRiaApp
{
    public class TaskViewModel : BaseViewModel
    {
        private Guid m_folderId;
        private String m_folderName;
        private String m_name;
        private Int32 m_priority;
        private String m_startDate;
        private String m_endDate;
        private String m_notes;
        private String m_url;
        private String m_phone;
        private String m_location;
        private String m_reminderTime;
        private bool m_completed;
        private Int32 m_timeBudget;
        private Double m_timeSpent;
        private Double m_timeSpentToday;
        private String m_conflictInfo;
        private Guid m_recurrenceParent;
        private TaskRecurrence m_recurrence;
        private DateTime m_recurrenceProcessedDate;
        private String m_recurrenceEndDate;
        private Int32 m_recurrenceType;

        public Guid FolderId
        {
            get
            {
                return m_folderId;
            }
            set
            {
                if (m_folderId != value)
                {
                    m_folderId = value;
                    NotifyPropertyChanged("FolderId");
                }
            }
        }

        public String FolderName
        {
            get
            {
                return m_folderName;
            }
            set
            {
                if (m_folderName != value)
                {
                    m_folderName = value;
                    NotifyPropertyChanged("FolderName");
                }
            }
        }
        
        public String Name
        {
            get
            {
                return m_name;
            }
            set
            {
                if (m_name != value)
                {
                    m_name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public Int32 Priority
        {
            get
            {
                return m_priority;
            }
            set
            {
                if (m_priority != value) 
                { 
                    m_priority = value;
                    NotifyPropertyChanged("Priority");
                }
            }
        }

        public String StartDate 
        {
            get
            {
                return m_startDate;
            }
            set
            {
                if (m_startDate != value) 
                { 
                    m_startDate = value;
                    NotifyPropertyChanged("StartDate");
                }
            }
        }

        public String EndDate 
        {
            get
            {
                return m_endDate;
            }
            set
            {
                if (m_endDate != value) 
                { 
                    m_endDate = value;
                    NotifyPropertyChanged("EndDate");
                }
            }
        }

        public String Notes 
        {
            get
            {
                return m_notes;
            }
            set
            {
                if (m_notes != value) 
                { 
                    m_notes = value;
                    NotifyPropertyChanged("Notes");
                }
            }
        }

        public String Url 
        {
            get
            {
                return m_url;
            }
            set
            {
                if (m_url != value) 
                { 
                    m_url = value;
                    NotifyPropertyChanged("Url");
                }
            }
        }

        public String Phone 
        {
            get
            {
                return m_phone;
            }
            set
            {
                if (m_phone != value) 
                { 
                    m_phone = value;
                    NotifyPropertyChanged("Phone");
                }
            }
        }

        public String Location 
        {
            get
            {
                return m_location;
            }
            set
            {
                if (m_location != value) 
                { 
                    m_location = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }

        public String ReminderTime 
        {
            get
            {
                return m_reminderTime;
            }
            set
            {
                if (m_reminderTime != value) 
                { 
                    m_reminderTime = value;
                    NotifyPropertyChanged("ReminderTime");
                }
            }
        }

        public Boolean Completed
        {
            get
            {
                return m_completed;
            }
            set
            {
                if (m_completed != value) 
                { 
                    m_completed = value;
                    NotifyPropertyChanged("Completed");
                }
            }
        }

        public Int32 TimeBudget
        {
            get
            {
                return m_timeBudget;
            }
            set
            {
                if (m_timeBudget != value) 
                { 
                    m_timeBudget = value;
                    NotifyPropertyChanged("TimeBudget");
                }
            }
        }

        public Double TimeSpent
        {
            get
            {
                return m_timeSpent;
            }
            set
            {
                if (m_timeSpent != value) 
                {
                    // A change to the total is also applied to today's time, and is refused when
                    // it would push today's time below zero. Example: with a total of 3 and 1
                    // today, setting 4 gives a delta of 1 and today becomes 2. Setting 1.5 gives a
                    // delta of -1.5, which would leave today at -0.5, so nothing changes and no
                    // notification is raised.
                    Double deltaTime = value - m_timeSpent;
                    if (m_timeSpentToday + deltaTime >= 0)
                    {
                        m_timeSpent = value;
                        NotifyPropertyChanged("TimeSpent");
                        m_timeSpentToday += deltaTime;
                        NotifyPropertyChanged("TimeSpentToday");
                    }
                }
            }
        }

        public Double TimeSpentToday
        {
            get
            {
                return m_timeSpentToday;
            }
            set
            {
                if (m_timeSpentToday != value) 
                { 
                    m_timeSpentToday = value;
                    NotifyPropertyChanged("TimeSpentToday");
                }
            }
        }

        public String ConflictInfo
        {
            get
            {
                return m_conflictInfo;
            }
            set
            {
                if (m_conflictInfo != value) 
                { 
                    m_conflictInfo = value;
                    NotifyPropertyChanged("ConflictInfo");
                }
            }
        }

        public Guid RecurrenceParent
        {
            get
            {
                return m_recurrenceParent;
            }
            set
            {
                if (m_recurrenceParent != value) 
                { 
                    m_recurrenceParent = value;
                    NotifyPropertyChanged("RecurrenceParent");
                }
            }
        }

        public TaskRecurrence Recurrence
        {
            get
            {
                return m_recurrence;
            }
            set
            {
                if (m_recurrence != value)
                {
                    m_recurrence = value;
                    NotifyPropertyChanged("Recurrence");
                    // The recurrence editors bind to the values worked out from it.
                    foreach (string name in new[] { "RecurrenceDay", "RecurrenceWeek", "RecurrenceMonth", "RecurrenceYear",
                        "RecurrenceSunday", "RecurrenceMonday", "RecurrenceTuesday", "RecurrenceWednesday",
                        "RecurrenceThursday", "RecurrenceFriday", "RecurrenceSaturday" })
                    {
                        NotifyPropertyChanged(name);
                    }
                }
            }
        }

        public DateTime RecurrenceProcessedDate
        {
            get
            {
                return m_recurrenceProcessedDate;
            }
            set
            {
                if (m_recurrenceProcessedDate != value) 
                { 
                    m_recurrenceProcessedDate = value;
                    NotifyPropertyChanged("RecurrenceProcessedDate");
                }
            }
        }

        public String RecurrenceEndDate
        {
            get
            {
                return m_recurrenceEndDate;
            }
            set
            {
                if (m_recurrenceEndDate != value) 
                { 
                    m_recurrenceEndDate = value;
                    NotifyPropertyChanged("RecurrenceEndDate");
                }
            }
        }

        public Int32 RecurrenceType
        {
            get
            {
                return m_recurrenceType;
            }
            set
            {
                if (m_recurrenceType != value)
                {
                    m_recurrenceType = value;
                    NotifyPropertyChanged("RecurrenceType");
                }
            }
        }

        public Int32 RecurrenceDay
        {
            get
            {
                // Returns the interval of a daily recurrence, and 1 for any other recurrence or
                // none, so the daily editor starts at every 1 day. RecurrenceWeek, RecurrenceMonth
                // and RecurrenceYear follow the same pattern for their own recurrence type.
                return Recurrence != null && Recurrence.Type == TimeRecorderSite.Models.RecurrenceType.Daily ? ((TaskDailyRecurrence)Recurrence).Days : 1;
            }
        }

        public Int32 RecurrenceWeek
        {
            get
            {
                return Recurrence != null && Recurrence.Type == TimeRecorderSite.Models.RecurrenceType.Weekly ? ((TaskWeeklyRecurrence)Recurrence).Weeks : 1;
            }
        }

        public Boolean RecurrenceSunday
        {
            get
            {
                return GetRecurrenceDayOfWeek(RecurrenceDayOfWeek.Sunday, DayOfWeek.Sunday);
            }
        }

        public Boolean RecurrenceMonday
        {
            get
            {
                return GetRecurrenceDayOfWeek(RecurrenceDayOfWeek.Monday, DayOfWeek.Monday);
            }
        }

        public Boolean RecurrenceTuesday
        {
            get
            {
                return GetRecurrenceDayOfWeek(RecurrenceDayOfWeek.Tuesday, DayOfWeek.Tuesday);
            }
        }

        public Boolean RecurrenceWednesday
        {
            get
            {
                return GetRecurrenceDayOfWeek(RecurrenceDayOfWeek.Wednesday, DayOfWeek.Wednesday);
            }
        }

        public Boolean RecurrenceThursday
        {
            get
            {
                return GetRecurrenceDayOfWeek(RecurrenceDayOfWeek.Thursday, DayOfWeek.Thursday);
            }
        }

        public Boolean RecurrenceFriday
        {
            get
            {
                return GetRecurrenceDayOfWeek(RecurrenceDayOfWeek.Friday, DayOfWeek.Friday);
            }
        }

        public Boolean RecurrenceSaturday
        {
            get
            {
                return GetRecurrenceDayOfWeek(RecurrenceDayOfWeek.Saturday, DayOfWeek.Saturday);
            }
        }

        public Int32 RecurrenceMonth
        {
            get
            {
                return Recurrence != null && Recurrence.Type == TimeRecorderSite.Models.RecurrenceType.Monthly ? ((TaskMonthlyRecurrence)Recurrence).Months : 1;
            }
        }

        public Int32 RecurrenceYear
        {
            get
            {
                return Recurrence != null && Recurrence.Type == TimeRecorderSite.Models.RecurrenceType.Yearly ? ((TaskYearlyRecurrence)Recurrence).Years : 1;
            }
        }

        private Boolean GetRecurrenceDayOfWeek(RecurrenceDayOfWeek recurrenceDayOfWeek, DayOfWeek dayOfWeek)
        {
            // For a weekly recurrence, this tests the flag in DaysOfWeek with a bitwise AND, so
            // several days can be set at once. Otherwise only the weekday of StartDate counts as
            // selected, or today's weekday when StartDate does not parse. Switching to weekly
            // therefore starts with that day ticked.
            return Recurrence != null && Recurrence.Type == TimeRecorderSite.Models.RecurrenceType.Weekly ? (((TaskWeeklyRecurrence)Recurrence).DaysOfWeek & recurrenceDayOfWeek) == recurrenceDayOfWeek : ToDate(StartDate, DateTime.Today).DayOfWeek == dayOfWeek;
        }

        public TaskViewModel()
            : this(null)
        {
        }

        public TaskViewModel(Page page)
            : base(page)
        {
        }

        /// <summary>
        /// Holds the id of the loaded task. Guid.Empty marks a new task and makes SaveDataAsync
        /// call Create instead of Update.
        /// </summary>
        Guid _taskId;

        public void LoadData(Guid id)
        {
            // Guid.Empty is refused because it is the marker for a new task.
            if (id == Guid.Empty)
                throw new ArgumentException("id cannot be Guid.Empty");
            
            _taskId = id;
            // The task and its folder are looked up by id in the app-wide collections, so both
            // must already be loaded there.
            Task task = App.TaskCollection[id]; 

            FolderId = task.FolderId; 
            FolderName = App.FolderCollection[task.FolderId].Name;
            Name = task.Subject;
            StartDate = FromDate(task.StartDate);
            EndDate = FromDate(task.EndDate);
            Notes = task.Notes;
            Url = task.Url;
            Phone = task.Phone;
            Location = task.Location;
            ReminderTime = FromDateTime(task.ReminderDateTime);
            Priority = task.Priority;
            // TimeBudget is Int32, so this is integer division: a stored 90 becomes 1, and 59
            // becomes 0.
            TimeBudget = task.TimeBudget / 60;
            // The 60f divisor makes this floating-point, so 90 becomes 1.5.
            TimeSpentToday = task.TimeSpentToday / 60f;
            ConflictInfo = Task.GetConflictInfo(task, App.GetModifiedTask(task), App.TaskCollection, App.FolderCollection); 
            // Writes the field and notifies by hand because the TimeSpent setter would add the
            // difference to TimeSpentToday, which was just set from the task.
            m_timeSpent = task.TimeSpent / 60f;
            NotifyPropertyChanged("TimeSpent");
            Completed = task.IsCompleted;
            RecurrenceParent = task.RecurrenceParent;
            Recurrence = task.Recurrence;
            RecurrenceProcessedDate = task.RecurrenceProcessedDate;
            // For a recurring master, the stored EndDate holds the end of the recurrence, as
            // SaveDataAsync writes it, so it feeds the recurrence end here. A DateTimeEx.MaxValue
            // end shows as an empty string, and the editor's EndDate is rebuilt below.
            RecurrenceEndDate = FromDate(task.EndDate);
            RecurrenceType = (Int32)Recurrence.Type;

            // Rebuilds the first occurrence's end from the saved duration: a start of 1 March with
            // RecurrenceDuration 2 shows 3 March, in the current culture's short date format.
            if (task.IsRecurringMasterTask)
                EndDate = task.StartDate.AddDays(task.RecurrenceDuration).ToShortDateString();
        }

        public void LoadData(string folderId)
        {
            _taskId = Guid.Empty; 
            // An empty folderId falls back to Folder.WorkFolderId. A non-empty string that is not
            // a Guid makes the Guid constructor throw FormatException.
            Guid id = String.IsNullOrEmpty(folderId) ? Folder.WorkFolderId : new Guid(folderId); 
            FolderName = App.FolderCollection[id].Name;
            FolderId = id; 

            Name = string.Empty;
            StartDate = FromDate(DateTime.Today);
            EndDate = FromDate(DateTime.Today);
            Notes = string.Empty;
            Url = string.Empty;
            Phone = string.Empty;
            Location = string.Empty;
            ReminderTime = string.Empty;
            Priority = 1;
            TimeBudget = 0;
            TimeSpentToday = 0;
            ConflictInfo = null; 
            // Writes the field directly again to bypass the TimeSpent setter, after TimeSpentToday
            // was zeroed just above.
            m_timeSpent = 0;
            NotifyPropertyChanged("TimeSpent");
            Completed = false;
            ResetRecurrence();
        }

        private void ResetRecurrence()
        {
            RecurrenceParent = Guid.Empty;
            // Assigning Recurrence also refreshes the weekday and interval properties. With
            // RecurrenceType left at 0, SaveDataAsync will not compute a duration or replace
            // EndDate.
            Recurrence = new TaskRecurrence();
            RecurrenceProcessedDate = DateTimeEx.MinValue; 
            RecurrenceEndDate = string.Empty;
            RecurrenceType = 0;
        }

        public void SaveDataAsync()
        {
            // The completion date is App.Date only when Completed is set. Otherwise the
            // DateTimeEx.MinValue sentinel is passed.
            DateTime completedDate = Completed ? App.Date : DateTimeEx.MinValue;
            Task task = new Task(
                _taskId, FolderId, Name, StartDate, EndDate, Priority, TimeBudget, TimeSpent,
                TimeSpentToday, App.Date, completedDate, Notes, Url, Phone, Location, ReminderTime);

            int duration = 0; 
            // Only a task with no RecurrenceParent and a recurrence type set is saved this way.
            // The span between the form's dates is kept as a day count, and EndDate is replaced by
            // the recurrence end, or by DateTimeEx.MaxValue when that is blank. Example: a start
            // of 1 March and an end of 3 March give a duration of 2. LoadData(Guid) reverses this.
            if (RecurrenceParent == Guid.Empty && RecurrenceType > 0)
            {
                duration = (task.EndDate - task.StartDate).Days; 
                task.EndDate = Task.ToDate(RecurrenceEndDate, DateTimeEx.MaxValue);
            }
            task.SetRecurrence(Recurrence, RecurrenceParent, duration, RecurrenceProcessedDate);

            Boolean offline = false;
            // offline is false here, so SaveDataCompleteSuccessfully is the handler. The cast
            // gives the conditional operator a delegate type, because two bare method groups have
            // no common type.
            TaskRequest request = new TaskRequest((offline) ? SaveDataComplete : (Request.CompletedHandler)SaveDataCompleteSuccessfully, App.AppSettings.Ticket, App.AppData);

            // _taskId, set by LoadData, decides between creating and updating.
            if (_taskId == Guid.Empty)
                request.Create(task, offline);
            else
                request.Update(task, offline);
        }

        public void DeleteDataAsync()
        {
            Boolean offline = false;
            // Deletion reuses the save completion handler and the _taskId set by LoadData.
            TaskRequest request = new TaskRequest(SaveDataCompleteSuccessfully, App.AppSettings.Ticket, App.AppData);
            request.Delete(_taskId, offline);
        }

        private DateTime ToDate(String date, DateTime defaultValue) 
        {
            DateTime parsed;

            // Parses with the current culture. AssumeUniversal treats a string without a zone as
            // UTC, and ToUniversalTime brings the result back to UTC, so the calendar date is the
            // one written. Null or unparseable input returns defaultValue.
            return !DateTime.TryParse(date, null, DateTimeStyles.AssumeUniversal, out parsed) ? defaultValue : parsed.ToUniversalTime(); 
        }

        private String FromDate(DateTime date)
        {
            // The DateTimeEx bounds serve as no-date markers and show as an empty string. Other
            // dates use the current culture's short date format.
            return date <= DateTimeEx.MinValue || date >= DateTimeEx.MaxValue ? String.Empty : date.ToShortDateString(); 
        }

        private String FromDateTime(DateTime time)
        {
            // Applies the same sentinel test. A real time is converted to local time and shown in
            // the short time format, without the date.
            return time <= DateTimeEx.MinValue || time >= DateTimeEx.MaxValue ? String.Empty : time.ToLocalTime().ToShortTimeString();
        }
    }
}
