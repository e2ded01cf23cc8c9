/*
 * Drives the app's home screen: a pivot with today, tasks, folders and goals lists, each with its
 * own application bar that is swapped in when its pivot item loads. Data comes from a view model
 * obtained from App and refreshed by a sync cycle. SyncData starts an App sync, OnSyncData uploads
 * any locally modified objects through a ModifiedRequest and then syncs again, and FinishSyncData
 * reloads the view model, reapplies filters, hides the progress display and restores saved scroll
 * and pivot positions. _syncCounter is shared by every step of that cycle so that only one sync
 * runs at a time. Events from the child list controls become navigations to detail pages or
 * time-spent and completion updates on the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.NetworkInformation;
using LanvoNia;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Windows.Navigation;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using Tomers.Phone.Controls;
using ShakeGestures;

namespace MelneRiaApp
{
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// One bar per pivot item; Pivot_LoadedPivotItem assigns the matching one to the page's
        /// ApplicationBar.
        /// </summary>
        protected ApplicationBar TasksApplicationBar;
        protected ApplicationBar TodayApplicationBar;
        protected ApplicationBar FolderApplicationBar;
        protected ApplicationBar GoalApplicationBar;
        /// <summary>
        /// One-shot timer created by HideNetworkProgressWithTimer and disposed in
        /// HideNetworkProgress.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Sync guard shared across threads through Interlocked: 0 means idle, and the caller whose
        /// increment yields 1 owns the sync until FinishSyncData or OnSaveModifiedData decrements
        /// it.
        /// </summary>
        private int _syncCounter;

        /// <summary>
        /// Plays the select and unselect storyboards named here when the today-tasks heading is
        /// pressed and released.
        /// </summary>
        private StoryboardManager _todayTasksStoryboardManager = new StoryboardManager("TodayTasksTextBlock_Select", "TodayTasksTextBlock_Unselect", true);
        /// <summary>
        /// Used for both the balancemeter canvas and the settings element press feedback.
        /// </summary>
        private StoryboardManager _balancemeterStoryboardManager = new StoryboardManager("BalancemeterQuestion_Select", "BalancemeterQuestion_Unselect", true);

        public MainPage()
        {
            InitializeComponent();

            // The view model comes from App rather than being created here, and every handler
            // below reads it back by casting DataContext.
            DataContext = App.GetMainViewModel(this);

            // Sync completion is reported by App, possibly off the UI thread, which is why
            // OnSyncData marshals its UI work through the Dispatcher.
            App.SyncDataCompleted += OnSyncData;

            BalancemeterControl.BalanceSelected += BalancemeterControl_BalanceSelected;
            TodayTasksControl.AddTodayTasks += TodayTasks_AddTodayTasks;
            TodayTasksControl.EditTodayTasks += TodayTasks_EditTodayTasks;
            TodayTasksControl.ItemSelected += TodayTasksControl_TaskSelected;
            TodayTasksControl.TaskCompleted += TodayTasksControl_TaskCompleted;
            TodayTasksControl.TaskTimeSpentUpdated += TodayTasksControl_TaskTimeSpentUpdated;
            TasksControl.ItemSelected += TasksListBox_TaskSelected;
            TasksControl.CreateNewTask += TasksListBox_CreateNewTask;
            TasksControl.TaskTimeSpentUpdated += TasksListBox_TimeSpentUpdated;
            TasksControl.TaskIsCompletedUpdated += TasksListBox_IsCompletedUpdated;
            FoldersControl.FolderSelected += FoldersControl_FolderSelected;
            FoldersControl.NewFolderCreated += FoldersControl_NewFolderCreated;
            GoalsControl.ItemSelected += GoalsListBox_SelectionChanged;
            GoalsControl.NewGoalCreated += GoalsControl_NewGoalCreated;

            // init menus
            TodayApplicationBar = new ApplicationBar();
            // Today and Tasks bars share the same "new task" action, which opens TaskPage with no
            // id.
            TodayApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.add.rest.png",
                                                             AppResources.MainPageMenuNewTask,
                                                             (s, e) => { TodayTasks_AddTodayTasks(); }));
            TodayApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.sync.rest.png",
                                                             AppResources.MainPageMenuSync,
                                                             ApplicationBar_Sync));
            TodayApplicationBar.MenuItems.Add(CreateMenuItem(AppResources.MainPageMenuEditBalancemeter, ApplicationBar_Balancemeter));
            TodayApplicationBar.MenuItems.Add(CreateMenuItem(AppResources.MainPageMenuEditSixTasks, ApplicationBar_TodayTasks));
            TodayApplicationBar.MenuItems.Add(CreateMenuItem(AppResources.MainPageMenuSettingsHelp, ApplicationBar_Settings));

            TasksApplicationBar = new ApplicationBar();
            TasksApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.add.rest.png",
                                                             AppResources.MainPageMenuNewTask,
                                                             (s, e) => { TodayTasks_AddTodayTasks(); }));
            TasksApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.filter.rest.png",
                                                             AppResources.MainPageMenuFilter,
                                                             ApplicationBar_FilterTasks));
            TasksApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.feature.search.rest.png",
                                                             AppResources.MainPageMenuSearch,
                                                             ApplicationBar_Search));

            FolderApplicationBar = new ApplicationBar();
            // A new folder is created under the work folder, whose id is passed as the fid query
            // parameter.
            FolderApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.add.rest.png",
                                                              AppResources.MainPageMenuNewFolder,
                                                              (s, e) => { FoldersControl_NewFolderCreated(Folder.WorkFolderId.ToString()); }));
            FolderApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.filter.rest.png",
                                                              AppResources.MainPageMenuFilter,
                                                              ApplicationBar_FilterFolders));

            GoalApplicationBar = new ApplicationBar();
            // New goals are also placed under the work folder; GoalsControl_NewGoalCreated adds
            // the root goal as parent.
            GoalApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.add.rest.png",
                                                            AppResources.MainPageMenuNewGoal,
                                                            (s, e) => { GoalsControl_NewGoalCreated(Folder.WorkFolderId.ToString()); }));
            GoalApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.filter.rest.png",
                                                            AppResources.MainPageMenuFilter,
                                                            ApplicationBar_FilterGoals));

            // Trial builds get an ad, a Buy button on the Today bar only, and occasionally
            // minimized bars.
            if (App.IsTrial)
            {
                AddAdControl(LayoutRoot, GetHomeAdUnit(), false);
                TodayApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.market.png", "Buy", ApplicationBar_Buy));

                Random r = new Random((int)DateTime.Now.Ticks);
                // Next(30) yields 0 to 29, so only 0 passes: about one page creation in 30 starts
                // with all four bars minimized.
                if (r.Next(30) < 1)
                {
                    TodayApplicationBar.Mode = ApplicationBarMode.Minimized;
                    TasksApplicationBar.Mode = ApplicationBarMode.Minimized;
                    FolderApplicationBar.Mode = ApplicationBarMode.Minimized;
                    GoalApplicationBar.Mode = ApplicationBarMode.Minimized;
                }
            }

            // The shake settings are on a shared singleton, so they are set once here; the
            // listener is switched on and off in OnNavigatedTo and OnNavigatedFrom.
            ShakeGesturesHelper.Instance.ShakeGesture += OnShakeGesture;
            ShakeGesturesHelper.Instance.MinimumRequiredMovesForShake = 2;
            ShakeGesturesHelper.Instance.ShakeMagnitudeWithoutGravitationThreshold = 0.4;
            ShakeGesturesHelper.Instance.WeakMagnitudeWithoutGravitationThreshold = 0.4;

            // Starts the page with the loading indicator shown; it is hidden once
            // FinishSyncDataImpl or the navigation timer runs.
            InitializeProgressIndicator(true, LOADING);
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsNewPageInstance)
            {
                // required to set opacity because animation does not
                // work without appbar
                VisualStateManager.GoToState(this, TO, true);
            }

            BasePage_Loaded();
        }

        /// <summary>
        /// Runs after the base page finishes loading and decides whether a sync is needed or the
        /// page can finish with local data straight away.
        /// </summary>
        protected override void OnPageLoaded(bool succeeded)
        {
            // Guid.Empty clears any balancemeter selection left over from a previous visit.
            BalancemeterControl.SelectedItem = Guid.Empty;
            SetAutoWidth(this.TasksScrollViewer, true, 6);

            // Finishes without a sync when loading failed, when there is no network, or when
            // SyncData returns false because another sync already holds the counter.
            // FinishSyncDataImpl is used here, not FinishSyncData, because this path never
            // incremented _syncCounter.
            if (!succeeded ||
                !DeviceNetworkInformation.IsNetworkAvailable ||
                !SyncData(true, false))
            {
                AssertHasFolders();
                FinishSyncDataImpl();
            }
            // Re-enables the tasks control, which OnNavigatedTo switches off until data is ready.
            TasksControl.RespondToEvent = true;
        }

        private void OnShakeGesture(object sender, ShakeGestureEventArgs e)
        {
            // The view model and UI are touched during a sync, so the forced sync is queued onto
            // the UI thread.
            Dispatcher.BeginInvoke(() => SyncData(true, true));
        }

        /// <summary>
        /// Starts a sync if none is running. firstSync controls whether progress text is shown and
        /// whether a failed start finishes inline or via the Dispatcher; forceSync makes App
        /// invalidate its data first. Returns true when this call took the counter, even if the App
        /// sync did not start.
        /// </summary>
        private bool SyncData(bool firstSync, bool forceSync)
        {
            bool syncing = false;

            // Only the call that moves the counter from 0 to 1 proceeds; a concurrent call sees 2
            // or more and undoes its increment below.
            if (Interlocked.Increment(ref _syncCounter) == 1)
            {
                syncing = true;

                if (forceSync)
                {
                    App.InvalidateData(true);
                }

                // When the async sync does not start, the counter is still held, so FinishSyncData
                // must run to release it.
                if (App.SyncDataAsync())
                {
                    if (firstSync)
                    {
                        ShowNetworkProgress(SYNCING);
                    }
                }
                else
                {
                    AssertHasFolders();
                    if (firstSync)
                    {
                        // On a first sync we are already on the UI thread, so FinishSyncData runs
                        // inline.
                        FinishSyncData();
                    }
                    else
                    {
                        // Follow-up syncs come from request callbacks, so finishing is queued to
                        // the UI thread.
                        Dispatcher.BeginInvoke(FinishSyncData);
                    }
                }
            }
            else
            {
                // Undo this caller's increment so the owner's later single decrement returns the
                // counter to 0.
                Interlocked.Decrement(ref _syncCounter);
            }

            return syncing;
        }

        /// <summary>
        /// Sync completion handler. When the sync succeeded and there are local modifications, it
        /// uploads them and keeps the counter held; otherwise it finishes the cycle on the UI
        /// thread.
        /// </summary>
        private void OnSyncData(bool succeeded)
        {
            if (succeeded)
            {
                List<ModificationInfo<object>> modified = App.GetModifiedObjects();
                if (modified.Count > 0)
                {
                    // Returns without finishing: OnSaveModifiedData is now responsible for either
                    // starting the next sync or calling FinishSyncData.
                    SaveModifiedData(modified);
                    return;
                }
            }

            AssertHasFolders();
            Dispatcher.BeginInvoke(FinishSyncData);
        }

        /// <summary>
        /// Sends the modified objects with the stored ticket; OnSaveModifiedData receives the
        /// result.
        /// </summary>
        private void SaveModifiedData(List<ModificationInfo<object>> modified)
        {
            var request = new ModifiedRequest(OnSaveModifiedData, App.AppSettings.Ticket, App.AppData);
            request.ExecuteAsync(modified);
        }

        /// <summary>
        /// After an upload succeeds and the network is up, the counter is dropped and a forced
        /// follow-up sync begins. Without that decrement, SyncData would see the counter at 2,
        /// treat itself as concurrent and never run.
        /// </summary>
        private void OnSaveModifiedData(RequestResult result, object state)
        {
            if (result == RequestResult.Succeeded &&
                System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                Interlocked.Decrement(ref _syncCounter);
                // firstSync is false, so no new progress text is set and a failed start finishes
                // through the Dispatcher. Trace: counter 1, upload ok, decrement to 0, SyncData
                // increments to 1 and owns the new cycle.
                SyncData(false, true);
            }
            else
            {
                AssertHasFolders();
                Dispatcher.BeginInvoke(FinishSyncData);
            }
        }

        /// <summary>
        /// Must run on the UI thread. It reloads the view model, refreshes the display and only
        /// then releases the sync counter, so a new sync cannot start while the lists are being
        /// rebuilt.
        /// </summary>
        private void FinishSyncData()
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.LoadData();
            FinishSyncDataImpl();

            Interlocked.Decrement(ref _syncCounter);
        }

        private void FinishSyncDataImpl()
        {
            // While the search box is showing, the recent-tasks filter is skipped and the box
            // keeps focus, so the keyword filter the user typed stays in effect.
            bool applyTaskFilter = !FocusSearchBox();
            ApplyFilters(applyTaskFilter);

            // A fresh page hides progress on a timer scaled to the task count; a returning page
            // hides it at once.
            if (IsNewPageInstance)
            {
                HideNetworkProgressWithTimer();
            }
            else
            {
                HideNetworkProgress();
            }

            // Runs last, after data is loaded and filters are applied, when the base page allows
            // restoring.
            MaybeRestoreState();
        }

        private void MaybeRestoreState()
        {
            if (CanRestorePageState())
            {
                StateUtil.RestoreState(State, MainPivot, 0);
                StateUtil.RestoreState(State, TodayScrollViewer);
                StateUtil.RestoreState(State, TasksScrollViewer);
                StateUtil.RestoreState(State, FoldersScrollViewer);
                StateUtil.RestoreState(State, GoalsScrollViewer);
            }
        }

        private void AssertHasFolders()
        {
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Saves pivot and scroll positions into the page State, which MaybeRestoreState reads
            // back after the next sync finishes.
            StateUtil.PreserveState(State, MainPivot);
            StateUtil.PreserveState(State, TodayScrollViewer);
            StateUtil.PreserveState(State, TasksScrollViewer);
            StateUtil.PreserveState(State, FoldersScrollViewer);
            StateUtil.PreserveState(State, GoalsScrollViewer);
            SetPreservePageState();

            if (App.IsTrial && AdControl != null)
            {
                AdControl.Refresh();
            }

            // Stops shake detection while another page is showing; OnNavigatedTo turns it back on.
            ShakeGesturesHelper.Instance.Active = false;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // When login is needed, nothing else in this method runs, including re-enabling the
            // shake listener.
            if (LoginRequest.IsLoginRequired())
            {
                OnLoginRequired();
                return;
            }

            // Tasks control ignores its events until data is ready; OnPageLoaded or the
            // returning-page branch below turns it back on.
            TasksControl.RespondToEvent = false;

            MainViewModel mainViewModel = DataContext as MainViewModel;
            // LoadData's return value decides whether the loading indicator is shown at all.
            if (mainViewModel.LoadData())
            {
                ShowNetworkProgress(LOADING);
                // Returning to a kept page whose data is already loaded: progress is hidden after
                // max(150, tasks × 200) ms, e.g. 10 tasks gives 2000 ms, and the tasks control may
                // respond again.
                if (!IsNewPageInstance && App.AppData.IsDataLoaded)
                {
                    HideNetworkProgressWithTimer(200);
                    TasksControl.RespondToEvent = true;
                }
            }

            if (IsNewPageInstance)
            {
                // Login filter settings are applied only when the page instance is new, so filters
                // the user toggled survive back navigation.
                SetFilters(App.AppSettings.FilterItemsOnLogin);
            }

            ShakeGesturesHelper.Instance.Active = true;
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            // The balancemeter is hidden in landscape, and every list then takes its width from
            // the AutoWidth resource.
            BalancemeterStackPanel.Visibility = IsLandscape ? Visibility.Collapsed : Visibility.Visible;
            BindingHelper binding = this.Resources["AutoWidth"] as BindingHelper;
            this.BalancemeterControl.Width = (double)binding.Value;
            TodayTasksControl.TasksListWidth = (double)binding.Value;
            TasksControl.TasksListWidth = (double)binding.Value;
            FoldersControl.FoldersListWidth = (double)binding.Value;
            GoalsControl.GoalsListWidth = (double)binding.Value;
        }

        private void BalancemeterControl_BalanceSelected(Guid categoryId)
        {
            NavigateTo("/BalancemeterPage.xaml?id=" + categoryId.ToString(), true);
        }

        /// <summary>
        /// Today list selections allow the mark-complete commands; the full tasks list passes
        /// false.
        /// </summary>
        private void TodayTasksControl_TaskSelected(object sender, SelectionChangedEventArgs e)
        {
            OnTaskSelected(sender as ListBox, true);
        }

        /// <summary>
        /// Finds the today task by comparing its string Id with the Guid's string form, then adds
        /// half an hour. Example: 1.25 spent gives old 1.25 and new 1.75, so a delta of 0.5 reaches
        /// the view model.
        /// </summary>
        private void TodayTasksControl_TaskTimeSpentUpdated(Guid id)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            if (mainViewModel != null && mainViewModel.SixTaskItems != null)
            {
                foreach (MainTaskViewModel task in mainViewModel.SixTaskItems)
                {
                    if (task.Id == id.ToString())
                    {
                        TasksListBox_TimeSpentUpdated(id, (float)task.TimeSpentToday, ((float)task.TimeSpentToday) + 0.5f);
                        break;
                    }
                }
            }
        }

        private void TodayTasksControl_TaskCompleted(Guid id, bool isCompleted)
        {
            TasksListBox_IsCompletedUpdated(id.ToString(), isCompleted);
        }

        private void TodayTasks_AddTodayTasks()
        {
            NavigateTo("/TaskPage.xaml", true);
        }

        private void TodayTasks_EditTodayTasks()
        {
            NavigateTo("/TodayTasksPage.xaml", true);
        }

        private void TasksListBox_TaskSelected(object sender, SelectionChangedEventArgs e)
        {
            OnTaskSelected(sender as ListBox, false);
        }

        /// <summary>
        /// Shows either a command list or a recurrence prompt for the selected task. The third
        /// child of the first Grid in the item's container must be a StackPanel; it is captured for
        /// the time-spent animation.
        /// </summary>
        private void OnTaskSelected(ListBox list, bool showMarkComplete)
        {
            MainTaskViewModel item = list.SelectedItem as MainTaskViewModel;
            DependencyObject listBoxItem = list.ItemContainerGenerator.ContainerFromIndex(list.SelectedIndex);
            Grid grid = FindFirstElementInVisualTree<Grid>(listBoxItem);
            StackPanel panel = grid.Children[2] as StackPanel;

            if (App.AppSettings.ContextMenuOnTask)
            {
                // At most 7 commands are added (2 edit, 4 time, 1 completion), so capacity 8 never
                // grows.
                List<NotificationListCommand> listCommands = new List<NotificationListCommand>(8);
                // A task whose RecurrenceParent is a known task key is an occurrence of a series:
                // "edit one" opens the occurrence and "edit all" opens the parent.
                if (App.TaskCollection.ContainsKey(item.RecurrenceParent))
                {
                    listCommands.Add(new NotificationListCommand("edit one", false,
                        () =>
                        {
                            NavigateTo("/TaskPage.xaml?id=" + item.Id, true);
                        }));
                    listCommands.Add(new NotificationListCommand("edit all", false,
                        () =>
                        {
                            NavigateTo("/TaskPage.xaml?id=" + item.RecurrenceParent, true);
                        }));
                }
                else
                {
                    listCommands.Add(new NotificationListCommand("edit", false,
                        () =>
                        {
                            NavigateTo("/TaskPage.xaml?id=" + item.Id, true);
                        }));
                }
                listCommands.Add(new NotificationListCommand("  + 0.5hr", false, 
                    () => 
                    {
                        TasksListBox_TimeSpentUpdated(item, 0.5f, panel); 
                    }));
                listCommands.Add(new NotificationListCommand("  + 1hr", false, 
                    () => 
                    {
                        TasksListBox_TimeSpentUpdated(item, 1.0f, panel); 
                    }));
                listCommands.Add(new NotificationListCommand("  + 1.5hrs", false, 
                    () => 
                    {
                        TasksListBox_TimeSpentUpdated(item, 1.5f, panel); 
                    }));
                listCommands.Add(new NotificationListCommand("  + 2hrs", false, 
                    () => 
                    {
                        TasksListBox_TimeSpentUpdated(item, 2.0f, panel); 
                    }));
                // The completion command shows the opposite of the task's current Completed state.
                if (showMarkComplete)
                {
                    if (item.Completed)
                    {
                        listCommands.Add(new NotificationListCommand("  mark as not complete", false,
                            () =>
                            {
                                TasksListBox_IsCompletedUpdated(item.Id, false);
                            }));
                    }
                    else
                    {
                        listCommands.Add(new NotificationListCommand("  mark complete", false,
                            () =>
                            {
                                TasksListBox_IsCompletedUpdated(item.Id, true);
                            }));
                    }
                }
                // Called right before showing the list; IgnoreBackKey belongs to the base page.
                IgnoreBackKey();
                NotificationList.Show(listCommands.ToArray());
            }
            else
            {
                // Without the context menu setting, only recurring tasks prompt; all others open
                // the task page directly.
                if (App.TaskCollection.ContainsKey(item.RecurrenceParent))
                {
                    NotificationBox.Show("Recurring task", "Edit this one occurrence or all tasks in the series?",
                        new NotificationBoxCommand("one",
                            () =>
                            {
                                NavigateTo("/TaskPage.xaml?id=" + item.Id, true);
                            }),
                        new NotificationBoxCommand("all",
                            () =>
                            {
                                NavigateTo("/TaskPage.xaml?id=" + item.RecurrenceParent, true);
                            }));
                }
                else
                {
                    NavigateTo("/TaskPage.xaml?id=" + item.Id, true);
                }
            }
        }

        /// <summary>
        /// Converts the item to an old/new pair with the chosen increment, so the view model
        /// receives only the increment, then animates the captured panel.
        /// </summary>
        private void TasksListBox_TimeSpentUpdated(MainTaskViewModel item, float increment, StackPanel panel)
        {
            TasksListBox_TimeSpentUpdated(new Guid(item.Id), (float)item.TimeSpentToday, ((float)item.TimeSpentToday) + increment);
            TasksControl.AnimateTaskTimeSpent(panel);
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested and then searched into before its
        /// next sibling. Returns null for a leaf or when no descendant matches.
        /// </summary>
        private T FindFirstElementInVisualTree<T>(DependencyObject parentElement) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(parentElement);
            if (count == 0)
                return null;

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parentElement, i);

                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    var result = FindFirstElementInVisualTree<T>(child);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        private void TasksListBox_CreateNewTask(string folderId)
        {
            NavigateTo("/TaskPage.xaml?fid=" + folderId, true);
        }

        /// <summary>
        /// Only the difference newTimeSpent − oldTimeSpent is sent, so callers can pass any base
        /// value as long as the gap is the amount to add.
        /// </summary>
        private void TasksListBox_TimeSpentUpdated(Guid id, float oldTimeSpent, float newTimeSpent)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.UpdateTaskTimeSpentAsync(id, newTimeSpent - oldTimeSpent);
        }

        private void TasksListBox_IsCompletedUpdated(string id, bool isCompleted)
        {
            // Null or empty ids are ignored; any other id must parse as a Guid or the constructor
            // throws.
            if (string.IsNullOrEmpty(id) == false)
            {
                MainViewModel mainViewModel = DataContext as MainViewModel;
                mainViewModel.UpdateTaskIsCompletedAsync(new Guid(id), isCompleted, null);
            }
        }

        private void FoldersControl_NewFolderCreated(string fid)
        {
            NavigateTo("/FolderPage.xaml?fid=" + fid, true);
        }

        private void FoldersControl_FolderSelected(string id)
        {
            NavigateTo("/FolderPage.xaml?id=" + id, true);
        }

        private void GoalsControl_NewGoalCreated(string fid)
        {
            // New goals are created in the given folder under the root goal as their parent.
            NavigateTo("/GoalPage.xaml?fid=" + fid + "&pid=" + LanvoNia.Goal.RootGoalId, true);
        }

        private void GoalsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            MainGoalViewModel item = list.SelectedItem as MainGoalViewModel;
            NavigateTo("/GoalPage.xaml?id=" + item.Id, true);
        }

        /// <summary>
        /// Swaps in the bar for the pivot item that loaded. Tasks keeps an open search box focused,
        /// while every other item closes it and clears its keyword filter with its bar visible.
        /// </summary>
        private void Pivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            if (e.Item == TasksPivotItem)
            {
                ApplicationBar = TasksApplicationBar;
                ApplicationBar.IsVisible = true;

                FocusSearchBox();
            }
            else if (e.Item == FoldersPivotItem)
            {
                ApplicationBar = FolderApplicationBar;
                HideSearchBox(true);
            }
            else if (e.Item == GoalsPivotItem)
            {
                ApplicationBar = GoalApplicationBar;
                HideSearchBox(true);
            }
            else if (e.Item == TodayPivotItem)
            {
                ApplicationBar = TodayApplicationBar;
                HideSearchBox(true);
            }
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _balancemeterStoryboardManager.Select(sender as FrameworkElement);
        }

        /// <summary>
        /// Releasing the canvas ends the press animation and opens the balancemeter settings page.
        /// </summary>
        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _balancemeterStoryboardManager.Unselect();
            NavigateTo("/BalancemeterSettingsPage.xaml", true);
        }

        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            _balancemeterStoryboardManager.Unselect();
        }

        private void TodayTasksTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _todayTasksStoryboardManager.Select(sender as FrameworkElement);
        }

        private void TodayTasksTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _todayTasksStoryboardManager.Unselect();
            TodayTasks_EditTodayTasks();
        }

        private void TodayTasksTextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            _todayTasksStoryboardManager.Unselect();
        }

        private void Settings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _balancemeterStoryboardManager.Select(sender as FrameworkElement);
        }

        /// <summary>
        /// Releasing the settings element only ends the press animation; no navigation happens
        /// here.
        /// </summary>
        private void Settings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _balancemeterStoryboardManager.Unselect();
        }

        private void Settings_MouseLeave(object sender, MouseEventArgs e)
        {
            _balancemeterStoryboardManager.Unselect();
        }

        private void ApplicationBar_Important(object sender, EventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.ToggleImportantTasks();
        }

        private void ApplicationBar_RecentTasks(object sender, EventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.ToggleRecentTasks();
        }

        private void ApplicationBar_Overdue(object sender, EventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.ToggleOverdueTasks();
        }

        private void ApplicationBar_Future(object sender, EventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.ToggleFutureTasks();
        }

        /// <summary>
        /// Toggles the search box: showing it hides the bar, and hiding it clears the text and
        /// keyword filter.
        /// </summary>
        private void ApplicationBar_Search(object sender, EventArgs e)
        {
            if (SearchTextBox.Visibility == Visibility.Collapsed)
            {
                ShowSearchBox();
            }
            else
            {
                HideSearchBox(true);
            }
        }

        /// <summary>
        /// Each choice toggles one view-model task filter; the lambdas reuse the original sender
        /// and args.
        /// </summary>
        private void ApplicationBar_FilterTasks(object sender, EventArgs e)
        {
            IgnoreBackKey();
            NotificationList.Show(
                new NotificationListCommand("tasks due in 7 days", false, new Action(() => { ApplicationBar_RecentTasks(sender, e); })),
                new NotificationListCommand("important tasks", false, new Action(() => { ApplicationBar_Important(sender, e); })),
                new NotificationListCommand("overdue tasks", false, new Action(() => { ApplicationBar_Overdue(sender, e); })),
                new NotificationListCommand("future tasks", false, new Action(() => { ApplicationBar_Future(sender, e); })));
        }

        private void ApplicationBar_FilterFolders(object sender, EventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.ToggleActiveFolders();
        }

        private void ApplicationBar_FilterGoals(object sender, EventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.ToggleActiveGoals();
        }

        /// <summary>
        /// Enter closes the box, which also clears the keyword filter; any other key refilters with
        /// the box's full current text.
        /// </summary>
        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e != null && e.Key == Key.Enter)
            {
                HideSearchBox(true);
            }
            else
            {
                MainViewModel mainViewModel = DataContext as MainViewModel;
                TextBox textBox = sender as TextBox;
                mainViewModel.FilterKeywords(textBox.Text);
            }
        }

        private void ShowSearchBox()
        {
            ApplicationBar.IsVisible = false;
            SearchTextBox.Visibility = Visibility.Visible;
            SearchTextBox.Focus();
        }

        /// <summary>
        /// The filter reset runs only when the box is visible, so calling this on pivots without
        /// search is cheap.
        /// </summary>
        private void HideSearchBox(bool applicationBarVisible)
        {
            ApplicationBar.IsVisible = applicationBarVisible;
            if (SearchTextBox.Visibility == Visibility.Visible)
            {
                MainViewModel mainViewModel = DataContext as MainViewModel;
                mainViewModel.FilterKeywords(null);
                SearchTextBox.Text = String.Empty;
                SearchTextBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns whether the box was showing, which FinishSyncDataImpl uses to skip the task
        /// filter.
        /// </summary>
        private bool FocusSearchBox()
        {
            if (SearchTextBox.Visibility == Visibility.Visible)
            {
                SearchTextBox.Focus();
                return true;
            }

            return false;
        }

        private void ApplicationBar_Sync(object sender, EventArgs e)
        {
            // Same as a shake: a forced sync that shows progress text.
            SyncData(true, true);
        }

        private void ApplicationBar_Buy(object sender, EventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        private void ApplicationBar_Balancemeter(object sender, EventArgs e)
        {
            // Reuses the canvas release handler with null args so menu and tap reach the same
            // page.
            Canvas_MouseLeftButtonUp(sender, null);
        }

        private void ApplicationBar_TodayTasks(object sender, EventArgs e)
        {
            TodayTasks_EditTodayTasks();
        }

        private void ApplicationBar_Settings(object sender, EventArgs e)
        {
            NavigateTo("/SettingsPage.xaml", true);
        }

        private void SetFilters(bool doFilters)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            mainViewModel.SetFilters(doFilters);
        }

        /// <summary>
        /// Folder and goal filters always apply; the recent-tasks filter applies only when asked.
        /// </summary>
        private void ApplyFilters(bool applyTaskFilter)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;

            if (applyTaskFilter)
            {
                mainViewModel.ApplyRecentTasks();
            }

            mainViewModel.ApplyActiveFolders();
            mainViewModel.ApplyActiveGoals();
        }

        private void ShowNetworkProgress(string text)
        {
            // Text is set only when it differs from the current text.
            if (ProgressIndicator.Text != text)
            {
                ProgressIndicator.Text = text;
            }

            ShowNetworkProgress();
        }

        /// <summary>
        /// Dims the tray, shows the indicator and disables the Today and Tasks bars for the
        /// duration of loading or sync.
        /// </summary>
        protected override void ShowNetworkProgress()
        {
            SystemTray.Opacity = 0.6;
            ShowProgressIndicator(true);
            ApplicationBarEnable(TodayApplicationBar, false);
            ApplicationBarEnable(TasksApplicationBar, false);
        }

        protected override void HideNetworkProgress()
        {
            ApplicationBarEnable(TasksApplicationBar, true);
            ApplicationBarEnable(TodayApplicationBar, true);
            SystemTray.Opacity = 0;
            ShowProgressIndicator(false);
            // Disposing here ends the one-shot timer whether hiding came from the timer or from a
            // direct call.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Hides progress once after a delay of max(150, task count × millisecPerItem) ms; a period
        /// of -1 means no repeat. Example: 4 tasks at 100 ms gives 400 ms, and 1 task gives 150.
        /// </summary>
        protected void HideNetworkProgressWithTimer(int millisecPerItem = 100)
        {
            _timer = new Timer(_ =>
            {
                // The timer callback runs off the UI thread, so hiding is queued through the
                // Dispatcher.
                Dispatcher.BeginInvoke(HideNetworkProgress);
            }, null, Math.Max(150, ((MainViewModel)DataContext).TaskItems.Count * millisecPerItem), -1);
        }
    }
}
