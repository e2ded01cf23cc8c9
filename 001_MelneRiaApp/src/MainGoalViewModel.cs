using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanvoNia;

namespace MelneRiaApp
{
    /// <summary>
    /// One row of the goal tree: either a folder header (CategoryId set, Id null) or a goal at some
    /// indent Level.
    /// </summary>
    public class MainGoalViewModel : BaseViewModel
    {
        private string m_folder;
        private Guid m_folderId;
        private string m_categoryId;
        private string m_id;
        private int m_level;
        private string m_title;      // Description
        private DateTime m_localChangeTime;

        public string Folder { get { return m_folder; } set { if (m_folder != value) { m_folder = value; NotifyPropertyChanged("Folder"); } } }
        public Guid FolderId { get { return m_folderId; } set { if (m_folderId != value) { m_folderId = value; NotifyPropertyChanged("FolderId"); } } }
        public string CategoryId { get { return m_categoryId; } set { if (m_categoryId != value) { m_categoryId = value; NotifyPropertyChanged("CategoryId"); NotifyPropertyChanged("CategoryVisibility"); } } }
        public string Id { get { return m_id; } set { if (m_id != value) { m_id = value; NotifyPropertyChanged("Id"); NotifyPropertyChanged("GoalVisibility"); } } }
        public int Level { get { return m_level; } set { if (m_level != value) { m_level = value; NotifyPropertyChanged("Level"); } } }
        public string Title { get { return m_title; } set { if (m_title != value) { m_title = value; NotifyPropertyChanged("Title"); } } }
        public DateTime LocalChangeTime { get { return m_localChangeTime; } set { if (m_localChangeTime != value) { m_localChangeTime = value; NotifyPropertyChanged("LocalChangeTime"); } } }
        // Visible for a folder header row; a goal row shows unless a filter put "_" in front of its Id.
        public Visibility CategoryVisibility { get { return string.IsNullOrEmpty(m_categoryId) ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility GoalVisibility { get { return string.IsNullOrEmpty(m_id) || m_id.StartsWith("_") ? Visibility.Collapsed : Visibility.Visible; } }
    }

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
