/*
 * Keeps five on/off task filters and a one-off keyword match over the task row list, and applies
 * each by changing row Ids rather than removing rows. Each Toggle method flips its flag and at
 * once reruns the matching Apply method. That method walks every row: with the flag on, rows that
 * pass are shown and the rest hidden; with it off, every row is shown. The other flags stay set
 * but are not rerun, so the visible rows reflect only the last filter run.
 */
using System.Collections.ObjectModel;

namespace MelneRiaApp
{
    /// <summary>
    /// Hides a row by putting "_" in front of its Id and shows it by taking the "_" off; rows with
    /// an empty Id are headers and are never touched. The filters share that one marker, so
    /// applying one filter undoes what another hid.
    /// </summary>
    class MainTaskFilterHelper
    {
        /// <summary>
        /// All five flags start false, so the first toggle of each filter turns it on.
        /// </summary>
        private bool _showImportantTasksOnly;
        private bool _showCompletedTasks;
        private bool _showRecentTasks;
        private bool _showOverdueTasks;
        private bool _showFutureTasks;

        /// <summary>
        /// Setting this only changes the flag; rows change when ApplyRecentTasks next runs.
        /// </summary>
        public bool ShowRecentTasks
        {
            get { return _showRecentTasks; }
            set { _showRecentTasks = value; }
        }

        public void ToggleImportantTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            _showImportantTasksOnly = !_showImportantTasksOnly;
            ApplyImportantTasks(taskItems);
        }

        /// <summary>
        /// Public, so a caller can rerun the current flag against the rows without flipping it.
        /// </summary>
        public void ApplyImportantTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            foreach (var task in taskItems)
            {
                if (string.IsNullOrEmpty(task.Id))
                    continue;

                if (_showImportantTasksOnly)
                {
                    // Only rows with priority 0 count as important.
                    if (task.Priority == 0)
                    {
                        ShowTask(task);
                    }
                    else
                    {
                        HideTask(task);
                    }
                }
                else
                {
                    // With the filter off, every row is shown, including rows hidden by another
                    // filter or by FilterKeywords.
                    ShowTask(task);
                }
            }
        }

        public void ToggleCompletedTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            _showCompletedTasks = !_showCompletedTasks;
            ApplyCompletedTasks(taskItems);
        }

        /// <summary>
        /// Private, unlike the other Apply methods, so this filter runs only through
        /// ToggleCompletedTasks.
        /// </summary>
        private void ApplyCompletedTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            foreach (var task in taskItems)
            {
                if (string.IsNullOrEmpty(task.Id))
                    continue;

                // When on, only completed rows stay visible and open rows are hidden.
                if (_showCompletedTasks)
                {
                    if (task.Completed)
                    {
                        ShowTask(task);
                    }
                    else
                    {
                        HideTask(task);
                    }
                }
                else
                {
                    ShowTask(task);
                }
            }
        }

        public void ToggleRecentTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            _showRecentTasks = !_showRecentTasks;
            ApplyRecentTasks(taskItems);
        }

        public void ApplyRecentTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            foreach (var task in taskItems)
            {
                if (string.IsNullOrEmpty(task.Id))
                    continue;

                // When off, the else branch below shows all rows, including type 4 rows hidden
                // earlier.
                if (_showRecentTasks)
                {
                    // Recent means every row except type 4, tasks starting a week or more ahead.
                    if (task.Type != MainTaskViewModel.TYPE_NEW)
                    {
                        ShowTask(task);
                    }
                    else
                    {
                        HideTask(task);
                    }
                }
                else
                {
                    ShowTask(task);
                }
            }
        }

        public void ToggleOverdueTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            _showOverdueTasks = !_showOverdueTasks;
            ApplyOverdueTasks(taskItems);
        }

        public void ApplyOverdueTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            foreach (var task in taskItems)
            {
                if (string.IsNullOrEmpty(task.Id))
                    continue;

                if (_showOverdueTasks)
                {
                    // Overdue here also includes tasks due today (type 2).
                    if (task.Type == MainTaskViewModel.TYPE_OVERDUE || task.Type == MainTaskViewModel.TYPE_DUE)
                    {
                        ShowTask(task);
                    }
                    else
                    {
                        HideTask(task);
                    }
                }
                else
                {
                    ShowTask(task);
                }
            }
        }

        public void ToggleFutureTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            _showFutureTasks = !_showFutureTasks;
            ApplyFutureTasks(taskItems);
        }

        public void ApplyFutureTasks(ObservableCollection<MainTaskViewModel> taskItems)
        {
            foreach (var task in taskItems)
            {
                if (string.IsNullOrEmpty(task.Id))
                    continue;

                if (_showFutureTasks)
                {
                    // Exact opposite of the overdue filter: everything but types 1 and 2.
                    if (task.Type != MainTaskViewModel.TYPE_OVERDUE && task.Type != MainTaskViewModel.TYPE_DUE)
                    {
                        ShowTask(task);
                    }
                    else
                    {
                        HideTask(task);
                    }
                }
                else
                {
                    ShowTask(task);
                }
            }
        }

        /// <summary>
        /// Keeps no flag: the text is applied once, and whether a row passes rests on
        /// MainTaskViewModel.Contains. A later Apply call whose flag is off reveals the rows this
        /// hid.
        /// </summary>
        public void FilterKeywords(ObservableCollection<MainTaskViewModel> taskItems, string text)
        {
            foreach (var task in taskItems)
            {
                if (string.IsNullOrEmpty(task.Id))
                    continue;

                if (task.Contains(text))
                {
                    ShowTask(task);
                }
                else
                {
                    HideTask(task);
                }
            }
        }

        private void ShowTask(MainTaskViewModel task)
        {
            // Drops exactly one leading "_", so "_abc" becomes "abc"; an Id without the marker is
            // left as is.
            if (task.Id.StartsWith("_"))
                task.Id = task.Id.Substring(1, task.Id.Length - 1);
        }

        private void HideTask(MainTaskViewModel task)
        {
            // Adds the marker only if it is absent, so hiding twice still gives "_abc", and one
            // ShowTask call restores the Id.
            if (!task.Id.StartsWith("_"))
                task.Id = "_" + task.Id;
        }
    }
}
