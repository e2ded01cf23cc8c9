/*
 * Base class for the app's pages. When a page is navigated to, it runs a login check and then
 * either calls the OnPageLoaded hook or sends the user to the login page. It drives the Open,
 * Closed, From and To visual states, so going back waits for the Closed storyboard when one was
 * found. It also tracks whether the page object has never been left, so subclasses restore saved
 * State only after re-creation. Other helpers add a randomly chosen ad to a grid, keep an
 * AutoWidth value in step with orientation, toggle application bar buttons while remembering their
 * earlier states, follow a page opened through the root frame until it is left, and build
 * theme-aware and query-forwarding URIs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
namespace MelneRiaApp
{
    public class BasePage : PhoneApplicationPage
    {
        protected const string LOADING = "Loading...";
        protected const string SYNCING = "Syncing...";

        /// <summary>
        /// Width taken off the auto width in landscape when the page has an application bar.
        /// </summary>
        private const int APPLICATION_BAR_WIDTH = 68;

        private const string AUTO_WIDTH_NAME = "AutoWidth";
        private const string GROUP_NAME = "VisibilityStates";
        protected const string OPEN = "Open";
        protected const string FROM = "From";
        protected const string TO = "To";
        protected const string CLOSED = "Closed";

        protected const string TILE_KEY = "tile";

        protected ProgressIndicator ProgressIndicator;
        protected Microsoft.Advertising.Mobile.UI.AdControl AdControl;

        private bool m_hasApplicationBar;
        private bool m_ignoreBackKey;
        private int m_autoWidthAdjustment;
        private FrameworkElement m_autoWidthElement;
        private Storyboard m_closedStoryboard;

        /// <summary>
        /// GetAdUnit picks one entry of the chosen array at random on each call.
        /// </summary>
        private readonly string[] AD_HOME = new string[] { "AD_UNIT_ID_HOME_1", "AD_UNIT_ID_HOME_2", "AD_UNIT_ID_HOME_3" };
        private readonly string[] AD_TODAY = new string[] { "AD_UNIT_ID_TODAY_1", "AD_UNIT_ID_TODAY_2", "AD_UNIT_ID_TODAY_3" };
        private readonly string[] AD_BALANCEMETER = new string[] { "AD_UNIT_ID_BALANCEMETER_1", "AD_UNIT_ID_BALANCEMETER_2", "AD_UNIT_ID_BALANCEMETER_3" };

        public BasePage()
        {
            // Stays true until SetPreservePageState runs on navigating away, so only a page object
            // that has never been left counts as new.
            IsNewPageInstance = true;
        }

        protected Uri GetUri(string path)
        {
            // The resource is Visible under the dark theme, which appends "?theme=dark". Anything
            // else appends "?theme=light".
            var visibility = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];
            var theme = (visibility == Visibility.Visible) ? "dark" : "light";
            return new Uri(LanvoNia.TimeRecorderService.GetUrl(path) + "?theme=" + theme, UriKind.Absolute);
        }

        protected void IgnoreBackKey()
        {
            m_ignoreBackKey = true;
        }

        protected void AddAdControl(Grid grid, string unitId, bool isAutoRefreshEnabled = false)
        {
            const string appId = "YOUR_AD_APPLICATION_ID";
            AdControl = new Microsoft.Advertising.Mobile.UI.AdControl(appId, unitId, isAutoRefreshEnabled);
            AdControl.Width = 480;
            AdControl.Height = 80;
            AdControl.IsAutoCollapseEnabled = true;
            // On an ad error the ad and the last row are removed, once.
            AdControl.ErrorOccurred += (sender, e) => RemoveAdControl(grid);
            // The row is added before SetRow so that Count - 1 names this new 80-pixel bottom row.
            // The ad spans two columns.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(80) });
            grid.Children.Add(AdControl);
            Grid.SetRow(AdControl, grid.RowDefinitions.Count - 1);
            Grid.SetColumnSpan(AdControl, 2);
        }

        private void RemoveAdControl(Grid grid)
        {
            // Remove returns false once the ad is gone, so a repeated error removes no further
            // row. The row removed is whichever is last, which is the ad's row only if nothing was
            // appended after it.
            if (grid.Children.Remove(AdControl))
            {
                grid.RowDefinitions.RemoveAt(grid.RowDefinitions.Count - 1);
            }
        }

        protected string GetHomeAdUnit()
        {
            return GetAdUnit(AD_HOME);
        }

        protected string GetTodayAdUnit()
        {
            return GetAdUnit(AD_TODAY);
        }

        protected string GetBalancemeterAdUnit()
        {
            return GetAdUnit(AD_BALANCEMETER);
        }

        private string GetAdUnit(string[] ads)
        {
            // Seeded from the clock's ticks cast to int. With three entries, Next(3) gives 0, 1 or
            // 2.
            var random = new Random((int)DateTime.Now.Ticks);
            return ads[random.Next(ads.Length)];
        }

        protected void InitializeProgressIndicator(bool isVisible)
        {
            InitializeProgressIndicator(isVisible, string.Empty);
        }

        protected virtual void InitializeProgressIndicator(bool isVisible, string text)
        {
            // Each call puts a new indicator on the system tray. ShowProgressIndicator uses this
            // field, so one of these overloads must run first.
            ProgressIndicator = new ProgressIndicator();
            ProgressIndicator.IsIndeterminate = true;
            ProgressIndicator.Text = text;
            SystemTray.SetProgressIndicator(this, ProgressIndicator);
            ProgressIndicator.IsVisible = isVisible;
        }

        protected void ShowProgressIndicator(string text)
        {
            ProgressIndicator.Text = text;
            ShowProgressIndicator(true);
        }

        protected void ShowProgressIndicator(bool isVisible)
        {
            if (isVisible)
            {
                ProgressIndicator.IsVisible = true;
            }
            else
            {
                ProgressIndicator.IsVisible = false;
            }
        }

        protected void SetPreservePageState()
        {
            // Marks this instance as no longer new and leaves a flag in State. Only a re-created
            // page, which starts out new again, finds the flag and restores.
            IsNewPageInstance = false;
            State["PreservingPageState"] = true;
        }

        protected bool CanRestorePageState()
        {
            // Reading State at the wrong point in the page's life can throw
            // InvalidOperationException, and that case counts as nothing to restore.
            try
            {
                return IsNewPageInstance && State.ContainsKey("PreservingPageState");
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        protected bool CanGoToOpenState()
        {
            // Only the first arrival on a page object plays the Open animation. A return to the
            // same object does not.
            return IsNewPageInstance;
        }

        protected bool IsNewPageInstance
        {
            get;
            set;
        }

        protected bool IsLandscape
        {
            get
            {
                var orientation = Orientation;
                return (orientation == PageOrientation.LandscapeLeft || orientation == PageOrientation.LandscapeRight || orientation == PageOrientation.Landscape);
            }
        }

        protected void SetAutoWidth(FrameworkElement element, bool hasApplicationBar, int adjustment)
        {
            m_autoWidthElement = element;
            m_hasApplicationBar = hasApplicationBar;
            m_autoWidthAdjustment = adjustment;

            // Computes the width at once; the null argument skips the base call.
            OnOrientationChanged(null);
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (e != null)
            {
                base.OnOrientationChanged(e);
            }

            if (m_autoWidthElement != null)
            {
                var parentWidth = 0.0;
                var element = m_autoWidthElement;
                // Walks up to the first ancestor already measured, adding the margins of each
                // unmeasured element it passes; with none, as before layout, the width is 0.
                while (element != null && element.ActualWidth <= 0.0)
                {
                    parentWidth += element.Margin.Left + element.Margin.Right;
                    element = element.Parent as FrameworkElement;
                }

                var applicationBarWidth = m_hasApplicationBar && IsLandscape ? APPLICATION_BAR_WIDTH : 0;
                // For example, in landscape with an application bar, a measured parent of 800, one
                // unmeasured element with margins 12 and 12, and an adjustment of 10, the width is
                // 800 - 24 - 68 - 10 = 698.
                var widthToSet = (element != null ? element.ActualWidth : 0.0) - parentWidth - applicationBarWidth - m_autoWidthAdjustment;

                // Needs a BindingHelper named AutoWidth in the page Resources. A zero or negative
                // result leaves the earlier value in place.
                var helper = Resources[AUTO_WIDTH_NAME] as BindingHelper;
                if (widthToSet > 0.0)
                {
                    helper.Value = widthToSet;
                }
            }
        }

        protected void GoToOpenState(FrameworkElement elem)
        {
            // The Closed storyboard is looked up in the VisibilityStates group of elem, while the
            // Open state is set on the page itself.
            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(elem))
            {
                if (group.Name == GROUP_NAME)
                {
                    foreach (VisualState state in group.States)
                    {
                        // Hooking Completed is what lets GoBack hold navigation until the closing
                        // animation ends.
                        if (state.Name == CLOSED && state.Storyboard != null)
                        {
                            m_closedStoryboard = state.Storyboard;
                            m_closedStoryboard.Completed += ClosedStoryboard_Completed;
                        }
                    }
                }
            }

            VisualStateManager.GoToState(this, OPEN, true);
        }

        protected void GoBack()
        {
            // With a Closed storyboard, navigation happens from its Completed handler. Without
            // one, it happens at once.
            if (m_closedStoryboard != null)
            {
                VisualStateManager.GoToState(this, CLOSED, true);
            }
            else
            {
                ClosedStoryboard_Completed(null, null);
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // One-shot: after IgnoreBackKey, the next back press takes the default path untouched
            // and the flag is reset.
            if (m_ignoreBackKey)
            {
                m_ignoreBackKey = false;
                return;
            }

            // Cancels the default back navigation and uses GoBack instead so the Closed animation
            // can run. With no back entry, the press is left to the system.
            if (NavigationService.CanGoBack)
            {
                e.Cancel = true;
                GoBack();
            }
        }

        private void ClosedStoryboard_Completed(object sender, EventArgs e)
        {
            try
            {
                // Any exception from going back is swallowed, so the page just stays where it is.
                NavigationService.GoBack();
            }
            catch (Exception)
            {
            }
        }

        protected void BasePage_Loaded()
        {
            // Clears any leftover IgnoreBackKey request each time the page is shown.
            m_ignoreBackKey = false;

            // LoginAsync answers at once with true or false, or with null while a request is
            // pending. Its two callbacks go through Dispatcher, so the later OnPageLoaded or
            // OnLoginRequired runs on the UI thread.
            var loggedIn = LoginRequest.LoginAsync((succeeded) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    OnPageLoaded(succeeded);
                });
            }, () =>
            {
                Dispatcher.BeginInvoke(OnLoginRequired);
            });

            // Null means the answer arrives later through a callback, so progress is shown
            // meanwhile.
            if (!loggedIn.HasValue)
            {
                ShowNetworkProgress();
            }
            else if (loggedIn.Value)
            {
                OnPageLoaded(true);
            }
            else
            {
                OnLoginRequired();
            }
        }

        protected virtual void OnPageLoaded(bool succeeded)
        {
            // Overrides call this base so the progress shown while waiting gets hidden.
            HideNetworkProgress();
        }

        protected void OnLoginRequired()
        {
            // NavigateTo shows network progress before navigating, so it is hidden again right
            // after.
            NavigateTo("/LoginPage.xaml");
            HideNetworkProgress();
        }

        private void OnLoadData(bool succeeded)
        {
            App.SyncDataCompleted -= OnLoadData;
            if (succeeded)
            {
                LoadViewModel();
            }
            HideNetworkProgress();
        }

        /// <summary>
        /// Empty hooks for subclasses; the base does nothing.
        /// </summary>
        protected virtual void LoadViewModel()
        {
        }

        protected virtual void ShowNetworkProgress()
        {
        }

        protected virtual void HideNetworkProgress()
        {
        }

        /// <summary>
        /// A non-null _frame marks a page opened by OpenPage and not yet closed.
        /// _frameContentWhenOpened is the content whose return ends the tracking, and _nextPage is
        /// the page that was opened.
        /// </summary>
        private PhoneApplicationFrame _frame;
        private object _frameContentWhenOpened;
        private object _nextPage;

        protected void OpenPage(string page)
        {
            if (string.IsNullOrEmpty(page))
            {
                throw new ArgumentException("page cannot be null or empty");
            }

            // A second OpenPage while one is tracked does nothing. If the root visual is not a
            // PhoneApplicationFrame, nothing happens either.
            if (_frame == null)
            {
                _frame = Application.Current.RootVisual as PhoneApplicationFrame;
                if (_frame != null)
                {
                    _frameContentWhenOpened = _frame.Content;

                    _frame.NavigationStopped += new System.Windows.Navigation.NavigationStoppedEventHandler(OnNavigationStopped);
                    _frame.NavigationFailed += new System.Windows.Navigation.NavigationFailedEventHandler(OnNavigationStopped);
                    _frame.Navigated += OnNavigated;

                    // Handlers are attached before navigating so the Navigated event for the new
                    // page is caught.
                    _frame.Navigate(new Uri(page, UriKind.Relative));
                }
            }
        }

        private void OnNavigationStopped(object sender, EventArgs e)
        {
            ClosePage();
        }
        protected virtual void OnOpenPage(object page)
        {
        }

        protected virtual void OnClosePage(object page)
        {
        }

        private void ClosePage()
        {
            if (_frame != null)
            {
                // Removing new delegate instances detaches the earlier ones, because delegates
                // compare equal by target and method.
                _frame.NavigationStopped -= new System.Windows.Navigation.NavigationStoppedEventHandler(OnNavigationStopped);
                _frame.NavigationFailed -= new System.Windows.Navigation.NavigationFailedEventHandler(OnNavigationStopped);
                _frame.Navigated -= OnNavigated;

                _frame = null;
                _frameContentWhenOpened = null;
            }

            if (_nextPage != null)
            {
                OnClosePage(_nextPage);
                _nextPage = null;
            }
        }

        private void OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Coming back to the content shown when OpenPage ran ends the tracking. Otherwise only
            // the first new content is recorded and reported, and later navigations are ignored
            // until the tracking ends.
            if (e.Content == _frameContentWhenOpened)
            {
                ClosePage();
            }
            else if (_nextPage == null)
            {
                _nextPage = e.Content;
                OnOpenPage(_nextPage);
            }
        }

        protected ApplicationBarIconButton CreateIconButton(string iconPath, string text, EventHandler clickHandler)
        {
            var button = new ApplicationBarIconButton(new Uri(iconPath, UriKind.Relative));
            button.Text = text;
            button.Click += clickHandler;
            return button;
        }

        protected ApplicationBarMenuItem CreateMenuItem(string text, EventHandler clickHandler)
        {
            var menuItem = new ApplicationBarMenuItem(text);
            menuItem.Click += clickHandler;
            return menuItem;
        }

        protected void ApplicationBarEnable(bool isEnabled)
        {
            ApplicationBarEnable((Microsoft.Phone.Shell.ApplicationBar)ApplicationBar, isEnabled);
        }

        protected void ApplicationBarEnable(ApplicationBar appBar, bool isEnabled)
        {
            // Disabling records each button's state only the first time, so disabling twice keeps
            // the original state. Enabling restores the recorded state and forgets it, or sets
            // true when nothing was recorded. For example, with save on and delete off, disabling
            // turns both off and records save as true and delete as false; enabling brings back
            // save on and delete off.
            foreach (ApplicationBarIconButton iconButton in appBar.Buttons)
            {
                if (isEnabled)
                {
                    if (_iconButtonState.ContainsKey(iconButton))
                    {
                        iconButton.IsEnabled = _iconButtonState[iconButton];
                        _iconButtonState.Remove(iconButton);
                    }
                    else
                    {
                        iconButton.IsEnabled = isEnabled;
                    }
                }
                else
                {
                    if (!_iconButtonState.ContainsKey(iconButton))
                    {
                        _iconButtonState.Add(iconButton, iconButton.IsEnabled);
                    }
                    iconButton.IsEnabled = isEnabled;
                }
            }
        }

        protected void ApplicationBarIconButtonEnable(int index, bool isEnabled)
        {
            ApplicationBarIconButtonEnable(ApplicationBar, index, isEnabled);
        }

        protected void ApplicationBarIconButtonEnable(IApplicationBar appBar, int index, bool isEnabled)
        {
            var iconButton = appBar.Buttons[index] as ApplicationBarIconButton;
            iconButton.IsEnabled = isEnabled;
            // The value is also recorded, so a later bar-wide enable brings back this choice.
            _iconButtonState[iconButton] = isEnabled;
        }

        /// <summary>
        /// Keyed by button; holds the state to apply at the next bar-wide enable.
        /// </summary>
        private Dictionary<ApplicationBarIconButton, bool> _iconButtonState = new Dictionary<ApplicationBarIconButton, bool>();

        protected void SaveButtonEnable(TextBox textBox)
        {
            SaveButtonEnable(ApplicationBar, textBox);
        }

        protected void SaveButtonEnable(IApplicationBar appBar, TextBox textBox)
        {
            var iconButton = appBar.Buttons[0] as ApplicationBarIconButton;
            // The first button is enabled only when the box exists and holds text.
            iconButton.IsEnabled = (textBox != null && textBox.Text.Length > 0);
        }

        /// <summary>
        /// After the start date changed, this one moves the end date up to the start date; after the
        /// end date changed, AdjustEndDatePicker moves the start date back to the end date.
        /// </summary>
        protected bool AdjustStartDatePicker(DatePicker startDatePicker, DatePicker endDatePicker)
        {
            if (startDatePicker != null && endDatePicker != null)
            {
                if (endDatePicker.Value < startDatePicker.Value)
                {
                    endDatePicker.Value = startDatePicker.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both methods return whether they moved a date. The values are nullable, and if either is
        /// null the lifted comparison is false, so nothing changes and false is returned.
        /// </summary>
        protected bool AdjustEndDatePicker(DatePicker startDatePicker, DatePicker endDatePicker)
        {
            if (startDatePicker != null && endDatePicker != null)
            {
                if (startDatePicker.Value > endDatePicker.Value)
                {
                    startDatePicker.Value = endDatePicker.Value;
                    return true;
                }
            }
            return false;
        }

        protected void NavigateTo(string page, bool goToFromState = false)
        {
            // Passing true plays the From state; otherwise network progress is shown while the new
            // page loads.
            if (goToFromState)
            {
                VisualStateManager.GoToState(this, FROM, true);
            }
            else
            {
                ShowNetworkProgress();
            }
            NavigationService.Navigate(new Uri(page, UriKind.Relative));
        }

        protected Uri CreatePageUri(string pageName)
        {
            // For example, "/X.xaml" with the query id = "a b" gives "/X.xaml?tile=true&id=a%20b".
            return new Uri(pageName + ToQueryString(NavigationContext.QueryString), UriKind.Relative);
        }

        private string ToQueryString(IDictionary<string, string> qs)
        {
            var result = new System.Text.StringBuilder();
            // The result always starts with "?tile=true", so every query entry is joined with '&';
            // values are escaped again, as the query string holds them decoded.
            result.Append(string.Format("?{0}=true", TILE_KEY));
            foreach (var entry in qs)
            {
                result.Append((result.Length == 0) ? '?' : '&');
                result.Append(entry.Key);
                result.Append('=');
                result.Append(Uri.EscapeDataString(entry.Value));
            }
            return result.ToString();
        }

        protected void ExitApp(bool startPeriodicAgent)
        {
            if (startPeriodicAgent)
            {
                App.StartPeriodicAgent();
            }

            // Goes back directly, without the Closed animation or the exception handling that
            // GoBack uses.
            NavigationService.GoBack();
        }
    }
}
