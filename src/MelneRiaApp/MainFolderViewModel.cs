/*
 * Backs one row of the main folder list, which mixes category header rows and indented folder
 * rows. Each setter raises a change notification only when the value differs. Id and CategoryId
 * also raise FolderVisibility and CategoryVisibility, because those two read-only properties are
 * computed from them and the view has no other way to learn that they changed.
 */
using System;
using System.Windows;

namespace MelneRiaApp
{
    public class MainFolderViewModel : BaseViewModel
    {
        /// <summary>
        /// Null on header rows, which keeps FolderVisibility collapsed for them. On folder rows it
        /// holds the folder id, and a leading "_" hides the row while the rest is still the id.
        /// </summary>
        private string m_id;
        /// <summary>
        /// Set only on header rows, where it holds the category folder's id. Folder rows leave it
        /// null, which keeps CategoryVisibility collapsed for them.
        /// </summary>
        private string m_categoryId;
        private string m_name;
        private string m_dateRange;
        private DateTime m_localChangeTime;

        public string Id
        {
            get
            {
                return m_id;
            }
            set
            {
                // Strings compare by value, so assigning an equal id raises no events.
                if (m_id != value)
                {
                    m_id = value;
                    NotifyPropertyChanged("Id");
                    NotifyPropertyChanged("FolderVisibility");
                }
            }
        }

        public string CategoryId
        {
            get
            {
                return m_categoryId;
            }
            set
            {
                if (m_categoryId != value)
                {
                    m_categoryId = value;
                    NotifyPropertyChanged("CategoryId");
                    NotifyPropertyChanged("CategoryVisibility");
                }
            }
        }

        /// <summary>
        /// Visible for a category header row.
        /// </summary>
        public Visibility CategoryVisibility
        {
            get
            {
                return String.IsNullOrEmpty(m_categoryId) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible for a folder row, unless a filter hid it by putting "_" in front of its Id.
        /// </summary>
        public Visibility FolderVisibility
        {
            get
            {
                // The "_" test runs only after the null/empty test, so StartsWith is never called
                // on null.
                return String.IsNullOrEmpty(m_id) || m_id.StartsWith("_") ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string Name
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

        public string DateRange
        {
            get
            {
                return m_dateRange;
            }
            set
            {
                if (m_dateRange != value)
                {
                    m_dateRange = value;
                    NotifyPropertyChanged("DateRange");
                }
            }
        }

        /// <summary>
        /// When the folder was changed here and not yet confirmed; copied from Folder.IsLocal.
        /// </summary>
        public DateTime LocalChangeTime
        {
            get
            {
                return m_localChangeTime;
            }
            set
            {
                // DateTime equality compares ticks, so assigning the same moment raises nothing.
                if (m_localChangeTime != value)
                {
                    m_localChangeTime = value;
                    NotifyPropertyChanged("LocalChangeTime");
                }
            }
        }
    }
}
