using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using TimeRecorderSite.Models;
using LanvoNia;

namespace MelneRiaApp
{
    public partial class TaskPage : BasePage
    {
        #region Fields

        protected Timer _timer;
        private StoryboardManager _storyboardManager = new StoryboardManager("AdvancedTextBlock_Select", "AdvancedTextBlock_Unselect", true);

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPage"/> class.
        /// </summary>
        public TaskPage()
        {
            InitializeComponent();
            InitializeProgressIndicator(false, "Saving...");

            this.DataContext = new TaskViewModel(this);
        }

        #endregion


        #region Overridden methods

        /// <summary>
        /// Handle the loaded event of the page.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void TaskPage_Loaded(object sender, RoutedEventArgs e)
        {
            // This plays the Open visual state, which rotates the page in from -90 degrees.
            if (CanGoToOpenState())
            {
                GoToOpenState(LayoutRoot);
            }
        }

        /// <summary>
        /// This is called when the page is loaded, and this is a opportunity for you to do further things.
        /// </summary>
        /// <param name="succeeded">A value indicates whether the page is loaded successfully or not.</param>
        protected override void OnPageLoaded(bool succeeded)
        {
            base.OnPageLoaded(succeeded);

            if (IsNewPageInstance)
            {
                TaskViewModel model = this.DataContext as TaskViewModel;

                IDictionary<string, string> queryString = this.NavigationContext.QueryString;
                // A task id means an existing task, which gets a delete button. Without an id the
                // task is new, and an optional fid chooses its folder.
                if (queryString.ContainsKey("id"))      // Opened from existing task.
                {
                    model.LoadData(new Guid(queryString["id"]));
                    // Application bar buttons are added in code, not XAML, so the set depends on
                    // whether the task is new or existing.
                    this.ApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.save.rest.png", "save", ApplicationBar_Save));
                    this.ApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.cancel.rest.png", "cancel", ApplicationBar_Cancel));
                    this.ApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.folder.rest.png", "folder", ApplicationBar_Move));
                    this.ApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.delete.rest.png", "delete", ApplicationBar_Delete));
                }
                else                                    // Opened from new task.
                {
                    this.ApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.save.rest.png", "save", ApplicationBar_Save));
                    this.ApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.cancel.rest.png", "cancel", ApplicationBar_Cancel));
                    this.ApplicationBar.Buttons.Add(CreateIconButton("/images/dark/appbar.folder.rest.png", "folder", ApplicationBar_Move));

                    // A new task starts with the save button set from the title box, before
                    // LoadData fills the model.
                    SaveButtonEnable(this.TitleTextBox);
                    var folderId = queryString.ContainsKey("fid") ? queryString["fid"] : null;
                    model.LoadData(folderId);
                }

                // Not allow to pin to start if it has been pined.
                if (!queryString.ContainsKey(TILE_KEY))
                {
                    // Pages opened from a start tile carry TILE_KEY, so they do not offer pinning
                    // again.
                    this.ApplicationBar.MenuItems.Add(CreateMenuItem("pin to Start", ApplicationBar_Pin));
                }

                // Checked or Unchecked for the completion.
                if (model.Completed)
                {
                    // The handlers are called directly with null event data so the Yes/No label
                    // matches the loaded value. This does not rely on the binding raising Checked
                    // or Unchecked.
                    IsCompletedToggleSwitch_Checked(this.IsCompletedToggleSwitch, null);
                }
                else
                {
                    IsCompletedToggleSwitch_Unchecked(this.IsCompletedToggleSwitch, null);
                }
                
                if (model.RecurrenceParent != Guid.Empty)
                {
                    // Tasks with a recurrence parent cannot edit recurrence, so the tab is
                    // removed. This shifts the indices of any later pivot items.
                    this.TaskPivot.Items.Remove(this.RecurrencePivotItem);
                }

                if (string.IsNullOrEmpty(model.ConflictInfo))
                {
                    // The conflict tab is shown only when there is conflict text.
                    this.TaskPivot.Items.Remove(this.ConflictPivotItem);
                }

                // Initialize the recurrence combo box item.
                this.RecurrenceListPicker.SelectedIndex = (int)model.Recurrence.Type;
                

                // Restore state, only if it's not new instance and it can restore it.
                if (CanRestorePageState())
                {
                    // State is restored after LoadData and after the optional pivot items are
                    // removed. Restored values must overwrite the freshly bound data, and the
                    // saved pivot index refers to the items that remain after removal.
                    StateUtil.RestoreState(base.State, this.TaskPivot, this.TaskPivot.SelectedIndex);
                    StateUtil.RestoreState(base.State, this.TitleTextBox, this.TitleTextBox.Text);
                    StateUtil.RestoreState(base.State, this.StartDatePicker, this.StartDatePicker.Value);
                    StateUtil.RestoreState(base.State, this.EndDatePicker, this.EndDatePicker.Value);
                    StateUtil.RestoreState(base.State, this.PriorityButton, this.PriorityButton.Content);
                    StateUtil.RestoreState(base.State, this.IsCompletedToggleSwitch, this.IsCompletedToggleSwitch.Content, this.IsCompletedToggleSwitch.IsChecked);
                    StateUtil.RestoreState(base.State, this.BudgetSlider, this.BudgetSlider.Value);
                    StateUtil.RestoreState(base.State, this.TimeSlider, this.TimeSlider.Value);
                    StateUtil.RestoreState(base.State, this.NotesTextBox, this.NotesTextBox.Text);
                    StateUtil.RestoreState(base.State, this.UrlTextBox, this.UrlTextBox.Text);
                    StateUtil.RestoreState(base.State, this.PhoneTextBox, this.PhoneTextBox.Text);
                    StateUtil.RestoreState(base.State, this.LocationTextBox, this.LocationTextBox.Text);
                    StateUtil.RestoreState(base.State, this.ReminderTimePicker, this.ReminderTimePicker.Value);
                    StateUtil.RestoreState(base.State, this.RecurrenceListPicker, this.RecurrenceListPicker.SelectedIndex);
                    StateUtil.RestoreState(base.State, this.DailyTextBox, this.DailyTextBox.Text);
                    StateUtil.RestoreState(base.State, this.WeeklyTextBox, this.WeeklyTextBox.Text);
                    StateUtil.RestoreState(base.State, this.SundayCheckBox, this.SundayCheckBox.IsChecked);
                    StateUtil.RestoreState(base.State, this.MondayCheckBox, this.MondayCheckBox.IsChecked);
                    StateUtil.RestoreState(base.State, this.TuesdayCheckBox, this.TuesdayCheckBox.IsChecked);
                    StateUtil.RestoreState(base.State, this.WednesdayCheckBox, this.WednesdayCheckBox.IsChecked);
                    StateUtil.RestoreState(base.State, this.ThursdayCheckBox, this.ThursdayCheckBox.IsChecked);
                    StateUtil.RestoreState(base.State, this.FridayCheckBox, this.FridayCheckBox.IsChecked);
                    StateUtil.RestoreState(base.State, this.SaturdayCheckBox, this.SaturdayCheckBox.IsChecked);
                    StateUtil.RestoreState(base.State, this.MonthlyTextBox, this.MonthlyTextBox.Text);
                    StateUtil.RestoreState(base.State, this.YearlyTextBox, this.YearlyTextBox.Text);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Navigation.Page.NavigatedTo" /> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            BasePage_Loaded();
        }

        /// <summary>
        /// Gets called when this page is no longer the active page in a frame.
        /// </summary>
        /// <param name="e">The event data for the <see cref="E:System.Windows.Navigation.Page.NavigatedFrom" /> event.</param>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (_timer != null)
            {
                // The periodic timer is stopped here so its callback does not keep firing once the
                // page is no longer active.
                _timer.Dispose();
                _timer = null;
            }

            // Serialize the state, before leaving.
            StateUtil.PreserveState(base.State, this.TaskPivot);
            StateUtil.PreserveState(base.State, this.TitleTextBox);
            StateUtil.PreserveState(base.State, this.StartDatePicker);
            StateUtil.PreserveState(base.State, this.EndDatePicker);
            StateUtil.PreserveState(base.State, this.PriorityButton);
            StateUtil.PreserveState(base.State, this.IsCompletedToggleSwitch);
            StateUtil.PreserveState(base.State, this.BudgetSlider);
            StateUtil.PreserveState(base.State, this.TimeSlider);
            StateUtil.PreserveState(base.State, this.NotesTextBox);
            StateUtil.PreserveState(base.State, this.UrlTextBox);
            StateUtil.PreserveState(base.State, this.PhoneTextBox);
            StateUtil.PreserveState(base.State, this.LocationTextBox);
            StateUtil.PreserveState(base.State, this.ReminderTimePicker);
            StateUtil.PreserveState(base.State, this.RecurrenceListPicker);
            StateUtil.PreserveState(base.State, this.DailyTextBox);
            StateUtil.PreserveState(base.State, this.WeeklyTextBox);
            StateUtil.PreserveState(base.State, this.SundayCheckBox);
            StateUtil.PreserveState(base.State, this.MondayCheckBox);
            StateUtil.PreserveState(base.State, this.TuesdayCheckBox);
            StateUtil.PreserveState(base.State, this.WednesdayCheckBox);
            StateUtil.PreserveState(base.State, this.ThursdayCheckBox);
            StateUtil.PreserveState(base.State, this.FridayCheckBox);
            StateUtil.PreserveState(base.State, this.SaturdayCheckBox);
            StateUtil.PreserveState(base.State, this.MonthlyTextBox);
            StateUtil.PreserveState(base.State, this.YearlyTextBox);

            // This marks the state just preserved as valid, so CanRestorePageState allows
            // restoring it on return.
            SetPreservePageState();
        }

        #endregion


        #region Event handlers; frequently are private.

        /// <summary>
        /// Gets called when the title text box text is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void TitleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SaveButtonEnable(sender as TextBox);
        }

        /// <summary>
        /// Gets called when the StartDatePicker value is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void StartDatePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            AdjustStartDatePicker(StartDatePicker, EndDatePicker);
            // Moving the start date can make the recurrence end date fall before it, so the end
            // date is rechecked.
            RecurrenceEndDatePicker_ValueChanged(sender, null);
        }

        /// <summary>
        /// Gets called when the EndDatePicker value is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void EndDatePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            var adjusted = AdjustEndDatePicker(StartDatePicker, EndDatePicker);
            if (adjusted)
            {
                // The recurrence end date is rechecked only when the due date adjustment actually
                // changed a picker.
                RecurrenceEndDatePicker_ValueChanged(sender, null);
            }
        }

        /// <summary>
        /// Gets called when the RecurrenceEndDatePicker value is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void RecurrenceEndDatePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            // The pickers may not exist yet when ValueChanged fires during InitializeComponent.
            if (RecurrenceEndDatePicker != null && StartDatePicker != null)
            {
                var recurrenceEndDate = RecurrenceEndDatePicker.Value;
                var startDate = StartDatePicker.Value;

                if (recurrenceEndDate != null && startDate != null &&
                    recurrenceEndDate < startDate)
                {
                    // A recurrence cannot end before the task starts, so the end date is clamped
                    // up to the start date.
                    RecurrenceEndDatePicker.Value = StartDatePicker.Value;
                }
            }
        }

        /// <summary>
        /// Gets called when the priority button is clicked.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void Priority_Click(object sender, RoutedEventArgs e)
        {
            TaskViewModel model = this.DataContext as TaskViewModel;
            OpenPage("/PriorityPickerPage.xaml?pri=" + model.Priority);
        }

        /// <summary>
        /// Gets called when the toggle switch is checked.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void IsCompletedToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            ((ToggleSwitch)sender).Content = "Yes";
        }

        /// <summary>
        /// Gets called when the toggle switch is unchecked.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void IsCompletedToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            ((ToggleSwitch)sender).Content = "No";
        }

        /// <summary>
        /// Gets called when the value of a slider is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void PrioritySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.OldValue != e.NewValue)
            {
                Slider slider = sender as Slider;
                slider.Value = (int)e.NewValue;
            }
        }

        /// <summary>
        /// Gets called when the mouse left button is down.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void TimeTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TaskViewModel model = this.DataContext as TaskViewModel;
            if (this.TimeSlider.Value > 0 && model.TimeSpentToday > 0)
            {
                // Tapping the label removes half an hour, but only while time has been logged
                // today. This keeps it in line with the non-negative rule in
                // TimeSlider_ValueChanged.
                this.TimeSlider.Value -= 0.5;
            }
        }

        private void TitleTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                StartDatePicker.Focus();
            }
        }

        /// <summary>
        /// Gets called when the mouse left button is down.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void BudgetTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.BudgetSlider.Value > 0)
            {
                // Together with the truncation in BudgetSlider_ValueChanged, each tap removes a
                // whole hour. For example, 3 becomes 2.5 and is then truncated to 2.
                this.BudgetSlider.Value -= 0.5;
            }
        }

        /// <summary>
        /// Gets called when the value of the slider is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void TimeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 看起來 Slider 的 value 在微調的時候，只有在數值改變時才會跑進來。
            if (e.OldValue != e.NewValue)
            {
                Slider slider = sender as Slider;
                var diff = e.NewValue - e.OldValue;
                TaskViewModel model = this.DataContext as TaskViewModel;
                // A change is kept only if today's time spent stays at or above zero. Otherwise
                // the slider goes back to its old value, so a drag cannot take back more time than
                // was logged today.
                var newTimeSpent = (model.TimeSpentToday + diff >= 0) ? e.NewValue : e.OldValue;
                // Snaps time spent down to a multiple of SmallChange. With SmallChange 0.5, a drag
                // to 3.7 gives (int)(3.7 / 0.5) = 7, so the value becomes 3.5. Setting Value
                // raises this handler again, but the snapped value snaps to itself, so the
                // recursion stops.
                slider.Value = ((int)(newTimeSpent / slider.SmallChange)) * slider.SmallChange;
            }
        }

        /// <summary>
        /// Gets called when the value of the slider is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void BudgetSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.OldValue != e.NewValue)
            {
                Slider slider = sender as Slider;
                // Budget is truncated to whole hours even though SmallChange is 0.5. A drag to 2.9
                // becomes 2, and setting Value re-enters this handler once with an integer that
                // then stays put.
                slider.Value = (int)e.NewValue;
            }
        }

        /// <summary>
        /// Gets called when the manipulation starts.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void Slider_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // This is to fix a issue that is the slider can't slide within a pivot.
            if (_timer == null)
            {
                // While a slider is dragged, the pivot stops hit testing so a horizontal drag does
                // not switch pivot items. This timer turns hit testing back on 500 ms later and
                // every 500 ms after that, until OnNavigatedFrom disposes it. Only one timer is
                // ever created per visit.
                _timer = new Timer(
                    (_) =>
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            // Timer callbacks run off the UI thread, so the pivot is only touched
                            // through the Dispatcher.
                            this.TaskPivot.IsHitTestVisible = true;
                        });
                    }
                    , null, 500, 500);
            }

            // This runs on every drag start, including when the timer already exists. The next
            // tick turns hit testing back on.
            this.TaskPivot.IsHitTestVisible = false;
        }

        /// <summary>
        /// Gets called when the selection in recurrence list picker is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void RecurrenceListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var model = this.DataContext as TaskViewModel;
            model.RecurrenceType = ((ListPicker)sender).SelectedIndex;
        }

        /// <summary>
        /// Handle the save event of application bar.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void ApplicationBar_Save(object sender, EventArgs e)
        {
            ShowNetworkProgress();

            TaskViewModel model = this.DataContext as TaskViewModel;
            model.Name = this.TitleTextBox.Text;
            model.StartDate = this.StartDatePicker.ValueString;
            model.EndDate = this.EndDatePicker.ValueString;
            model.TimeBudget = (int)this.BudgetSlider.Value;
            model.TimeSpent = this.TimeSlider.Value;
            model.Completed = this.IsCompletedToggleSwitch.IsChecked ?? false;
            model.Notes = this.NotesTextBox.Text;
            model.Url = this.UrlTextBox.Text;
            model.Phone = this.PhoneTextBox.Text;
            model.Location = this.LocationTextBox.Text;
            model.ReminderTime = this.ReminderTimePicker.ValueString;
            // Recurrence is built from the text boxes only for the selected type. The boxes for
            // other types are ignored on save.
            model.Recurrence = GetTaskRecurrence(model);
            model.RecurrenceEndDate = this.RecurrenceEndDatePicker.ValueString;
            // The handler is attached per save and detached in OnSaveData, so repeated saves do
            // not stack subscriptions.
            model.SaveDataCompleted += OnSaveData;
            model.SaveDataAsync();
        }

        private TaskRecurrence GetTaskRecurrence(TaskViewModel model)
        {
            var type = (RecurrenceType)model.RecurrenceType;

            switch (type)
            {
                case RecurrenceType.Daily:
                    // Text that does not parse falls back to the model's current value. For
                    // example, "abc" keeps RecurrenceDay.
                    return new TaskDailyRecurrence(ToInt(this.DailyTextBox.Text, model.RecurrenceDay));

                case RecurrenceType.Weekly:
                    return new TaskWeeklyRecurrence(ToInt(this.WeeklyTextBox.Text, model.RecurrenceWeek), GetRecurrenceDayOfWeek());

                case RecurrenceType.Monthly:
                    return new TaskMonthlyRecurrence(
                        ToInt(this.MonthlyTextBox.Text, model.RecurrenceMonth),
                        this.StartDatePicker.Value != null ? this.StartDatePicker.Value.Value.Day : 1);

                case RecurrenceType.Yearly:
                    return new TaskYearlyRecurrence(ToInt(this.YearlyTextBox.Text, model.RecurrenceYear), this.StartDatePicker.Value ?? new DateTime(2012, 1, 1));

                default:
                    return new TaskRecurrence();
            }
        }
 
        private int ToInt(string text, int defaultValue)
        {
            int result;
            if (!int.TryParse(text, out result))
                return defaultValue;

            return result;
        }

        private RecurrenceDayOfWeek ToRecurrenceDayOfWeek(bool? isChecked, RecurrenceDayOfWeek day)
        {
            // An unchecked box yields the empty flag, so OR-ing all seven gives exactly the
            // checked days.
            return (isChecked ?? false) ? day : (RecurrenceDayOfWeek)0;
        }

        private RecurrenceDayOfWeek GetRecurrenceDayOfWeek()
        {
            RecurrenceDayOfWeek recurrenceDayOfWeek = 
                ToRecurrenceDayOfWeek(SundayCheckBox.IsChecked, RecurrenceDayOfWeek.Sunday) |
                ToRecurrenceDayOfWeek(MondayCheckBox.IsChecked, RecurrenceDayOfWeek.Monday) |
                ToRecurrenceDayOfWeek(TuesdayCheckBox.IsChecked, RecurrenceDayOfWeek.Tuesday) |
                ToRecurrenceDayOfWeek(WednesdayCheckBox.IsChecked, RecurrenceDayOfWeek.Wednesday) |
                ToRecurrenceDayOfWeek(ThursdayCheckBox.IsChecked, RecurrenceDayOfWeek.Thursday) |
                ToRecurrenceDayOfWeek(FridayCheckBox.IsChecked, RecurrenceDayOfWeek.Friday) |
                ToRecurrenceDayOfWeek(SaturdayCheckBox.IsChecked, RecurrenceDayOfWeek.Saturday);

            // If no day is checked, the weekly recurrence defaults to Monday, so it always has at
            // least one day.
            return recurrenceDayOfWeek == (RecurrenceDayOfWeek)0 ? RecurrenceDayOfWeek.Monday : recurrenceDayOfWeek;
        }

        /// <summary>
        /// Handle the cancel event of application bar.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void ApplicationBar_Cancel(object sender, EventArgs e)
        {
            if (this.NavigationContext.QueryString.ContainsKey(TILE_KEY))
            {
                // A page opened from a tile has no page to go back to, so cancelling leaves the
                // app. A null argument marks a call made after a successful save.
                ExitApp(e == null);
            }
            else
            {
                GoBack();
            }
        }

        /// <summary>
        /// Handles the event of ApplicationBar_Move.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void ApplicationBar_Move(object sender, EventArgs e)
        {
            TaskViewModel model = this.DataContext as TaskViewModel;
            OpenPage("/FolderPickerPage.xaml?selectId=" + model.FolderId.ToString());
        }

        /// <summary>
        /// Handle the delete event of application bar.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void ApplicationBar_Delete(object sender, EventArgs e)
        {
            ShowNetworkProgress();

            TaskViewModel model = this.DataContext as TaskViewModel;
            // Delete reports through the same completion event as save, so OnSaveData handles
            // both.
            model.SaveDataCompleted += OnSaveData;
            model.DeleteDataAsync();
        }

        /// <summary>
        /// Handles the event of ApplicationBar_Pin.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void ApplicationBar_Pin(object sender, EventArgs e)
        {
            TaskViewModel model = this.DataContext as TaskViewModel;
            StandardTileData tileData = new StandardTileData();

            IDictionary<string, string> queryString = this.NavigationContext.QueryString;
            if (queryString.ContainsKey("id"))
            {
                // An existing task's tile shows its name and folder. A new-task tile is titled by
                // folder instead, for example "New task (work)".
                tileData.BackContent = model.Name;
                tileData.BackTitle = model.FolderName;
                tileData.BackgroundImage = new Uri("/images/Background_.png", UriKind.Relative);
                tileData.Title = model.Name;
            }
            else
            {
                tileData.BackgroundImage = new Uri("/images/Background_new.png", UriKind.Relative);
                tileData.Title = string.Format("New task ({0})", model.FolderName.ToLower());
            }

            // The tile links back to this page; CreatePageUri is expected to add TILE_KEY, which
            // is how the page later recognises it was opened from a tile.
            ShellTile.Create(CreatePageUri("/TaskPage.xaml"), tileData);
        }

        #endregion


        #region Overridden methods

        /// <summary>
        /// Gets called when the page will be closed, you can retrieve the result from that page.
        /// </summary>
        /// <param name="page">The closed page or null.</param>
        protected override void OnClosePage(object page)
        {
            IFolderPickerPage folderPickerPage = page as IFolderPickerPage;
            if (folderPickerPage != null && folderPickerPage.FolderId != null)
            {
                TaskViewModel model = this.DataContext as TaskViewModel;
                model.FolderId = folderPickerPage.FolderId.Value;
                // The picked folder id must exist in App.FolderCollection, because its name is
                // read straight from there.
                model.FolderName = App.FolderCollection[(Guid)folderPickerPage.FolderId].Name;
            }

            IPriorityPickerPage priorityPickerPage = page as IPriorityPickerPage;
            if (priorityPickerPage != null && priorityPickerPage.Priority != null)
            {
                TaskViewModel model = this.DataContext as TaskViewModel;
                // A null result means the picker was closed without a choice, so the current value
                // is kept.
                model.Priority = (int)priorityPickerPage.Priority;
            }
        }

        /// <summary>
        /// Called when on save data is completed.
        /// </summary>
        /// <param name="succeeded">if set to <c>true</c> [succeeded].</param>
        /// <param name="state">State of the data object.</param>
        private void OnSaveData(bool succeeded, object state)
        {
            TaskViewModel model = this.DataContext as TaskViewModel;
            model.SaveDataCompleted -= OnSaveData;

            Task task = state as Task;
            if (task != null)
            {
                // A reminder is scheduled only when the completion state carries a Task.
                App.SetReminder(task);
            }

            HideNetworkProgress();
            if (succeeded)
                ApplicationBar_Cancel(this, null);

            else
            {
                // Only failed recurring saves show a message. Other failures just re-enable the
                // bar and leave the edits on the page.
                if (model.RecurrenceType > 0)
                {
                    MessageBox.Show("Please make sure to have Internet connection and try again.", 
                        "Couldn't save recurring task", MessageBoxButton.OK);
                }
            }
        }

        #endregion


        #region Overridden methods

        /// <summary>
        /// Shows network progress.
        /// </summary>
        protected override void ShowNetworkProgress()
        {
            ApplicationBarEnable(false);
            ShowProgressIndicator(true);
        }

        /// <summary>
        /// Hides network progress.
        /// </summary>
        protected override void HideNetworkProgress()
        {
            ShowProgressIndicator(false);
            ApplicationBarEnable(true);
        }

        #endregion


        #region Helper methods
        
        private bool IsValid(TextBlock textBlock)
        {
            switch ((string)textBlock.Tag)
            {
                case "url":
                    Uri uri;
                    return Uri.TryCreate(UrlTextBox.Text, UriKind.Absolute, out uri) ||
                        Uri.TryCreate("http://" + UrlTextBox.Text, UriKind.Absolute, out uri);

                case "phone":
                    return (!string.IsNullOrEmpty(PhoneTextBox.Text));

                case "location":
                    return (!string.IsNullOrEmpty(LocationTextBox.Text));

                case "reminder":
                    return (!string.IsNullOrEmpty(ReminderTimePicker.ValueString));
            }

            return false;
        }

        private void AdvancedTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            // Labels whose field is empty or invalid give no visual feedback and do nothing when
            // tapped.
            if (IsValid(textBlock))
            {
                _storyboardManager.Select(textBlock);
            }
        }

        private void AdvancedTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            if (IsValid(textBlock))
            {
                _storyboardManager.Unselect();

                switch ((string)textBlock.Tag)
                {
                    case "url":
                        WebBrowserTask browserTask = new WebBrowserTask();
                        Uri uri;
                        if (!Uri.TryCreate(UrlTextBox.Text, UriKind.Absolute, out uri))
                        {
                            // This mirrors the fallback in IsValid, so the text has already passed
                            // one of the two TryCreate checks.
                            uri = new Uri("http://" + UrlTextBox.Text);
                        }
                        browserTask.Uri = uri;
                        browserTask.Show();
                        break;

                    case "phone":
                        PhoneCallTask phoneCallTask = new PhoneCallTask() 
                        {
                            PhoneNumber = PhoneTextBox.Text
                        };
                        phoneCallTask.Show();
                        break;

                    case "location":
                        BingMapsTask bingMapsTask = new BingMapsTask()
                        {
                            SearchTerm = LocationTextBox.Text
                        };
                        bingMapsTask.Show();
                        break;

                    case "reminder":
                        // Tapping the reminder label clears the reminder instead of opening
                        // anything.
                        this.ReminderTimePicker.Value = null;
                        break;
                }
            }
        }

        #endregion
    }
}
