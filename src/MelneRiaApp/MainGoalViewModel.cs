/*
 * Bindable row of the main goal list. One view model serves both category header rows and goal
 * rows, and two computed Visibility properties decide which part of the row the view shows. A goal
 * row is hidden by a "_" prefix on Id, the same prefix scheme MainFolderFilterHelper applies to
 * folder rows.
 */
using System;
using System.Windows;

namespace MelneRiaApp
{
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
        /// <summary>
        /// Also raises CategoryVisibility, since that value is computed from CategoryId and has no
        /// setter of its own.
        /// </summary>
        public string CategoryId { get { return m_categoryId; } set { if (m_categoryId != value) { m_categoryId = value; NotifyPropertyChanged("CategoryId"); NotifyPropertyChanged("CategoryVisibility"); } } }
        /// <summary>
        /// Also raises GoalVisibility, so adding or stripping the "_" prefix updates the row at
        /// once.
        /// </summary>
        public string Id { get { return m_id; } set { if (m_id != value) { m_id = value; NotifyPropertyChanged("Id"); NotifyPropertyChanged("GoalVisibility"); } } }
        public int Level { get { return m_level; } set { if (m_level != value) { m_level = value; NotifyPropertyChanged("Level"); } } }
        public string Title { get { return m_title; } set { if (m_title != value) { m_title = value; NotifyPropertyChanged("Title"); } } }
        public DateTime LocalChangeTime { get { return m_localChangeTime; } set { if (m_localChangeTime != value) { m_localChangeTime = value; NotifyPropertyChanged("LocalChangeTime"); } } }
        // Visible for a folder header row; a goal row shows unless a filter put "_" in front of its Id.
        public Visibility CategoryVisibility { get { return string.IsNullOrEmpty(m_categoryId) ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility GoalVisibility { get { return string.IsNullOrEmpty(m_id) || m_id.StartsWith("_") ? Visibility.Collapsed : Visibility.Visible; } }
    }
}
