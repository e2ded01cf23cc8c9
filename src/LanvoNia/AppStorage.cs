/*
 * Keeps folders, tasks, today lists, balance and pending modifications in an in-memory
 * AppInternalData and persists each one as a JSON file in isolated storage. Every method that
 * touches the store first waits up to MUTEX_TIMEOUT on a named system mutex and skips its work if
 * the mutex is not acquired, so code sharing that mutex name cannot use the files at the same
 * time. Save and SaveModified only write after Load has succeeded, because both check IsLoaded.
 * Changes from sync go only to memory, while the Modify methods write the modifications file at
 * once. A separate text file, BackgroundAgent.txt, carries two sync times between writers and
 * readers of it.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Serialization.Json;
using System.Text;

namespace LanvoNia
{
    public class AppStorage
    {
        #region Private constants

        /// <summary>
        /// These are the files Delete removes; BACKGROUND_AGENT is not listed, so Delete leaves
        /// that file in place.
        /// </summary>
        private readonly string[] ALL_FILES = new string[] { 
            FOLDERS, 
            TASKS, 
            TASKS_COMPLETED,
            TODAY_TASKS, 
            BALANCE,
            MODIFIED
        };
        /// <summary>
        /// SaveTasks drops completed tasks once StoreTask finds them at least this many days old.
        /// </summary>
        private const int TASKS_COMPLETED_DAYS = 45;
        private const string MUTEX_NAME = "MelneRia.AppStorage.Mutex";
        private const int MUTEX_TIMEOUT = 6000; // 6 seconds. Windows will timeout if a function takes more than 5 seconds. In other words sync will fail

        // File names
        private const string FOLDERS = "Folders.txt";
        private const string TASKS = "Tasks.txt";
        private const string TASKS_COMPLETED = "TasksCompleted.txt";
        private const string TODAY_TASKS = "TodayTasks.txt";
        private const string BALANCE = "Balance.txt";
        private const string MODIFIED = "Modified.txt";
        private const string BACKGROUND_AGENT = "BackgroundAgent.txt";

        #endregion

        /// <summary>
        /// Holds all loaded and modified data; every public query, sync and modify method delegates
        /// to it.
        /// </summary>
        private AppInternalData _appData;
        /// <summary>
        /// Reference date used by SaveTasks and StoreTask to decide which completed tasks are
        /// archived or dropped.
        /// </summary>
        private DateTime _date;

        public AppStorage(DateTime date)
        {
            _appData = new AppInternalData();
            _date = date; // Use given date so that it can be tested
        }

        // Try up to three times
        // It fails occasionally when saving to application exits abruptly due to the memory space violation
        private void Save<T>(IsolatedStorageFile store, string path, T obj) where T : class
        {
            // A null object writes nothing, so any existing file stays as it was.
            if (obj == null)
            {
                return;
            }
            // Each attempt reopens the file with FileMode.Create, which truncates it, so a retry
            // starts from an empty file. Only IsolatedStorageException is retried; after three
            // failures the method returns without error, and any other exception propagates to the
            // caller.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    using (IsolatedStorageFileStream isoFileStream = store.OpenFile(path, FileMode.Create))
                    {
                        DataContractJsonSerializer dataSer = new DataContractJsonSerializer(typeof(T));
                        dataSer.WriteObject(isoFileStream, obj);
                    }
                }
                catch (IsolatedStorageException)
                {
                    continue;
                }
                // Reached only after a write that threw nothing, which ends the retries.
                break;
            }
            
        }

        public void SetRoot(Folder root)
        {
            _appData.SetRoot(root);
        }

        /// <summary>
        /// Load all data
        /// </summary>
        /// <returns>True if the mutex is acquired. otherwise false</returns>
        public bool Load()
        {
            // Returns false both when data is already loaded and when the mutex was not acquired
            // within MUTEX_TIMEOUT, so callers cannot tell these two cases apart from the result.
            if (IsLoaded == false)
            {
                bool proceed = false;
                using (Mutex mutex = CreateMutex(out proceed))
                {
                    if (proceed)
                    {
                        try
                        {
                            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                // IsCacheLoaded is set after folders, tasks, today lists and
                                // balance are loaded but before the modifications file. If
                                // LoadModified throws, IsCacheLoaded is true while IsLoaded stays
                                // false, and Save keeps doing nothing. Exceptions from any step
                                // propagate after the finally block releases the mutex.
                                LoadFolders(store);
                                LoadTasks(store);
                                LoadTodayTasks(store);
                                LoadBalance(store);
                                IsCacheLoaded = true;
                                LoadModified(store);
                                IsLoaded = true;
                            }
                            return true;
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Save all data if IsLoaded is true
        /// </summary>
        public void Save()
        {
            // Nothing is written before Load completes or after Delete clears the flag; when the
            // mutex times out, the save is skipped without any error.
            if (IsLoaded)
            {
                bool proceed = false;
                using (Mutex mutex = CreateMutex(out proceed))
                {
                    if (proceed)
                    {
                        try
                        {
                            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                // SaveTasks splits the merged task list back into two files. A
                                // null today list or balance is skipped by Save<T>, so its
                                // previous file is kept.
                                SaveFolders(store);
                                SaveTasks(store);
                                SaveTodayTasks(store);
                                SaveBalance(store);
                                SaveModified(store);
                            }
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
        }

        public void SaveModified()
        {
            // Writes only the modifications file for the Modify methods; like Save, it does
            // nothing before Load or without the mutex.
            if (IsLoaded)
            {
                bool proceed = false;
                using (Mutex mutex = CreateMutex(out proceed))
                {
                    if (proceed)
                    {
                        try
                        {
                            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                SaveModified(store);
                            }
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Erases all files in the storage, then resets the cache
        /// </summary>
        /// <param name="deleteModified">If true, deletes Modified file too</param>
        public void Delete(bool deleteModified)
        {
            // The flags are cleared before the mutex wait, so even when the wait times out and no
            // file is deleted, Save and SaveModified stop writing and Load can run again. The data
            // held in _appData is not replaced here.
            IsCacheLoaded = false;
            IsLoaded = false;

            bool proceed = false;
            using (Mutex mutex = CreateMutex(out proceed))
            {
                if (proceed)
                {
                    try
                    {
                        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            foreach (string file in ALL_FILES)
                            {
                                if (store.FileExists(file))
                                {
                                    // Keeping Modified.txt when deleteModified is false lets
                                    // pending local changes survive the delete.
                                    if (file == MODIFIED && deleteModified == false)
                                    {
                                        // Do not delete
                                    }
                                    else
                                    {
                                        store.DeleteFile(file);
                                    }
                                }
                            }

                        }
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }

        // Returns string empty if the file doesn't exist
        public string GetModifiedFileContent()
        {
            // Returns String.Empty both when the file is missing and when the mutex is not
            // acquired; otherwise it returns the UTF-8 JSON text written by SaveModified.
            bool proceed = false;
            using (Mutex mutex = CreateMutex(out proceed))
            {
                if (proceed)
                {
                    try
                    {
                        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (store.FileExists(MODIFIED))
                            {
                                using (IsolatedStorageFileStream isoFileStream = store.OpenFile(MODIFIED, FileMode.Open))
                                {
                                    // The buffer is sized from the stream length, so the whole
                                    // file is decoded as one string.
                                    byte[] buffer = new byte[isoFileStream.Length];
                                    isoFileStream.Read(buffer, 0, (int)isoFileStream.Length);
                                    return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                                }
                            }
                        }
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the mutex whether or not it was acquired and reports ownership through proceed;
        /// callers must check proceed before touching files.
        /// </summary>
        private Mutex CreateMutex(out bool proceed)
        {
            // The mutex is created without initial ownership and is only waited on here. Disposing
            // it in the callers does not release a successful wait, so they release it themselves.
            Mutex mutex = new Mutex(false, MUTEX_NAME);
            try
            {
                // Interrupted waits land in the last catch and count as not acquired.
                proceed = mutex.WaitOne(MUTEX_TIMEOUT);
            }
            catch (AbandonedMutexException)
            {
                // The other owner ended without releasing it; the wait still acquired it.
                proceed = true;
            }
            catch
            {
                // With proceed false the caller skips its work, and it must not call ReleaseMutex.
                proceed = false;
            }
            return mutex;
        }

        public void WriteToBackgroundAgent(long foldersSyncTime, long tasksSyncTime)
        {
            // The file holds the two times as text separated by a comma: folders 120 and tasks 345
            // give "120,345", which ReadFromBackgroundAgent splits again.
            StringBuilder sb = new StringBuilder();
            sb.Append(foldersSyncTime);
            sb.Append(',');
            sb.Append(tasksSyncTime);
            
            bool proceed = false;
            using (Mutex mutex = CreateMutex(out proceed))
            {
                if (proceed)
                {
                    try
                    {
                        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // FileMode.Create replaces any earlier pair of times; if the mutex is
                            // not acquired, nothing is written and no error is raised.
                            using (IsolatedStorageFileStream isoFileStream = store.OpenFile(BACKGROUND_AGENT, FileMode.Create))
                            {
                                byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());
                                isoFileStream.Write(buffer, 0, buffer.Length);
                            }
                        }
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }

        public void ReadFromBackgroundAgent(out long foldersSyncTime, out long tasksSyncTime, bool deleteAfterRead)
        {
            // Both outputs stay -1 when the file is missing or the mutex is not acquired.
            foldersSyncTime = -1;
            tasksSyncTime = -1;
            bool proceed = false;
            using (Mutex mutex = CreateMutex(out proceed))
            {
                if (proceed)
                {
                    try
                    {
                        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (store.FileExists(BACKGROUND_AGENT))
                            {
                                using (IsolatedStorageFileStream isoFileStream = store.OpenFile(BACKGROUND_AGENT, FileMode.Open))
                                {
                                    byte[] buffer = new byte[isoFileStream.Length];
                                    isoFileStream.Read(buffer, 0, buffer.Length);
                                    string text = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                                    string[] tokens = text.Split(',');
                                    // Tracing "120,345": tokens[0] is "120" and tokens[1] is
                                    // "345". Text with no comma or a non-numeric token throws
                                    // here, and in that case the file is not deleted.
                                    foldersSyncTime = long.Parse(tokens[0]);
                                    tasksSyncTime = long.Parse(tokens[1]);
                                }

                                // The delete runs after the read stream has been disposed, so the
                                // file is no longer open when it is removed.
                                if (deleteAfterRead)
                                {
                                    store.DeleteFile(BACKGROUND_AGENT);
                                }
                            }
                        }
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }

        }

        private void LoadFolders(IsolatedStorageFile store)
        {
            if (store.FileExists(FOLDERS))
            {
                _appData.Folders = Load<Folder>(store, FOLDERS);
            }
            else
            {
                // A missing folders file gives a fresh Folder rather than null, unlike the today
                // lists and balance below.
                _appData.Folders = new Folder(true);
            }
        }

        private void LoadTasks(IsolatedStorageFile store)
        {
            if (store.FileExists(TASKS))
            {
                // Both files are merged into one in-memory list, and SaveTasks separates them
                // again by completion date. AddRange appends, so tasks already in _appData.Tasks
                // remain.
                _appData.Tasks.AddRange(Load<List<Task>>(store, TASKS));
            }
            
            if (store.FileExists(TASKS_COMPLETED))
            {
                _appData.Tasks.AddRange(Load<List<Task>>(store, TASKS_COMPLETED));
            }
        }


        /// <summary>
        /// Returns an empty list rather than null when the completed tasks file is missing.
        /// </summary>
        private List<Task> LoadCompletedTasks(IsolatedStorageFile store)
        {
            if (store.FileExists(TASKS_COMPLETED) == false)
            {
                return new List<Task>();
            }

            return Load<List<Task>>(store, TASKS_COMPLETED);
        }

        private void LoadTodayTasks(IsolatedStorageFile store)
        {
            if (store.FileExists(TODAY_TASKS))
            {
                _appData.TodayTasks = Load<List<TodayTasks>>(store, TODAY_TASKS);
            }

            // Do not create a new list. The logic deals with the possibility of having the object null

        }

        private void LoadBalance(IsolatedStorageFile store)
        {
            if (store.FileExists(BALANCE))
            {
                _appData.Balance = Load<Balance>(store, BALANCE);
            }
            // Do not create a new balance object. The logic deals with the possibility of having the object null
        }

        private void LoadModified(IsolatedStorageFile store)
        {
            if (store.FileExists(MODIFIED))
            {
                // Without the file, _appData.Modified keeps whatever value AppInternalData already
                // holds.
                _appData.Modified = Load<ModifiedObjects>(store, MODIFIED);
            }
        }

        /// <summary>
        /// Saves the folders
        /// </summary>
        /// <param name="store"></param>
        private void SaveFolders(IsolatedStorageFile store)
        {
            Save<Folder>(store, FOLDERS, _appData.Folders);
        }

        /// <summary>
        /// Saves tasks and completed tasks
        /// 1. Incomplete tasks and tasks completed today go to the tasks file.
        /// 2. Tasks completed before today go to the completed tasks file.
        /// 3. If completed task data is old enough (default 45 days), it is not saved any more.
        /// </summary>
        /// <param name="store"></param>
        private void SaveTasks(IsolatedStorageFile store)
        {
            var activeTasks = new List<Task>();
            var archivedTasks = new List<Task>();
            foreach (var task in _appData.Tasks)
            {
                // A task is archived only if it is completed and its CompletedDate comes before
                // _date according to DateTimeEx.CompareTo. All other tasks, including those
                // completed on or after _date, stay in the tasks file.
                if (task.IsCompleted && DateTimeEx.CompareTo(task.CompletedDate, _date) < 0)
                {
                    // Keep the task only if it is not too old
                    if (StoreTask(task))
                    {
                        // A completed task for which StoreTask returns false goes into neither
                        // list, so this save removes it from storage.
                        archivedTasks.Add(task);        
                    }
                }
                else
                {
                    activeTasks.Add(task);
                }
            }
            // Both files are rewritten on every save; an empty list still produces a file, because
            // Save<T> skips only null.
            Save<List<Task>>(store, TASKS, activeTasks);
            Save<List<Task>>(store, TASKS_COMPLETED, archivedTasks);
        }

        /// <summary>
        /// If the task is not old enough, or has never been finished, returns true.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private bool StoreTask(Task task)
        {
            if (task.IsCompleted)
            {
                // It seems that Utc.Now is not the same as DateTime.Now.ToUniversalTime, so make very sure they are identical by converting the UTC DateTime
                var now = _date.ToUniversalTime();
                // DateTime subtraction ignores Kind, so CompletedDate is treated as if it were
                // UTC. Example: a task completed 50 days before now gives 50, which is not below
                // 45, so the result is false and the task is dropped; 10 days gives true.
                var elapse = now - task.CompletedDate;
                return elapse.TotalDays < TASKS_COMPLETED_DAYS;
            }
            // Incomplete tasks are always kept.
            return true;
        }

        private void SaveTodayTasks(IsolatedStorageFile store)
        {
            Save<List<TodayTasks>>(store, TODAY_TASKS, _appData.TodayTasks);
        }

        private void SaveBalance(IsolatedStorageFile store)
        {
            Save<Balance>(store, BALANCE, _appData.Balance);
        }
        private void SaveModified(IsolatedStorageFile store)
        {
            Save<ModifiedObjects>(store, MODIFIED, _appData.Modified);
        }

        /// <summary>
        /// The caller must check that the file exists, since FileMode.Open throws otherwise. The
        /// cast uses "as", so JSON that deserializes to another type gives null, while invalid JSON
        /// throws from ReadObject.
        /// </summary>
        private T Load<T>(IsolatedStorageFile store, string path) where T : class
        {
            using (IsolatedStorageFileStream isoFileStream = store.OpenFile(path, FileMode.Open))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                return ser.ReadObject(isoFileStream) as T;
            }
        }

        // From the website
        public bool SyncFolder(Folder folder)
        {
            // The sync methods only change memory; nothing reaches storage until Save runs.
            return _appData.SyncFolder(folder);
        }

        public bool SyncGoal(Goal goal)
        {
            return _appData.SyncGoal(goal);
        }

        public void ClearTasks()
        {
            _appData.ClearTasks();
        }

        public void SyncTask(Task task)
        {
            _appData.SyncTask(task);
        }

        public void SyncTodayTasks(TodayTasks todayTasks)
        {
            _appData.SyncTodayTasks(todayTasks);
        }
        public void SyncBalance(Balance balance)
        {
            _appData.SyncBalance(balance);
        }

        // From the app. Save the modified data at once
        public void ModifyBalance(Balance balance, bool isNew)
        {
            // SaveModified writes at once but only when IsLoaded is true, so a change made before
            // Load stays in memory only.
            _appData.Modify(balance, isNew);
            SaveModified();
        }

        public bool ModifyFolder(Folder folder, bool isNew)
        {
            var result = _appData.Modify(folder, isNew);
            SaveModified();
            return result;
        }

        public bool ModifyGoal(Goal goal, bool isNew)
        {
            var result = _appData.Modify(goal, isNew);
            SaveModified();
            return result;
        }

        public bool ModifyTodayTasks(TodayTasks todayTasks, bool isNew)
        {
            var result = _appData.Modify(todayTasks, isNew);
            SaveModified();
            return result;
        }

        public bool ModifyTask(Task task, bool isNew)
        {
            var result = _appData.Modify(task, isNew);
            SaveModified();
            return result;
        }

        public Task[] GetIncompleteTasks(DateTime today)
        {
            return _appData.GetIncompleteTasks(today);
        }

        public TodayTasks GetTodayTasks(DateTime date)
        {
            return _appData.GetTodayTasks(date);
        }

        public Task GetModifiedTask(Task task)
        {
            return _appData.GetModifiedTask(task);
        }

        /// <summary>
        /// Folders goes through GetFolder on _appData, while OriginalFolders returns its Folders
        /// field directly.
        /// </summary>
        public Folder Folders { get { return _appData.GetFolder(); } }
        public Folder OriginalFolders { get { return _appData.Folders; } }

        public List<Task> Tasks { get { return _appData.GetTasks(); } }

        public Balance Balance { get { return _appData.GetBalance(); } }

        /// <summary>
        /// Set only inside Load and cleared by Delete; Load shows the order in which the two flags
        /// are set.
        /// </summary>
        public bool IsCacheLoaded { get; private set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// count is passed to AppInternalData unchanged, with -1 when the caller gives none.
        /// </summary>
        public List<ModificationInfo<object>> GetModifiedObjects(int count = -1)
        {
            return _appData.GetModifiedObjects(count);
        }
    }
}
