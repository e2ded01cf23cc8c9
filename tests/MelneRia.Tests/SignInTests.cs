/*
 * Runs the phone app through PhoneHost, which takes text commands such as type, tap, select,
 * appbar, menu, shake, open and back, and answers screens as text that the tests search for labels
 * and values. A second client of the same user writes to the service directly with
 * TimeRecorderService, and the phone must show those changes after its own sync. Each test begins
 * from a cleared store with the service up. SignedUpElsewhere gives a phone with no stored
 * credentials, while TestStore.SignedUp keeps them, so that phone starts signed in.
 */
using System;
using System.Linq;
using LanvoNia;
using MelneRia.Host;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// Sign-up, sign-in, the start with stored credentials, and the MainPage's load and sync, run
    /// through the phone host against the web service's replacement; what another client of the
    /// same user changes is sent with LanvoNia's service client.
    /// </summary>
    public class SignInTests
    {
        public SignInTests()
        {
            TestStore.Clear();
            // IsDown is static and the service-down tests set it without a finally, so each test
            // resets it here before it starts.
            ServiceHost.IsDown = false;
        }

        #region Helpers

        /// <summary>
        /// A new phone process on an empty store, where the user of another phone can sign in.
        /// </summary>
        private static PhoneHost SignedUpElsewhere(out string userName)
        {
            // Signs userName up; the phone that SignedUp answers is dropped.
            TestStore.SignedUp(out userName);
            // Clearing drops the credentials the sign-up stored, so the phone started next opens
            // on the login page, as the sign-in tests expect.
            TestStore.Clear();
            string screen;
            // The start screen is not used; the tests read the screens that Do answers.
            return PhoneHost.Start(out screen);
        }

        /// <summary>
        /// Starts a call of another client and waits for its answer.
        /// </summary>
        private static T Call<T>(Action<TimeRecorderService, Action<T>> start)
        {
            // A new TimeRecorderService for each call, so the handlers that start adds can only
            // answer this one wait.
            return TestStore.Wait<T>(set => start(new TimeRecorderService(), set));
        }

        /// <summary>
        /// Another client's change of the user's data.
        /// </summary>
        private static void Send(Action<TimeRecorderService> start)
        {
            Assert.True(Call<bool>((service, set) =>
            {
                // One handler on all five update events, because start may call any kind of update
                // and each kind reports on its own event. Whichever one completes passes its
                // success flag to the wait, and Send asserts that it is true.
                TimeRecorderService.UpdateCompletedHandler done = (succeeded, e) => set(succeeded);
                service.UpdateFolderCompleted += done;
                service.UpdateGoalCompleted += done;
                service.UpdateTaskCompleted += done;
                service.UpdateTodayTasksCompleted += done;
                service.UpdateBalanceCompleted += done;
                start(service);
            }));
        }

        /// <summary>
        /// A task from today to today, with no time spent, made one of today's six by another
        /// client.
        /// </summary>
        private static Task SendTodayTask(string ticket, string subject)
        {
            // Both date strings are today as yyyy-MM-dd, which makes the task run from today to
            // today.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Task task = new Task(Guid.Empty, Folder.WorkFolderId, subject, today, today, 1, 1, 0, 0, DateTime.Today,
                DateTimeEx.MinValue, "", "", "", "", "");
            Send(service => service.CreateTaskAsync(ticket, task));
            // The task is created first, then a TodayTasks that names only its id, so the phone's
            // today list shows it in row 0.
            Send(service => service.CreateTodayTasksAsync(ticket, new TodayTasks(DateTime.Today, new[] { task.Id })));
            return task;
        }

        #endregion

        #region Sign-up

        [Fact]
        public void SignUp_ShowsTheMainPageWithTheCategories()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);

            // The phone that TestStore signed up is already on the main page, on the first of its
            // four pivots, with the categories down to "spirit".
            string screen = TestStore.Last(phone.Do("screen"));
            Assert.Contains("\"spirit\"", screen);
            Assert.Contains("MainPivot: pivot 0 of today, tasks, folders, goals", screen);
        }

        [Fact]
        public void SignUp_SendsNothingWithAnEmptyFieldAndShowsAMismatchAndATakenUserName()
        {
            string userName;
            PhoneHost phone = SignedUpElsewhere(out userName);
            // The user name and two different passwords are typed and the email is left empty. The
            // three taps then trace each check: with the email empty there is no message; once the
            // email is added, "Password mismatch"; once the second password is fixed, "User name
            // already taken", because SignedUpElsewhere signed this name up.
            phone.Do("tap SignUpButton", "type UserNameTextBox " + userName, "type PasswordTextBox1 secret1", "type PasswordTextBox2 secret2");

            string empty = TestStore.Last(phone.Do("tap SignUpButton"));
            string mismatch = TestStore.Last(phone.Do("type EmailTextBox " + userName + ".2@example.com", "tap SignUpButton"));
            string taken = TestStore.Last(phone.Do("type PasswordTextBox2 secret1", "tap SignUpButton"));

            // An empty field: the page sends nothing and, as its code says, shows no message.
            Assert.StartsWith("== /SignUpPage.xaml", empty);
            Assert.DoesNotContain("\"Password mismatch\"", empty);
            Assert.DoesNotContain("\"Invalid email\"", empty);
            Assert.Contains("\"Password mismatch\"", mismatch);
            Assert.Contains("\"User name already taken\"", taken);
            Assert.DoesNotContain("\"Password mismatch\"", taken);
            // After the refusal the button still reads "sign up", so the user can try again.
            Assert.Contains("SignUpButton: button \"sign up\"", taken);
        }

        #endregion

        #region Sign-in

        [Fact]
        public void SignIn_WithTheRightPasswordShowsTheMainPage()
        {
            string userName;
            PhoneHost phone = SignedUpElsewhere(out userName);

            string screen = TestStore.Last(phone.Do("type UserNameTextBox " + userName, "type PasswordTextBox secret1", "tap SignInButton"));

            Assert.StartsWith("== /MainPage.xaml ==", screen);
            Assert.Contains("\"spirit\"", screen);
        }

        [Fact]
        public void SignIn_WithAWrongPasswordSaysSo()
        {
            string userName;
            PhoneHost phone = SignedUpElsewhere(out userName);

            // secret2 differs from the secret1 the account was signed up with.
            string screen = TestStore.Last(phone.Do("type UserNameTextBox " + userName, "type PasswordTextBox secret2", "tap SignInButton"));

            Assert.StartsWith("== /LoginPage.xaml", screen);
            Assert.Contains("ErrorTextBox: \"Incorrect username or password\"", screen);
        }

        [Fact]
        public void SignIn_WithTheServiceDownShowsTheNetworkError()
        {
            string userName;
            PhoneHost phone = SignedUpElsewhere(out userName);
            // Set without a finally; the constructor's reset puts it back for the next test.
            ServiceHost.IsDown = true;

            string screen = TestStore.Last(phone.Do("type UserNameTextBox " + userName, "type PasswordTextBox secret1", "tap SignInButton"));

            Assert.StartsWith("== /LoginPage.xaml", screen);
            Assert.Contains("ErrorTextBox: \"Network error. Please try again later.\"", screen);
            Assert.Contains("SignInButton: button \"sign in\"", screen);
            // The sign-in button is back and not disabled, so the user can retry once the service
            // answers again.
            Assert.DoesNotContain("(disabled)", screen);
        }

        [Fact]
        public void Start_WithStoredCredentialsShowsTheMainPage()
        {
            string userName;
            // No Clear after the sign-up: the stored credentials stay, so PhoneHost.Start goes
            // straight past the login page.
            TestStore.SignedUp(out userName);

            string screen;
            PhoneHost.Start(out screen);

            Assert.DoesNotContain("LoginPage", screen);
            Assert.StartsWith("== /MainPage.xaml ==", TestStore.Last(screen));
        }

        #endregion

        #region The MainPage's load and sync

        [Fact]
        public void Sync_FillsTheMainPageWithWhatAnotherClientSent()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            // A second ticket of the same user, for the other client's writes.
            string ticket = TestStore.Login(userName);
            SendTodayTask(ticket, "write report");
            Folder folder = new Folder(Guid.NewGuid(), Folder.FamilyFolderId, "garden", true, null, null);
            // Renames the health category to "Fitness"; the today screen is asserted to show it as
            // "fitness".
            Folder health = new Folder(Folder.HealthFolderId, Folder.RootFolderId, "Fitness", false, null, null);
            Send(service => service.CreateFolderAsync(ticket, folder));
            Send(service => service.UpdateFolderAsync(ticket, health));
            Send(service => service.CreateGoalAsync(ticket, new Goal(Guid.NewGuid(), Folder.HealthFolderId, Goal.RootGoalId, "run a marathon")));
            Send(service => service.UpdateBalanceAsync(ticket, new Balance(40, 20, 5, 5, 2)));

            // Nothing reaches the phone before this Sync; the commands after it only change the
            // pivot or open the balance editor.
            string today = TestStore.Last(phone.Do("appbar Sync"));
            string tasks = TestStore.Last(phone.Do("select MainPivot 1"));
            string folders = TestStore.Last(phone.Do("select MainPivot 2"));
            string goals = TestStore.Last(phone.Do("select MainPivot 3"));
            string balance = TestStore.Last(phone.Do("select MainPivot 0", "menu Edit balancemeter"));

            // The first row of today's list: the task SendTodayTask picked, in its work folder.
            Assert.Contains("0: 1 | write report | work", today);
            Assert.Contains("\"fitness\"", today);
            Assert.Contains(": write report | work |", tasks);
            Assert.Contains("garden", folders);
            Assert.Contains("run a marathon", goals);
            // The 40 sent as the balance's first value shows in the editor's WorkTextBox.
            Assert.Contains("WorkTextBox: box \"40\"", balance);
        }

        [Fact]
        public void Shake_BringsWhatAnotherClientChanged()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            Task task = SendTodayTask(ticket, "write report");
            // The first sync brings the task, so the shake below must bring the changed subject
            // and not merely the first copy.
            Assert.Contains("write report", TestStore.Last(phone.Do("appbar Sync")));

            task.Subject = "write the report";
            Send(service => service.UpdateTaskAsync(ticket, task));
            string screen = TestStore.Last(phone.Do("shake"));

            Assert.Contains("0: 1 | write the report | work", screen);
        }

        [Fact]
        public void OfflineEdit_IsKeptThenUploadedAtTheNextSync()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            Task task = SendTodayTask(ticket, "write report");
            phone.Do("appbar Sync");

            ServiceHost.IsDown = true;
            // The edit is made while the service answers 503, yet the row shows 1 hr at once.
            string edited = TestStore.Last(phone.Do("select TodayTasksListBox 0", "choose 2"));
            // This sync fails, so the edit stays pending, and the DebugPage shows it under "Tasks"
            // with TimeSpent 60.
            phone.Do("appbar Sync");
            string kept = TestStore.Last(phone.Do("open /DebugPage.xaml"));
            ServiceHost.IsDown = false;
            // With the service back up, the sync from the main page uploads the pending edit,
            // which empties the DebugPage's task list.
            phone.Do("back", "appbar Sync");
            string uploaded = TestStore.Last(phone.Do("open /DebugPage.xaml"));
            SyncTasksResult onService = Call<SyncTasksResult>((service, set) =>
            {
                service.SyncTasksCompleted += (result, e) => set(result);
                // A separate query of the service for today's tasks, so the 60 minutes must be
                // stored on the service and not only on the phone.
                service.SyncTasksAsync(ticket, 0, DateTime.Today, DateTime.Today, 1);
            });
            string screen = TestStore.Last(phone.Do("back"));

            Assert.Contains("0: 1 | write report | work | 1 hr", edited);
            Assert.Contains("\"Tasks\":[{", kept);
            Assert.Contains("\"TimeSpent\":60", kept);
            Assert.Contains("\"Tasks\":[]", uploaded);
            Assert.Equal(60, onService.Tasks.Single(item => item.Id == task.Id).TimeSpent);
            // After the upload and the sync the row still shows 1 hr, so the sync did not bring
            // back the task's earlier time.
            Assert.Contains("0: 1 | write report | work | 1 hr", screen);
        }

        #endregion
    }
}
