/*
 * Holds one row of the main task list, which is either a folder header or a task, and raises a
 * change notification through BaseViewModel for each property a binding may show. A row whose Id
 * is null or empty acts as a header: CategoryVisibility shows it and TaskVisibility hides it. A
 * task Id that starts with "_" hides the task row as well. The constructors fill a row without
 * raising notifications, while later edits go through the setters. Contains does the text
 * filtering, and the two static helpers divide a model Task's stored times by 60.
 */
using System;
using System.Windows;

using LanvoNia;
using TimeRecorderSite.Models;

namespace MelneRiaApp
{
    public class MainTaskViewModel : BaseViewModel
    {
        /// <summary>
        /// Values meant for Type, 0 through 4. Nothing in this class compares Type against them, so
        /// it stores whatever Int32 it is given.
        /// </summary>
        public const Int32 TYPE_NONE = 0;
        public const Int32 TYPE_OVERDUE = 1;
        public const Int32 TYPE_DUE = 2;
        public const Int32 TYPE_NEW_WEEK = 3;
        public const Int32 TYPE_NEW = 4;

        private String m_id;
        private String m_folderId;
        private String m_folder;
        private String m_title;
        private String m_line1;
        private String m_line2;
        private Int32 m_priority;
        private Double m_timeBudget;
        private Double m_timeSpentToday;
        private Boolean m_completed;
        private Guid m_recurrenceParent;
        private Int32 m_todayOrder;
        private Int32 m_type;
        private Int32 m_order;
        private DateTime m_localChangeTime;

        /// <summary>
        /// Leaves every field at its default, so Id is null and the row counts as a header until an
        /// Id is assigned.
        /// </summary>
        public MainTaskViewModel()
        {
        } 

        /// <summary>
        /// Builds a folder header row. Id stays null, so CategoryVisibility is Visible and
        /// TaskVisibility is Collapsed.
        /// </summary>
        public MainTaskViewModel(String folderId, String folder)
        {
            m_folderId = folderId;
            m_folder = folder;
        }

        /// <summary>
        /// Builds a task row positioned by the numeric Order. FolderId, TimeBudget, Type,
        /// TodayOrder and OrderKey keep their defaults. Fields are written directly, so no change
        /// notification is raised during construction.
        /// </summary>
        public MainTaskViewModel(
            String id, String folder, String title, String line1, String line2,
            Int32 priority, Double timeSpentToday, Boolean completed, Int32 order)
        {
            m_id = id;
            m_folder = folder;
            m_title = title;
            m_line1 = line1;
            m_line2 = line2;
            m_priority = priority;
            m_timeSpentToday = timeSpentToday;
            m_completed = completed;
            m_order = order; 
        }

        /// <summary>
        /// Builds a fully described task row that carries TimeBudget, recurrence, Type, TodayOrder
        /// and the OrderKey string. The numeric Order stays 0 and FolderId is not set here.
        /// </summary>
        public MainTaskViewModel(
            String id, String folder, String title, 
            String line1, String line2, Int32 priority, 
            Double timeSpentToday, Double timeBudget, Boolean completed, Guid recurrenceParent, 
            Int32 type, DateTime localChangeTime, String orderKey, Int32 todayOrder)
        {
            m_id = id;
            m_folder = folder;
            m_title = title;
            m_line1 = line1;
            m_line2 = line2;
            m_priority = priority;
            m_timeSpentToday = timeSpentToday;
            m_timeBudget = timeBudget;
            m_completed = completed;
            m_recurrenceParent = recurrenceParent;
            m_type = type; 
            m_localChangeTime = localChangeTime; 
            m_todayOrder = todayOrder; 
            OrderKey = orderKey;
        }

        public String Id
        {
            get
            {
                return m_id;
            }
            set
            {
                // Each setter in this class compares first and notifies only on a real change, so
                // assigning the same value again raises no event.
                if (m_id != value)
                {
                    m_id = value;
                    NotifyPropertyChanged("Id");
                    // TaskVisibility is computed from the Id, so a binding to it must hear that
                    // the Id changed.
                    NotifyPropertyChanged("TaskVisibility");
                }
            }
        }

        public String FolderId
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

        public String Folder
        {
            get
            {
                return m_folder;
            }
            set
            {
                if (value != m_folder) 
                { 
                    m_folder = value;
                    NotifyPropertyChanged("Folder");
                    NotifyPropertyChanged("CategoryVisibility");
                    NotifyPropertyChanged("TaskVisibility");
                }
            }
        }

        /// <summary>
        /// Visible for a folder header row, which has no task id.
        /// </summary>
        public Visibility CategoryVisibility
        {
            get
            {
                // A null or empty Id gives Visible, as for a row made by the (folderId, folder)
                // constructor. Any non-empty Id, even "_abc", gives Collapsed.
                return String.IsNullOrEmpty(m_id) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible for a task row, unless a filter hid it by putting "_" in front of its Id.
        /// </summary>
        public Visibility TaskVisibility
        {
            get
            {
                // Example: null gives Collapsed, "_7f3a" gives Collapsed and "7f3a" gives Visible.
                // The null check runs first, so StartsWith is never called on null.
                return String.IsNullOrEmpty(m_id) || m_id.StartsWith("_") ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public String Title
        {
            get
            {
                return m_title;
            }
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public String Line1
        {
            get
            {
                return m_line1;
            }
            set
            {
                if (m_line1 != value)
                {
                    m_line1 = value;
                    NotifyPropertyChanged("Line1");
                }
            }
        }

        public String Line2
        {
            get
            {
                return m_line2;
            }
            set
            {
                if (m_line2 != value)
                {
                    m_line2 = value;
                    NotifyPropertyChanged("Line2");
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

        public Double TimeBudget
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
                    NotifyPropertyChanged("TimeSpentTodayHr");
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
                    // TimeSpentTodayHr is built from this value, so it must be refreshed too.
                    NotifyPropertyChanged("TimeSpentTodayHr");
                }
            }
        }

        public String TimeSpentTodayHr
        {
            get
            {
                // Values up to and including 1 take the singular: 0.5 gives "0.5 hr", 1 gives "1
                // hr" and 1.5 gives "1.5 hrs". The number uses default Double formatting, so the
                // decimal separator follows the current culture.
                return TimeSpentToday + (TimeSpentToday <= 1 ? " hr" : " hrs");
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

        public Int32 TodayOrder
        {
            get
            {
                return m_todayOrder;
            }
            set
            {
                if (m_todayOrder != value)
                {
                    m_todayOrder = value;
                    NotifyPropertyChanged("TodayOrder");
                }
            }
        }

        public Int32 Type
        {
            get
            {
                return m_type;
            }
            set
            {
                if (m_type != value)
                {
                    m_type = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        public Int32 Order
        {
            get
            {
                return m_order;
            }
            set
            {
                if (m_order != value)
                {
                    m_order = value;
                    NotifyPropertyChanged("Order");
                }
            }
        }

        public DateTime LocalChangeTime
        {
            get
            {
                return m_localChangeTime;
            }
            set
            {
                if (m_localChangeTime != value)
                {
                    m_localChangeTime = value;
                    NotifyPropertyChanged("LocalChangeTime");
                }
            }
        }

        /// <summary>
        /// This is a plain auto-property, so changing it raises no notification and bindings to it
        /// will not refresh.
        /// </summary>
        public String OrderKey { get; set; }

        public Boolean Contains(String text)
        {
            // A null or empty filter matches every row.
            if (String.IsNullOrEmpty(text))
                return true;

            // Null fields are skipped rather than throwing, so a header row with only Folder set
            // can still match on its folder name. The search is ordinal and case-insensitive:
            // "rep" matches a Title of "Weekly Report".
            foreach (String s in new String[] { Title, Folder, Line1, Line2 })
            {
                if (s != null && s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the time spent current date
        /// </summary>
        /// <param name="task">The task</param>
        /// <returns>The time spent today</returns>
        public static Double GetTimeSpentToday(Task task)
        {
            // Dividing by 60f forces floating-point division, so a stored 90 yields 1.5 rather
            // than 1. TaskViewModel applies the same divisor when it loads a task.
            return task.TimeSpentToday / 60f;
        }

        /// <summary>
        /// Gets the total time spent
        /// </summary>
        /// <param name="task">The task</param>
        /// <returns>The total time spent</returns>
        public static Double GetTimeSpentTotal(Task task) 
        {
            // Uses the same conversion as GetTimeSpentToday, applied to the task's total time.
            return task.TimeSpent / 60f;
        }
    }
}
