/*
 * Drives LanvoNia's client classes against ServiceHost's in-process service, and each test signs
 * up its own user. The helpers wrap the callback-based calls in TestStore.Wait, so a test reads
 * each answer as a plain return value. Device pairs an AppData with its own folder and task sync
 * times, so two devices of one ticket can each pull the deltas the other wrote. ServiceHost.IsDown
 * and Answer are static and seen by every later call, so the tests that set them reset them in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using LanvoNia;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// LanvoNia's talk with the web service (its replacement, started in this process): sign-up,
    /// login, sync, each request kind reaching the service and coming back in another device's
    /// sync, and the replay of edits made while the service was down.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// The one password that every sign-up and login here uses; the wrong-password test passes
        /// another string to get a refusal.
        /// </summary>
        private const string Password = "secret1";

        public ServiceTests()
        {
            // Each test starts from a cleared store, so the AppData it builds reads nothing a
            // previous test saved.
            TestStore.Clear();
        }

        #region Helpers

        /// <summary>
        /// Turns a request's completion callback into a return value: the handler drops the state
        /// argument and hands only the RequestResult to the wait.
        /// </summary>
        private static RequestResult Send(Action<Request.CompletedHandler> start)
        {
            return TestStore.Wait<RequestResult>(set => start((result, state) => set(result)));
        }

        private static int SignUp(string userName, string email)
        {
            return TestStore.Wait<int>(set =>
            {
                // A new service for each call, so the SignUpCompleted handler added here is the
                // only one that can answer this wait.
                TimeRecorderService service = new TimeRecorderService();
                service.SignUpCompleted += (result, e) => set(result);
                service.SignUpAsync(userName, email, Password);
            });
        }

        /// <summary>
        /// Answers the ticket and the error together: a wrong password gives a null ticket, and the
        /// test checks which exception came with it.
        /// </summary>
        private static Tuple<string, Exception> Login(string userName, string password)
        {
            return TestStore.Wait<Tuple<string, Exception>>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.LoginCompleted += (ticket, e) => set(Tuple.Create(ticket, e));
                service.LoginAsync(userName, password);
            });
        }

        private static string NewUserName()
        {
            // "u" plus the first 12 of the Guid's 32 hex digits gives a 13-character name that is
            // new for each call, so a sign-up is unlikely to hit a name another test already took.
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>
        /// Signs a new user up and answers the user's ticket.
        /// </summary>
        private static string NewUser()
        {
            string userName = NewUserName();
            // 0 is what an accepted sign-up answers; asserting it here makes a failure point at
            // the sign-up rather than at the login that follows.
            Assert.Equal(0, SignUp(userName, userName + "@example.com"));
            // Item1 is the ticket; the error in Item2 is dropped, so a failed login shows up as a
            // null ticket in the test that uses it.
            return Login(userName, Password).Item1;
        }

        /// <summary>
        /// A task with 1.5 hours spent today.
        /// </summary>
        private static Task NewTask(string subject, Guid folderId)
        {
            // The service answers these 1.5 hours as 90 in TimeSpentToday (1.5 × 60 minutes), as
            // the replay test asserts.
            return new Task(Guid.Empty, folderId, subject, "", "", 1, 2, 1.5, 1.5, DateTime.Today,
                DateTimeEx.MinValue, "", "", "", "", "");
        }

        /// <summary>
        /// A phone of the user: it starts from an empty isolated store and syncs in full. The
        /// phones of one test share the store, so each keeps its data in memory after that.
        /// </summary>
        private class Device
        {
            private readonly string _ticket;
            /// <summary>
            /// Both sync times start at 0, so the first Sync asks for everything; after each sync
            /// they hold the times the service answered.
            /// </summary>
            private long _foldersSyncTime;
            private long _tasksSyncTime;

            public Device(string ticket)
            {
                _ticket = ticket;
                TestStore.Clear();
                Data = new AppData(DateTime.Today);
                Data.Initialize(false);
                // Syncing in the constructor means a Device already holds the full sync, with the
                // five categories, when a test first reads it.
                Sync();
            }

            public AppData Data { get; private set; }

            /// <summary>
            /// Syncs what changed since the last sync.
            /// </summary>
            public void Sync()
            {
                Data.InvalidateData(true);
                long[] times = TestStore.Wait<long[]>(set =>
                {
                    // The handler is declared null first so the lambda can refer to itself and
                    // unsubscribe. Each Sync adds a new handler, and without the removal the
                    // earlier ones would also fire and call the set of a wait that has already
                    // ended.
                    AppData.SyncDataCompletedHandler handler = null;
                    handler = (succeeded, foldersSyncTime, tasksSyncTime) =>
                    {
                        Data.SyncDataCompleted -= handler;
                        set(new[] { foldersSyncTime, tasksSyncTime });
                    };
                    Data.SyncDataCompleted += handler;
                    Data.SyncDataAsync(_ticket, _foldersSyncTime, _tasksSyncTime);
                });
                // Both times must grow on every sync: starting from 0, a sync that answers 0 or an
                // unchanged time fails here with "no sync time" rather than later as missing data.
                Assert.True(times[0] > _foldersSyncTime && times[1] > _tasksSyncTime, "no sync time");
                // Stored only after the assert, so the next Sync asks for the changes made since
                // these times.
                _foldersSyncTime = times[0];
                _tasksSyncTime = times[1];
            }
        }

        #endregion

        #region Sign-up and login

        [Fact]
        public void SignUp_AcceptsANewUserAndRefusesTheSameUserNameAgain()
        {
            string userName = NewUserName();

            // The second sign-up keeps the name but changes the email, so only the name can cause
            // the refusal.
            Assert.Equal(0, SignUp(userName, userName + "@example.com"));
            // SignUpRequest.Status.DuplicateUserName
            Assert.Equal(6, SignUp(userName, "other." + userName + "@example.com"));
        }

        [Fact]
        public void Login_AnswersATicketForTheRightPasswordAndAnErrorOtherThanNotFoundForAWrongOne()
        {
            string userName = NewUserName();
            SignUp(userName, userName + "@example.com");

            Tuple<string, Exception> right = Login(userName, Password);
            Tuple<string, Exception> wrong = Login(userName, "wrong password");

            Assert.False(string.IsNullOrEmpty(right.Item1));
            Assert.Null(wrong.Item1);
            Assert.IsType<WebException>(wrong.Item2);
            // The wrong password must fail with a WebException that IsHttpNotFound does not treat
            // as a 404.
            Assert.False(TimeRecorderServiceUtil.IsHttpNotFound(wrong.Item2));
        }

        [Fact]
        public void SyncFolders_FailsWithAnUnknownTicketAndOnAnAnswerThatIsNotJson()
        {
            string ticket = NewUser();
            // Each call builds its own service and asks for the folders since 0 and 0, that is,
            // for all of them.
            Func<string, Tuple<SyncFoldersResult, Exception>> sync = t => TestStore.Wait<Tuple<SyncFoldersResult, Exception>>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.SyncFoldersCompleted += (result, e) => set(Tuple.Create(result, e));
                service.SyncFoldersAsync(t, 0, 0);
            });

            // "unknown" is no ticket the service issued, so the call fails and the client reports
            // a WebException with no result.
            Tuple<SyncFoldersResult, Exception> answer = sync("unknown");
            Assert.Null(answer.Item1);
            Assert.IsType<WebException>(answer.Item2);

            // While Answer is set, ServiceHost's middleware answers 200 with this HTML before the
            // real service sees the call, so the client gets a success status with a body that is
            // not JSON and fails to read it with a SerializationException.
            ServiceHost.Answer = "<html><body>Sign in to use this network</body></html>";
            try
            {
                answer = sync(ticket);
            }
            finally
            {
                // Reset in finally: Answer is static, and if it stayed set, every later call of
                // every test would get this page.
                ServiceHost.Answer = null;
            }
            Assert.Null(answer.Item1);
            Assert.IsType<SerializationException>(answer.Item2);
        }

        #endregion

        #region Sync and the request kinds

        [Fact]
        public void SyncData_FullSyncGivesTheCategoriesAndADeltaBringsAFolderAnotherDeviceCreated()
        {
            string ticket = NewUser();
            Device phone = new Device(ticket);
            // Two devices of one ticket: other writes through its AppData, and phone reads the
            // change back through its delta sync.
            Device other = new Device(ticket);
            Folder folder = new Folder(Guid.Empty, Folder.WorkFolderId, "project", false, null, null);

            // phone's full sync in the constructor already gave the five categories under the
            // root, in this order.
            Assert.Equal(new[] { "work", "family", "friends", "health", "spirit" }, phone.Data.FolderCollection.Root.Children.Select(item => item.Name));
            // The folder is created under the work category through other's AppData; phone sees
            // "project" only through the delta after its _foldersSyncTime.
            Assert.Equal(RequestResult.Succeeded, Send(done => new FolderRequest(done, ticket, other.Data).Create(folder)));
            phone.Sync();

            Assert.Equal("project", phone.Data.FolderCollection[Folder.WorkFolderId].Children.Single().Name);
        }

        [Fact]
        public void GoalRequest_CreateAndDeleteComeBackInTheOtherDevicesSync()
        {
            string ticket = NewUser();
            Device phone = new Device(ticket);
            Device other = new Device(ticket);
            Goal goal = new Goal(Guid.Empty, Folder.HealthFolderId, Goal.RootGoalId, "run a marathon");

            Assert.Equal(RequestResult.Succeeded, Send(done => new GoalRequest(done, ticket, other.Data).Create(goal)));
            phone.Sync();
            Assert.Equal("run a marathon", phone.Data.GoalCollection[goal.Id].Description);

            // A delete must come back in the delta too, so phone drops the goal it received after
            // the create.
            Assert.Equal(RequestResult.Succeeded, Send(done => new GoalRequest(done, ticket, other.Data).Delete(goal.Id)));
            phone.Sync();
            Assert.False(phone.Data.GoalCollection.ContainsKey(goal.Id));
        }

        [Fact]
        public void TaskRequest_TaskWithTimeSpentAndCompletionComesBackInTheOtherDevicesSync()
        {
            string ticket = NewUser();
            Device phone = new Device(ticket);
            Device other = new Device(ticket);
            Task task = NewTask("report", Folder.WorkFolderId);

            Assert.Equal(RequestResult.Succeeded, Send(done => new TaskRequest(done, ticket, other.Data).Create(task)));
            // Later time and the completion, as TaskRequest sends them for a task on the service.
            Assert.True(TestStore.Wait<bool>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.UpdateTaskCompleted += (succeeded, e) => set(succeeded);
                // 120 for both the total and today's time replaces the task's 1.5 hours, so the
                // synced task must show 120 in both fields.
                service.UpdateTaskTimeSpentAsync(ticket, task.Id, DateTime.Today, 120, 120);
            }));
            Assert.True(TestStore.Wait<bool>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.UpdateTaskCompleted += (succeeded, e) => set(succeeded);
                service.UpdateTaskCompletedDateAsync(ticket, task.Id, Guid.Empty, DateTime.Today.ToUniversalTime());
            }));
            phone.Sync();

            Task synced = phone.Data.TaskCollection[task.Id];
            Assert.Equal(new[] { 120, 120 }, new[] { synced.TimeSpent, synced.TimeSpentToday });
            Assert.True(synced.IsCompleted);
        }

        [Fact]
        public void SyncTasks_AFullSyncOnAPhoneWithDayFirstDatesKeepsTasksCompletedSinceTheStartDate()
        {
            string ticket = NewUser();
            Task task = NewTask("report", Folder.WorkFolderId);
            // The completion is fifteen days after the range's start date below and sixteen days
            // before its end, so the task must be answered in each culture.
            task.CompletedDate = new DateTime(2026, 3, 20, 0, 0, 0, DateTimeKind.Utc);
            Assert.True(TestStore.Wait<bool>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.UpdateTaskCompleted += (succeeded, e) => set(succeeded);
                // Created straight through the service with the completion already set, without
                // any Device or AppData.
                service.CreateTaskAsync(ticket, task);
            }));

            // 05/03/2026 on a British phone, 5/3/2569 on a Thai one, whose year is the Buddhist one.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is set only around the sync and put back in finally, so a failing call
            // does not leave later tests running with a day-first culture.
            foreach (string name in new[] { "en-GB", "th-TH" })
            {
                CultureInfo.CurrentCulture = new CultureInfo(name);
                SyncTasksResult synced;
                try
                {
                    synced = TestStore.Wait<SyncTasksResult>(set =>
                    {
                        TimeRecorderService service = new TimeRecorderService();
                        service.SyncTasksCompleted += (result, e) => set(result);
                        service.SyncTasksAsync(ticket, 0, new DateTime(2026, 3, 5), new DateTime(2026, 4, 5), 0);
                    });
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }

                // Exactly the one task: a range read so that the task is dropped, or a task
                // answered twice, fails here.
                Assert.Equal(new[] { task.Id }, synced.Tasks.Select(item => item.Id));
            }
        }

        [Fact]
        public void TaskRequest_LoadAsyncAnswersTheFoldersTasks()
        {
            string ticket = NewUser();
            Device phone = new Device(ticket);
            Task work = NewTask("report", Folder.WorkFolderId);
            Task family = NewTask("picnic", Folder.FamilyFolderId);
            // Both creates go through phone.Data, and their results are not asserted; what this
            // test checks is LoadAsync's answer.
            Send(done => new TaskRequest(done, ticket, phone.Data).Create(work));
            Send(done => new TaskRequest(done, ticket, phone.Data).Create(family));

            // LoadAsync's callback gets the task array itself, so set takes it as it is; asking
            // for the work folder must leave out the family task.
            Task[] tasks = TestStore.Wait<Task[]>(set => new TaskRequest(loaded => set(loaded), ticket, phone.Data).LoadAsync(Folder.WorkFolderId));

            Assert.Equal(new[] { work.Id }, tasks.Select(item => item.Id));
        }

        [Fact]
        public void TodayTasksRequest_PicksComeBackInTheOtherDevicesSync()
        {
            string ticket = NewUser();
            Device phone = new Device(ticket);
            Device other = new Device(ticket);
            Task task = NewTask("report", Folder.WorkFolderId);
            // The task fills the first of the six slots, and the other five hold Guid.Empty.
            Guid[] sixTaskIds = { task.Id, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty };

            // The task is created before the picks that name it.
            Assert.Equal(RequestResult.Succeeded, Send(done => new TaskRequest(done, ticket, other.Data).Create(task)));
            Assert.Equal(RequestResult.Succeeded, Send(done => new TodayTasksRequest(done, ticket, other.Data).Create(new TodayTasks(DateTime.Today, sixTaskIds))));
            phone.Sync();

            // The whole array comes back in slot order, including the five Guid.Empty entries, and
            // the task itself is marked as picked for today.
            Assert.Equal(sixTaskIds, phone.Data.TodayTasks.SixTaskIds);
            Assert.True(phone.Data.TaskCollection[task.Id].IsTodayTasksToday);
        }

        [Fact]
        public void BalanceRequest_BalanceComesBackInTheOtherDevicesSync()
        {
            string ticket = NewUser();
            Device phone = new Device(ticket);
            Device other = new Device(ticket);

            // All five values must come back; comparing with a new Balance relies on Balance's own
            // equality.
            Assert.Equal(RequestResult.Succeeded, Send(done => new BalanceRequest(done, ticket, other.Data).Update(new Balance(10, 8, 4, 3, 2))));
            phone.Sync();

            Assert.Equal(new Balance(10, 8, 4, 3, 2), phone.Data.Balance);
        }

        #endregion

        #region Replay

        [Fact]
        public void ModifiedRequest_ReplaysEditsMadeWhileTheServiceWasDown()
        {
            string ticket = NewUser();
            Device phone = new Device(ticket);
            Device other = new Device(ticket);
            Folder folder = new Folder(Guid.Empty, Folder.FamilyFolderId, "holiday", false, null, null);
            // The task is put in the folder created during the same outage, so the replay carries
            // a task whose folder the service only learns of in that same replay.
            Task task = NewTask("book the flights", folder.Id);

            // With IsDown set, ServiceHost answers 503 to every call, so both creates report
            // Failed and stay in other's list of modified objects.
            ServiceHost.IsDown = true;
            try
            {
                Assert.Equal(RequestResult.Failed, Send(done => new FolderRequest(done, ticket, other.Data).Create(folder)));
                Assert.Equal(RequestResult.Failed, Send(done => new TaskRequest(done, ticket, other.Data).Create(task)));
            }
            finally
            {
                // Reset in finally, so a failing assert does not leave the service down for later
                // tests.
                ServiceHost.IsDown = false;
            }
            // The edits kept while the service was down are read once and handed to
            // ModifiedRequest, which replays them.
            List<ModificationInfo<object>> pending = other.Data.GetModifiedObjects();
            Assert.Equal(RequestResult.Succeeded, Send(done => new ModifiedRequest(done, ticket, other.Data).ExecuteAsync(pending)));
            phone.Sync();
            // other syncs as well, so the last assert sees its pending list after both the replay
            // and a sync.
            other.Sync();

            Assert.Equal("holiday", phone.Data.FolderCollection[folder.Id].Name);
            // 90 is NewTask's 1.5 hours in minutes, which shows the task's time came through the
            // replay.
            Assert.Equal(90, phone.Data.TaskCollection[task.Id].TimeSpentToday);
            // After the replay and the sync nothing stays pending, so these edits would not be
            // sent again.
            Assert.Empty(other.Data.GetModifiedObjects());
        }

        #endregion
    }
}
