/*
 * Collects a user name, an email and two password entries, checks them locally, and sends a
 * sign-up request whose result is routed back to the UI thread. On success the credentials are
 * saved to the app settings and a login is attempted. That login may finish at once or later
 * through callbacks, and in either case the page goes back. Failure statuses become error texts on
 * the view model. The field values are saved and restored across navigation through the page State
 * dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;

namespace MelneRiaApp
{
    public partial class SignUpPage : BasePage
    {
        public SignUpPage()
        {
            InitializeComponent();
            // The progress indicator starts hidden and carries the text shown while the request
            // runs.
            InitializeProgressIndicator(false, "Signing up...");

            DataContext = new SignUpViewModel(this);
        }

        private void SignUpPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The opening animation runs only on a fresh visit, not when saved state is being
            // restored.
            if (!CanRestorePageState())
            {
                base.GoToOpenState(LayoutRoot);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            IDictionary<string, string> queryString = NavigationContext.QueryString;

            // Query-string values fill the fields first; when saved state can be restored,
            // StateUtil.RestoreState is then called for each field with its current value.
            if (queryString.ContainsKey("userName"))
            {
                UserNameTextBox.Text = queryString["userName"];
            }

            if (queryString.ContainsKey("password"))
            {
                PasswordTextBox1.Password = queryString["password"];
            }

            if (CanRestorePageState())
            {
                StateUtil.RestoreState(State, UserNameTextBox, UserNameTextBox.Text);
                StateUtil.RestoreState(State, EmailTextBox, EmailTextBox.Text);
                StateUtil.RestoreState(State, PasswordTextBox1, PasswordTextBox1.Password);
                StateUtil.RestoreState(State, PasswordTextBox2, PasswordTextBox2.Password);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The same four controls that OnNavigatedTo restores are saved here.
            StateUtil.PreserveState(State, UserNameTextBox);
            StateUtil.PreserveState(State, EmailTextBox);
            StateUtil.PreserveState(State, PasswordTextBox1);
            StateUtil.PreserveState(State, PasswordTextBox2);

            SetPreservePageState();
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter only moves focus to the button; it does not submit the form.
                case Key.Enter:
                    {
                        SignUpButton.Focus();
                        break;
                    }
            }
        }

        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            SignUpViewModel viewModel = this.DataContext as SignUpViewModel;
            // Earlier error texts are cleared before any new validation result is set.
            viewModel.Clear();

            // If any field is empty, nothing is sent and no error text is set.
            if (!string.IsNullOrEmpty(UserNameTextBox.Text) &&
                !string.IsNullOrEmpty(EmailTextBox.Text) &&
                !string.IsNullOrEmpty(PasswordTextBox1.Password) &&
                !string.IsNullOrEmpty(PasswordTextBox2.Password))
            {
                if (PasswordTextBox1.Password != PasswordTextBox2.Password)
                {
                    viewModel.PasswordError2 = "Password mismatch";
                    return;
                }
                 
                ShowNetworkProgress();

                // The callback goes through the Dispatcher so that OnSignUp runs on the UI thread,
                // where it reads controls and the view model.
                SignUpRequest request = new SignUpRequest(s => Dispatcher.BeginInvoke(() => OnSignUp(s)));
                request.SignUpAsync(UserNameTextBox.Text, EmailTextBox.Text, PasswordTextBox1.Password);
            }
        }

        private void OnSignUp(SignUpRequest.Status status)
        {
            SignUpViewModel viewModel = this.DataContext as SignUpViewModel;

            switch (status)
            {
                case SignUpRequest.Status.Success:

                    // login
                    App.AppSettings.UserName = UserNameTextBox.Text;
                    App.AppSettings.Password = PasswordTextBox1.Password;
                    App.AppSettings.Save();

                    // A non-null result means the login finished synchronously and is handled
                    // here; null means one of the callbacks will run later.
                    bool? loggedIn = LoginRequest.LoginAsync(
                        s => Dispatcher.BeginInvoke(() => OnLoginCompleted(s)),
                        () => Dispatcher.BeginInvoke(() => OnLoginRequired()));

                    if (loggedIn.HasValue)
                    {
                        if (loggedIn.Value)
                        {
                            OnLoginCompleted(true);
                        }
                        else
                        {
                            OnLoginRequired();
                        }
                    }

                    // Returns without hiding progress, because OnLoginCompleted does that for
                    // every login outcome.
                    return;

                case SignUpRequest.Status.InvalidUserName:
                    viewModel.UserNameError = "Invalid user name";
                    break;

                case SignUpRequest.Status.InvalidPassword:
                    viewModel.PasswordError1 = "Invalid password";
                    break;

                case SignUpRequest.Status.InvalidEmail:
                    viewModel.EmailError = "Invalid email";
                    break;

                case SignUpRequest.Status.DuplicateUserName:
                    viewModel.UserNameError = "User name already taken";
                    break;

                case SignUpRequest.Status.DuplicateEmail:
                    viewModel.EmailError = "Email address already used";
                    break;

                case SignUpRequest.Status.NetworkError:
                    // Network errors are shown in the user name error slot.
                    viewModel.UserNameError = "Network error. Please try again later.";
                    break;

                // These statuses set no message; progress is still hidden below.
                case SignUpRequest.Status.InvalidQuestion:
                    break;

                case SignUpRequest.Status.InvalidAnswer:
                    break;
            }

            HideNetworkProgress();
        }

        /// <summary>
        /// Hides progress and goes back on both outcomes; only a failure shows a message first,
        /// because the account already exists even though the login did not succeed.
        /// </summary>
        private void OnLoginCompleted(bool succeeded)
        {
            HideNetworkProgress();

            if (succeeded)
            {
                GoBack();
            }
            else
            {
                MessageBox.Show(
                    "Sign up succeeded but login failed. Please try to login again.",
                    "Sign Up",
                    MessageBoxButton.OK);
                GoBack();
            }
        }

        /// <summary>
        /// A login-required callback counts as a failed login.
        /// </summary>
        private void OnLoginRequired()
        {
            OnLoginCompleted(false);
        }

        // show/hide progress

        protected override void ShowNetworkProgress()
        {
            // The button stays disabled until HideNetworkProgress, so a second submit cannot start
            // while a request is pending.
            ShowProgressIndicator(true);
            SignUpButton.IsEnabled = false;
        }
        
        protected override void HideNetworkProgress()
        {
            SignUpButton.IsEnabled = true;
            ShowProgressIndicator(false);
        }
    }
}
