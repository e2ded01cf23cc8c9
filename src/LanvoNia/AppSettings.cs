/*
 * Exposes each persisted application setting as a typed property backed by the application-wide
 * isolated storage settings dictionary. Every getter goes through GetValue, which returns a
 * supplied default when the key is absent. Every setter goes through SetValue, which only changes
 * the in-memory dictionary, so nothing reaches disk until Save or Clear runs. The password is the
 * one value stored transformed: SetPassword encrypts its UTF-8 bytes with ProtectedData and
 * GetPassword reverses that. Ordering and sort choices are kept as plain Int32 values of the
 * nested enums.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;

namespace LanvoNia
{
    public class AppSettings
    {
        #region Types
        /// <summary>
        /// Identical to the OAL types.
        /// Added to the separate assembly to hide the implementation detail
        /// </summary>
        public enum TaskOrderByEnum
        {
            /// <summary>
            /// Members are stored as their Int32 values through TaskOrderBy, so reordering them
            /// changes the meaning of already saved settings; as declared, PriorityStartDate is 0
            /// and EndDate is 3.
            /// </summary>
            PriorityStartDate,
            PriorityEndDate,
            StartDate,
            EndDate
        }
        
        /// <summary>
        /// Identical to App.Model.FolderOrderBy. See above comment
        /// </summary>
        public enum FolderOrderByEnum { StartDate, EndDate };

        /// <summary>
        /// Identical to OAL.SortOrder
        /// </summary>
        public enum SortOrderEnum { Ascending, Descending };
        #endregion

        #region Constants
        /// <summary>
        /// These strings are the dictionary keys; renaming one leaves previously saved values
        /// unreachable, and the matching getter falls back to its default.
        /// </summary>
        private const string USERNAME = "username";
        private const string PASSWORD = "password";
        private const string TICKET = "ticket";
        private const string TICKET_DATETIME = "ticketDateTime";
        private const string DEVICE_URI = "deviceUri";
        private const string FOLDERS_SYNC_TIME = "foldersSyncTime";
        private const string TASKS_SYNC_TIME = "tasksSyncTime";
        private const string TASK_ORDERBY = "taskOrderBy";
        private const string FOLDER_ORDERBY = "folderOrderBy";
        private const string SORT_ORDER = "sortOrder";
        private const string SYNC_ON_LOGIN = "syncOnLogin";
        private const string FILTER_ITEMS_ON_LOGIN = "filterItemsOnLogin";
        private const string CONTEXT_MENU_ON_TASK = "contextMenuOnTask";

        // Tile related
        private const string ENABLE_TILE_UPDATE = "enableTileUpdate";
        private const string TILE_DISPLAY_TYPE = "tileDisplayType";
        private const string TODAY_TASK_COUNT = "todayTaskCount";
        private const string OVERDUE_TASK_COUNT = "overdueTaskCount";
        private const string TODAY_TASK_ID = "todayTaskId";
        private const string LAST_TILE_UPDATE = "lastTileUpdate";
        #endregion

        /// <summary>
        /// ApplicationSettings is a single instance for the whole application, so every AppSettings
        /// object reads and writes the same dictionary.
        /// </summary>
        private IsolatedStorageSettings m_settings = IsolatedStorageSettings.ApplicationSettings;
        public string UserName
        {
            // GetValue casts the stored object straight to T, so a value saved under a key with a
            // different type throws InvalidCastException instead of returning the default.
            get { return GetValue<string>(USERNAME, String.Empty); }
            set { SetValue<string>(USERNAME, value); }
        }

        public string Password
        {
            get { return GetPassword(); }
            set { SetPassword(value); }
        }

        public string Ticket
        {
            get { return GetValue<string>(TICKET, String.Empty); }
            set { SetValue<string>(TICKET, value); }
        }
        public DateTime TicketDateTime
        {
            get { return GetValue<DateTime>(TICKET_DATETIME, DateTimeEx.MinValue); }
            set { SetValue(TICKET_DATETIME, value); }
        }

        public string DeviceUri
        {
            get { return GetValue<string>(DEVICE_URI, String.Empty); }
            set { SetValue<string>(DEVICE_URI, value); }
        }

        public Int64 FoldersSyncTime
        {
            get { return GetValue<Int64>(FOLDERS_SYNC_TIME, 0); }
            set { SetValue<Int64>(FOLDERS_SYNC_TIME, value); }
        }

        public Int64 TasksSyncTime
        {
            get { return GetValue<Int64>(TASKS_SYNC_TIME, 0); }
            set { SetValue<Int64>(TASKS_SYNC_TIME, value); }
        }
        
        public Int32 TaskOrderBy
        {
            // The defaults are enum members cast to int: TaskOrderByEnum.EndDate gives 3 here, and
            // FolderOrderByEnum.EndDate and SortOrderEnum.Descending below each give 1.
            get { return GetValue<Int32>(TASK_ORDERBY, (int)TaskOrderByEnum.EndDate); }
            set { SetValue<Int32>(TASK_ORDERBY, value); }
        }

        public Int32 FolderOrderBy
        {
            get { return GetValue<Int32>(FOLDER_ORDERBY, (int)FolderOrderByEnum.EndDate); }
            set { SetValue<Int32>(FOLDER_ORDERBY, value); }
        }

        public Int32 SortOrder
        {
            get { return GetValue<Int32>(SORT_ORDER, (int)SortOrderEnum.Descending); }
            set { SetValue<Int32>(SORT_ORDER, value); }
        }

        public Boolean SyncOnLogin
        {
            get { return GetValue<Boolean>(SYNC_ON_LOGIN, false); }
            set { SetValue<Boolean>(SYNC_ON_LOGIN, value); }
        }

        public Boolean FilterItemsOnLogin
        {
            get { return GetValue<Boolean>(FILTER_ITEMS_ON_LOGIN, false); }
            set { SetValue<Boolean>(FILTER_ITEMS_ON_LOGIN, value); }
        }

        public Boolean ContextMenuOnTask
        {
            get { return GetValue<Boolean>(CONTEXT_MENU_ON_TASK, true); }
            set { SetValue<Boolean>(CONTEXT_MENU_ON_TASK, value); }
        }

        // Tile related

        public Boolean EnableTileUpdate
        {
            get { return GetValue<Boolean>(ENABLE_TILE_UPDATE, true); }
            set { SetValue<Boolean>(ENABLE_TILE_UPDATE, value); }
        }

        public Int32 TileDisplayType
        {
            get { return GetValue<Int32>(TILE_DISPLAY_TYPE, 0); }
            set { SetValue<Int32>(TILE_DISPLAY_TYPE, value); }
        }

        public Int32 TodayTasksCount
        {
            get { return GetValue<Int32>(TODAY_TASK_COUNT, -6); }
            set { SetValue<Int32>(TODAY_TASK_COUNT, value); }
        }

        public Int32 OverdueTasksCount
        {
            get { return GetValue<Int32>(OVERDUE_TASK_COUNT, -6); }
            set { SetValue<Int32>(OVERDUE_TASK_COUNT, value); }
        }

        public Guid TodayTaskId
        {
            // Guid.Empty is what callers see until an id has been stored under this key.
            get { return GetValue<Guid>(TODAY_TASK_ID, Guid.Empty); }
            set { SetValue<Guid>(TODAY_TASK_ID, value); }
        }


        public DateTime LastTileUpdate
        {
            get { return GetValue<DateTime>(LAST_TILE_UPDATE, DateTimeEx.MinValue); }
            set { SetValue(LAST_TILE_UPDATE, value); }
        }

        #region Not configurable - just storing a flag

        private const string REVIEW = "review";
        public bool Review
        {
            get { return GetValue<bool>(REVIEW, false); }
            set { SetValue(REVIEW, value); }
        }
        #endregion

        public void Save()
        {
            // Persists the current dictionary; values given to the setters are lost on exit unless
            // this or Clear runs afterwards.
            m_settings.Save();
        }
        public void Clear()
        {
            // Removes every key, so all getters return their defaults, then saves at once so the
            // empty state survives a restart.
            m_settings.Clear();
            m_settings.Save();
        }

        private string GetPassword()
        {
            // A missing key gives String.Empty, just like the plain string properties.
            if (m_settings.Contains(PASSWORD) == false) { return String.Empty; }
            object stored = m_settings[PASSWORD];
            byte[] protectedBytes = stored as byte[];
            // A stored value that is not a byte array is cast to string and returned as is. This
            // includes the null written by SetPassword(null), so a null password reads back as
            // null rather than String.Empty.
            if (protectedBytes == null) { return (string)stored; }
            // Reverses SetPassword: the bytes are unprotected with no extra entropy, matching the
            // null entropy used there, and are then decoded as UTF-8.
            byte[] bytes = ProtectedData.Unprotect(protectedBytes, null);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
        private void SetPassword(string value)
        {
            // Null skips encryption and is stored directly; GetPassword returns it through its
            // non-byte-array branch.
            if (value == null)
            {
                SetValue<string>(PASSWORD, value);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            SetValue<byte[]>(PASSWORD, ProtectedData.Protect(bytes, null));
        }

        private T GetValue<T>(string key, T defaultValue)
        {
            // Only a missing key yields the default; a key that exists always wins, even if its
            // stored value is null.
            if (m_settings.Contains(key) == false) { return defaultValue; }
            return (T)m_settings[key];
        }
        private void SetValue<T>(string key, T value)
        {
            // Add is used only for a new key, because adding a key that already exists throws.
            if (m_settings.Contains(key))
            {
                m_settings[key] = value;
            }
            else
            {
                m_settings.Add(key, value);
            }
        }
    }
}
