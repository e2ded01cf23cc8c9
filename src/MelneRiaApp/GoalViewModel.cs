/*
 * Holds the editable state of one goal for an edit page. LoadData fills it either from an existing
 * goal in App.GoalCollection or as a blank new goal under a given folder and parent. Both paths
 * end in LoadParentGoals, which builds the picker list of possible parent goals. SaveDataAsync
 * turns the fields back into a Goal and sends a create or update request, and DeleteDataAsync
 * sends a delete for Id. ParentGoalViewModel is the item type of that picker list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using LanvoNia;

namespace MelneRiaApp
{
    public class GoalViewModel : BaseViewModel
    {
        private Guid m_id;
        private Guid m_parentId;
        private Guid m_parentFolderId;
        private string m_parentFolderName;
        private string m_title;
        private bool m_hasChildren;

        public GoalViewModel() : this(null) { }

        public GoalViewModel(Page page) : base(page)
        {
            // Created once here; later loads refill this same instance rather than replacing it,
            // so a bound picker keeps its source.
            ParentGoals = new ObservableCollection<ParentGoalViewModel>();
        }

        public ObservableCollection<ParentGoalViewModel> ParentGoals { get; private set; } // For ListPicker
        /// <summary>
        /// Each setter raises a change notification only when the value differs, so reassigning the
        /// same value during a reload fires nothing.
        /// </summary>
        public Guid Id { get { return m_id; } set { if (m_id != value) { m_id = value; NotifyPropertyChanged("Id"); } } }
        public Guid ParentId { get { return m_parentId; } set { if (m_parentId != value) { m_parentId = value; NotifyPropertyChanged("ParentId"); } } }
        public Guid ParentFolderId { get { return m_parentFolderId; } set { if (m_parentFolderId != value) { m_parentFolderId = value; NotifyPropertyChanged("ParentFolderId"); } } }
        public string ParentFolderName { get { return m_parentFolderName; } set { if (m_parentFolderName != value) { m_parentFolderName = value; NotifyPropertyChanged("ParentFolderName"); } } }
        public string Title { get { return m_title; } set { if (m_title != value) { m_title = value; NotifyPropertyChanged("Title"); } } }
        public bool HasChildren { get { return m_hasChildren; } set { if (m_hasChildren != value) { m_hasChildren = value; NotifyPropertyChanged("HasChildren"); } } }

        public void LoadData(Guid id)
        {
            // Guid.Empty is the marker for an unsaved goal (see SaveDataAsync), so it cannot name
            // a goal to load.
            if (id == Guid.Empty) throw new ArgumentException("id cannot be Guid.Empty");
            // do not clear from ParentGoals (otherwise listpicker will not navigate properly)
            Goal goal = App.GoalCollection[id];
            Id = goal.Id;
            ParentId = goal.ParentId;
            Title = goal.Description;
            // HasChildren later tells SaveDataAsync to carry the stored child ids over.
            HasChildren = goal.ChildrenId.Length > 0;
            // Runs last because it marks the picker item matching ParentId, which must already
            // hold this goal's parent.
            LoadParentGoals(goal.FolderId);
        }

        /// <summary>
        /// Prepares a new goal: the empty Id makes SaveDataAsync send a create, and HasChildren
        /// false keeps it from looking up child ids for a goal not yet stored.
        /// </summary>
        public void LoadData(Guid folderId, Guid parentId)
        {
            // do not clear from ParentGoals (otherwise listpicker will not navigate properly)
            Id = Guid.Empty;
            ParentId = parentId;
            Title = string.Empty;
            HasChildren = false;
            LoadParentGoals(folderId);
        }

        public void LoadParentGoals(Guid folderId)
        {
            // Refills the list from scratch; entries are rebuilt rather than updated in place.
            ParentGoals.Clear();

            Folder folder = App.FolderCollection[folderId];
            ParentFolderId = folderId;
            ParentFolderName = folder.Name;
            // A folder directly under the root leaves the list empty; otherwise the candidates are
            // the goals of the folder's parent folder.
            if (folder.ParentId != Folder.RootFolderId)
            {
                // Get sibling goals of the current folder only
                bool exist = false;
                Folder parentFolder = App.FolderCollection[folder.ParentId];
                foreach (Goal goal in parentFolder.Goals)
                {
                    // The |= keeps exist true once any goal matches, so the flag records whether
                    // the current parent is among the candidates.
                    exist |= (goal.Id == ParentId);
                    // The goal id is kept in its string form for the picker.
                    ParentGoals.Add(new ParentGoalViewModel() { Id = goal.Id.ToString(), Title = goal.Description, IsSelected = (goal.Id == ParentId) });
                }
                // Selects the first sibling when the current parent is not among them; with no
                // siblings nothing is selected.
                if (!exist && ParentGoals.Count > 0) ParentGoals[0].IsSelected = true; // default selection is the first item of the collection
            }
        }

        public void SaveDataAsync()
        {
            // The fields are copied straight from the bound properties; Title is stored as the
            // goal's description.
            Goal goal = new Goal(Id, ParentFolderId, ParentId, Title);
            if (HasChildren) goal.ChildrenId = App.GoalCollection[Id].ChildrenId; // ChildrenId is readonly, copy over
            // Completion of the request is reported to SaveDataCompleteSuccessfully.
            GoalRequest request = new GoalRequest(SaveDataCompleteSuccessfully, App.AppSettings.Ticket, App.AppData);
            // An empty Id means the goal has never been saved, as set by the new-goal LoadData
            // overload.
            if (Id == Guid.Empty) request.Create(goal, false);
            else request.Update(goal, false);
        }

        public void DeleteDataAsync()
        {
            // Deletes the goal identified by Id, reporting through the same completion callback as
            // saving.
            GoalRequest request = new GoalRequest(SaveDataCompleteSuccessfully, App.AppSettings.Ticket, App.AppData);
            request.Delete(Id, false);
        }
    }

    /// <summary>
    /// One row of the parent-goal picker: a goal's id as a string, its description as Title, and
    /// whether it is the current choice.
    /// </summary>
    public class ParentGoalViewModel: BaseViewModel
    {
        private string m_id;
        private string m_title;
        private bool m_selected;

        public string Id { get { return m_id; } set { if (m_id != value) { m_id = value; NotifyPropertyChanged("Id"); } } }
        public string Title { get { return m_title; } set { if (m_title != value) { m_title = value; NotifyPropertyChanged("Title"); } } }
        public bool IsSelected { get { return m_selected; } set { if (m_selected != value) { m_selected = value; NotifyPropertyChanged("IsSelected"); } } }
    }
}
