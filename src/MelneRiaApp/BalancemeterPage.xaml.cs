/*
 * Shows the balance meter for one category through a BalanceViewModel that the page creates and
 * refreshes whenever a category is picked. After the base page's login check reports back,
 * OnPageLoaded loads the data. For a page object that has never been left, it also applies the
 * query string, restores saved control state and points the embedded browser at the about page.
 * Each category change moves four sliders back to their Tag values. Leaving the page saves the
 * pivot, scroll position, selection and two slider values into page State.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
namespace MelneRiaApp
{
    public partial class BalancemeterPage : BasePage
    {
        public BalancemeterPage()
        {
            InitializeComponent();

            DataContext = new BalanceViewModel(this);
            BalancemeterControl.BalanceSelected += BalancemeterControl_BalanceSelected;

            if (App.IsTrial)
            {
                AddAdControl(LayoutRoot, GetBalancemeterAdUnit(), true);
                // Next(30) yields 0 to 29 and only 0 passes, so about one trial launch in thirty
                // shows the application bar minimized.
                if (new Random((int)DateTime.Now.Ticks).Next(30) < 1)
                {
                    ApplicationBar.Mode = ApplicationBarMode.Minimized;
                }
            }
        }

        private void BalancemeterPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Replays the current selection so the view model and sliders match it before the Open
            // or To visual state runs.
            BalancemeterControl_BalanceSelected(BalancemeterControl.SelectedItem);
            if (CanGoToOpenState())
            {
                GoToOpenState(LayoutRoot);
            }
            else
            {
                VisualStateManager.GoToState(this, TO, true);
            }
        }

        protected override void OnPageLoaded(bool succeeded)
        {
            base.OnPageLoaded(succeeded);

            var viewModel = DataContext as BalanceViewModel;
            viewModel.LoadData();

            if (IsNewPageInstance)
            {
                IDictionary<string, string> qs = NavigationContext.QueryString;

                // Without an id parameter the work folder is shown.
                var id = qs.ContainsKey("id") ? new Guid(qs["id"]) : LanvoNia.Folder.WorkFolderId;
                BalancemeterControl.SelectedItem = id;

                if (qs.ContainsKey("about") && qs["about"] == "1")
                {
                    Help1TextBlock_MouseLeftButtonUp(null, null);
                }

                // Restoring runs after the query values are applied, so any saved state takes the
                // place of what the query set.
                if (CanRestorePageState())
                {
                    StateUtil.RestoreState(State, BalancemeterPivot, BalancemeterPivot.SelectedIndex);
                    StateUtil.RestoreState(State, BalancemeterScrollViewer);
                    StateUtil.RestoreState(State, BalancemeterControl, BalancemeterControl.SelectedItem);
                    StateUtil.RestoreState(State, TimeSpentSlider, TimeSpentSlider.Value);
                    StateUtil.RestoreState(State, TasksCompletedSlider, TasksCompletedSlider.Value);
                }

                WebBrowser.Source = GetUri("/Home/AboutBalancemeterPage");
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            StateUtil.PreserveState(State, BalancemeterPivot);
            StateUtil.PreserveState(State, BalancemeterScrollViewer);
            StateUtil.PreserveState(State, BalancemeterControl);
            StateUtil.PreserveState(State, TimeSpentSlider);
            StateUtil.PreserveState(State, TasksCompletedSlider);

            SetPreservePageState();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            BasePage_Loaded();
        }

        private void BalancemeterPivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            ApplicationBar.IsVisible = (e.Item != AboutPivotItem);
        }

        private void BalancemeterControl_BalanceSelected(Guid categoryId)
        {
            var viewModel = DataContext as BalanceViewModel;
            // After the view model update, each slider is moved to its Tag value. Null is passed
            // for the event arguments, which the handler never reads.
            viewModel.UpdateData(categoryId);

            Slider_ValueChanged(GoalSlider, null);
            Slider_ValueChanged(TimeSpentSlider, null);
            Slider_ValueChanged(TimeSpentGoalSlider, null);
            Slider_ValueChanged(TasksCompletedSlider, null);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;
            if (slider.Tag != null)
            {
                // Tag may hold an int or a double, and either way it is capped at the slider's
                // Maximum. For example, a Tag of 12 with a Maximum of 8 gives 8.
                var value = (slider.Tag is int) ? Math.Min((int)slider.Tag, slider.Maximum) : Math.Min((double)slider.Tag, slider.Maximum);
                // The check keeps the assignment from raising ValueChanged again once the value is
                // already right. When used as a change handler, it puts back any value the user
                // drags to while a Tag is set.
                if (slider.Value != value)
                {
                    slider.Value = value;
                }
            }
        }

        private void Help1TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BalancemeterPivot.SelectedIndex = 1;
        }

        private void ApplicationBar_Close(object sender, EventArgs e)
        {
            GoBack();
        }

        private void ApplicationBar_Edit(object sender, EventArgs e)
        {
            // Passing true plays the From state instead of showing network progress.
            NavigateTo("/BalancemeterSettingsPage.xaml", true);
        }
    }
}
