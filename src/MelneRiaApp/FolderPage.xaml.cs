/*
 * Drives a page that edits, creates, moves, deletes and pins a folder, arranged as a pivot whose
 * folder, tasks and goals items each get their own application bar. When the query string has
 * "id", the page syncs app data first and then loads that folder. Without it, the page drops the
 * tasks and goals items and the delete button and loads a new folder under the optional "fid"
 * parent. Save and delete run asynchronously through the view model, and OnSaveData leaves the
 * page on success. Control values go into page State on navigating away and are restored once data
 * has loaded.
 */
namespace MelneRiaApp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using LanvoNia;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Tomers.Phone.Controls;

    public partial class FolderPage : BasePage
    {
        /// <summary>
        /// Storyboard names handed in select/unselect pairs to the StoryboardManager fields below;
        /// the get-all-tasks manager uses literal names instead.
        /// </summary>
        private const string NEWTASK_SELECT = "NewTask_Select";
        private const string NEWTASK_UNSELECT = "NewTask_Unselect";
        private const string NEWGOAL_SELECT = "NewGoal_Select";
        private const string NEWGOAL_UNSELECT = "NewGoal_Unselect";
        private const string GOAL_SELECT = "Goal_Select";
        private const string GOAL_UNSELECT = "Goal_Unselect";

        #region member variables

        /// <summary>
        /// Set only by OnClosePage after the folder picker returns a folder; ApplicationBar_Save
        /// folds it into the state passed to SaveDataAsync.
        /// </summary>
        private bool _folderMoved = false;

        /// <summary>
        /// One-shot timer created by HideNetworkProgressWithTimer and disposed and cleared by
        /// HideNetworkProgress.
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// Each manager runs a pressed-look animation: Select on button down, Unselect on button
        /// up, move or leave.
        /// </summary>
        private StoryboardManager m_newTaskStoryboardManager = new StoryboardManager(NEWTASK_SELECT, NEWTASK_UNSELECT, true);

        private StoryboardManager m_newGoalStoryboardManager = new StoryboardManager(NEWGOAL_SELECT, NEWGOAL_UNSELECT, true);

        private StoryboardManager m_goalStoryboardManager = new StoryboardManager(GOAL_SELECT, GOAL_UNSELECT, true);

        private StoryboardManager m_getAllTasksStoryboardManager = new StoryboardManager("GetAllTasks_Select", "GetAllTasks_Unselect", true);

        #endregion

        #region protected member variables

        /// <summary>
        /// The three bars are swapped by Pivot_LoadedPivotItem according to which pivot item is
        /// shown.
        /// </summary>
        protected ApplicationBar FolderApplicationBar;

        protected ApplicationBar TasksApplicationBar;

        protected ApplicationBar GoalsApplicationBar;

        #endregion

        #region construction

        public FolderPage()
        {
            InitializeComponent();

            InitializeProgressIndicator(false, LOADING);

            // The view model receives the page itself.
            DataContext = new FolderViewModel(this);

            // Button order matters elsewhere: index 2 (move) and index 3 (delete) are disabled by
            // position in OnLoadDataImpl, index 3 is removed for a new folder, and menu item 0
            // (pin) is removed when the page is opened from a tile.
            FolderApplicationBar = new ApplicationBar();
            FolderApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.save.rest.png", "save", ApplicationBar_Save));
            FolderApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.cancel.rest.png", "cancel", ApplicationBar_Cancel));
            FolderApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.folder.rest.png", "folder", ApplicationBar_Move));
            FolderApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.delete.rest.png", "delete", ApplicationBar_Delete));
            FolderApplicationBar.MenuItems.Add(CreateMenuItem("pin to Start", ApplicationBar_Pin));

            TasksApplicationBar = new ApplicationBar();
            TasksApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.add.rest.png", AppResources.MainPageMenuNewTask, ApplicationBar_NewTask));

            GoalsApplicationBar = new ApplicationBar();
            GoalsApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.add.rest.png", AppResources.MainPageMenuNewGoal, ApplicationBar_NewGoal));

            // The folder bar stays in place until Pivot_LoadedPivotItem swaps it.
            ApplicationBar = this.FolderApplicationBar;

            this.TasksControl.ItemSelected += this.TasksListBox_TaskSelected;
            this.TasksControl.TaskTimeSpentUpdated += this.TasksListBox_TimeSpentUpdated;
            this.TasksControl.TaskIsCompletedUpdated += this.TasksListBox_IsCompletedUpdated;
        }

        #endregion

        #region overrides

        private void FolderPage_Loaded(object sender, RoutedEventArgs e)
        {
            SetAutoWidth(FolderScrollViewer, true, 6);

            // Plays the open transition when the base page allows it; otherwise it jumps straight
            // to the TO visual state.
            if (CanGoToOpenState())
            {
                GoToOpenState(LayoutRoot);
            }
            else
            {
                VisualStateManager.GoToState(this, BasePage.TO, true);
            }
        }

        protected override void OnPageLoaded(bool succeeded)
        {
            base.OnPageLoaded(succeeded);

            // Loading happens only for a fresh page instance; a page that is still alive, for
            // example one the user has come back to, just reloads its collection.
            if (IsNewPageInstance)
            {
                IDictionary<string, string> qs = NavigationContext.QueryString;
                if (qs.ContainsKey("id"))
                {
                    // The handler is attached before SyncDataAsync starts so a quick completion is
                    // not missed. A false return means no sync began, so the handler is detached
                    // and the folder loads at once with succeeded set to true.
                    ShowNetworkProgress();

                    App.SyncDataCompleted += this.OnLoadData;
                    if (!App.SyncDataAsync())
                    {
                        App.SyncDataCompleted -= this.OnLoadData;
                        OnLoadDataImpl(true);
                    }
                }
                else
                {
                    // New-folder mode: the tasks and goals items are removed only while all three
                    // items are present, so a repeat pass does not try to remove them again.
                    if (this.FolderPagePivot.Items.Count == 3)
                    {
                        this.FolderPagePivot.Items.Remove(this.GoalsPivotItem);
                        this.FolderPagePivot.Items.Remove(this.TasksPivotItem);
                    }

                    // Drops the delete button, index 3, because there is nothing to delete yet.
                    if (this.FolderApplicationBar.Buttons.Count == 4)
                    {
                        this.FolderApplicationBar.Buttons.RemoveAt(3);
                    }

                    SaveButtonEnable(FolderApplicationBar, NameTextBox);

                    FolderViewModel viewModel = this.DataContext as FolderViewModel;

                    // "fid" names the parent folder and falls back to Guid.Empty when absent; a
                    // malformed value makes the Guid constructor throw.
                    Guid folderId = qs.ContainsKey("fid") ? new Guid(qs["fid"]) : Guid.Empty;
                    viewModel.LoadNewData(folderId);

                    this.MaybeRestoreState();
                }

                // Applies in both modes: a page opened from a Start tile loses its "pin to Start"
                // menu item, which is index 0.
                if (qs.ContainsKey(TILE_KEY))
                {
                    this.FolderApplicationBar.MenuItems.RemoveAt(0);
                }
            }
            else
            {
                FolderViewModel viewModel = this.DataContext as FolderViewModel;
                viewModel.LoadCollection();
            }
        }

        /// <summary>
        /// Detaches first so a later sync does not run this again, then hops to the UI thread
        /// through the dispatcher before touching controls.
        /// </summary>
        private void OnLoadData(bool succeeded)
        {
            App.SyncDataCompleted -= this.OnLoadData;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.OnLoadDataImpl(succeeded);
            }));
        }

        private void OnLoadDataImpl(bool succeeded)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;

            // Reached only from the "id" branch, so the key is present here.
            Guid folderId = new Guid(NavigationContext.QueryString["id"]);
            viewModel.LoadData(folderId);

            // A folder that cannot move hides its properties panel and disables the move button at
            // index 2.
            if (!viewModel.IsMoveable)
            {
                this.PropertiesStackPanel.Visibility = Visibility.Collapsed;
                ApplicationBarIconButtonEnable(FolderApplicationBar, 2, false);
            }

            // Index 3 is still the delete button here, since only new folders have it removed.
            if (!viewModel.IsDeletable)
            {
                ApplicationBarIconButtonEnable(FolderApplicationBar, 3, false);
            }

            // Restoring runs after LoadData so saved field values overwrite the freshly loaded
            // ones.
            this.MaybeRestoreState();
            // The progress indicator lingers for a delay scaled by the number of task items (see
            // HideNetworkProgressWithTimer).
            this.HideNetworkProgressWithTimer();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Saves the pivot position, the three scroll offsets and the four editable fields into
            // page State; MaybeRestoreState reads back all but the pivot.
            StateUtil.PreserveState(this.State, this.FolderPagePivot);

            StateUtil.PreserveState(this.State, this.FolderScrollViewer);
            StateUtil.PreserveState(this.State, this.TasksScrollViewer);
            StateUtil.PreserveState(this.State, this.GoalsScrollViewer);

            StateUtil.PreserveState(this.State, this.NameTextBox);
            StateUtil.PreserveState(this.State, this.SameDateAsParentCheckBox);
            StateUtil.PreserveState(this.State, this.StartDatePicker);
            StateUtil.PreserveState(this.State, this.EndDatePicker);

            this.SetPreservePageState();
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            // After rotation, a non-null AutoWidth value is copied into the task list width; the
            // cast requires that value to be a double.
            BindingHelper autoWidth = Resources["AutoWidth"] as BindingHelper;
            if (autoWidth.Value != null)
            {
                this.TasksControl.TasksListWidth = (double)autoWidth.Value;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            BasePage_Loaded();
        }

        #endregion

        private void MaybeRestoreState()
        {
            // Runs only when the base page allows a restore; each field restore is also given the
            // control's current value.
            if (CanRestorePageState())
            {
                StateUtil.RestoreState(this.State, this.FolderScrollViewer);
                StateUtil.RestoreState(this.State, this.TasksScrollViewer);
                StateUtil.RestoreState(this.State, this.GoalsScrollViewer);

                StateUtil.RestoreState(this.State, this.NameTextBox, this.NameTextBox.Text);
                StateUtil.RestoreState(this.State, this.SameDateAsParentCheckBox, this.SameDateAsParentCheckBox.IsChecked);
                StateUtil.RestoreState(this.State, this.StartDatePicker, this.StartDatePicker.Value);
                StateUtil.RestoreState(this.State, this.EndDatePicker, this.EndDatePicker.Value);
            }
        }

        #region event handlers

        private void TasksListBox_TaskSelected(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            MainTaskViewModel task = listBox.SelectedItem as MainTaskViewModel;

            // A task whose RecurrenceParent is a key in TaskCollection is treated as a recurring
            // instance. The user chooses between editing this one (its own Id) or the whole series
            // (the parent's id), and the back key is ignored while the choice list is open.
            if (App.TaskCollection.ContainsKey(task.RecurrenceParent))
            {
                this.IgnoreBackKey();
                
                NotificationList.Show(
                    new NotificationListCommand(
                        "edit one",
                        false,
                        () => this.NavigateToTaskPage(task.Id)),
                    new NotificationListCommand(
                        "edit all",
                        false,
                        () => this.NavigateToTaskPage(task.RecurrenceParent.ToString())));
            }
            else
            {
                this.NavigateToTaskPage(task.Id);
            }
        }

        private void NavigateToTaskPage(string id)
        {
            // Throws if id is not a valid Guid string.
            var taskId = new Guid(id);
            // A task missing from the global TaskCollection is looked up in the view model's
            // LoadedTasks, and the first match is added so that TaskPage can find it by id.
            if (!App.TaskCollection.ContainsKey(taskId))
            {
                FolderViewModel folderViewModel = this.DataContext as FolderViewModel;
                if (folderViewModel.LoadedTasks != null)
                {
                    foreach (Task task in folderViewModel.LoadedTasks)
                    {
                        if (task.Id == taskId)
                        {
                            App.TaskCollection.Add(task.Id, task);
                            break;
                        }
                    }
                }
            }

            if (App.TaskCollection.ContainsKey(taskId))
            {
                NavigateTo("/TaskPage.xaml?id=" + id, true);
            }
            else
            {
                // Neither collection held the task, so nothing is navigated to.
                MessageBox.Show("The specified task was not found. Please try again later.", "Task", MessageBoxButton.OK);
            }
        }

        private void TasksListBox_TimeSpentUpdated(Guid id, float oldTimeSpent, float newTimeSpent)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;
            // Only the change is sent: old 1.5 and new 2.0 send 0.5, and a decrease sends a
            // negative value.
            viewModel.UpdateTaskTimeSpentAsync(id, newTimeSpent - oldTimeSpent);
        }

        private void TasksListBox_IsCompletedUpdated(string id, bool isCompleted)
        {
            // Empty or null ids are ignored, so no Guid parse happens for them.
            if (!string.IsNullOrEmpty(id))
            {
                FolderViewModel viewModel = this.DataContext as FolderViewModel;
                viewModel.UpdateTaskIsCompletedAsync(new Guid(id), isCompleted, null);
            }
        }

        private void Pivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            // An unknown pivot item hides whichever bar was last assigned instead of swapping it.
            var shown = true;
            if (e.Item == this.FolderPivotItem)
            {
                this.ApplicationBar = this.FolderApplicationBar;
            }
            else if (e.Item == this.TasksPivotItem)
            {
                this.ApplicationBar = this.TasksApplicationBar;
            }
            else if (e.Item == this.GoalsPivotItem)
            {
                this.ApplicationBar = this.GoalsApplicationBar;
            }
            else
            {
                shown = false;
            }

            this.ApplicationBar.IsVisible = shown;
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SaveButtonEnable(sender as TextBox);
        }

        private void NameTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves focus from the name box on to the start date.
            if (e.Key == Key.Enter)
            {
                this.StartDatePicker.Focus();
            }
        }

        private void StartDatePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            // Both pickers are passed so the base helper can adjust the pair after either date
            // changes.
            AdjustStartDatePicker(this.StartDatePicker, this.EndDatePicker);
        }

        private void EndDatePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            AdjustEndDatePicker(this.StartDatePicker, this.EndDatePicker);
        }

        private void GoalsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            
            FolderGoalViewModel viewModel = listBox.SelectedItem as FolderGoalViewModel;
            // Clearing the selection below raises SelectionChanged again with a null item, which
            // this check skips.
            if (viewModel != null && !string.IsNullOrEmpty(viewModel.Id))
            {
                NavigateTo("/GoalPage.xaml?id=" + viewModel.Id, false);

                // Reset selected index to -1 (no selection) so for secondary tile item will be tappable again.
                listBox.SelectedIndex = -1;
            }
        }

        private void ApplicationBar_Save(object sender, EventArgs e)
        {
            this.ShowNetworkProgress();

            FolderViewModel viewModel = this.DataContext as FolderViewModel;

            // Computed before the view model's Name is overwritten, so it compares against the old
            // name: true when renamed or moved, boxed as the save state.
            object state = (viewModel.Name != this.NameTextBox.Text || this._folderMoved);

            viewModel.Name = this.NameTextBox.Text;
            // An indeterminate check box (null) counts as false.
            viewModel.SameDateAsParent = this.SameDateAsParentCheckBox.IsChecked.GetValueOrDefault();
            viewModel.StartDate = this.StartDatePicker.ValueString;
            viewModel.EndDate = this.EndDatePicker.ValueString;

            // Attached before the save starts; OnSaveData detaches it.
            viewModel.SaveDataCompleted += this.OnSaveData;
            viewModel.SaveDataAsync(state);
        }

        private void ApplicationBar_Cancel(object sender, EventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey(TILE_KEY))
            {
                // e is null only when OnSaveData calls this after a successful save, so ExitApp
                // learns whether a save or a user tap caused the exit.
                this.ExitApp(e == null);
            }
            else
            {
                this.GoBack();
            }
        }

        private void ApplicationBar_Move(object sender, EventArgs e)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;
            // The picker opens with the current parent selected and this folder excluded; its
            // choice comes back through OnClosePage.
            this.OpenPage(string.Format("/FolderPickerPage.xaml?selectId={0}&excludeId={1}", viewModel.ParentId, viewModel.Id));
        }

        private void ApplicationBar_Delete(object sender, EventArgs e)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;

            // Confirmation is asked only when the folder would delete its children; cancelling
            // returns before any progress is shown.
            if (viewModel.DeleteChildren)
            {
                MessageBoxResult result = MessageBox.Show("Delete tasks and goals in this folder?", "Delete folder", MessageBoxButton.OKCancel);
                if (result != MessageBoxResult.OK)
                {
                    return;
                }
            }

            this.ShowNetworkProgress();

            // Delete shares the save completion handler, so success also leaves the page.
            viewModel.SaveDataCompleted += this.OnSaveData;
            viewModel.DeleteDataAsync();
        }

        private void ApplicationBar_Pin(object sender, EventArgs e)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;

            StandardTileData tileData = new StandardTileData();

            IDictionary<string, string> qs = NavigationContext.QueryString;
            // An existing folder's tile shows its name, with the date range on the back; a
            // new-folder tile is titled with the lower-cased parent name.
            if (qs.ContainsKey("id"))
            {
                tileData.BackContent = viewModel.Name;
                tileData.BackTitle = MainFolderViewModelUtil.ToDateRange(Task.ToDate(viewModel.StartDate), Task.ToDate(viewModel.EndDate));
                tileData.BackgroundImage = new Uri("/images/Background_.png", UriKind.Relative);
                tileData.Title = viewModel.Name;
            }
            else
            {
                tileData.BackgroundImage = new Uri("/images/Background_new.png", UriKind.Relative);
                tileData.Title = string.Format("New folder ({0})", viewModel.ParentName.ToLower());
            }

            // The tile's target is built by CreatePageUri from the folder page path.
            Microsoft.Phone.Shell.ShellTile.Create(this.CreatePageUri("/FolderPage.xaml"), tileData);
        }

        private void ApplicationBar_NewTask(object sender, EventArgs e)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;
            this.NavigateTo("/TaskPage.xaml?fid=" + viewModel.Id, false);
        }

        private void ApplicationBar_NewGoal(object sender, EventArgs e)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;
            // New goals are created in this folder under the root goal.
            this.NavigateTo(string.Format("/GoalPage.xaml?fid={0}&pid={1}", viewModel.Id, Goal.RootGoalId), false);
        }
        
        private void OnSaveData(bool succeeded, object state)
        {
            FolderViewModel viewModel = this.DataContext as FolderViewModel;
            // Detaching here keeps repeated saves or deletes from stacking handlers.
            viewModel.SaveDataCompleted -= this.OnSaveData;

            this.HideNetworkProgress();

            // A failed save keeps the user on the page with the bar re-enabled; success leaves
            // through the cancel path with null arguments.
            if (succeeded)
            {
                this.ApplicationBar_Cancel(this, null);
            }
        }

        #endregion

        #region IClosePageHandler implementation overrides

        protected override void OnClosePage(object page)
        {
            IFolderPickerPage folderPickerPage = page as IFolderPickerPage;
            if (folderPickerPage != null)
            {
                // A null FolderId means the picker closed without a choice, so nothing changes.
                if (folderPickerPage.FolderId != null)
                {
                    FolderViewModel viewModel = this.DataContext as FolderViewModel;
                    viewModel.ParentId = folderPickerPage.FolderId.Value;
                    viewModel.ParentName = App.FolderCollection[folderPickerPage.FolderId.Value].Name;

                    // Marks the folder as moved so the next save reports a change even if the name
                    // is unchanged.
                    this._folderMoved = true;
                }
            }
        }

        #endregion

        #region network progress bar

        protected override void ShowNetworkProgress()
        {
            // The bar is disabled while work runs so save, delete or move cannot be pressed again.
            this.ApplicationBarEnable(false);
            this.ShowProgressIndicator(true);

            // Moving focus to the check box takes it away from any text box being edited.
            this.SameDateAsParentCheckBox.Focus();
        }

        protected void HideNetworkProgressWithTimer(int millisecPerItem = 100)
        {
            // The delay is max(150, items × millisecPerItem): 5 task items at 100 give 500 ms, and
            // 0 or 1 items give 150 ms. Timeout.Infinite as the period makes the timer fire once,
            // and the callback runs off the UI thread, so it goes through the dispatcher.
            this._timer = new System.Threading.Timer(
                (_) => this.Dispatcher.BeginInvoke(new Action(this.HideNetworkProgress)),
                null,
                Math.Max(150, ((FolderViewModel)this.DataContext).TaskItems.Count * millisecPerItem),
                System.Threading.Timeout.Infinite);
        }

        protected override void HideNetworkProgress()
        {
            this.ShowProgressIndicator(false);
            this.ApplicationBarEnable(true);

            // Disposes the timer whether this was called by the timer itself or directly.
            if (this._timer != null)
            {
                this._timer.Dispose();
                this._timer = null;
            }
        }

        #endregion

        #region AddTask Click event

        private void AddTask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.m_newTaskStoryboardManager.Select(sender as FrameworkElement);
        }

        private void AddTask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unselect only ends the pressed look; a new task is opened on every button up,
            // including after a move.
            this.m_newTaskStoryboardManager.Unselect();

            // Handle click event.
            this.ApplicationBar_NewTask(null, null);
        }

        private void AddTask_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging across the element clears the pressed look.
            this.m_newTaskStoryboardManager.Unselect();
        }

        #endregion

        #region NewGoal Click event

        private void NewGoal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.m_newGoalStoryboardManager.Select(sender as FrameworkElement);
        }

        private void NewGoal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // As with the add-task element, every button up opens a new goal.
            this.m_newGoalStoryboardManager.Unselect();

            // Handle click event.
            this.ApplicationBar_NewGoal(null, null);
        }

        private void NewGoal_MouseMove(object sender, MouseEventArgs e)
        {
            this.m_newGoalStoryboardManager.Unselect();
        }

        #endregion

        #region Goal Click event

        private void Goal_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            StackPanel parent = sender as StackPanel;
            // Expects the first child of the StackPanel to be a TextBlock and animates that child.
            TextBlock child = parent.Children[0] as TextBlock;
            this.m_goalStoryboardManager.Select(child);
        }

        private void Goal_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only ends the pressed look; no navigation happens here.
            this.m_goalStoryboardManager.Unselect();
        }

        private void Goal_MouseMove(object sender, MouseEventArgs e)
        {
            this.m_goalStoryboardManager.Unselect();
        }

        #endregion

        #region GetAllTasks MouseButtonUp event

        private void GetAllTasks_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.m_getAllTasksStoryboardManager.Select(sender as FrameworkElement);
        }

        private void GetAllTasks_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            Brush subtleBrush = this.Resources["PhoneSubtleBrush"] as Brush;

            TextBlock tb = sender as TextBlock;
            // The foreground doubles as a one-shot guard: the original brush is saved in Tag and
            // replaced by the subtle brush, and further taps are ignored while the subtle brush is
            // set.
            if (tb.Foreground != subtleBrush)
            {
                tb.Tag = tb.Foreground;
                tb.Foreground = subtleBrush;

                this.ShowNetworkProgress();

                this.m_getAllTasksStoryboardManager.Unselect();

                FolderViewModel viewModel = this.DataContext as FolderViewModel;
                // Attached before loading starts; OnLoadTasks detaches it.
                viewModel.LoadTasksCompleted += this.OnLoadTasks;
                viewModel.LoadTasksAsync();
            }
        }

        private void OnLoadTasks(bool succeeded, object state)
        {
            (this.DataContext as FolderViewModel).LoadTasksCompleted -= this.OnLoadTasks;
            // On success the link is hidden for good; on failure the brush saved in Tag is
            // restored so the link can be tapped again.
            if (succeeded)
            {
                this.GetAllTasksTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.GetAllTasksTextBlock.Foreground = this.GetAllTasksTextBlock.Tag as Brush;
            }

            this.HideNetworkProgress();
        }

        private void GetAllTasks_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the element clears the pressed look without loading tasks.
            this.m_getAllTasksStoryboardManager.Unselect();
        }

        #endregion
    }
}
