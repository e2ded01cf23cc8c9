namespace MelneRiaApp
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The folder tree as one indented list for the folder list and the folder picker: a header
    /// row per category, followed by its folders.
    /// </summary>
    public class FolderListViewModel : BaseViewModel
    {
        public FolderListViewModel()
        {
            this.FolderItems = new ObservableCollection<MainFolderViewModel>();
        }

        public ObservableCollection<MainFolderViewModel> FolderItems { get; private set; }

        /// <summary>
        /// Rebuilds the list from the stored folder tree. The folder with excludeId is left out
        /// together with everything under it; with checkGoals a folder without goals shows no
        /// children.
        /// </summary>
        public void LoadData(Guid excludeId, bool checkGoals)
        {
            MainFolderViewModelUtil.Process(this.FolderItems, App.FolderCollection.Root, excludeId, checkGoals);
        }
    }
}
