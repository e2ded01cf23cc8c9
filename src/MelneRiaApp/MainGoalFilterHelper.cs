/*
 * Filters the goal list to the goals whose folder's dates include a given day. It does this by
 * renaming rows: a "_" prefix on a row's Id hides the row, and removing the prefix shows it again.
 * ToggleActiveGoals flips the filter and then reapplies it. ApplyActiveGoals can be called on its
 * own to reapply the current setting after the list has been rebuilt.
 */
using System;
using System.Collections.ObjectModel;
using LanvoNia;

namespace MelneRiaApp
{
    internal class MainGoalFilterHelper
    {
        private bool _showActiveGoalsOnly;

        public bool ShowActiveGoals { get { return _showActiveGoalsOnly; } set { _showActiveGoalsOnly = value; } }

        public void ToggleActiveGoals(ObservableCollection<MainGoalViewModel> goalItems, FolderCollection folderCollection, DateTime date)
        {
            _showActiveGoalsOnly = !_showActiveGoalsOnly;
            ApplyActiveGoals(goalItems, folderCollection, date);
        }

        public void ApplyActiveGoals(ObservableCollection<MainGoalViewModel> goalItems, FolderCollection folderCollection, DateTime date)
        {
            // Display only those folders and goals that are active today.
            foreach (MainGoalViewModel vm in goalItems)
            {
                // Rows with an empty Id, which are category headers, are never hidden.
                if (!string.IsNullOrEmpty(vm.Id))
                {
                    // Climbs to the nearest ancestor folder that has its own dates, since a folder
                    // marked HasSameDateAsParent takes its dates from its parent.
                    Folder folder = folderCollection[vm.FolderId];
                    while (folder.HasSameDateAsParent) folder = folderCollection[folder.ParentId];
                    if (_showActiveGoalsOnly)
                    {
                        // Both ends are inclusive: a goal is active when StartDate <= date <=
                        // EndDate.
                        if (folder.StartDate > date || folder.EndDate < date)
                            HideGoal(vm);
                        else
                            ShowGoal(vm);
                    }
                    else
                    {
                        ShowGoal(vm);
                    }
                }
            }
        }

        private void ShowGoal(MainGoalViewModel goal)
        {
            // Removes exactly one leading "_". HideGoal adds at most one, so showing or hiding a
            // row twice leaves it as a single call would.
            if (goal.Id.StartsWith("_")) goal.Id = goal.Id.Substring(1, goal.Id.Length - 1);
        }

        private void HideGoal(MainGoalViewModel goal)
        {
            if (!goal.Id.StartsWith("_")) goal.Id = "_" + goal.Id;
        }
    }
}
