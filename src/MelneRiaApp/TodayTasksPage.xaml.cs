/*
 * Lets the user pick and order up to six most important tasks for today or tomorrow. The page
 * creates a TodayTasksViewModel as its DataContext and forwards list events, search keystrokes and
 * application bar commands to it; the today/tomorrow switch reloads the model for the chosen day.
 * On leaving, OnNavigatedFrom saves the following in page State: the pivot and scroll positions,
 * the model's current today-task ids, the selected task and the day. OnNavigatedTo reads them back
 * and OnPageLoaded applies them. A task's position is chosen on a list picker page, whose choice
 * comes back in OnClosePage. Saving is asynchronous and returns to the previous page only on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using LanvoNia;
using System.Windows.Input;
using System.Threading;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using Tomers.Phone.Controls;

namespace MelneRiaApp
{
    public partial class TodayTasksPage : BasePage
    {
        /// <summary>
        /// These are the keys for the page's navigation state: OnNavigatedFrom writes all three and
        /// OnNavigatedTo reads them back.
        /// </summary>
        private const string SELECTED_ID = "TodayTasksPage.SelectedId";
        private const string IS_TODAY = "TodayTasksPage.IsToday";
        private const string TODAY_TASKS = "TodayTasksPage.TodayTasks";

        // Constructor
        public TodayTasksPage()
        {
            InitializeComponent();
            
            InitializeProgressIndicator(true, LOADING);
            
            DataContext = new TodayTasksViewModel(this);
            TasksControl.ItemSelected += new TasksControl.ItemSelectedHandler(TasksControl_SelectionChanged);
            TasksControl.TodayOrderSelected += new TasksControl.TodayOrderSelectedHandler(TasksControl_TodayOrderSelected);
            TasksControl.CreateNewTask += new TasksControl.CreateNewTaskHandler(TasksControl_CreateNewTask);

            if (App.IsTrial) AddAdControl(LayoutRoot, GetTodayAdUnit(), false);
        }

        /// <summary>
        /// Plays the opening transition when allowed; otherwise the page goes straight to the TO
        /// visual state.
        /// </summary>
        private void TodayTasksPage_Loaded(object sender, RoutedEventArgs e)
        {
            BasePage_Loaded();
            if (CanGoToOpenState())
            {
                GoToOpenState(LayoutRoot);
            }
            else
            {
                VisualStateManager.GoToState(this, TO, true);
            }
        }

        /// <summary>
        /// The full load runs on a new page instance, or when coming back after
        /// TasksControl_CreateNewTask navigated away to create a task.
        /// </summary>
        protected override void OnPageLoaded(bool succeeded)
        {
            if (IsNewPageInstance || _createNewTask)
            {
                ShowNetworkProgress();
                SetAutoWidth(TasksControl, true, 6);

                if (_createNewTask)
                {
                    // The flag is cleared and the model's data invalidated so the reload includes
                    // the newly created task.
                    _createNewTask = false;
                    ((TodayTasksViewModel)DataContext).InvalidateData();
                }

                // _isToday may have been restored in OnNavigatedTo, and calling the matching
                // handler sets the header, prompt and menu switch, then loads that day.
                if (_isToday)
                {
                    ApplicationBar_Today(null, null);
                }
                else
                {
                    ApplicationBar_Tomorrow(null, null);
                }

                if (CanRestorePageState())
                {
                    StateUtil.RestoreState(State, TodayTasksScrollViewer);

                    // The restored today-task list is applied after the day has loaded, then
                    // cleared so it is used only once.
                    if (_todayTasks != null)
                    {
                        ((TodayTasksViewModel)DataContext).CurrentTodayTasks = _todayTasks;
                        _todayTasks = null;
                    }
                }

                // chances are when the animation end event is fired, all items will have been bound to the screen control.
                // so we just hide the network progress indicator.
                _timer = new Timer(delegate(object state) { Dispatcher.BeginInvoke(() => HideNetworkProgress()); }, null, ((TodayTasksViewModel)DataContext).TaskItems.Count * 50, Timeout.Infinite);
            }

            // The about content is loaded into the browser once per page instance.
            if (IsNewPageInstance)
            {
                WebBrowser.Source = GetUri("/Home/AboutTodayTasksPage");
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Always call the base
            base.OnNavigatedFrom(e);
            
            StateUtil.PreserveState(State, TodayTasksPivot);
            StateUtil.PreserveState(State, TodayTasksScrollViewer);

            State[TODAY_TASKS] = ((TodayTasksViewModel)DataContext).CurrentTodayTasks;
            State[SELECTED_ID] = _selectedId;
            State[IS_TODAY] = _isToday;

            SetPreservePageState();

            if (App.IsTrial) AdControl.Refresh();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Always call the base
            base.OnNavigatedTo(e);

            // The casts assume all three keys exist, which holds because OnNavigatedFrom writes
            // them together. The today-task ids are held in a field until OnPageLoaded.
            if (CanRestorePageState())
            {
                StateUtil.RestoreState(State, TodayTasksPivot, 0);
                _todayTasks = State[TODAY_TASKS] as List<Guid>;
                _selectedId = (Guid)State[SELECTED_ID];
                _isToday = (bool)State[IS_TODAY];
            }
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            // Copies the width computed by the AutoWidth resource onto the tasks list so the list
            // follows the new orientation.
            BindingHelper helper = Resources["AutoWidth"] as BindingHelper;
            TasksControl.TasksListWidth = (double)helper.Value;
        }

        private void TodayTasksPivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            // On the about item the search box closes and the application bar stays hidden; any
            // other item shows the bar and refocuses the search box if it is open.
            if (e.Item == AboutPivotItem)
            {
                HideSearchBox(false);
                return;
            }

            ApplicationBar.IsVisible = true;
            FocusSearchBox();
        }

        private void TasksControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            MainTaskViewModel task = listBox.SelectedItem as MainTaskViewModel;
            ((TodayTasksViewModel)DataContext).UpdateTodayOrder(task.Id);
        }

        private void TasksControl_TodayOrderSelected(Guid id)
        {
            // The id is kept until the list picker closes, since OnClosePage receives only the
            // picker.
            _selectedId = id;

            OpenPage("/ListPickerPage.xaml");
        }

        private void TasksControl_CreateNewTask(string folderId)
        {
            // The flag makes OnPageLoaded invalidate and reload the data when the user comes back
            // from the task page.
            _createNewTask = true;
            NavigateTo("/TaskPage.xaml?fid=" + folderId, true);
        }

        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter closes the search box; every other key reapplies the keyword filter with the
            // full current text.
            if (e.Key == Key.Enter)
            {
                HideSearchBox(true);
                return;
            }
            TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
            TextBox textBox = sender as TextBox;
            viewModel.FilterKeywords(textBox.Text);
        }

        private void SearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            HideSearchBox(true);
        }

        private void ApplicationBar_Save(object sender, EventArgs e)
        {
            TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
            viewModel.SaveDataCompleted += new BaseViewModel.SaveDataCompletedHandler(OnSaveData);
            viewModel.SaveDataAsync();
        }

        private void ApplicationBar_Cancel(object sender, EventArgs e)
        {
            GoBack();
        }

        private void ApplicationBar_NewTask(object sender, EventArgs e)
        {
            // New tasks created from the bar go into the work folder.
            Guid folderId = Folder.WorkFolderId;
            this.TasksControl_CreateNewTask(folderId.ToString());
        }

        private void ApplicationBar_Important(object sender, EventArgs e)
        {
            TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
            viewModel.ToggleImportantTasks();
        }

        private void ApplicationBar_Overdue(object sender, EventArgs e)
        {
            TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
            viewModel.ToggleOverdueTasks();
        }

        private void ApplicationBar_Future(object sender, EventArgs e)
        {
            TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
            viewModel.ToggleFutureTasks();
        }

        private void ApplicationBar_FilterTasks(object sender, EventArgs e)
        {
            IgnoreBackKey();
            // Each of the four pop-up choices runs the same handler as the matching bar command.
            var commands = new NotificationListCommand[]
            {
                new NotificationListCommand("tasks due in 7 days", false, () => ApplicationBar_Filter(sender, e)),
                new NotificationListCommand("important tasks", false, () => ApplicationBar_Important(sender, e)),
                new NotificationListCommand("overdue tasks", false, () => ApplicationBar_Overdue(sender, e)),
                new NotificationListCommand("future tasks", false, () => ApplicationBar_Future(sender, e))
            };
            Tomers.Phone.Controls.NotificationList.Show(commands);
        }

        private void ApplicationBar_Filter(object sender, EventArgs e)
        {
            TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
            viewModel.ToggleFilterTasks();
        }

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
        /// Sets the flag, the pivot header and prompt, makes the menu switch lead to tomorrow, and
        /// reloads the model for today using the login filter setting.
        /// </summary>
        private void ApplicationBar_Today(object sender, EventArgs e)
        {
            _isToday = true;

            SelectTasksPivotItem.Header = "today";

            TodayTasksTextBlock.Text = "Select the six most important tasks for today, in the order of importance:";

            AddApplicationBarMenuItem("/images/dark/appbar.next.rest.png", "tomorrow", ApplicationBar_Tomorrow);

            ((TodayTasksViewModel)DataContext).LoadData(true, App.AppSettings.FilterItemsOnLogin);
        }

        /// <summary>
        /// Mirrors ApplicationBar_Today for tomorrow, with the menu switch leading back to today.
        /// </summary>
        private void ApplicationBar_Tomorrow(object sender, EventArgs e)
        {
            _isToday = false;

            SelectTasksPivotItem.Header = "tomorrow";

            TodayTasksTextBlock.Text = "Select the six most important tasks for tomorrow, in the order of importance:";

            AddApplicationBarMenuItem("/images/dark/appbar.back.rest.png", "today", ApplicationBar_Today);

            ((TodayTasksViewModel)DataContext).LoadData(false, App.AppSettings.FilterItemsOnLogin);
        }

        /// <summary>
        /// Removes every menu item except the first, then appends the new one, so afterwards the
        /// menu ends with exactly one day switch. With three items, indexes 2 and 1 are removed,
        /// leaving index 0 plus the new item.
        /// </summary>
        private void AddApplicationBarMenuItem(string iconUri, string text, EventHandler onClick)
        {
            ApplicationBarMenuItem item = this.CreateMenuItem(text, onClick);
            int count = this.ApplicationBar.MenuItems.Count;
            for (int i = count - 1; i > 0; i--)
                this.ApplicationBar.MenuItems.RemoveAt(i);
            this.ApplicationBar.MenuItems.Add(item);
        }

        private void FocusSearchBox()
        {
            if (SearchTextBox.Visibility == Visibility.Visible)
            {
                SearchTextBox.Focus();
            }
        }

        private void ShowSearchBox()
        {
            ApplicationBar.IsVisible = false;
            SearchTextBox.Visibility = Visibility.Visible;
            SearchTextBox.Focus();
        }

        /// <summary>
        /// The bar visibility is always set, but the filter is cleared with null and the text
        /// emptied only when the box was open.
        /// </summary>
        private void HideSearchBox(bool applicationBarVisible)
        {
            ApplicationBar.IsVisible = applicationBarVisible;
            if (SearchTextBox.Visibility == Visibility.Visible)
            {
                TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
                viewModel.FilterKeywords(null);
                SearchTextBox.Text = string.Empty;
                SearchTextBox.Visibility = Visibility.Collapsed;
            }
        }

        private void OnSaveData(bool succeeded, object state)
        {
            TodayTasksViewModel viewModel = (TodayTasksViewModel)DataContext;
            // The handler unsubscribes itself on every completion, so each save subscribes once.
            // After a failed save the user stays on the page.
            viewModel.SaveDataCompleted -= new BaseViewModel.SaveDataCompletedHandler(OnSaveData);
            
            if (succeeded)
            {
                UpdateTile(viewModel);
                this.GoBack();
            }
        }

        private void UpdateTile(TodayTasksViewModel model)
        {
            // Saving a list for a day other than App.Date sends no tile update; the settings
            // switch can also turn tile updates off.
            if (model.Date != App.Date || !App.AppSettings.EnableTileUpdate)
                return;

            AppTileNotificationRequest request = new AppTileNotificationRequest();
            request.SendNotificationAsync();
        }

        protected override void OnOpenPage(object page)
        {
            IListPickerPage listPicker = page as IListPickerPage;
            // The picker choices are positions 1 to 6, plus None.
            listPicker.Items = new string[] { "1", "2", "3", "4", "5", "6", "None" };
        }

        protected override void OnClosePage(object page)
        {
            IListPickerPage listPicker = page as IListPickerPage;

            if (listPicker != null && listPicker.SelectedItem != null)
            {
                // int.TryParse sets todayOrder to 0 when parsing fails, so None gives 0 and "3"
                // gives 3. Nothing is sent when the picker closed without a selection.
                int todayOrder = -1;
                int.TryParse(listPicker.SelectedItem, out todayOrder);
                ((TodayTasksViewModel)DataContext).UpdateTodayOrder(_selectedId, todayOrder);
            }
        }

        protected override void ShowNetworkProgress()
        {
            // The application bar stays disabled until HideNetworkProgress runs.
            ShowProgressIndicator(true);
            ApplicationBarEnable(false);
        }

        protected override void HideNetworkProgress()
        {
            // OnPageLoaded sets a one-shot timer that calls this method after 50 ms per task item,
            // so 20 items give 1000 ms. Disposing it here stops a pending call when progress is
            // hidden earlier.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            ApplicationBarEnable(true);
            ShowProgressIndicator(false);
        }

        /// <summary>
        /// Defaults to today and is restored from State when the user returns to the page.
        /// </summary>
        private bool _isToday = true;
        /// <summary>
        /// Holds the restored today-task ids between OnNavigatedTo and OnPageLoaded.
        /// </summary>
        private List<Guid> _todayTasks;
        private Guid _selectedId;
        private bool _createNewTask;
        private Timer _timer;
    }
}
