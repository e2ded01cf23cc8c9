using System;
using System.Collections.ObjectModel;
using System.Linq;
using LanvoNia;

namespace MelneRiaApp
{
    public static class MainGoalViewModelUtil
    {
        /// <summary>
        /// Inserts a new or edited goal after its parent row, among siblings ordered by descending
        /// folder end date; with no match and no previous goal, it is appended.
        /// </summary>
        public static void Sync(ObservableCollection<MainGoalViewModel> items, Goal newGoal, Goal prevGoal, FolderCollection folderCollection)
        {
            string parentId = newGoal.ParentId.ToString();
            string folderParentId = (newGoal.ParentId == LanvoNia.Goal.RootGoalId) ? newGoal.FolderId.ToString() : null;

            DateTime goalDateBeingInserted = ToGoalOrderKey(newGoal, folderCollection);
            // -2 means the parent row has not been found yet; -1 means the parent is a root folder
            // header; 0 or more is the parent goal's level.
            int parentGoalLevel = -2;
            for (int i = 0; i < items.Count; i++)
            {
                if (parentGoalLevel > -2)
                {
                    // A root goal goes before the next folder header; a child goes before the next
                    // row at the parent's level or shallower, or the first sibling with an earlier
                    // end date (deeper rows are the siblings' own children).
                    if ((parentGoalLevel == -1 && !string.IsNullOrEmpty(items[i].CategoryId)) || // goal at root level
                        (parentGoalLevel >= 0 && (items[i].Level <= parentGoalLevel || items[i].Level == parentGoalLevel + 1 && DateTime.Compare(goalDateBeingInserted, ToGoalOrderKey(items[i].FolderId, folderCollection)) > 0)))
                    {
                        items.Insert(i, CreateMainGoalViewModel(newGoal, parentGoalLevel == -1 ? 0 : parentGoalLevel + 1, folderCollection));
                        return;
                    }
                }
                else if (items[i].Id == parentId || items[i].Id == "_" + parentId) // a hidden row's id starts with "_"
                {
                    parentGoalLevel = items[i].Level;
                }
                else if (folderParentId != null && items[i].CategoryId == folderParentId)
                {
                    parentGoalLevel = -1;
                }
            }

            // An edited goal whose position was not found is not re-added here.
            if (prevGoal == null) items.Add(CreateMainGoalViewModel(newGoal, parentGoalLevel == -1 ? 0 : parentGoalLevel + 1, folderCollection)); // append at the end
        }

        public static void Process(ObservableCollection<MainGoalViewModel> items, GoalCollection goalCollection, FolderCollection folderCollection)
        {
            items.Clear();

            // Only the system folders are listed, in the order of Folder.SystemFolderId; missing
            // ones are skipped.
            foreach (Guid id in Folder.SystemFolderId)
            {
                if (!folderCollection.ContainsKey(id)) continue;

                items.Add(new MainGoalViewModel() { CategoryId = id.ToString(), Folder = folderCollection[id].Name, FolderId = id }); // Category

                // Process goals that does not have a parent in this folder. They are considered roots
                foreach (Goal goal in folderCollection[id].Goals)
                {
                    ProcessGoal(items, goalCollection, folderCollection, goal, 0);
                }
            }
        }

        private static void ProcessGoal(ObservableCollection<MainGoalViewModel> items, GoalCollection goalCollection, FolderCollection folderCollection, Goal goal, int level)
        {
            if (goal == null) return; // stop the recursion when there is no more goal left

            // Add current goal
            items.Add(CreateMainGoalViewModel(goal, level, folderCollection));

            // Recursively process this goal's children, by date in decreasing order
            var goals = goal.ChildrenId.Select(id => !goalCollection.ContainsKey(id) ? null : goalCollection[id]);
            // Unknown child ids become null, sort with the minimum key, and are dropped by
            // ProcessGoal's null check.
            foreach (Goal childGoal in goals.OrderByDescending(g => ToGoalOrderKey(g, folderCollection)))
            {
                ProcessGoal(items, goalCollection, folderCollection, childGoal, level + 1);
            }
        }

        private static DateTime ToGoalOrderKey(Goal goal, FolderCollection folderCollection)
        {
            if (goal == null) return DateTimeEx.MinValue;
            return ToGoalOrderKey(goal.FolderId, folderCollection);
        }

        private static DateTime ToGoalOrderKey(Guid folderId, FolderCollection folderCollection)
        {
            // Throws if the folder id is not in the collection.
            return folderCollection[folderId].EndDate;
        }

        private static MainGoalViewModel CreateMainGoalViewModel(Goal goal, int level, FolderCollection folderCollection)
        {
            return new MainGoalViewModel() { Id = goal.Id.ToString(), Folder = folderCollection[goal.FolderId].Name, FolderId = goal.FolderId, Level = level, Title = goal.Description, LocalChangeTime = goal.IsLocal };
        }
    }
}
