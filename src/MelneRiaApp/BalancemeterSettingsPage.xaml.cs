/*
 * Edits five integer position values (work, family, friends, health and spirit) on a page whose
 * data context is a BalanceViewModel. On the first load of a new page instance, the model loads
 * its settings and any preserved text-box state is restored. Leaving the page stores the text of
 * each box in the page State. Saving parses each box into the model, subscribes OnSave and starts
 * an asynchronous save; the app bar stays disabled and a progress indicator shows until OnSave
 * hides them and, on success, navigates back.
 */
namespace MelneRiaApp
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using MelneRiaApp;

    public partial class BalancemeterSettingsPage : BasePage
    {
        public BalancemeterSettingsPage()
        {
            InitializeComponent();

            // The indicator starts hidden; ShowNetworkProgress and HideNetworkProgress switch it
            // on and off around a save.
            InitializeProgressIndicator(false, "Saving...");

            this.DataContext = new BalanceViewModel(this);
        }

        private void BalancemeterSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (CanGoToOpenState())
            {
                GoToOpenState(this.LayoutRoot);
            }
        }

        protected override void OnPageLoaded(bool succeeded)
        {
            base.OnPageLoaded(succeeded);

            if (IsNewPageInstance)
            {
                BalanceViewModel model = this.DataContext as BalanceViewModel;
                // Load data for the ViewModel Items
                model.LoadDataSettings();
                // Restoring happens only for a new page instance and only after LoadDataSettings
                // has been called; the current text of each box is passed in along with the box.
                if (CanRestorePageState())
                {
                    StateUtil.RestoreState(this.State, WorkTextBox, WorkTextBox.Text);
                    StateUtil.RestoreState(this.State, FamilyTextBox, FamilyTextBox.Text);
                    StateUtil.RestoreState(this.State, FriendsTextBox, FriendsTextBox.Text);
                    StateUtil.RestoreState(this.State, HealthTextBox, HealthTextBox.Text);
                    StateUtil.RestoreState(this.State, SpiritTextBox, SpiritTextBox.Text);
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            this.BasePage_Loaded();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Each box is preserved on every navigation away, including after Save or Cancel.
            StateUtil.PreserveState(this.State, WorkTextBox);
            StateUtil.PreserveState(this.State, FamilyTextBox);
            StateUtil.PreserveState(this.State, FriendsTextBox);
            StateUtil.PreserveState(this.State, HealthTextBox);
            StateUtil.PreserveState(this.State, SpiritTextBox);

            this.SetPreservePageState();
        }
                
        /// <summary>
        /// Enter moves focus to HiddenDatePicker, off the text box being edited; every other key is
        /// ignored.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    this.HiddenDatePicker.Focus();
                    break;
            }
        }

        /// <summary>
        /// Handles the model's SaveDataCompleted event. The controls are re-enabled either way, but
        /// only a successful save navigates back; on failure the page stays, with the typed values,
        /// so the user can try again.
        /// </summary>
        private void OnSave(bool succeeded, object state)
        {
            HideNetworkProgress();
            if (succeeded)
            {
                this.GoBack();
            }
        }

        private void ApplicationBar_Save(object sender, EventArgs e)
        {
            ShowNetworkProgress();

            BalanceViewModel model = this.DataContext as BalanceViewModel;

            // Each box falls back to the model's current value when its text is not an int: "12"
            // gives 12 and "-3" gives -3, but "", "abc" or an overflowing "99999999999" keep the
            // old value.
            model.WorkPosition = this.ParseText(WorkTextBox, model.WorkPosition);
            model.FamilyPosition = this.ParseText(FamilyTextBox, model.FamilyPosition);
            model.FriendsPosition = this.ParseText(FriendsTextBox, model.FriendsPosition);
            model.HealthPosition = this.ParseText(HealthTextBox, model.HealthPosition);
            model.SpiritPosition = this.ParseText(SpiritTextBox, model.SpiritPosition);

            // Subscribing before the save starts means the handler is attached whenever completion
            // is raised.
            model.SaveDataCompleted += this.OnSave;
            model.SaveDataSettingsAsync();
        }

        /// <summary>
        /// Leaves without copying any text-box value into the model and without saving.
        /// </summary>
        private void ApplicationBar_Cancel(object sender, EventArgs e)
        {
            this.GoBack();
        }

        private int ParseText(System.Windows.Controls.TextBox textBox, int defaultValue)
        {
            int value;
            if (!int.TryParse(textBox.Text, out value))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Also moves focus off the text boxes while the save runs.
        /// </summary>
        protected override void ShowNetworkProgress()
        {
            ApplicationBarEnable(false);
            ShowProgressIndicator(true);
            
            this.HiddenDatePicker.Focus();
        }

        protected override void HideNetworkProgress()
        {
            ApplicationBarEnable(true);
            ShowProgressIndicator(false);            
        }
    }
}
