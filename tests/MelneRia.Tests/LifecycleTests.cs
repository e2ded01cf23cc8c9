using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LanvoNia;
using MelneRia.Host;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// The app's lifecycle, run through the phone host as a user would: the background agent
    /// scheduled while the app is away, its runs in a process of its own and the app's return to
    /// what it synced; the trial's ads and Buy button.
    /// </summary>
    public class LifecycleTests
    {
        private const string ScheduledAgent = "scheduled task MelneRiaPeriodicAgent";

        public LifecycleTests()
        {
            TestStore.Clear();
            ServiceHost.IsDown = false;
        }

        #region Helpers

        /// <summary>
        /// The phone host started as from the README, in a process of its own on an isolated store
        /// of its own: the app and the agent's process the host starts both run PhoneHost.dll, so
        /// they share its store, as on the phone. (In this process the store would be the test
        /// host's, which the agent's process does not see.)
        /// </summary>
        private sealed class ConsolePhone : IDisposable
        {
            private const string Mark = "--mark--";
            private readonly string _store = Path.Combine(Path.GetTempPath(), "melneria-" + Guid.NewGuid().ToString("N"));
            private readonly Process _process;

            public ConsolePhone()
            {
                ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
                info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"));
                info.Environment["XDG_DATA_HOME"] = _store;
                info.Environment["TIMERECORDER_HOST"] = ServiceHost.Url;
                info.RedirectStandardInput = true;
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                _process = Process.Start(info);
            }

            /// <summary>
            /// Types the lines; answers what the phone printed meanwhile. An unknown command typed
            /// after them marks the end.
            /// </summary>
            public string Do(params string[] lines)
            {
                foreach (string line in lines.Concat(new[] { Mark }))
                    _process.StandardInput.WriteLine(line);
                StringBuilder shown = new StringBuilder();
                while (true)
                {
                    System.Threading.Tasks.Task<string> read = _process.StandardOutput.ReadLineAsync();
                    Assert.True(read.Wait(TimeSpan.FromSeconds(90)), "the phone did not answer: " + shown);
                    Assert.True(read.Result != null, "the phone ended: " + shown);
                    if (read.Result == "error: unknown command: " + Mark)
                        return shown.ToString();
                    shown.AppendLine(read.Result);
                }
            }

            /// <summary>
            /// A new user signs up; answers the user's name.
            /// </summary>
            public string SignUp()
            {
                string userName = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
                string shown = Do("tap SignUpButton", "type UserNameTextBox " + userName, "type EmailTextBox " + userName + "@example.com",
                    "type PasswordTextBox1 secret1", "type PasswordTextBox2 secret1", "tap SignUpButton");
                Assert.StartsWith("== /MainPage.xaml ==", TestStore.Last(shown));
                return userName;
            }

            /// <summary>
            /// Saves a new task from the MainPage.
            /// </summary>
            public void NewTask(string subject)
            {
                Assert.StartsWith("== /MainPage.xaml ==", TestStore.Last(Do("appbar 0", "type TitleTextBox " + subject, "appbar save")));
            }

            /// <summary>
            /// Leaves one of the app's files in the phone's store half written.
            /// </summary>
            public void Spoil(string fileName)
            {
                foreach (string path in Directory.GetFiles(_store, fileName, SearchOption.AllDirectories))
                    File.WriteAllText(path, "{");
            }

            public void Dispose()
            {
                _process.StandardInput.Close();
                if (!_process.WaitForExit(10000))
                    _process.Kill(true);
                _process.Dispose();
                Directory.Delete(_store, true);
            }
        }

        /// <summary>
        /// Another client of the user creates a task on the service: due yesterday, so overdue,
        /// with a reminder in two hours.
        /// </summary>
        private static void CreateTask(string ticket, string subject)
        {
            Task task = new Task
            {
                FolderId = Folder.WorkFolderId,
                Subject = subject,
                StartDate = DateTime.UtcNow.Date.AddDays(-2),
                EndDate = DateTime.UtcNow.Date.AddDays(-1),
                ReminderDateTime = DateTime.UtcNow.AddHours(2)
            };
            Assert.True(TestStore.Wait<bool>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.UpdateTaskCompleted += (succeeded, e) => set(succeeded);
                service.CreateTaskAsync(ticket, task);
            }));
        }

        /// <summary>
        /// The subjects of the user's tasks on the service.
        /// </summary>
        private static string[] Subjects(string ticket)
        {
            return TestStore.Wait<string[]>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.SyncTasksCompleted += (result, e) => set(result.Tasks.Select(task => task.Subject).ToArray());
                service.SyncTasksAsync(ticket, 0, DateTime.UtcNow.AddMonths(-1), DateTime.UtcNow, 0);
            });
        }

        #endregion

        [Fact]
        public void LeavingTheApp_SchedulesTheAgent_ComingBackRemovesIt()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);

            Assert.DoesNotContain(ScheduledAgent, phone.Do("reminders"));
            Assert.Contains(ScheduledAgent, phone.Do("deactivate", "reminders"));
            Assert.DoesNotContain(ScheduledAgent, phone.Do("activate", "reminders"));
            Assert.Contains(ScheduledAgent, phone.Do("close", "reminders"));
        }

        [Fact]
        public void Agent_WithPendingEdits_SyncsAndUploads_AndTheAppReloadsWhatItSynced()
        {
            using (ConsolePhone phone = new ConsolePhone())
            {
                string userName = phone.SignUp();
                ServiceHost.IsDown = true;
                phone.NewTask("written offline");
                ServiceHost.IsDown = false;
                string ticket = TestStore.Login(userName);
                CreateTask(ticket, "from the web");

                Assert.Contains("agent: completed", phone.Do("deactivate", "agent"));

                Assert.Contains("written offline", Subjects(ticket));
                // The agent's tile: the overdue task from the web counted.
                Assert.Contains("title \"MelneRia\", count 1,", phone.Do("tiles"));
                string shown = phone.Do("activate", "reminders", "select MainPivot 1");
                Assert.Contains(": \"from the web\" at ", shown);
                Assert.Contains("from the web |", TestStore.Last(shown));
            }
        }

        [Fact]
        public void Agent_UploadsSixPendingEditsARun()
        {
            using (ConsolePhone phone = new ConsolePhone())
            {
                string ticket = TestStore.Login(phone.SignUp());
                ServiceHost.IsDown = true;
                for (int i = 1; i <= 7; i++)
                    phone.NewTask("edit " + i);
                ServiceHost.IsDown = false;

                phone.Do("deactivate", "agent");
                Assert.Equal(6, Subjects(ticket).Length);
                phone.Do("agent");
                Assert.Equal(7, Subjects(ticket).Length);
            }
        }

        [Fact]
        public void Agent_WithNothingPending_SyncsOnlyInAResourceIntensiveRun_AndThenOnlyAfter12Hours()
        {
            using (ConsolePhone phone = new ConsolePhone())
            {
                string ticket = TestStore.Login(phone.SignUp());
                CreateTask(ticket, "first from the web");

                Assert.DoesNotContain("first from the web |", TestStore.Last(phone.Do("deactivate", "agent", "activate", "select MainPivot 1")));
                CreateTask(ticket, "second from the web");
                phone.Do("deactivate", "agent resource");
                CreateTask(ticket, "third from the web");
                // The last sync, just recorded, is not 12 hours old.
                string screen = TestStore.Last(phone.Do("agent resource", "activate", "select MainPivot 1"));

                Assert.Contains("second from the web |", screen);
                Assert.DoesNotContain("third from the web |", screen);
            }
        }

        [Fact]
        public void ComingBackAfterTheAgentSynced_ToDataThatDoesNotLoad_SyncsItAllAgain()
        {
            using (ConsolePhone phone = new ConsolePhone())
            {
                phone.SignUp();
                phone.NewTask("kept");
                phone.Do("deactivate", "agent resource");
                phone.Spoil("Tasks.txt");

                // The data is reset; a shake syncs it from the service again, in full.
                string screen = TestStore.Last(phone.Do("activate", "shake", "wait 1", "select MainPivot 1"));
                Assert.Contains("kept |", screen);
            }
        }

        [Fact]
        public void Trial_ShowsAdsOnTheMainTodayTasksAndBalancemeterPages_AndBuyOpensTheMarketplace()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);

            Assert.Contains("\nad\n", TestStore.Last(phone.Do("screen")));
            Assert.Contains("launched: Marketplace", phone.Do("appbar Buy"));
            Assert.Contains("\nad\n", TestStore.Last(phone.Do("menu Edit Six Tasks")));
            phone.Do("back");
            string screen = TestStore.Last(phone.Do("open /BalancemeterPage.xaml?id=" + Folder.WorkFolderId));
            Assert.StartsWith("== /BalancemeterPage.xaml", screen);
            Assert.Contains("\nad\n", screen);
        }
    }
}
