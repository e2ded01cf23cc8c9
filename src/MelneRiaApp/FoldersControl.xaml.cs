/*
 * Shows a folder list box with pressed-state animations and raises FolderSelected or
 * NewFolderCreated for its host. A mouse-down on a row or on the add-folder element starts a
 * select storyboard through one of three StoryboardManager instances. A mouse-up, or any mouse
 * move over the list, runs their unselect storyboards, so a press that turns into a drag loses its
 * highlight. Choosing a row raises FolderSelected with the item's Id or CategoryId and then clears
 * the selection.
 */
namespace MelneRiaApp
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class FoldersControl : UserControl
    {
        private const int BUTTON_WIDTH = 48;
        /// <summary>
        /// The category and folder storyboard names are the same pair, so those two managers differ
        /// only in which element each one is given.
        /// </summary>
        private const string CATEGORY_SELECT = "FolderListBox_Select";
        private const string CATEGORY_UNSELECT = "FolderListBox_Unselect";
        private const string FOLDER_SELECT = "FolderListBox_Select";
        private const string FOLDER_UNSELECT = "FolderListBox_Unselect";
        private const string ADDFOLDER_SELECT = "AddFolder_Select";
        private const string ADDFOLDER_UNSELECT = "AddFolder_Unselect";

        private StoryboardManager m_categoryStoryboardManager = new StoryboardManager(CATEGORY_SELECT, CATEGORY_UNSELECT, true);
        private StoryboardManager m_folderStoryboardManager = new StoryboardManager(FOLDER_SELECT, FOLDER_UNSELECT, true);
        private StoryboardManager m_addFolderStoryboardManager = new StoryboardManager(ADDFOLDER_SELECT, ADDFOLDER_UNSELECT, true);

        public delegate void FolderSelectedHandler(string id);
        public delegate void NewFolderCreatedHandler(string fid);

        public event FolderSelectedHandler FolderSelected;
        public event NewFolderCreatedHandler NewFolderCreated;

        public FoldersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only: stores value minus BUTTON_WIDTH in the GridWidth resource, so 480 gives 432.
        /// </summary>
        public double FoldersListWidth
        {
            set
            {
                DoubleBindingHelper width = Resources["GridWidth"] as DoubleBindingHelper;
                width.Value = value - BUTTON_WIDTH;
            }
        }

        private void FolderListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            MainFolderViewModel item = listBox.SelectedItem as MainFolderViewModel;
            if (item != null)
            {
                if (this.FolderSelected != null)
                {
                    // Id wins over CategoryId; an item with neither raises nothing but is still
                    // deselected.
                    if (!string.IsNullOrEmpty(item.Id))
                    {
                        FolderSelected(item.Id);
                    }
                    else if (!string.IsNullOrEmpty(item.CategoryId))
                    {
                        this.FolderSelected(item.CategoryId);
                    }

                    // Clearing the selection lets the same row fire again on the next tap; the
                    // SelectionChanged this causes has no selected item and does nothing. The
                    // reset only happens when FolderSelected has a subscriber.
                    listBox.SelectedIndex = -1;
                }
            }
        }

        private void FolderListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {        
            StackPanel rowPanel = sender as StackPanel;
            // The first child of each row is a header panel. When it is visible, the row is
            // treated as a category and the header's first child is animated; otherwise the row's
            // second child is animated.
            StackPanel headerPanel = rowPanel.Children[0] as StackPanel;
            if (headerPanel.Visibility == Visibility.Visible)
            {
                m_categoryStoryboardManager.Select(headerPanel.Children[0] as FrameworkElement, FolderListBox);
            }   
            else
            {
                m_folderStoryboardManager.Select(rowPanel.Children[1] as FrameworkElement, FolderListBox);
            }         
            // Left unhandled so the list box still receives the press and can change its
            // selection.
            e.Handled = false;
        }
        
        private void FolderListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_categoryStoryboardManager.Unselect(FolderListBox);
            m_folderStoryboardManager.Unselect(FolderListBox);
        }

        private void AddFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_addFolderStoryboardManager.Select(sender as FrameworkElement, FolderListBox);
            // Marked handled so a press on the add-folder element does not reach the list.
            e.Handled = true;
        }

        private void AddFolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_addFolderStoryboardManager.Unselect(FolderListBox);
            e.Handled = true;

            if (NewFolderCreated != null)
            {
                // Passes the element's Tag as a string; a Tag of any other type gives null.
                this.NewFolderCreated((sender as FrameworkElement).Tag as string);
            }
        }

        private void FolderListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // All three managers are unselected, since the move may follow a press on any kind of
            // element.
            m_categoryStoryboardManager.Unselect(FolderListBox);
            m_folderStoryboardManager.Unselect(FolderListBox);
            m_addFolderStoryboardManager.Unselect(FolderListBox);
        }        
    }
}
