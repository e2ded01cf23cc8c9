// A stand-in (replacement) for the TimeRecorderService web service: one user's folders, goals,
// tasks, today's tasks and balance, each stamped with the server time of its last change, kept in
// memory while the service runs.

using System;
using System.Collections.Generic;
using System.Linq;
using LanvoNia;
using Task = LanvoNia.Task;

namespace TimeRecorderSite
{
    /// <summary>
    /// One user and the user's data. Deleted items stay, marked, so that a delta sync can tell the
    /// other devices. The methods answer false for an id the user does not have.
    /// </summary>
    public class Account
    {
        /// <summary>
        /// An item and the server time of its last change.
        /// </summary>
        private class Stamped<T>
        {
            public Stamped(T item, long time)
            {
                Item = item;
                Time = time;
            }

            public T Item { get; private set; }
            public long Time { get; set; }
        }

        private readonly Dictionary<Guid, Stamped<Folder>> _folders = new Dictionary<Guid, Stamped<Folder>>();
        private readonly Dictionary<Guid, Stamped<Goal>> _goals = new Dictionary<Guid, Stamped<Goal>>();
        private readonly Dictionary<Guid, Stamped<Task>> _tasks = new Dictionary<Guid, Stamped<Task>>();
        private readonly Dictionary<DateTime, Stamped<TodayTasks>> _todayTasks = new Dictionary<DateTime, Stamped<TodayTasks>>();
        private Stamped<Balance> _balance;

        /// <summary>
        /// A new user with the root folder, the five category folders and an empty balance.
        /// </summary>
        public Account(SignUpInfo info, long now)
        {
            UserName = info.UserName;
            Email = info.Email;
            Password = info.Password;

            PutFolder(new Folder(true), now);
            string[] names = { "work", "family", "friends", "health", "spirit" };
            for (int i = 0; i < names.Length; i++)
                PutFolder(new Folder(Folder.SystemFolderId[i], Folder.RootFolderId, names[i], false, null, null), now);
            PutBalance(new Balance(), now);
        }

        #region Properties

        public string UserName { get; private set; }

        public string Email { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Where the phone takes its tile notifications.
        /// </summary>
        public string DeviceUri { get; private set; }

        /// <summary>
        /// The phone's offset from UTC, in ticks.
        /// </summary>
        public long TimeOffset { get; private set; }

        #endregion

        #region Tile

        public bool SetTileNotification(string deviceUri, long timeOffset)
        {
            DeviceUri = deviceUri;
            TimeOffset = timeOffset;
            return true;
        }

        #endregion

        #region Folders and goals

        /// <summary>
        /// For time 0 the whole tree below the root; otherwise the folders and goals changed after
        /// it, flat and in the order they changed, deleted ones marked.
        /// </summary>
        public SyncFoldersResult SyncFolders(long time, long now)
        {
            SyncFoldersResult result = new SyncFoldersResult();
            result.IsFullSync = time == 0;
            result.SyncTime = now;
            result.Goals = new Dictionary<Guid, Goal>();
            if (result.IsFullSync)
            {
                result.Root = GetTree(_folders[Folder.RootFolderId].Item);
            }
            else
            {
                result.ChangedFolders = new List<Folder>();
                foreach (Stamped<Folder> folder in _folders.Values.Where(item => item.Time > time).OrderBy(item => item.Time))
                {
                    Folder changed = folder.Item.Clone();
                    changed.IsModified = true;
                    result.ChangedFolders.Add(changed);
                }
                foreach (Stamped<Goal> goal in _goals.Values.Where(item => item.Time > time).OrderBy(item => item.Time))
                    result.Goals.Add(goal.Item.Id, goal.Item);
            }
            return result;
        }

        /// <summary>
        /// A copy of the folder with its live subfolders and goals, each goal listing its live
        /// child goals.
        /// </summary>
        private Folder GetTree(Folder folder)
        {
            Folder copy = folder.Clone();
            copy.Children = _folders.Values.Select(item => item.Item)
                .Where(item => !item.IsDeleted && item.ParentId == folder.Id && item.Id != folder.Id).Select(GetTree).ToArray();
            copy.Goals = _goals.Values.Select(item => item.Item)
                .Where(item => !item.IsDeleted && item.FolderId == folder.Id).Select(GetGoalWithChildren).ToArray();
            return copy;
        }

        private Goal GetGoalWithChildren(Goal goal)
        {
            Goal copy = goal.Clone();
            copy.ChildrenId = _goals.Values.Select(item => item.Item)
                .Where(item => !item.IsDeleted && item.ParentId == goal.Id).Select(item => item.Id).ToArray();
            return copy;
        }

        /// <summary>
        /// Creates or replaces the folder; its subfolders and goals are kept apart, so they are
        /// not taken from the body.
        /// </summary>
        public bool PutFolder(Folder folder, long now)
        {
            folder.Children = new Folder[0];
            folder.Goals = new Goal[0];
            folder.IsModified = false;
            folder.SetIsLocal(false);
            _folders[folder.Id] = new Stamped<Folder>(folder, now);
            return true;
        }

        public bool DeleteFolder(Guid id, long now)
        {
            Stamped<Folder> folder;
            if (!_folders.TryGetValue(id, out folder))
                return false;
            folder.Item.IsDeleted = true;
            folder.Time = now;
            return true;
        }

        /// <summary>
        /// Creates or replaces the goal; its child goals are worked out from their ParentId.
        /// </summary>
        public bool PutGoal(Goal goal, long now)
        {
            goal.ChildrenId = new Guid[0];
            goal.SetIsLocal(false);
            _goals[goal.Id] = new Stamped<Goal>(goal, now);
            return true;
        }

        public bool DeleteGoal(Guid id, long now)
        {
            Stamped<Goal> goal;
            if (!_goals.TryGetValue(id, out goal))
                return false;
            goal.Item.IsDeleted = true;
            goal.Time = now;
            return true;
        }

        #endregion

        #region Tasks

        /// <summary>
        /// For time 0 every live task (but those completed before startDate), today's tasks and
        /// the balance; otherwise what changed after it, deleted ones marked, and the balance only
        /// when it changed.
        /// </summary>
        public SyncTasksResult SyncTasks(long time, DateTime? startDate, long now)
        {
            SyncTasksResult result = new SyncTasksResult();
            result.IsFullSync = time == 0;
            result.SyncTime = now;
            if (result.IsFullSync)
            {
                result.Tasks = _tasks.Values.Select(item => item.Item)
                    .Where(item => !item.IsDeleted && (!item.IsCompleted || startDate == null || DateTimeEx.CompareTo(item.CompletedDate, startDate.Value) >= 0)).ToList();
                result.TodayTasks = _todayTasks.Values.Select(item => item.Item).Where(item => !item.IsDeleted).ToList();
                result.Balance = _balance.Item;
            }
            else
            {
                result.Tasks = _tasks.Values.Where(item => item.Time > time).OrderBy(item => item.Time).Select(item => item.Item).ToList();
                result.TodayTasks = _todayTasks.Values.Where(item => item.Time > time).OrderBy(item => item.Time).Select(item => item.Item).ToList();
                result.Balance = _balance.Time > time ? _balance.Item : null;
            }
            return result;
        }

        /// <summary>
        /// The live tasks of the folder (of every folder for Guid.Empty) whose dates meet the
        /// range; with incomplete, only those not completed or completed on today.
        /// </summary>
        public Task[] GetTasks(DateTime? startDate, DateTime? endDate, DateTime? today, bool incomplete, Guid folderId)
        {
            return _tasks.Values.Select(item => item.Item)
                .Where(item => !item.IsDeleted && (folderId == Guid.Empty || item.FolderId == folderId) &&
                    (startDate == null || item.EndDate.Date >= startDate.Value.Date) &&
                    (endDate == null || item.StartDate.Date <= endDate.Value.Date) &&
                    (!incomplete || !item.IsCompleted || (today != null && DateTimeEx.Equals(item.CompletedDate, today.Value))))
                .ToArray();
        }

        public bool PutTask(Task task, long now)
        {
            task.SetIsLocal(false);
            _tasks[task.Id] = new Stamped<Task>(task, now);
            return true;
        }

        public bool DeleteTask(Guid id, long now)
        {
            Stamped<Task> task;
            if (!_tasks.TryGetValue(id, out task))
                return false;
            task.Item.IsDeleted = true;
            task.Time = now;
            return true;
        }

        /// <summary>
        /// Sets the task's total minutes and its time log entry for the given day.
        /// </summary>
        public bool SetTimeSpent(Guid id, TimeSpent timeSpent, long now)
        {
            Stamped<Task> task;
            if (!_tasks.TryGetValue(id, out task))
                return false;
            task.Item.TimeSpent = timeSpent.TimeSpentTotal;
            TimeLog log = task.Item.GetTimeLog(timeSpent.Today);
            if (log == null)
                task.Item.TimeLog = (task.Item.TimeLog ?? new TimeLog[0]).Concat(new[] { new TimeLog(timeSpent.Today, timeSpent.TimeSpentToday) }).ToArray();
            else
                log.TimeSpent = timeSpent.TimeSpentToday;
            task.Time = now;
            return true;
        }

        public bool SetCompletedDate(Guid id, DateTime completedDate, long now)
        {
            Stamped<Task> task;
            if (!_tasks.TryGetValue(id, out task))
                return false;
            task.Item.CompletedDate = completedDate;
            task.Time = now;
            return true;
        }

        /// <summary>
        /// Creates or replaces the day's tasks, the day given as in the path.
        /// </summary>
        public bool PutTodayTasks(DateTime date, TodayTasks todayTasks, long now)
        {
            _todayTasks[date] = new Stamped<TodayTasks>(todayTasks, now);
            return true;
        }

        public bool DeleteTodayTasks(DateTime date, long now)
        {
            Stamped<TodayTasks> todayTasks;
            if (!_todayTasks.TryGetValue(date, out todayTasks))
                return false;
            todayTasks.Item.IsDeleted = true;
            todayTasks.Time = now;
            return true;
        }

        public bool PutBalance(Balance balance, long now)
        {
            _balance = new Stamped<Balance>(balance, now);
            return true;
        }

        #endregion
    }
}
