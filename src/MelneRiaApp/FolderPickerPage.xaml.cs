/*
 * Hosts a page for choosing one folder and reports the choice through FolderId. On the first load
 * of a new page instance, it reads the query string, fills FolderListViewModel and preselects the
 * matching item. It then either restores the saved scroll and list state or plays the open state.
 * Picking an item stores its GUID and, once the page has loaded, navigates back at once. Cancel
 * clears the value first. The press, release and move handlers recolour an item's TextBlocks and
 * drive its select and unselect storyboards.
 */
namespace MelneRiaApp
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Folder picker page.
    /// </summary>
    public partial class FolderPickerPage : BasePage, IFolderPickerPage
    {
        private const string STORYBOARD_SELECT  = "FolderListBox_Select";
        private const string STORYBOARD_UNSELECT= "FolderListBox_Unselect";

        private bool _pageLoaded;
        private Guid? _folderId;
        /// <summary>
        /// Shared by the press, release and move handlers so that a release can find and reset the
        /// panel that was pressed.
        /// </summary>
        private StoryboardManager m_manager = new StoryboardManager(STORYBOARD_SELECT, STORYBOARD_UNSELECT, true);

        /// <summary>
        /// Constructor.
        /// </summary>
        public FolderPickerPage()
        {
            InitializeComponent();

            DataContext = new FolderListViewModel();
        }

        /// <summary>
        /// Parent(goal) id.
        /// </summary>
        public Guid? FolderId
        {
            get { return _folderId; }
        }

        /// <summary>
        /// Loaded.
        /// </summary>
        private void FolderPickerPage_Loaded(object sender, RoutedEventArgs e)
        {
            BasePage_Loaded();
        }

        /// <summary>
        /// Show page.
        /// </summary>
        protected override void OnPageLoaded(bool succeeded)
        {            
            base.OnPageLoaded(succeeded);
            
            // Data is loaded and preselected only for a fresh instance, so returning to a live
            // page keeps its list and selection.
            if (IsNewPageInstance)
            {
                var qs          = NavigationContext.QueryString;
                // selectId is read without a ContainsKey check, so it must be present, while
                // excludeId and goals are optional.
                var selectId    = qs["selectId"];
                // When excludeId is absent, Guid.Empty is passed to LoadData.
                var excludeId   = qs.ContainsKey("excludeId") ? new Guid(qs["excludeId"]) : Guid.Empty;
                // Only the presence of the goals key matters; its value is ignored.
                var isGoals     = qs.ContainsKey("goals");

                FolderListViewModel flvm = DataContext as FolderListViewModel;
                flvm.LoadData(excludeId, isGoals);

                // The first item whose CategoryId or Id equals selectId, ignoring case, is
                // selected. If nothing matches, the selection is left unchanged.
                for (int i = 0; i < FolderListBox.Items.Count; ++i)
                {
                     MainFolderViewModel mfvm = FolderListBox.Items[i] as MainFolderViewModel;
                     if (string.Equals(mfvm.CategoryId, selectId, StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(mfvm.Id, selectId, StringComparison.OrdinalIgnoreCase))
                     {
                         // This raises SelectionChanged while _pageLoaded is still false, so
                         // _folderId is set but no navigation happens.
                         FolderListBox.SelectedIndex = i;
                         break;
                     }
                }

                if (CanRestorePageState())
                {
                    // state management
                    StateUtil.RestoreState(State, FolderScrollViewer);
                    StateUtil.RestoreState(State, FolderListBox, FolderListBox.SelectedIndex);
                }
                else GoToOpenState(LayoutRoot);
            }

            // This is set only after preselection, so that later user selections, and not the
            // initial one, trigger GoBack.
            _pageLoaded = true;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // state management
            StateUtil.PreserveState(State, FolderScrollViewer);
            StateUtil.PreserveState(State, FolderListBox);

            SetPreservePageState();
        }

        #region Menu
        /// <summary>
        /// Select current folder.
        /// </summary>
        private void ApplicationBar_Ok(object sender, EventArgs e)
        {
             // _folderId keeps the last selection, so the caller reads it through FolderId after
             // returning.
             GoBack();
        }
        #endregion

        #region Menu
        /// <summary>
        /// Cancel.
        /// </summary>
        private void ApplicationBar_Cancel(object sender, EventArgs e)
        {
            // Clearing this first makes FolderId read null after a cancel.
            _folderId = null;

            GoBack();
        }
        #endregion

        private void FolderListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            MainFolderViewModel mfvm = lb.SelectedItem as MainFolderViewModel;

            // avoid extra invoking when back btn is clicked
            if (mfvm != null)
            {
                // Id wins over CategoryId. Either value must be GUID text or the Guid constructor
                // throws. An item with neither value returns without changing _folderId.
                if (!string.IsNullOrEmpty(mfvm.Id))
                {
                    _folderId = new Guid(mfvm.Id);
                }
                else
                if (!string.IsNullOrEmpty(mfvm.CategoryId))
                {
                    _folderId = new Guid(mfvm.CategoryId);
                }
                else return;

                if (_pageLoaded)
                {
                    ApplicationBar_Ok(null, null);
                }
            }
        }

        /// <summary>
        /// On press, the item's TextBlocks take the accent brush and the select storyboard starts.
        /// </summary>
        private void FolderListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var panel = (sender as Panel);
            // get font color from resources
            var brush = Application.Current.Resources["PhoneAccentBrush"] as Brush;
            SetChildrenForeground(panel, brush);

            m_manager.Select(panel);

            // Leaving the event unhandled lets the ListBox still process the press and select the
            // item.
            e.Handled = false;
        }

        private void FolderListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unselect returns the panel that was highlighted, or null if none was, in which case
            // no colour is reset.
            var panel = m_manager.Unselect();

            if (panel != null)
            {
                var brush = Application.Current.Resources["PhoneForegroundBrush"] as Brush;
                SetChildrenForeground((Panel)panel, brush);
            }
        }

        private void FolderListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Any move is treated as a release, so the highlight is dropped as soon as the finger
            // slides.
            FolderListBox_MouseLeftButtonUp(sender, null);
        }

        private void SetChildrenForeground(Panel panel, Brush brush)
        {
            foreach (UIElement child in panel.Children)
            {
                var tb = child as TextBlock;
                if (tb != null)
                {
                    tb.Foreground = brush;
                }
            }
        }
    }
}
