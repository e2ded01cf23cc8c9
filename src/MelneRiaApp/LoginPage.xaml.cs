/*
 * Signs the user in. Stored credentials fill the fields unless the page is being restored with
 * what the user had typed. On arrival, a user who needs no login is sent straight on. Sign-in
 * stores the credentials, then calls LoginRequest.LoginAsync, which either answers at once or
 * later through two callbacks marshalled to the UI thread. _openMainPage decides whether success
 * opens the main page or goes back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.Windows.Input;
using System.Resources;

using LanvoNia;

namespace MelneRiaApp {
    public partial class LoginPage : BasePage
    {
        /// <summary>
        /// Set by the constructor or by the "openMainPage" query value: true opens MainPage after
        /// login, false goes back.
        /// </summary>
        private bool _openMainPage;

        public LoginPage()
        {
            InitializeComponent();
            InitializeProgressIndicator(false, "Signing in...");
        }

        public LoginPage(bool openMainPage)
            : this()
        {
            _openMainPage = openMainPage;
        }

        private void LoginPage_Loaded(object sender, RoutedEventArgs e)
        {
            var queryStrings = NavigationContext.QueryString;
            if (queryStrings.ContainsKey("openMainPage"))
            {
                // bool.Parse accepts only "true" or "false" (case-insensitive); any other value
                // throws FormatException.
                _openMainPage = bool.Parse(queryStrings["openMainPage"]);
            }

            // A page restored after tombstoning keeps what the user had typed.
            if (!CanRestorePageState())
            {
                UserNameTextBox.Text = App.AppSettings.UserName;
                PasswordTextBox.Password = App.AppSettings.Password;
            }

            // Resets the page to idle, with both buttons enabled and no indicator.
            HideNetworkProgress();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            StateUtil.PreserveState(State, UserNameTextBox);
            StateUtil.PreserveState(State, PasswordTextBox);
            SetPreservePageState();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Read here too, as Loaded comes after this.
            if (NavigationContext.QueryString.ContainsKey("openMainPage"))
            {
                _openMainPage = bool.Parse(NavigationContext.QueryString["openMainPage"]);
            }

            // Leaves before any state is restored, since the page will not be used.
            if (!LoginRequest.IsLoginRequired())
            {
                GoToMainPage();
                return;
            }

            if (CanRestorePageState())
            {
                StateUtil.RestoreState(State, UserNameTextBox, UserNameTextBox.Text);
                StateUtil.RestoreState(State, PasswordTextBox, PasswordTextBox.Password);
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e) 
        {
            base.OnBackKeyPress(e);
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter only moves focus to the button; it does not start sign-in.
                    SignInButton.Focus();
                    break;
            }
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are required; if either is empty the click does nothing and shows no
            // message.
            if (!String.IsNullOrEmpty(UserNameTextBox.Text) && !String.IsNullOrEmpty(PasswordTextBox.Password))
            {
                ShowNetworkProgress();
                // The credentials are saved before the request, so they are kept even when sign-in
                // fails.
                App.AppSettings.UserName = UserNameTextBox.Text;
                App.AppSettings.Password = PasswordTextBox.Password;
                App.AppSettings.Save();
                // The first callback carries the network result and the second reports rejected
                // credentials. Both are sent through the Dispatcher so that controls are touched
                // on the UI thread.
                bool? loggedIn = LoginRequest.LoginAsync((succeeded) => {
                    Dispatcher.BeginInvoke(() => {
                        LoginCompleted(succeeded);
                    });
                } , () =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        LoginRequired();
                    });
                });
                // Null means the answer is still pending: the progress stays shown until a
                // callback runs.
                if (loggedIn == null)
                {
                    return;
                }
                if (loggedIn == true)
                {
                    LoginCompleted(true);
                }
                else
                {
                    LoginRequired();
                }
            }
        }

        private void GoToMainPage()
        {
            if (_openMainPage)
            {
                OpenPage("/MainPage.xaml");
            }
            else
            {
                GoBack();
            }
        }

        private void LoginCompleted(bool succeeded)
        {
            if (succeeded)
            {
                GoToMainPage();
            }
            else
            {
                // A false result here is a network failure, kept apart from the wrong-credentials
                // message in LoginRequired.
                ErrorTextBox.Text = "Network error. Please try again later.";
                UserNameTextBox.Focus();
            }
            HideNetworkProgress();
        }

        private void LoginRequired()
        {
            ErrorTextBox.Text = "Incorrect username or password";
            UserNameTextBox.Focus();
            HideNetworkProgress();
        }

        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Escaping keeps characters such as & or = in the fields from breaking the query;
            // "a&b" becomes "a%26b".
            NavigateTo(string.Format("/SignUpPage.xaml?userName={0}&password={1}",
                Uri.EscapeDataString(UserNameTextBox.Text), Uri.EscapeDataString(PasswordTextBox.Password)), false);
        }

        protected override void ShowNetworkProgress()
        {
            ShowProgressIndicator(true);
            SignInButton.IsEnabled = false;
            SignUpButton.IsEnabled = false;
            // Clears any earlier error when a new attempt starts.
            ErrorTextBox.Text = string.Empty;
        }

        protected override void HideNetworkProgress()
        {
            SignUpButton.IsEnabled = true;
            SignInButton.IsEnabled = true;
            ShowProgressIndicator(false);
        }
    }
}
