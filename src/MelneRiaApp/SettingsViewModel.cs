/*
 * Holds app settings for binding: three integer order values, four switches and a tile display
 * type, each raising PropertyChanged when it changes. LoadData copies an AppSettings object in
 * through the property setters, so bound controls are told of every value that differs from the
 * current one. Without a page, the base class raises SaveDataCompleted on the calling thread
 * rather than through a Dispatcher.
 */
namespace MelneRiaApp
{
    using System.Windows.Controls;

    using LanvoNia;

    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Fields start at 0 and false, so setting 0 or false before LoadData raises no
        /// notification.
        /// </summary>
        private int _taskOrderBy;
        private int _folderOrderBy;
        private int _sortOrder;
        private bool _syncOnLogin;
        private bool _filterItemsOnLogin;
        private bool _contextMenuOnTask;
        private bool _enableTileUpdate;
        private int _tileDisplayType;

        /// <summary>
        /// Chains to the page constructor with null, so no Dispatcher is used when completion is
        /// raised.
        /// </summary>
        public SettingsViewModel()
            : this(null)
        {
        }

        public SettingsViewModel(Page page)
            : base(page)
        {
        }

        /// <summary>
        /// Goes through the setters: a negative TaskOrderBy or FolderOrderBy in settings is ignored
        /// and the previous value is kept, and values equal to the current ones raise nothing.
        /// </summary>
        public void LoadData(AppSettings settings)
        {
            this.TaskOrderBy = settings.TaskOrderBy;
            this.FolderOrderBy = settings.FolderOrderBy;
            this.SortOrder = settings.SortOrder;
            this.EnableTileUpdate = settings.EnableTileUpdate;
            this.SyncOnLogin = settings.SyncOnLogin;
            this.FilterItemsOnLogin = settings.FilterItemsOnLogin;
            this.ContextMenuOnTask = settings.ContextMenuOnTask;
            this.TileDisplayType = settings.TileDisplayType;
        }

        public int TaskOrderBy
        {
            get
            {
                return this._taskOrderBy;
            }
            set
            {
                if (value != _taskOrderBy)
                {
                    // Negative values are dropped without notice: with the field at 2, setting -1
                    // leaves it at 2 and raises nothing.
                    if (value >= 0)  
                    {
                        this._taskOrderBy = value;
                        this.NotifyPropertyChanged("TaskOrderBy");
                    }
                }
            }
        }

        public int FolderOrderBy
        {
            get
            {
                return this._folderOrderBy;
            }
            set
            {
                if (value != _folderOrderBy)
                {
                    // Follows the same non-negative rule as TaskOrderBy.
                    if (value >= 0)  
                    {
                        this._folderOrderBy = value;
                        this.NotifyPropertyChanged("FolderOrderBy");
                    }
                }
            }
        }

        public int SortOrder
        {
            get
            {
                return this._sortOrder;
            }
            set
            {
                // Unlike the two order properties, this accepts any int, negative ones included.
                if (value != _sortOrder)
                {
                    this._sortOrder = value;
                    this.NotifyPropertyChanged("SortOrder");
                }
            }
        }

        public bool SyncOnLogin
        {
            get
            {
                return this._syncOnLogin;
            }
            set
            {
                // The bool setters notify only when the value actually flips.
                if (value != _syncOnLogin)
                {
                    this._syncOnLogin = value;
                    this.NotifyPropertyChanged("SyncOnLogin");
                }
            }
        }

        public bool FilterItemsOnLogin
        {
            get
            {
                return this._filterItemsOnLogin;
            }
            set
            {
                if (value != _filterItemsOnLogin)
                {
                    this._filterItemsOnLogin = value;
                    this.NotifyPropertyChanged("FilterItemsOnLogin");
                }
            }
        }

        public bool ContextMenuOnTask
        {
            get
            {
                return this._contextMenuOnTask;
            }
            set
            {
                if (value != _contextMenuOnTask)
                {
                    this._contextMenuOnTask = value;
                    this.NotifyPropertyChanged("ContextMenuOnTask");
                }
            }
        }

        public bool EnableTileUpdate
        {
            get
            {
                return this._enableTileUpdate;
            }
            set
            {
                if (value != _enableTileUpdate)
                {
                    this._enableTileUpdate = value;
                    this.NotifyPropertyChanged("EnableTileUpdate");
                }
            }
        }
        
        public int TileDisplayType
        {
            get
            {
                return this._tileDisplayType;
            }
            set
            {
                // Any int is accepted; nothing limits it to a range.
                if (value != _tileDisplayType)
                {
                    this._tileDisplayType = value;
                    this.NotifyPropertyChanged("TileDisplayType");
                }
            }
        }
    }
}
