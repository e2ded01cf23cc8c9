/*
 * Backs a folder edit page. LoadData fills the name, parent, date and permission fields from
 * App.FolderCollection for an existing folder, and LoadNewData resets them for a folder to be
 * created under a category or at the top level. Goals and tasks go into two observable
 * collections; goals form one flat list in which header rows carry only ParentId and goal rows
 * carry only Id. LoadTasksAsync later merges in server tasks not already listed. SaveDataAsync,
 * DeleteDataAsync and the two task updates send requests whose callbacks patch these collections
 * or report completion, and since _id decides between create and update, one of the load methods
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using LanvoNia;

namespace MelneRiaApp
{
    public class FolderViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised by OnTasksLoaded with true only when the server returned at least one task; the
        /// second argument is always null.
        /// </summary>
        public event SaveDataCompletedHandler LoadTasksCompleted;

        public FolderViewModel()
            : this(null)
        {
        }

        public FolderViewModel(Page page)
            : base(page)
        {
            GoalItems = new ObservableCollection<FolderGoalViewModel>();
            TaskItems = new ObservableCollection<MainTaskViewModel>();
        }

        public ObservableCollection<FolderGoalViewModel> GoalItems { get; private set; }
        public ObservableCollection<MainTaskViewModel> TaskItems { get; private set; }
        /// <summary>
        /// Holds the last non-empty task array from LoadTasksAsync; a null or empty reply leaves it
        /// unchanged.
        /// </summary>
        public Task[] LoadedTasks { get; private set; }

        private Guid _id;
        /// <summary>
        /// Set only by LoadData and LoadNewData. Guid.Empty marks a folder not yet saved, and
        /// SaveDataAsync reads it to choose between Create and Update.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        private Guid _parentId;
        public Guid ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }

        private string m_parentName;
        public string ParentName
        {
            get { return m_parentName; }
            set
            {
                if (m_parentName != value)
                {
                    m_parentName = value;
                    NotifyPropertyChanged("ParentName");
                }
            }
        }

        private string m_name;
        public string Name
        {
            get { return m_name; }
            set
            {
                if (m_name != value)
                {
                    m_name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        private bool m_sameDateAsParent;
        public bool SameDateAsParent
        {
            get { return m_sameDateAsParent; }
            set
            {
                if (m_sameDateAsParent != value)
                {
                    m_sameDateAsParent = value;
                    NotifyPropertyChanged("SameDateAsParent");
                }
            }
        }

        private string m_startDate;
        public string StartDate
        {
            get { return m_startDate; }
            set
            {
                if (m_startDate != value)
                {
                    m_startDate = value;
                    NotifyPropertyChanged("StartDate");
                }
            }
        }

        private string m_endDate;
        public string EndDate
        {
            get { return m_endDate; }
            set
            {
                if (m_endDate != value)
                {
                    m_endDate = value;
                    NotifyPropertyChanged("EndDate");
                }
            }
        }

        private bool m_isMoveable;
        public bool IsMoveable
        {
            get { return m_isMoveable; }
            set
            {
                if (m_isMoveable != value)
                {
                    m_isMoveable = value;
                    NotifyPropertyChanged("IsMoveable");
                }
            }
        }

        private bool m_isDeletable;
        public bool IsDeletable
        {
            get { return m_isDeletable; }
            set
            {
                if (m_isDeletable != value)
                {
                    m_isDeletable = value;
                    NotifyPropertyChanged("IsDeletable");
                }
            }
        }

        private bool m_deleteChildren;
        public bool DeleteChildren
        {
            get { return m_deleteChildren; }
            set
            {
                if (m_deleteChildren != value)
                {
                    m_deleteChildren = value;
                    NotifyPropertyChanged("DeleteChildren");
                }
            }
        }

        /// <summary>
        /// Throws on Guid.Empty. The folder and its parent are both looked up in
        /// App.FolderCollection, so the parent id must be present there as well.
        /// </summary>
        public void LoadData(Guid id)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("id cannot be Guid.Empty");
            }

            _id = id;

            var data = App.FolderCollection[id];
            ParentId = data.ParentId;
            ParentName = App.FolderCollection[data.ParentId].Name;
            Name = data.Name;
            SameDateAsParent = data.HasSameDateAsParent;
            StartDate = FromDate(data.StartDate);
            EndDate = FromDate(data.EndDate);
            // System folders can't be moved or deleted, and a folder with child folders can't be
            // deleted either.
            IsMoveable = !Folder.SystemFolderId.Contains(id);
            IsDeletable = (data.Children.Length == 0) && !Folder.SystemFolderId.Contains(id);

            // Goals and tasks must load before DeleteChildren is set, because it reads
            // TaskItems.Count.
            LoadGoals(data);
            LoadTasks(data);

            // True when the folder has any tasks or goals of its own; for example, 0 tasks and 2
            // goals gives true.
            DeleteChildren = TaskItems.Count > 0 || data.Goals.Length > 0;
        }

        /// <summary>
        /// Reloads only the goals, the tasks and DeleteChildren for the current _id; the name,
        /// dates and permissions stay as they are.
        /// </summary>
        public void LoadCollection()
        {
            // The root folder, and a folder not yet saved (Guid.Empty), have no goals or tasks of
            // their own to show, so nothing is reloaded for them.
            if (_id != Folder.RootFolderId && _id != Guid.Empty)
            {
                var data = App.FolderCollection[_id];
                LoadGoals(data);
                LoadTasks(data);

                DeleteChildren = TaskItems.Count > 0 || data.Goals.Length > 0;
            }
        }

        /// <summary>
        /// For a folder directly under the root, the list starts with one header row for the folder
        /// itself, followed by all of its goals. Otherwise each goal of the parent folder becomes a
        /// header row, followed by this folder's goals whose ParentId matches it. For example,
        /// parent goals P1 and P2 with child goals A(P1), B(P2) and C(P1) give P1, A, C, P2, B. A
        /// goal whose parent goal isn't in the parent folder is not listed.
        /// </summary>
        private void LoadGoals(Folder folder)
        {
            GoalItems.Clear();
            if (folder.ParentId == Folder.RootFolderId)
            {
                GoalItems.Add(new FolderGoalViewModel { ParentId = Folder.RootFolderId.ToString(), Title = folder.Name });
                foreach (var goal in folder.Goals)
                {
                    GoalItems.Add(new FolderGoalViewModel { Id = goal.Id.ToString(), Title = goal.Description });
                }
            }
            else
            {
                var parent = App.FolderCollection[folder.ParentId];
                foreach (var pgoal in parent.Goals)
                {
                    GoalItems.Add(new FolderGoalViewModel { ParentId = pgoal.Id.ToString(), Title = pgoal.Description });
                    foreach (var goal in folder.Goals)
                    {
                        if (goal.ParentId == pgoal.Id)
                        {
                            GoalItems.Add(new FolderGoalViewModel { Id = goal.Id.ToString(), Title = goal.Description });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every task in App.TaskCollection for those in this folder, then passes them to
        /// ProcessTasks to fill TaskItems. The last flag is false here and true in OnTasksLoaded.
        /// </summary>
        private void LoadTasks(Folder folder)
        {
            TaskItems.Clear();

            var tasks = new List<Task>();
            foreach (var task in App.TaskCollection.Tasks)
            {
                if (task.FolderId == folder.Id)
                {
                    tasks.Add(task);
                }
            }

            MainTaskViewModelUtil.ProcessTasks(TaskItems, tasks, App.FolderCollection, null, true, false);
        }

        /// <summary>
        /// Guid.Empty means a top-level folder: _id and ParentId both become RootFolderId and the
        /// parent name is empty. Any other value sets _id to Guid.Empty, so SaveDataAsync creates
        /// the folder under that category.
        /// </summary>
        public void LoadNewData(Guid categoryId)
        {
            if (categoryId == Guid.Empty)
            {
                _id = Folder.RootFolderId;
                ParentId = Folder.RootFolderId;
                ParentName = string.Empty;
            }
            else
            {
                _id = Guid.Empty;
                ParentId = categoryId;
                ParentName = App.FolderCollection[categoryId].Name;
            }

            Name = string.Empty;
            SameDateAsParent = true;
            StartDate = string.Empty;
            EndDate = string.Empty;
            IsMoveable = false;
            IsDeletable = false;
            DeleteChildren = false;

            GoalItems.Clear();
            TaskItems.Clear();
        }

        /// <summary>
        /// Requests this folder's tasks from the server by Id; OnTasksLoaded receives the reply.
        /// </summary>
        public void LoadTasksAsync()
        {
            var request = new TaskRequest(OnTasksLoaded, App.AppSettings.Ticket, App.AppData);
            request.LoadAsync(this.Id);
        }

        /// <summary>
        /// Collects the ids already in TaskItems and passes on only tasks whose id is absent, so
        /// locally loaded tasks aren't listed twice. For example, rows A and B with a reply of A
        /// and C add only C. The completion event fires whether or not anything arrived.
        /// </summary>
        private void OnTasksLoaded(Task[] tasks)
        {
            bool result = (tasks != null && tasks.Length > 0);
            if (result)
            {
                LoadedTasks = tasks;
                var dict = new Dictionary<Guid, bool>(TaskItems.Count);
                Array.ForEach(TaskItems.ToArray(), t => dict.Add(new Guid(t.Id), true));
                MainTaskViewModelUtil.ProcessTasks(TaskItems, tasks.Where(t => !dict.ContainsKey(t.Id)), App.FolderCollection, null, true, true);
            }

            var handler = LoadTasksCompleted;
            if (handler != null)
            {
                handler(result, null);
            }
        }

        /// <summary>
        /// Builds a Folder from the current fields, passing the start and end dates as the
        /// displayed strings. The caller's state object goes to SaveDataCompleteSuccessfully
        /// together with the result, in place of the request's own state.
        /// </summary>
        public void SaveDataAsync(object state)
        {
            var folder = new Folder(this.Id, this.ParentId, this.Name, this.SameDateAsParent, this.StartDate, this.EndDate);
            var request = new FolderRequest((result, _) => SaveDataCompleteSuccessfully(result, state), App.AppSettings.Ticket, App.AppData);
            if (this.Id == Guid.Empty)
            {
                request.Create(folder, false);
            }
            else
            {
                request.Update(folder, false);
            }
        }

        /// <summary>
        /// Sends one delete for each listed task and for each goal row with an Id, then deletes the
        /// folder. The requests are issued without waiting on one another, and only the folder
        /// delete reports completion, through SaveDataCompleteSuccessfully.
        /// </summary>
        public void DeleteDataAsync()
        {
            foreach (var task in TaskItems)
            {
                var request = new TaskRequest((Request.CompletedHandler)null, App.AppSettings.Ticket, App.AppData);
                request.Delete(new Guid(task.Id), false);
            }
            foreach (var goal in GoalItems)
            {
                // Header rows from LoadGoals have no Id, so only the folder's own goals are
                // deleted, not the parent goals the headers stand for.
                if (String.IsNullOrEmpty(goal.Id))
                {
                    continue;
                }

                var request = new GoalRequest(null, App.AppSettings.Ticket, App.AppData);
                request.Delete(new Guid(goal.Id), false);
            }
            {
                var request = new FolderRequest(SaveDataCompleteSuccessfully, App.AppSettings.Ticket, App.AppData);
                request.Delete(Id, false);
            }
        }

        public void UpdateTaskTimeSpentAsync(Guid id, float increment)
        {
            var request = new TaskRequest(OnUpdateTaskTimeSpentCompleted, App.AppSettings.Ticket, App.AppData);
            request.UpdateTimeSpentAsync(id, increment);
        }

        /// <summary>
        /// On success, state is expected to be the updated Task, and the row with the same id
        /// string gets TimeSpentToday recomputed. A task not in TaskItems changes nothing, and
        /// failures are ignored.
        /// </summary>
        private void OnUpdateTaskTimeSpentCompleted(RequestResult result, object state)
        {
            if (result == RequestResult.Succeeded)
            {
                var task = state as Task;
                var taskId = task.Id.ToString();
                foreach (var model in TaskItems)
                {
                    if (model.Id == taskId)
                    {
                        model.TimeSpentToday = MainTaskViewModel.GetTimeSpentToday(task);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The caller's handler is captured in the lambda, so it runs only after the matching row
        /// has been updated.
        /// </summary>
        public void UpdateTaskIsCompletedAsync(Guid id, bool isCompleted, Request.CompletedHandler handler = null)
        {
            var request = new TaskRequest((result, state) => OnUpdateTaskIsCompleted(result, state, handler), App.AppSettings.Ticket, App.AppData);
            request.UpdateIsCompletedAsync(id, isCompleted);
        }

        /// <summary>
        /// Updates the matching row's Completed flag on success, then calls the caller's handler
        /// with any result, including failure.
        /// </summary>
        private void OnUpdateTaskIsCompleted(RequestResult result, object state, Request.CompletedHandler handler)
        {
            if (result == RequestResult.Succeeded)
            {
                var task = state as Task;
                var taskId = task.Id.ToString();
                foreach (var model in TaskItems)
                {
                    if (model.Id == taskId)
                    {
                        model.Completed = task.IsCompleted;
                        break;
                    }
                }
            }

            if (handler != null)
            {
                handler(result, state);
            }
        }

        /// <summary>
        /// Dates at or beyond the DateTimeEx bounds are treated as unset and shown as empty; other
        /// dates use the current culture's short date format.
        /// </summary>
        private string FromDate(DateTime date)
        {
            if (date <= DateTimeEx.MinValue || date >= DateTimeEx.MaxValue)
            {
                return string.Empty;
            }
            return date.ToShortDateString();
        }

        /// <summary>
        /// Text with no offset is taken as UTC and the result is returned in UTC. Text that won't
        /// parse, including null or empty, returns defaultValue.
        /// </summary>
        private DateTime ToDate(string date, DateTime defaultValue)
        {
            DateTime result;
            if (!DateTime.TryParse(date, null, DateTimeStyles.AssumeUniversal, out result))
            {
                return defaultValue;
            }
            return result.ToUniversalTime();
        }
    }

    /// <summary>
    /// One row of the goals list built by LoadGoals: either a header with ParentId set and no Id,
    /// or a goal with Id set. Each property raises a change notice only when its value actually
    /// changes.
    /// </summary>
    public class FolderGoalViewModel : BaseViewModel
    {
        private string m_id;
        public string Id
        {
            get { return m_id; }
            set
            {
                if (m_id != value)
                {
                    m_id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        private string m_parentId;
        public string ParentId
        {
            get { return m_parentId; }
            set
            {
                if (m_parentId != value)
                {
                    m_parentId = value;
                    NotifyPropertyChanged("ParentId");
                }
            }
        }

        private string m_title;
        public string Title
        {
            get { return m_title; }
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }
    }
}
