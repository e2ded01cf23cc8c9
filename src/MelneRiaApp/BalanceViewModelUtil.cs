/*
 * Fills a BalanceViewModel with a display name and a position for each of five categories (work,
 * family, friends, health, spirit). Each position comes from BalanceUtil.GetPosition, which
 * compares a category's weekly hours in a Balance against the time logged over the last numWeeks
 * weeks. Process first asks GetTimeSpent for per-folder totals over that window. GetTimeSpent
 * walks Folder.SystemFolderId and sums each folder's task logs through GetTasksStat, and it also
 * finds the earliest log date. The span from that date to the end date is passed on as the elapsed
 * days. Categories left out of categoryIds stay untouched on the model, and the model is then made
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanvoNia;

namespace MelneRiaApp
{
    static class BalanceViewModelUtil
    {
        public static void Process(BalanceViewModel model, Guid[] categoryIds, DateTime date, int numWeeks, Balance balance, TaskCategoryCollection taskCategoryCollection)
        {
            DateTime minDate;
            // Passing null for the ids makes GetTimeSpent total every system folder, whatever
            // categoryIds holds. With numWeeks 2, the window starts 14 days before date.
            var timeSpentDictionary = GetTimeSpent(null, date.AddDays(-numWeeks * 7), date, taskCategoryCollection, out minDate);
            // minDate is the earliest log date in the window, or date itself when there is none,
            // so timeDiff runs from zero up to numWeeks weeks. For example, a first log 10 days
            // back gives TotalDays 10.
            var timeDiff = (date - minDate);

            // A null categoryIds fills every category; otherwise only the listed ones are filled.
            // The dictionary lookup expects this id to be among Folder.SystemFolderId, because
            // only those keys are added.
            if (categoryIds == null || categoryIds.Contains(Folder.WorkFolderId))
            {
                model.WorkCategory = GetCategoryName(Folder.WorkFolderId, "work");
                // The budgeted hours are multiplied by 60 before they are compared with the summed
                // TimeSpent values of the folder's logs.
                model.WorkPosition = BalanceUtil.GetPosition(balance.WorkHours * 60, numWeeks, timeDiff.TotalDays, timeSpentDictionary[Folder.WorkFolderId]);
            }

            if (categoryIds == null || categoryIds.Contains(Folder.FamilyFolderId))
            {
                model.FamilyCategory = GetCategoryName(Folder.FamilyFolderId, "family");
                model.FamilyPosition = BalanceUtil.GetPosition(balance.FamilyHours * 60, numWeeks, timeDiff.TotalDays, timeSpentDictionary[Folder.FamilyFolderId]);
            }

            if (categoryIds == null || categoryIds.Contains(Folder.FriendsFolderId))
            {
                model.FriendsCategory = GetCategoryName(Folder.FriendsFolderId, "friends");
                model.FriendsPosition = BalanceUtil.GetPosition(balance.FriendsHours * 60, numWeeks, timeDiff.TotalDays, timeSpentDictionary[Folder.FriendsFolderId]);
            }

            if (categoryIds == null || categoryIds.Contains(Folder.HealthFolderId))
            {
                model.HealthCategory = GetCategoryName(Folder.HealthFolderId, "health");
                model.HealthPosition = BalanceUtil.GetPosition(balance.HealthHours * 60, numWeeks, timeDiff.TotalDays, timeSpentDictionary[Folder.HealthFolderId]);
            }

            if (categoryIds == null || categoryIds.Contains(Folder.SpiritFolderId))
            {
                model.SpiritCategory = GetCategoryName(Folder.SpiritFolderId, "spirit");
                model.SpiritPosition = BalanceUtil.GetPosition(balance.SpiritHours * 60, numWeeks, timeDiff.TotalDays, timeSpentDictionary[Folder.SpiritFolderId]);
            }

            model.Visible = true;
        }

        /// <summary>
        /// Returns the folder's current name from App.FolderCollection in lower case, or the given
        /// default when the id is not in the collection.
        /// </summary>
        private static string GetCategoryName(Guid id, string defaultValue)
        {
            if (App.FolderCollection.ContainsKey(id) == false)
            {
                return defaultValue;
            }

            return App.FolderCollection[id].Name.ToLower();
        }

        private static Dictionary<Guid, int> GetTimeSpent(Guid[] categoryIds, DateTime startDate, DateTime endDate, TaskCategoryCollection taskCategoryCollection, out DateTime minDate)
        {
            // Every folder in Folder.SystemFolderId gets an entry, with zero when categoryIds
            // filters it out, so callers can index any system folder.
            Dictionary<Guid, int> timeSpentDictionary = new Dictionary<Guid, int>(7);
            // minDate starts at endDate and is shared by ref across all folders, so it only moves
            // earlier and ends as the earliest counted log of any folder.
            minDate = endDate;

            foreach (var folderId in Folder.SystemFolderId)
            {
                int timeSpending = 0;
                if (categoryIds == null || categoryIds.Contains(folderId))
                {
                    int tasksCompleted;
                    int timeBudget;
                    // Only the time spent is kept here; the budget and completed counts are
                    // discarded.
                    GetTasksStat(taskCategoryCollection[folderId], startDate, endDate, ref minDate, out timeBudget, out timeSpending, out tasksCompleted);
                }
                timeSpentDictionary.Add(folderId, timeSpending);
            }

            return timeSpentDictionary;
        }

        /// <summary>
        /// Totals, over one task list, the logged time inside the window, the budget of tasks whose
        /// date range overlaps it, and the tasks completed in it. It also lowers the caller's
        /// minDate to the earliest counted log.
        /// </summary>
        public static void GetTasksStat(List<Task> tasks, DateTime startDate, DateTime endDate, ref DateTime minDate, out int timeBudget, out int timeSpent, out int tasksCompleted)
        {
            timeBudget = 0;
            timeSpent = 0;
            tasksCompleted = 0;
            foreach (Task task in tasks)
            {
                if (task.TimeLog != null)
                {
                    foreach (TimeLog log in task.TimeLog)
                    {
                        // For logs, the window excludes startDate and includes endDate.
                        if (log.Date > startDate && log.Date <= endDate)
                        {
                            timeSpent += log.TimeSpent;
                            if (log.Date < minDate)
                            {
                                minDate = log.Date;
                            }
                        }
                    }
                }

                // Any overlap counts: a task that ends exactly on startDate still adds its whole
                // budget, with no proration.
                if (task.StartDate <= endDate && task.EndDate >= startDate)
                {
                    timeBudget += task.TimeBudget;
                }

                // Completion dates count when they fall within both ends inclusively, by the >= 0
                // and <= 0 tests on DateTimeEx.CompareTo.
                if (DateTimeEx.CompareTo(task.CompletedDate, startDate) >= 0 &&
                    DateTimeEx.CompareTo(task.CompletedDate, endDate) <= 0)
                {
                    tasksCompleted += 1;
                }
            }
        }
    }
}
