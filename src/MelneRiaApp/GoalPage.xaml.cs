/*
 * Edits one goal: an existing goal when the query string has "id", or a new goal in folder "fid"
 * under parent "pid". All data lives in the GoalViewModel set as DataContext. On a new page
 * instance it loads that model, trims the application bar to fit the case, and puts back control
 * state saved on the way out. Save and delete both report through the model's SaveDataCompleted
 * event to OnSaveData, which unsubscribes and, on success, leaves the page. Moving to another
 * folder opens the folder picker, whose result comes back in OnClosePage and reloads the parent
 * goal list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.Windows.Input;

using LanvoNia;

namespace MelneRiaApp
{
    public partial class GoalPage : BasePage
    {
        public GoalPage()
        {
            InitializeComponent();
            InitializeProgressIndicator(false, "Saving...");

			DataContext = new GoalViewModel(this);
        }

        private void GoalPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (CanGoToOpenState())
            {
                GoToOpenState(LayoutRoot);
            }
        }

        /// <summary>
        /// Runs the press feedback on parent list items: Select on press, Unselect on release or
        /// when the pointer leaves.
        /// </summary>
        private StoryboardManager _manager =
            new StoryboardManager("ParentListBox_Select", "ParentListBox_Unselect", true);

        protected override void OnPageLoaded(bool succeeded)
        {
            base.OnPageLoaded(succeeded);
            // Only a fresh instance loads data and edits the bar. A reused instance keeps its
            // state, and removing buttons again would take the wrong ones.
            if (IsNewPageInstance)
            {
                GoalViewModel viewModel = DataContext as GoalViewModel;
                var queryStrings = NavigationContext.QueryString;
                if (queryStrings.ContainsKey("id"))
                {
                    viewModel.LoadData(new Guid(queryStrings["id"]));
                    // Checking for four buttons keeps the removal to once. With buttons 0–3,
                    // RemoveAt(2) leaves three, and Count - 1 = 2 then disables the new last
                    // button when the goal has children.
                    if (ApplicationBar.Buttons.Count == 4)
                    {
                        ApplicationBar.Buttons.RemoveAt(ApplicationBar.Buttons.Count - 2);
                        
                        if (viewModel.HasChildren)
                        {
                            ApplicationBarIconButtonEnable(ApplicationBar.Buttons.Count - 1, false);
                        }
                    }
                }
                else if (queryStrings.ContainsKey("fid"))
                {
                    if (ApplicationBar.Buttons.Count == 4)
                    {
                        ApplicationBar.Buttons.RemoveAt(ApplicationBar.Buttons.Count - 1);
                    }
                    // Sets the save button from the text box's current text at once, as
                    // TextChanged would.
                    SaveButtonEnable(GoalTextBox);
                    // "pid" must also be present; a missing key throws KeyNotFoundException, and a
                    // malformed value makes the Guid constructor throw FormatException.
                    viewModel.LoadData(new Guid(queryStrings["fid"]), new Guid(queryStrings["pid"]));
                }
                else
                {
                    throw new ArgumentException("Either id or fid must be specified");
                }

                if (queryStrings.ContainsKey(TILE_KEY))
                {
                    ApplicationBar.MenuItems.RemoveAt(0);
                }

                // Runs after LoadData, so saved pivot, scroll, text and selection state is applied
                // on top of the freshly loaded data.
                if (CanRestorePageState())
                {
                    StateUtil.RestoreState(State, GoalPivot, GoalPivot.SelectedIndex);
                    StateUtil.RestoreState(State, GoalScrollViewer);
                    StateUtil.RestoreState(State, GoalTextBox, GoalTextBox.Text);
                    StateUtil.RestoreState(State, ParentListBox, ParentListBox.SelectedIndex);
                }

                WebBrowser.Source = GetUri("/Home/AboutGoalPage");
            }
        }

        /// <summary>
        /// Pairs with the restore in OnPageLoaded: the four controls go into the page State
        /// dictionary, and the page is flagged for restoring.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            StateUtil.PreserveState(State, GoalPivot);
            StateUtil.PreserveState(State, GoalScrollViewer);
            StateUtil.PreserveState(State, GoalTextBox);
            StateUtil.PreserveState(State, ParentListBox);
            SetPreservePageState();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            BasePage_Loaded();
        }

        private void GoalTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SaveButtonEnable(sender as TextBox);
        }

        private void GoalTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ParentListBox.Focus();
            }
        }

        private void ParentListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors list selection into each view model's IsSelected. The foreach casts every
            // item, so any item that is not a ParentGoalViewModel throws InvalidCastException.
            foreach (ParentGoalViewModel vm in e.AddedItems)
            {
                vm.IsSelected = true;
            }
            foreach (ParentGoalViewModel vm in e.RemovedItems)
            {
                vm.IsSelected = false;
            }
        }

        private void ParentListBox_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as GoalViewModel;
            var radioButton = sender as RadioButton;
            // The radio button's Tag carries the parent's id as a string; a Tag that is not a GUID
            // string makes the Guid constructor throw.
            viewModel.ParentId = new Guid(radioButton.Tag as string);
        }

        #region Application bar

        private void ApplicationBar_Save(object sender, EventArgs e)
        {
            ShowNetworkProgress();
            var viewModel = DataContext as GoalViewModel;
            // The title is copied from the text box at save time, so the model holds the typed
            // text before SaveDataAsync runs.
            viewModel.Title = GoalTextBox.Text;
            viewModel.SaveDataCompleted += new BaseViewModel.SaveDataCompletedHandler(OnSaveData);
            viewModel.SaveDataAsync();
        }

        /// <summary>
        /// Shared by save and delete. Removing a new delegate works because delegates compare by
        /// target and method, so repeated saves do not stack handlers. On failure the progress is
        /// hidden and the page stays open for a retry.
        /// </summary>
        private void OnSaveData(bool succeeded, object state)
        {
            var viewModel = DataContext as GoalViewModel;
            viewModel.SaveDataCompleted -= new BaseViewModel.SaveDataCompletedHandler(OnSaveData);
            HideNetworkProgress();
            if (succeeded)
            {
                // The null EventArgs tells ApplicationBar_Cancel that it was reached from a
                // finished save or delete, not from the button.
                ApplicationBar_Cancel(this, null);
            }
        }

        private void ApplicationBar_Cancel(object sender, EventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey(TILE_KEY))
            {
                // e == null is true only when called from OnSaveData, and false when the user taps
                // cancel.
                ExitApp(e == null);
            }
            else
            {
                GoBack();
            }
        }

        private void ApplicationBar_Move(object sender, EventArgs e)
        {
            GoalViewModel viewModel = DataContext as GoalViewModel;
            // Preselects the current parent folder; the picker's choice arrives through
            // OnClosePage.
            OpenPage(string.Format("/FolderPickerPage.xaml?selectId={0}&goals=true", viewModel.ParentFolderId));
        }

        private void ApplicationBar_Delete(object sender, EventArgs e)
        {
            ShowNetworkProgress();
            var viewModel = DataContext as GoalViewModel;
            viewModel.SaveDataCompleted += new BaseViewModel.SaveDataCompletedHandler(OnSaveData);
            // Uses the same completion handler as save, so a successful delete also leaves the
            // page.
            viewModel.DeleteDataAsync();
        }

        private void ApplicationBar_Pin(object sender, EventArgs e)
        {
            var viewModel = DataContext as GoalViewModel;
            StandardTileData tileData = new StandardTileData();
            var queryStrings = NavigationContext.QueryString;
            // An existing goal's tile shows its title and, on the back, its folder name. A
            // new-goal tile reads, for example, "New goal (work)" for a folder named "Work".
            if (queryStrings.ContainsKey("id"))
            {
                tileData.BackContent = viewModel.Title;
                tileData.BackTitle = viewModel.ParentFolderName;
                tileData.BackgroundImage = new Uri("/images/Background_.png", UriKind.Relative);
                tileData.Title = viewModel.Title;
            }
            else
            {
                tileData.BackgroundImage = new Uri("/images/Background_new.png", UriKind.Relative);
                tileData.Title = string.Format("New goal ({0})", viewModel.ParentFolderName.ToLower());
            }
            ShellTile.Create(CreatePageUri("/GoalPage.xaml"), tileData);
        }

        protected override void OnClosePage(object page)
        {
            IFolderPickerPage folderPickerPage = page as IFolderPickerPage;
            if (folderPickerPage != null)
            {
                // A picker closed without a folder leaves FolderId empty, and the parent list
                // stays unchanged.
                if (folderPickerPage.FolderId.HasValue)
                {
                    GoalViewModel viewModel = DataContext as GoalViewModel;
                    viewModel.LoadParentGoals(folderPickerPage.FolderId.Value);
                }
            }
        }

        #endregion

        #region ShowHideNetworkProgress

        protected override void ShowNetworkProgress()
        {
            // The bar stays disabled while a request runs, so save or delete cannot be tapped
            // twice.
            ApplicationBarEnable(false);
            ShowProgressIndicator(true);
        }

        protected override void HideNetworkProgress()
        {
            ShowProgressIndicator(false);
            ApplicationBarEnable(true);
        }

        #endregion

        private void ParentListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _manager.Select(sender as FrameworkElement);
        }

        private void ParentListBoxItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _manager.Unselect();
        }

        private void ParentListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            _manager.Unselect();
        }
    }
}
