/*
 * Presents the main screen's data as observable collections built from App's shared collections: a
 * balance summary, the six tasks chosen for today, all tasks, goals and folders. Init creates the
 * collections and subscribes to the App.AppData change events. Each handler wraps its update in an
 * action, which is queued on the page's dispatcher when a page was given and run at once
 * otherwise. LoadData rebuilds only when App's folder or task data version differs from the one
 * last seen, and the task event handlers record the task version so a later LoadData skips work
 * they already did. Filters go to three helper objects that keep their own toggle state, and task
 * edits go through asynchronous requests whose completion patches matching items in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using LanvoNia;

namespace MelneRiaApp
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// With no page, every event handler below runs its update synchronously on the raising
        /// thread instead of queuing it on a dispatcher.
        /// </summary>
        public MainViewModel()
            : this(null)
        {
        }

        public MainViewModel(Page page)
            : base(page)
        {
            // Init builds the collections and hooks the data events, so the collection properties
            // are non-null as soon as construction returns.
            Init();
        }

        public BalanceViewModel Balance { get; set; }

        public ObservableCollection<MainTaskViewModel> SixTaskItems { get; private set; }

        public ObservableCollection<MainTaskViewModel> TaskItems { get; private set; }

        public ObservableCollection<MainGoalViewModel> GoalItems { get; private set; }

        public ObservableCollection<MainFolderViewModel> FolderItems { get; private set; }

        /// <summary>
        /// The setter discards any value and the getter returns the same resource key every time.
        /// </summary>
        public string LogoSource
        {
            get { return "Logo"; }
            set { }
        }

        /// <summary>
        /// Shortens the culture's short date by removing the year and the one separator next to it.
        /// A short pattern d.M.yyyy yields d.M, and yyyy-M-d yields M-d. If the year is neither
        /// first nor last, the text is returned whole.
        /// </summary>
        public string Date
        {
            get 
            { 
                DateTime now = DateTime.Today;
                string year = now.Year.ToString();
                string date = now.ToString("d");
                if (date.StartsWith(year))
                {
                    // The extra 1 skips the separator that follows the year.
                    date = date.Substring(year.Length + 1);
                }
                else if (date.EndsWith(year))
                {
                    date = date.Substring(0, date.Length - year.Length - 1);
                }
                return date;
            }
        }

        /// <summary>
        /// Both versions start at -1 so the first LoadData sees them differ from App's and builds
        /// every collection. Calling Init again creates new collections and adds another handler to
        /// each event.
        /// </summary>
        public void Init()
        {
            _folderDataVersion = -1;
            _taskDataVersion = -1;

            Balance = new BalanceViewModel(null);
            SixTaskItems = new ObservableCollection<MainTaskViewModel>();
            TaskItems = new ObservableCollection<MainTaskViewModel>();
            GoalItems = new ObservableCollection<MainGoalViewModel>();
            FolderItems = new ObservableCollection<MainFolderViewModel>();

            App.AppData.TaskSynced += new AppData.TaskSyncedHandler(OnTaskSynced);
            App.AppData.TaskModified += new AppData.TaskModifiedHandler(OnTaskModified);
            App.AppData.TodayTasksModified += new AppData.TodayTasksModifiedHandler(OnTodayTasksModified);
            App.AppData.FolderModified += new AppData.FolderModifiedHandler(OnFolderModified);
            App.AppData.GoalModified += new AppData.GoalModifiedHandler(OnGoalModified);
            App.AppData.BalanceModified += new AppData.BalanceModifiedHandler(OnBalanceModified);
        }

        /// <summary>
        /// Empties every collection and resets the versions so the next LoadData rebuilds
        /// everything, then pushes a tile update with zero counts. The event subscriptions stay in
        /// place.
        /// </summary>
        public void Clear()
        {
            _folderDataVersion = -1;
            _taskDataVersion = -1;

            Balance.Clear();
            SixTaskItems.Clear();
            TaskItems.Clear();
            GoalItems.Clear();
            FolderItems.Clear();

            TileNotificationRequest.UpdateTile(AppResources.AppName, 0, 0, null, null);
        }

        void OnTaskSynced(Task task)
        {
            // A null task from the sync event means all reminders are removed; otherwise only this
            // task's reminder is set.
            if (task == null)
            {
                App.ClearReminders();
                return;
            }
            App.SetReminder(task);
        }

        private void OnTaskModified(Task newTask, Task prevTask)
        {
            Action syncTasks = () =>
                {
                    MainTaskViewModelUtil.SyncTask(TaskItems, newTask, prevTask, false, App.FolderCollection);

                    if (newTask.IsTodayTasksToday)
                    {
                        MainTaskViewModelUtil.SyncTask(SixTaskItems, newTask, prevTask, true, App.FolderCollection);
                        UpdateTile();
                    }

                    // load selects how much of the balance to reload: 0 reloads nothing, 1 reloads
                    // the new task's category, and 2 reloads both the old and new categories.
                    // Moving a task between folders gives 2, so the category losing time and the
                    // one gaining it are both recomputed. A brand-new task with no time spent
                    // today gives 0.
                    int load = 0;
                    // When both arguments are the same, old and new values can't be compared, so
                    // the category is reloaded anyway.
                    if (newTask == prevTask)
                    {
                        load = 1;
                    }
                    else if (prevTask == null)
                    {
                        load = newTask.TimeSpentToday > 0 ? 1 : 0;
                    }
                    else if (prevTask.FolderId != newTask.FolderId)
                    {
                        load = 2;
                    }
                    else if (prevTask.TimeSpentToday != newTask.TimeSpentToday)
                    {
                        load = 1;
                    }

                    if (load == 1)
                    {
                        Balance.LoadData(new Guid[] { App.FolderCollection.GetCategory(newTask.FolderId) });
                    }
                    else if (load == 2)
                    {
                        // prevTask is non-null here, because load becomes 2 only after the null
                        // check above.
                        Balance.LoadData(new Guid[] { App.FolderCollection.GetCategory(prevTask.FolderId), App.FolderCollection.GetCategory(newTask.FolderId) });
                    }
                };

            // The update is skipped only when the new task is a recurring master and the previous
            // one is absent or also a master. A change from master to normal task, or back, still
            // runs.
            if ((prevTask != null && !prevTask.IsRecurringMasterTask) || !newTask.IsRecurringMasterTask)
            {
                if (_page != null)
                {
                    _page.Dispatcher.BeginInvoke(syncTasks);
                }
                else
                {
                    syncTasks();
                }
            }

            // The version is recorded even when the update above is only queued, so a LoadData
            // call in between will not rebuild the task lists.
            _taskDataVersion = App.TaskDataVersion;
        }
        
        void OnTodayTasksModified(TodayTasks newTodayTasks)
        {
            Action syncTasks = () =>
                {
                    // A deleted TodayTasks empties the six-item list; otherwise that list is
                    // rebuilt from App's current today tasks.
                    if (newTodayTasks.IsDeleted)
                    {
                        SixTaskItems.Clear();
                        return;
                    }

                    MainTaskViewModelUtil.Process(SixTaskItems, App.FolderCollection, App.TaskCollection, App.TodayTasks);
                };

            if (_page != null)
            {
                _page.Dispatcher.BeginInvoke(syncTasks);
            }
            else
            {
                syncTasks();
            }

            _taskDataVersion = App.TaskDataVersion;
            // This call sits outside the action, so with a page the tile request can be sent
            // before the list is rebuilt.
            UpdateTile();
        }

        void OnFolderModified(Folder newFolder, Folder prevFolder)
        {
            // Folder changes leave _folderDataVersion alone, so a pending LoadData still rebuilds
            // folders and goals.
            Action syncFolders = () =>
            {
                MainFolderViewModelUtil.Sync(FolderItems, newFolder, prevFolder, App.FolderCollection);
            };
            
            if (_page != null)
            {
                _page.Dispatcher.BeginInvoke(syncFolders);
            }
            else
            {
                syncFolders();
            }
        }

        void OnGoalModified(Goal newGoal, Goal prevGoal)
        {
            Action syncGoals = () =>
            {
                MainGoalViewModelUtil.Sync(GoalItems, newGoal, prevGoal, App.FolderCollection);
            };

            if (_page != null)
            {
                _page.Dispatcher.BeginInvoke(syncGoals);
            }
            else
            {
                syncGoals();
            }
        }

        void OnBalanceModified(Balance newBalance)
        {
            Action syncBalance = () =>
            {
                Balance.LoadData();
            };

            if (_page != null)
            {
                _page.Dispatcher.BeginInvoke(syncBalance);
            }
            else
            {
                syncBalance();
            }
        }

        /// <summary>
        /// Returns true when anything was rebuilt and false when both versions already match. Task
        /// data drives the balance, the six-item list (from TaskCollection and TodayTasks) and the
        /// full task list (from TaskCategoryCollection). Folder data drives goals and folders. The
        /// tile is refreshed last, and only when tasks were reloaded.
        /// </summary>
        public bool LoadData()
        {
            bool loadFolders = _folderDataVersion != App.FolderDataVersion;
            bool loadTasks = _taskDataVersion != App.TaskDataVersion;

            if (loadFolders || loadTasks)
            {
                _folderDataVersion = App.FolderDataVersion;
                _taskDataVersion = App.TaskDataVersion;

                if (loadTasks)
                {
                    Balance.LoadData();

                    MainTaskViewModelUtil.Process(SixTaskItems, App.FolderCollection, App.TaskCollection, App.TodayTasks);

                    MainTaskViewModelUtil.Process(TaskItems, App.FolderCollection, App.TaskCategoryCollection, null, false);
                }

                if (loadFolders)
                {
                    MainGoalViewModelUtil.Process(GoalItems, App.GoalCollection, App.FolderCollection);

                    MainFolderViewModelUtil.Process(FolderItems, App.FolderCollection.Root, Guid.Empty, false);
                }

                if (loadTasks)
                {
                    UpdateTile();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Each filter helper is created once per view model and keeps its toggle state between
        /// calls.
        /// </summary>
        private MainTaskFilterHelper _taskFilterHelper = new MainTaskFilterHelper();
        public void ToggleImportantTasks()
        {
            _taskFilterHelper.ToggleImportantTasks(TaskItems);
        }

        public void ToggleRecentTasks()
        {
            _taskFilterHelper.ToggleRecentTasks(TaskItems);
        }

        public void ApplyRecentTasks()
        {
            _taskFilterHelper.ApplyRecentTasks(TaskItems);
        }

        public void ToggleOverdueTasks()
        {
            _taskFilterHelper.ToggleOverdueTasks(TaskItems);
        }

        public void ToggleFutureTasks()
        {
            _taskFilterHelper.ToggleFutureTasks(TaskItems);
        }

        public void FilterKeywords(string text)
        {
            _taskFilterHelper.FilterKeywords(TaskItems, text);
        }

        private MainFolderFilterHelper _folderFilterHelper = new MainFolderFilterHelper();
        public void ToggleActiveFolders()
        {
            _folderFilterHelper.ToggleActiveFolders(FolderItems, App.FolderCollection, App.Date);
        }

        public void ApplyActiveFolders()
        {
            _folderFilterHelper.ApplyActiveFolders(FolderItems, App.FolderCollection, App.Date);
        }

        private MainGoalFilterHelper _goalFilterHelper = new MainGoalFilterHelper();
        public void ToggleActiveGoals()
        {
            _goalFilterHelper.ToggleActiveGoals(GoalItems, App.FolderCollection, App.Date);
        }

        public void ApplyActiveGoals()
        {
            _goalFilterHelper.ApplyActiveGoals(GoalItems, App.FolderCollection, App.Date);
        }

        /// <summary>
        /// Sets the show flags of all three filter helpers to the same value in one call.
        /// </summary>
        public void SetFilters(bool doFilters)
        {
            _taskFilterHelper.ShowRecentTasks = doFilters;
            _folderFilterHelper.ShowActiveFolders = doFilters;
            _goalFilterHelper.ShowActiveGoals = doFilters;
        }

        /// <summary>
        /// Gives the same version reset that Init and Clear perform, so the next LoadData rebuilds
        /// both task and folder data, but the collections are not emptied now.
        /// </summary>
        public void InvalidateData()
        {
            _folderDataVersion = -1;
            _taskDataVersion = -1;
        }

        public void UpdateTaskTimeSpentAsync(Guid id, float increment)
        {
            // The request carries the completion handler, the session ticket and App.AppData; its
            // result arrives in OnUpdateTaskTimeSpentCompleted.
            TaskRequest request = new TaskRequest(new Request.CompletedHandler(OnUpdateTaskTimeSpentCompleted), App.AppSettings.Ticket, App.AppData);
            request.UpdateTimeSpentAsync(id, increment);
        }

        /// <summary>
        /// On success, state holds the updated task, and its time spent today is copied onto the
        /// first item with a matching string id in each task list. On failure, nothing changes.
        /// </summary>
        private void OnUpdateTaskTimeSpentCompleted(RequestResult result, object state)
        {
            if (result == RequestResult.Succeeded)
            {
                Task task = state as Task;
                string id = task.Id.ToString();
                foreach (MainTaskViewModel item in TaskItems)
                {
                    if (item.Id == id)
                    {
                        item.TimeSpentToday = MainTaskViewModel.GetTimeSpentToday(task);
                        break;
                    }
                }
                foreach (MainTaskViewModel item in SixTaskItems)
                {
                    if (item.Id == id)
                    {
                        item.TimeSpentToday = MainTaskViewModel.GetTimeSpentToday(task);
                        break;
                    }
                }
            }
        }

        public void UpdateTaskIsCompletedAsync(Guid id, bool isCompleted, Request.CompletedHandler handler = null)
        {
            // The caller's optional handler is captured in the closure so it can run after the
            // lists are patched.
            TaskRequest request = new TaskRequest(
                new Request.CompletedHandler(
                    delegate(RequestResult result, object state)
                    {
                        OnUpdateTaskIsCompleted(result, state, handler);
                    }
                ), App.AppSettings.Ticket, App.AppData);
            request.UpdateIsCompletedAsync(id, isCompleted);
        }

        private void OnUpdateTaskIsCompleted(RequestResult result, object state, Request.CompletedHandler handler)
        {
            if (result == RequestResult.Succeeded)
            {
                Task task = state as Task;
                string id = task.Id.ToString();
                foreach (MainTaskViewModel item in TaskItems)
                {
                    if (item.Id == id)
                    {
                        item.Completed = task.IsCompleted;
                        break;
                    }
                }
                foreach (MainTaskViewModel item in SixTaskItems)
                {
                    if (item.Id == id)
                    {
                        item.Completed = task.IsCompleted;
                        break;
                    }
                }
            }

            // The caller's handler runs whatever the result, after the lists were updated on
            // success.
            if (handler != null)
                handler(result, state);
        }

        private void UpdateTile()
        {
            // Tile updates are sent only when the user setting enables them.
            if (!App.AppSettings.EnableTileUpdate)
                return;

            AppTileNotificationRequest request = new AppTileNotificationRequest();
            request.SendNotificationAsync();
        }

        /// <summary>
        /// The last App.FolderDataVersion and TaskDataVersion seen; -1 forces a reload.
        /// </summary>
        private int _folderDataVersion;
        private int _taskDataVersion;
    }
}
