/*
 * Holds the in-memory view of the stored data: indexed folders, goals, tasks, task categories,
 * today's task list and balance, all rebuilt from AppStorage. Initialize must run first, because
 * it creates AppStorage, loads it and builds every collection. SyncDataAsync starts two service
 * requests whose completions meet at a shared counter. OnSyncCompleted then merges both results
 * into storage, saves, rebuilds only the changed parts and raises SyncDataCompleted. The Modify
 * methods write through storage, then either patch the collections in place or rebuild them, and
 * raise the matching event. FolderDataVersion and TaskDataVersion go out with each sync request
 * and are bumped on every change.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;

namespace LanvoNia
{
    public class AppData
    {
        #region Events

        /// <summary>
        /// succeeded is ResetData's result. A sync time stays -1 when its result was null, had no
        /// folders, or reported no positive SyncTime.
        /// </summary>
        public delegate void SyncDataCompletedHandler(bool succeeded, long foldersSyncTime, long tasksSyncTime);

        /// <summary>
        /// On a full task sync this is raised once with null, after the stored tasks are cleared,
        /// and then once per synced task.
        /// </summary>
        public delegate void TaskSyncedHandler(Task task);

        /// <summary>
        /// prevTask is null for a new task; for an edit it is the object that was indexed before
        /// the change.
        /// </summary>
        public delegate void TaskModifiedHandler(Task newTask, Task prevTask);

        /// <summary>
        /// Raised only for today's list (its Date equals Date) and only while TaskCollection
        /// exists.
        /// </summary>
        public delegate void TodayTasksModifiedHandler(TodayTasks newTodayTasks);

        /// <summary>
        /// Raised only for newly added folders, with prevFolder null; edits rebuild the collections
        /// instead.
        /// </summary>
        public delegate void FolderModifiedHandler(Folder newFolder, Folder prevFolder);

        /// <summary>
        /// Raised only for newly added goals, with prevGoal null.
        /// </summary>
        public delegate void GoalModifiedHandler(Goal newGoal, Goal prevGoal);

        /// <summary>
        /// Receives the balance passed to ModifyBalance, not the one reloaded from storage.
        /// </summary>
        public delegate void BalanceModifiedHandler(Balance balance);

        public event SyncDataCompletedHandler SyncDataCompleted;

        public event TaskSyncedHandler TaskSynced;

        public event TaskModifiedHandler TaskModified;

        public event TodayTasksModifiedHandler TodayTasksModified;

        public event FolderModifiedHandler FolderModified;

        public event GoalModifiedHandler GoalModified;

        public event BalanceModifiedHandler BalanceModified;

        #endregion

        #region Properties

        public AppStorage AppStorage { get; private set; }

        public FolderCollection FolderCollection { get; private set; }

        public GoalCollection GoalCollection { get; private set; }

        public TaskCollection TaskCollection { get; private set; }

        public TaskCategoryCollection TaskCategoryCollection { get; private set; }

        public TodayTasks TodayTasks { get; set; }

        public Balance Balance { get; set; }

        /// <summary>
        /// Fixed at construction; it selects today's TimeLog entry and today's task list.
        /// </summary>
        public DateTime Date { get; private set; }

        /// <summary>
        /// Passed with the folder sync request; bumped by local folder or goal changes and by syncs
        /// that change folders; zeroed by Clear.
        /// </summary>
        public int FolderDataVersion { get; private set; }

        public int TaskDataVersion { get; private set; }

        /// <summary>
        /// While true, SyncDataAsync does nothing. It is cleared by invalidation with doDeltaSync
        /// and set when a sync's rebuild succeeds.
        /// </summary>
        public bool IsDataLoaded { get; private set; }

        #endregion

        #region Constructors

        public AppData(DateTime date)
        {
            this.Date = date;
        }

        #endregion

        #region Methods

        #region Basic Methods

        /// <summary>
        /// Returns false when the first Load throws. Storage is then deleted and loaded again, and
        /// exceptions from that second Load reach the caller.
        /// </summary>
        public Boolean Initialize(Boolean isDataLoaded)
        {
            var success = true;

            AppStorage = new AppStorage(this.Date);

            // In case the storage is corrupted. Default to reset the storage
            try
            {
                AppStorage.Load();
            }
            catch
            {
                success = false;

                AppStorage.Delete(AppStorage.IsCacheLoaded);
                AppStorage.Load();
            }

            // Rebuilds every collection unconditionally; the success value is not used here.
            this.ResetData();

            // An empty root folder forces IsDataLoaded false, so the next SyncDataAsync runs even
            // if the caller passed true.
            if (AppStorage.Folders.Children.Length == 0)
                this.IsDataLoaded = false;
            else
                this.IsDataLoaded = isDataLoaded;

            return success;
        }

        /// <summary>
        /// Wipes storage, zeroes both versions and reinitializes, so later sync requests send
        /// version 0.
        /// </summary>
        public void Clear()
        {
            AppStorage.Delete(true);

            this.IsDataLoaded = false;

            this.FolderDataVersion = 0;
            this.TaskDataVersion = 0;

            this.Initialize(false);
        }

        public void WriteBackgroundAgentInfo(Int64 foldersSyncTime, Int64 tasksSyncTime)
        {
            AppStorage.WriteToBackgroundAgent(foldersSyncTime, tasksSyncTime);
        }

        public void ReadBackgroundAgentInfo(out Int64 foldersSyncTime, out Int64 tasksSyncTime, Boolean deleteAfterRead = true)
        {
            AppStorage.ReadFromBackgroundAgent(out foldersSyncTime, out tasksSyncTime, deleteAfterRead);
        }

        #endregion

        #region Sync Methods

        /// <summary>
        /// Returns true when a sync was started and false when skipped because data is already
        /// loaded; the outcome arrives through SyncDataCompleted.
        /// </summary>
        public Boolean SyncDataAsync(String ticket, Int64 foldersSyncTime, Int64 tasksSyncTime)
        {
            if (!this.IsDataLoaded)
            {
                Sync(ticket, foldersSyncTime, tasksSyncTime);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both requests are in flight together. Each completion stores its result in a captured
        /// local and increments asyncCount, and only the one that reaches 2 calls OnSyncCompleted,
        /// so it runs once with both results. Interlocked keeps two racing completions from both
        /// seeing 2.
        /// </summary>
        private void Sync(String ticket, Int64 foldersSyncTime, Int64 tasksSyncTime)
        {
            SyncFoldersResult foldersResult = null;
            SyncTasksResult tasksResult = null;

            var asyncCount = 0;
            var foldersService = new TimeRecorderService();
            foldersService.SyncFoldersCompleted += (foldersResult_, _) =>
                                                   {
                                                       foldersResult = foldersResult_;
                                                       if (Interlocked.Increment(ref asyncCount) == 2)
                                                           OnSyncCompleted(foldersResult, tasksResult);
                                                   };
            foldersService.SyncFoldersAsync(ticket, foldersSyncTime, this.FolderDataVersion);

            var utcNow = DateTime.UtcNow;
            var tasksService = new TimeRecorderService();
            tasksService.SyncTasksCompleted += (tasksResult_, _) =>
                                               {
                                                   tasksResult = tasksResult_;
                                                   if (Interlocked.Increment(ref asyncCount) == 2)
                                                       OnSyncCompleted(foldersResult, tasksResult);
                                               };
            // Tasks are requested for the window from one month before now (UTC) up to now.
            tasksService.SyncTasksAsync(ticket, tasksSyncTime, utcNow.AddMonths(-1), utcNow, this.TaskDataVersion);
        }

        private void OnSyncCompleted(SyncFoldersResult foldersResult, SyncTasksResult tasksResult)
        {
            var foldersSyncTime = -1L;
            var tasksSyncTime = -1L;

            var foldersChanged = false;
            var tasksChanged = false;

            // A null folder result leaves foldersChanged false and foldersSyncTime -1.
            if (foldersResult != null && foldersResult.Folders != null)
            {
                // Update the folders/goals
                if (foldersResult.IsFullSync)
                {
                    // A full sync replaces the whole folder tree at once.
                    AppStorage.SetRoot(foldersResult.Folders.Root);
                    foldersChanged = true;
                }
                else
                {
                    foldersChanged = foldersResult.Folders.Count > 0 || foldersResult.Goals.Count > 0;

                    var folders = new List<Folder>(foldersResult.Folders.Select(f => f.Value));
                    // A folder that SyncFolder rejects is re-queued at the end, so it can succeed
                    // after folders later in the list are applied. The bound is three times the
                    // original count: with 2 folders where A keeps failing, attempts run at
                    // indexes 0 to 5, so 6 in all, and A is retried 5 times.
                    for (var i = 0; i < Math.Min(folders.Count, foldersResult.Folders.Count * 3); i++)
                    {
                        var folder = folders[i];

                        if (!AppStorage.SyncFolder(folder))
                            folders.Add(folder);
                    }

                    var goals = new List<Goal>(foldersResult.Goals.Select(f => f.Value));
                    // Goals are retried the same way, capped at three times the goal count.
                    for (var i = 0; i < Math.Min(goals.Count, foldersResult.Goals.Count * 3); i++)
                    {
                        var goal = goals[i];
                        if (!AppStorage.SyncGoal(goal))
                            goals.Add(goal);
                    }
                }

                // The version is bumped and the sync time reported only when the server gives a
                // positive SyncTime.
                if (foldersResult.SyncTime > 0)
                {
                    if (foldersChanged)
                        FolderDataVersion++;
                    foldersSyncTime = foldersResult.SyncTime;
                }
            }

            if (tasksResult != null)
            {
                // Update the tasks
                if (tasksResult.IsFullSync)
                {
                    tasksChanged = true;
                    // A full sync clears stored tasks before the incoming tasks below are applied,
                    // so none from before survive.
                    AppStorage.ClearTasks();

                    if (TaskSynced != null)
                        TaskSynced(null);
                }
                else
                {
                    // A delta counts as a change if it carries any task, any today list or a
                    // balance.
                    tasksChanged = tasksResult.Tasks.Count > 0 || tasksResult.TodayTasks.Count > 0 || tasksResult.Balance != null;
                }

                // This runs for both full and delta syncs.
                foreach (var task in tasksResult.Tasks)
                {
                    AppStorage.SyncTask(task);

                    if (TaskSynced != null)
                        TaskSynced(task);
                }
                foreach (var todayTasks in tasksResult.TodayTasks)
                    AppStorage.SyncTodayTasks(todayTasks);

                if (tasksResult.Balance != null)
                    AppStorage.SyncBalance(tasksResult.Balance);

                if (tasksResult.SyncTime > 0)
                {
                    if (tasksChanged) 
                        TaskDataVersion++;
                    tasksSyncTime = tasksResult.SyncTime;
                }
            }

            // Storage is written only when something changed.
            if (foldersChanged || tasksChanged)
                AppStorage.Save();

            // Only the changed parts are rebuilt, and the result still reflects collections built
            // earlier. If both results are null, nothing is rebuilt and succeeded is true once the
            // collections exist, with both times -1.
            this.SyncDataComplete(ResetData(foldersChanged, tasksChanged), foldersSyncTime, tasksSyncTime);

        }
                
        #endregion

        #region Helpers

        /// <summary>
        /// Returns null for a missing or empty list and skips Guid.Empty. A repeated non-empty id
        /// makes Add throw.
        /// </summary>
        private static Dictionary<Guid, Boolean> GetTodayTasksDict(TodayTasks todayTasks)
        {
            Dictionary<Guid, Boolean> dict = null;
            if (todayTasks != null && todayTasks.SixTaskIds != null && todayTasks.SixTaskIds.Length > 0)
            {
                dict = new Dictionary<Guid, Boolean>(todayTasks.SixTaskIds.Length);
                foreach (var id in todayTasks.SixTaskIds)
                {
                    if (id != Guid.Empty)
                        dict.Add(id, true);
                }
            }
            return dict;
        }

        /// <summary>
        /// Takes TimeSpent from the first TimeLog entry whose Date exactly equals Date, time part
        /// included, and 0 if none matches.
        /// </summary>
        private void SetTodayInfo(Task task, Dictionary<Guid, Boolean> todayTaskIds)
        {
            var spent = 0;
            if (task.TimeLog != null)
            {
                foreach (var log in task.TimeLog)
                {
                    if (log.Date == this.Date)
                    {
                        spent = log.TimeSpent;
                        break;
                    }
                }
            }
            task.TimeSpentToday = spent;
            task.IsTodayTasksToday = todayTaskIds != null && todayTaskIds.ContainsKey(task.Id);
        }

        // Read all data from storage and reset data in the memory
        private bool ResetData()
        {
            return ResetData(true, true);
        }

        /// <summary>
        /// Tasks and today's list reload when either side changes, because task categories depend
        /// on FolderCollection. Balance reloads only on task changes. Returns true when folders,
        /// tasks and balance are all present.
        /// </summary>
        private bool ResetData(Boolean foldersChanged, Boolean tasksChanged)
        {
            ResetData(foldersChanged ? AppStorage.Folders : null,
                      foldersChanged || tasksChanged ? AppStorage.Tasks : null,
                      foldersChanged || tasksChanged ? AppStorage.GetTodayTasks(this.Date) : null,
                      tasksChanged ? AppStorage.Balance : null);
            return FolderCollection != null && TaskCollection != null && Balance != null;
        }

        /// <summary>
        /// A null argument leaves that part as it is. Folders must be rebuilt before tasks, since
        /// TaskCategoryCollection reads the current FolderCollection.
        /// </summary>
        private void ResetData(Folder folder, List<Task> tasks, TodayTasks todayTasks, Balance balance)
        {
            if (folder != null)
            {
                // The collection is marked original when it wraps the very instance held as
                // AppStorage.OriginalFolders.
                this.FolderCollection = new FolderCollection(folder, folder == AppStorage.OriginalFolders);
                this.GoalCollection = new GoalCollection(folder);
            }

            if (tasks != null)
            {
                var todayTaskIds = GetTodayTasksDict(todayTasks);
                foreach (var task in tasks)
                    SetTodayInfo(task, todayTaskIds);

                this.TaskCollection = new TaskCollection(tasks);
                this.TaskCategoryCollection = new TaskCategoryCollection(tasks, this.FolderCollection);
            }

            if (todayTasks != null)
                this.TodayTasks = todayTasks;

            if (balance != null)
                this.Balance = balance;
        }

        private void SyncDataComplete(Boolean succeeded, Int64 foldersSyncTime, Int64 tasksSyncTime)
        {
            // A failed sync never clears IsDataLoaded.
            IsDataLoaded |= succeeded;

            if (SyncDataCompleted != null)
                SyncDataCompleted(succeeded, foldersSyncTime, tasksSyncTime);
        }

        #endregion

        #region Queries

        public Task GetModifiedTask(Task task)
        {
            return AppStorage.GetModifiedTask(task);
        }

        public TodayTasks GetTodayTasks(DateTime date)
        {
            return AppStorage.GetTodayTasks(date);
        }

        #endregion

        #region Modification

        public List<ModificationInfo<Object>> GetModifiedObjects(Int32 count = -1)
        {
            return AppStorage.GetModifiedObjects(count);
        }        

        public void ModifyBalance(Balance balance, Boolean isNew)
        {
            AppStorage.ModifyBalance(balance, isNew);

            // Only the balance is reloaded from storage.
            ResetData(null, null, null, AppStorage.Balance);
            
            if (BalanceModified != null)
                BalanceModified(balance);
        }

        /// <summary>
        /// Returns AppStorage's result. A new folder is attached to the tree and indexed. An edit
        /// rebuilds the folder and goal collections but leaves tasks and categories as they are.
        /// </summary>
        public Boolean ModifyFolder(Folder folder, Boolean isNew)
        {
            if (AppStorage.ModifyFolder(folder, isNew))
            {
                if (isNew)
                {
                    // An original collection is replaced by one over AppStorage.Folders rather
                    // than patched in place.
                    if (FolderCollection.IsOriginal)
                        FolderCollection = new FolderCollection(AppStorage.Folders, false);
                    else
                        FolderCollection.Sync(folder);

                    if (FolderModified != null)
                        FolderModified(folder, null);
                }
                else
                {
                    ResetData(AppStorage.Folders, null, null, null);
                    // Edits bump the folder version, and the task version too unless the folder
                    // was deleted; no delta sync is requested.
                    InvalidateData(false, true, !folder.IsDeleted);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A new goal is appended to its folder's Goals and linked to its parent goal. An edit
        /// rebuilds folders and goals and bumps only the folder version.
        /// </summary>
        public Boolean ModifyGoal(Goal goal, Boolean isNew)
        {
            if (AppStorage.ModifyGoal(goal, isNew))
            {
                if (isNew)
                {
                    if (FolderCollection.IsOriginal)
                        FolderCollection = new FolderCollection(AppStorage.Folders, false);
                    else
                        FolderCollection.Sync(goal);

                    // This needs the parent goal to be indexed already; see GoalCollection.Sync.
                    GoalCollection.Sync(goal);

                    if (GoalModified != null)
                        GoalModified(goal, null);
                }
                else
                {
                    ResetData(AppStorage.Folders, null, null, null);
                    InvalidateFolderData(false);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists for other dates are only stored. Today's list bumps the task version and
        /// recomputes the today flag of every task, or, if no TaskCollection exists yet, rebuilds
        /// tasks without raising the event.
        /// </summary>
        public Boolean ModifyTodayTasks(TodayTasks todayTasks, Boolean isNew)
        {
            if (AppStorage.ModifyTodayTasks(todayTasks, isNew))
            {
                if (todayTasks.Date == this.Date)
                {
                    InvalidateTaskData(false);
                    if (TaskCollection != null)
                    {
                        var todayTaskIds = GetTodayTasksDict(todayTasks);
                        foreach (var task in TaskCollection)
                            SetTodayInfo(task.Value, todayTaskIds);

                        this.TodayTasks = todayTasks;

                        if (TodayTasksModified != null)
                            TodayTasksModified(todayTasks);
                    }
                    else
                    {
                        // The list is read back from storage rather than taken from the argument.
                        ResetData(null, AppStorage.Tasks, AppStorage.GetTodayTasks(this.Date), null);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deleted tasks, or a state with no collections, trigger a full rebuild of tasks from
        /// storage and raise no TaskModified. Edits are patched in place.
        /// </summary>
        public Boolean ModifyTask(Task task, Boolean isNew)
        {
            if (AppStorage.ModifyTask(task, isNew))
            {
                InvalidateTaskData(false);
                if (!task.IsDeleted && TaskCollection != null && TaskCategoryCollection != null)
                {
                    Task prevTask;
                    if (isNew)
                    {
                        prevTask = null;
                    }
                    else
                    {
                        // The entry is read before TaskCollection.Sync replaces it, so the
                        // category update can find the old folder. The indexer throws if the id is
                        // not indexed.
                        prevTask = TaskCollection[task.Id];
                        // The today flag is carried over from the indexed task.
                        task.IsTodayTasksToday = prevTask.IsTodayTasksToday;
                    }

                    this.TaskCollection.Sync(task);
                    this.TaskCategoryCollection.Sync(task, prevTask, this.FolderCollection);

                    if (TaskModified != null)
                        TaskModified(task, prevTask);
                }
                else
                {
                    ResetData(null, AppStorage.Tasks, AppStorage.GetTodayTasks(this.Date), null);
                }
                return true;
            }
            return false;
        }

        #endregion

        #region Invalidation

        public void InvalidateFolderData(Boolean doDeltaSync)
        {
            InvalidateData(doDeltaSync, true, false);
        }

        public void InvalidateTaskData(Boolean doDeltaSync)
        {
            InvalidateData(doDeltaSync, false, true);
        }

        public void InvalidateData(Boolean doDeltaSync)
        {
            InvalidateData(doDeltaSync, true, true);
        }

        /// <summary>
        /// Bumps the selected versions; doDeltaSync also clears IsDataLoaded so the next
        /// SyncDataAsync runs.
        /// </summary>
        private void InvalidateData(Boolean doDeltaSync, Boolean folder, Boolean task)
        {
            if (folder)
                FolderDataVersion++;

            if (task)
                TaskDataVersion++;

            if (doDeltaSync)
                IsDataLoaded = false;
        }

        #endregion

        #endregion
    }
}
