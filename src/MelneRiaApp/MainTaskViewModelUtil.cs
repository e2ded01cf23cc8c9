/*
 * Fills and updates the task lists whose rows are MainTaskViewModel items. One Process overload
 * builds today's list from the task ids chosen for the day, numbered in order. The other builds
 * the full list as a header row for each system folder, followed by that category's tasks, which
 * ProcessTasks sorts and filters. SyncTask then adjusts the full list or today's list in place for
 * one added, changed or deleted task. It uses the same string order keys and sort direction as the
 * rebuild, so rows stay where a rebuild would put them. In the full list a row with a null
 * OrderKey is a header, and this is how SyncTask tells the sections apart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using LanvoNia;

namespace MelneRiaApp
{
    public static class MainTaskViewModelUtil
    {
        public static void Process(ObservableCollection<MainTaskViewModel> items, FolderCollection folderCollection, TaskCollection taskCollection, 
                                   TodayTasks todayTasks)
        {
            items.Clear();
            // Without a today selection the list stays empty.
            if (todayTasks == null || todayTasks.SixTaskIds == null)
                return;

            // Counts only tasks that are actually added, so skipped ids leave no gaps in the
            // numbering.
            int taskNum = 1;
            foreach (var taskId in todayTasks.SixTaskIds)
            {
                // Empty slots, and ids of tasks no longer in the collection, are skipped.
                if (taskId == Guid.Empty || !taskCollection.ContainsKey(taskId))
                    continue;

                var task = taskCollection[taskId];
                // Today rows show remaining time in Line2, along with today's time spent.
                items.Add(new MainTaskViewModel(
                    task.Id.ToString(),
                    folderCollection[task.FolderId].Name, task.Subject, GetLine1(task, folderCollection), GetLine2(task, folderCollection, true),
                    task.Priority, MainTaskViewModel.GetTimeSpentToday(task),
                    task.IsCompleted,
                    taskNum++));
            }
        }

        public static void Process(ObservableCollection<MainTaskViewModel> items, FolderCollection folderCollection, TaskCategoryCollection taskCategoryCollection, Dictionary<Guid, int> todayTasksOrder, bool showCompletedTasks)
        {
            items.Clear();
            // Sections follow the order of Folder.SystemFolderId. An id with no folder gets
            // neither a header nor tasks.
            foreach (var systemFolderId in Folder.SystemFolderId)
            {
                if (folderCollection.ContainsKey(systemFolderId))
                {
                    var folder = folderCollection[systemFolderId];
                    // The two-argument row is the section header. SyncTask treats a row with a
                    // null OrderKey as such a header.
                    items.Add(new MainTaskViewModel(folder.Id.ToString(), folder.Name));

                    ProcessTasks(items, taskCategoryCollection[systemFolderId], folderCollection, todayTasksOrder, showCompletedTasks, true);
                }
            }
        }

        public static void ProcessTasks(ObservableCollection<MainTaskViewModel> items, IEnumerable<Task> tasks, FolderCollection folderCollection, Dictionary<Guid, int> todayTasksOrder, bool showCompletedTasks, bool showTodayTimeSpent)
        {
            foreach (var task in OrderBy(tasks))
            {
                // A completed task is hidden unless completed tasks are shown, it was completed on
                // App.Date, or its IsLocal time is set.
                if (!showCompletedTasks && task.IsCompleted && !DateTimeEx.Equals(task.CompletedDate, App.Date)
                    && task.IsLocal == default(DateTime))
                {
                    continue;
                }

                // Recurring master tasks never get a row of their own.
                if (task.IsRecurringMasterTask)
                {
                    continue;
                }

                // Passing todayTasksOrder makes the row show its today position and a zero time
                // budget.
                items.Add(CreateMainTaskViewModel(task, folderCollection, showTodayTimeSpent, todayTasksOrder));
            }
        }

        public static void SyncTask(ObservableCollection<MainTaskViewModel> items, Task task, Task prevTask, bool isTodayTasks, FolderCollection folderCollection)
        {
            bool isNew = prevTask == null;
            var taskId = task.Id.ToString();
            // A deleted task needs no category, because it is only looked up for removal.
            var categoryId = task.IsDeleted ? null : folderCollection.GetCategory(task.FolderId).ToString();
            var orderKey = ToTaskOrderKey(task);

            // Today's list is fixed by the day's selection, so a new task can only go into the
            // full list.
            if (isNew && isTodayTasks) throw new ArgumentException("isTodayTask must be false if isNew is true");

            string folderId = null;
            for (int i = 0; i < items.Count; i++)
            {
                // Each header updates folderId, so the task rows that follow are known to belong
                // to that header's section.
                if (!isTodayTasks && items[i].OrderKey == null) // folder
                {
                    folderId = items[i].FolderId;
                    // A new task that found no spot in its section goes before the first header
                    // whose id sorts after its category id by String.Compare.
                    if (isNew && String.Compare(folderId, categoryId) > 0)
                    {
                        items.Insert(i, CreateMainTaskViewModel(task, folderCollection, true));
                        return;
                    }
                    continue;
                }

                if (isNew)
                {
                    // Within its own section, a new task goes before the first row whose key is at
                    // or after its own key in the current direction. This matches the sorted order
                    // ProcessTasks builds.
                    if (categoryId == folderId && CompareOrderKeys(items[i].OrderKey, orderKey) >= 0)
                    {
                        items.Insert(i, CreateMainTaskViewModel(task, folderCollection, true));
                        return;
                    }
                    continue;
                }

                if (items[i].Id != taskId)
                {
                    continue;
                }

                // Deleted tasks and tasks that became recurring masters lose their row, just as
                // ProcessTasks would skip them.
                if (task.IsDeleted || task.IsRecurringMasterTask)
                {
                    items.RemoveAt(i);
                    return;
                }

                bool updateOnly;
                // Rows in today's list keep their place; only their contents change.
                if (isTodayTasks)
                {
                    updateOnly = true;
                }
                else if (prevTask.FolderId != task.FolderId)
                {
                    updateOnly = false;
                }
                else if (items[i].OrderKey == orderKey || 
                         CompareOrderKeys(items.GetOrderKeyAt(i - 1, orderKey), orderKey) <= 0 && 
                         CompareOrderKeys(items.GetOrderKeyAt(i + 1, orderKey), orderKey) >= 0)
                {
                    updateOnly = true;
                }
                else
                {
                    updateOnly = false;
                }

                if (updateOnly)
                {
                    CopyMainTaskViewModel(items[i], task, isTodayTasks, folderCollection);
                    return;
                }

                // Otherwise the row is removed and the task is reinserted as new. Setting i to -1
                // restarts the scan at 0 after the loop's increment, and headers set folderId
                // again as the scan passes them.
                items.RemoveAt(i);
                isNew = true;
                i = -1;
            }

            // Reached by a new or moved task that found no place, which is then appended at the
            // end. A changed task that has no row is left out.
            if (isNew)
            {
                items.Add(CreateMainTaskViewModel(task, folderCollection, true));
            }
        }

        /// <summary>
        /// Returns defaultValue for out-of-range indexes and header rows. Callers pass the key
        /// being compared, so the comparison returns 0 and passes both the &lt;= and &gt;= tests.
        /// </summary>
        private static String GetOrderKeyAt(this ObservableCollection<MainTaskViewModel> items, int index, String defaultValue)
        {
            string key = null;
            if (index >= 0 && index < items.Count)
            {
                key = items[index].OrderKey;
                if (key == null)
                    return defaultValue;
            }
            else
            {
                key = defaultValue;
            }

            return key;
        }

        private static int CompareOrderKeys(string key1, string key2)
        {
            // Swapping the arguments reverses the result for descending lists, so callers can test
            // as if the order were always ascending.
            return App.AppSettings.SortOrder == (int)AppSettings.SortOrderEnum.Ascending
                       ? String.Compare(key1, key2)
                       : String.Compare(key2, key1);
        }

        private static MainTaskViewModel CreateMainTaskViewModel(Task task, FolderCollection folderCollection, bool showTodayTimeSpent, Dictionary<Guid, int> todayTasksOrder = null)
        {
            // Time spent is today's or the total, depending on showTodayTimeSpent. Without
            // todayTasksOrder the row gets the budget in hours and an order number of 0. With it,
            // the budget is 0 and the number comes from the dictionary, or 0 if the task is
            // absent.
            return new MainTaskViewModel(
                task.Id.ToString(),
                folderCollection[task.FolderId].Name, task.Subject, GetLine1(task, folderCollection), GetLine2(task, folderCollection, false),
                task.Priority, showTodayTimeSpent ? MainTaskViewModel.GetTimeSpentToday(task) : MainTaskViewModel.GetTimeSpentTotal(task),
                todayTasksOrder == null ? task.TimeBudget/60f : 0,
                task.IsCompleted,
                task.RecurrenceParent, GetType(task), task.IsLocal, ToTaskOrderKey(task),
                todayTasksOrder == null || !todayTasksOrder.ContainsKey(task.Id) ? 0 : todayTasksOrder[task.Id]);
        }

        private static void CopyMainTaskViewModel(MainTaskViewModel item, Task task, bool isTodayTask , FolderCollection folderCollection)
        {
            // Refreshes every field of an existing row in place. Unlike creation, it always uses
            // today's time spent and the budget in hours, and Line2 includes remaining time only
            // for today rows.
            item.Id = task.Id.ToString();
            item.Folder = folderCollection[task.FolderId].Name;
            item.Title = task.Subject;
            item.Line1 = GetLine1(task, folderCollection);
            item.Line2 = GetLine2(task, folderCollection, isTodayTask);
            item.Priority = task.Priority;
            item.TimeSpentToday = MainTaskViewModel.GetTimeSpentToday(task);
            item.TimeBudget = task.TimeBudget / 60f;
            item.Completed = task.IsCompleted;
            item.RecurrenceParent = task.RecurrenceParent;
            item.Type = GetType(task);
            item.LocalChangeTime = task.IsLocal;
            item.OrderKey = ToTaskOrderKey(task);
        }

        private static IOrderedEnumerable<Task> OrderBy(IEnumerable<Task> tasks)
        {
            return App.AppSettings.SortOrder == (int) AppSettings.SortOrderEnum.Ascending 
                ? tasks.OrderBy(t => ToTaskOrderKey(t))
                : tasks.OrderByDescending(t => ToTaskOrderKey(t));
        }

        /// <summary>
        /// The string key sorts correctly because dates are written as yyyy_MM_dd, so text order
        /// equals date order. Example with PriorityStartDate: priority 2 gives "2_" followed by the
        /// start date. With EndDate, which is also the fallback, the date comes first and the
        /// priority after it.
        /// </summary>
        private static string ToTaskOrderKey(Task t)
        {
            StringBuilder orderKey = new StringBuilder();
            switch ((AppSettings.TaskOrderByEnum)App.AppSettings.TaskOrderBy)
            {
                case AppSettings.TaskOrderByEnum.PriorityStartDate:
                    orderKey.Append(t.Priority);
                    orderKey.Append('_');
                    orderKey.Append(ToString(t.StartDate));
                    break;
                case AppSettings.TaskOrderByEnum.PriorityEndDate:
                    orderKey.Append(t.Priority);
                    orderKey.Append('_');
                    orderKey.Append(ToString(t.EndDate));
                    break;
                case AppSettings.TaskOrderByEnum.StartDate:
                    orderKey.Append(ToString(t.StartDate));
                    orderKey.Append('_');
                    orderKey.Append(t.Priority);
                    break;
                case AppSettings.TaskOrderByEnum.EndDate:
                default:
                    orderKey.Append(ToString(t.EndDate));
                    orderKey.Append('_');
                    orderKey.Append(t.Priority);
                    break;
            }

            return orderKey.ToString();
        }

        private static string GetLine1(Task task, FolderCollection folderCollection)
        {
            StringBuilder line1 = new StringBuilder();
            // Example: folder "Home" with description "weekly" gives "Home (weekly)"; with no
            // description the result is just "Home".
            line1.Append(folderCollection[task.FolderId].Name);

            string desc = task.Description;
            if (!String.IsNullOrEmpty(desc))
            {
                line1.Append(" (");
                line1.Append(desc);
                line1.Append(')');
            }
            return line1.ToString();
        }

        private static string GetLine2(Task task, FolderCollection folderCollection, bool includeTime)
        {
            StringBuilder line2 = new StringBuilder();
            // Starts from the same date-range text that folder rows use.
            line2.Append(MainFolderViewModelUtil.ToDateRange(task.StartDate, task.EndDate));

            // Remaining time shows only when requested, a budget is set and the task is open.
            // Dividing by 60 turns the stored amounts into hours. Example: budget 120 and spent 30
            // give "(1.5hrs out of 2 left)"; budget 60 and spent 0 give "(1hr left)"; spent at or
            // over budget gives "(time's up)".
            if (includeTime && task.TimeBudget > 0 && !task.IsCompleted)
            {
                if (task.TimeBudget - task.TimeSpent > 0)
                {
                    line2.Append(" (");
                    var timeLeft = (task.TimeBudget - task.TimeSpent)/60f;
                    var timeBudget = task.TimeBudget/60f;
                    if (timeLeft == timeBudget)
                    {
                        line2.AppendFormat(timeLeft == 1 ? "{0}hr left" : "{0}hrs left", timeLeft);
                    }
                    else
                    {
                        line2.AppendFormat(timeLeft == 1 ? "{0}hr out of {1} left" : "{0}hrs out of {1} left", timeLeft, timeBudget);
                    }
                    line2.Append(')');
                }
                else
                {
                    line2.Append(" (time's up)");
                }
            }

            return line2.ToString();
        }

        internal static int GetType(Task task)
        {
            // Overdue takes priority over every other type. Otherwise, a local start later than
            // today's midnight gives TYPE_NEW when it is 7 or more days away, and TYPE_NEW_WEEK
            // when it is sooner. A local end exactly at today's midnight gives TYPE_DUE, and
            // anything else gives TYPE_NONE.
            if (!task.IsOverdue(DateTime.Today))
            {
                if (task.StartDate.ToLocalTime() > DateTime.Today)
                {
                    if ((task.StartDate.ToLocalTime() - DateTime.Today).TotalDays >= 7)
                        return MainTaskViewModel.TYPE_NEW;
                    return MainTaskViewModel.TYPE_NEW_WEEK;
                }

                if (task.EndDate.ToLocalTime() == DateTime.Today)
                    return MainTaskViewModel.TYPE_DUE;
                return MainTaskViewModel.TYPE_NONE;
            }

            return MainTaskViewModel.TYPE_OVERDUE;
        }

        private static string ToString(DateTime date)
        {
            return date.ToString("yyyy_MM_dd");
        }
    }
}
