namespace MelneRiaApp
{
    using System.Windows;
    using System.Windows.Navigation;

    using LanvoNia;

    /// <summary>
    /// The app's settings. They are read from App.AppSettings each time the page is shown and
    /// written back and saved whenever it is left, so there is nothing to keep in page state.
    /// </summary>
    public partial class SettingsPage : BasePage
    {
        public SettingsPage()
        {
            InitializeComponent();

            this.DataContext = new SettingsViewModel(this);
        }

        private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (CanGoToOpenState())
            {
                GoToOpenState(this.LayoutRoot);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            SettingsViewModel model = this.DataContext as SettingsViewModel;
            model.LoadData(App.AppSettings);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            this.SaveSettings();
        }

        /// <summary>
        /// A changed order or sort direction makes the main page rebuild its lists when it is
        /// shown again.
        /// </summary>
        private void SaveSettings()
        {
            SettingsViewModel model = this.DataContext as SettingsViewModel;
            AppSettings settings = App.AppSettings;

            bool orderChanged = settings.TaskOrderBy != model.TaskOrderBy ||
                settings.FolderOrderBy != model.FolderOrderBy ||
                settings.SortOrder != model.SortOrder;

            settings.TaskOrderBy = model.TaskOrderBy;
            settings.FolderOrderBy = model.FolderOrderBy;
            settings.SortOrder = model.SortOrder;
            settings.SyncOnLogin = model.SyncOnLogin;
            settings.FilterItemsOnLogin = model.FilterItemsOnLogin;
            settings.ContextMenuOnTask = model.ContextMenuOnTask;
            settings.EnableTileUpdate = model.EnableTileUpdate;
            settings.TileDisplayType = model.TileDisplayType;
            settings.Save();

            if (orderChanged)
            {
                App.GetMainViewModel(this).InvalidateData();
            }
        }
    }
}
