/*
 * Seeds the service with a second login's ticket, adding tasks, six-task picks or balance goals,
 * then syncs the phone and drives the today-tasks pages, the live tile and the balancemeter. Put
 * writes the starting data, and Service reads back the whole sync result, whose TodayTasks entries
 * Picks searches by date. Tasks come from the local NewTask helper, which places each one a number
 * of days from today with hours logged on that day, so the tests hold on whatever day they run.
 */
using System;
using System.Linq;
using LanvoNia;
using MelneRia.Host;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// Today's six tasks, the live tile and the balance meter, run through the phone host as a
    /// user would; the tasks, goals and picks a test starts from are put on the service first.
    /// </summary>
    public class TodayTasksTests
    {
        /// <summary>
        /// The work folder's id as it appears in the BalancemeterPage query string after WorkMark
        /// is tapped.
        /// </summary>
        private const string WorkId = "00000000-0000-0000-0000-000000000101";

        /// <summary>
        /// Runs before each test: it empties the isolated store and sets the simulated service back
        /// up.
        /// </summary>
        public TodayTasksTests()
        {
            TestStore.Clear();
            ServiceHost.IsDown = false;
        }

        #region Helpers

        /// <summary>
        /// A task due on the day so many days from today, with the hours logged on that day.
        /// </summary>
        private static Task NewTask(string subject, Guid folderId, int days, double hours)
        {
            // Start and due are the same day, written as text, and the day is also passed as a
            // date with the hours given twice. For example, days -7 and hours 2 log two hours a
            // week ago.
            DateTime day = DateTime.Today.AddDays(days);
            return new Task(Guid.Empty, folderId, subject, day.ToString("yyyy-MM-dd"), day.ToString("yyyy-MM-dd"), 1, 0,
                hours, hours, day, DateTimeEx.MinValue, "", "", "", "", "");
        }

        /// <summary>
        /// Puts the tasks (Task), picks (TodayTasks) or goals (Balance) on the service.
        /// </summary>
        private static void Put(string ticket, params object[] items)
        {
            foreach (object item in items)
            {
                // All three completion events are wired, so the event matching the call can
                // report. Because TestStore.Wait uses TrySetResult, the first value set wins.
                Assert.True(TestStore.Wait<bool>(set =>
                {
                    TimeRecorderService service = new TimeRecorderService();
                    service.UpdateTaskCompleted += (succeeded, e) => set(succeeded);
                    service.UpdateTodayTasksCompleted += (succeeded, e) => set(succeeded);
                    service.UpdateBalanceCompleted += (succeeded, e) => set(succeeded);
                    // Anything that is neither a Task nor a TodayTasks is cast to Balance, so any
                    // other type throws.
                    if (item is Task)
                        service.CreateTaskAsync(ticket, (Task)item);
                    else if (item is TodayTasks)
                        service.CreateTodayTasksAsync(ticket, (TodayTasks)item);
                    else
                        service.UpdateBalanceAsync(ticket, (Balance)item);
                }));
            }
        }

        /// <summary>
        /// What the service holds of the user's tasks, picks and goals.
        /// </summary>
        private static SyncTasksResult Service(string ticket)
        {
            return TestStore.Wait<SyncTasksResult>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.SyncTasksCompleted += (result, e) => set(result);
                service.SyncTasksAsync(ticket, 0, DateTime.UtcNow.AddMonths(-1), DateTime.UtcNow, 0);
            });
        }

        private static Guid[] Picks(SyncTasksResult service, DateTime date)
        {
            // Single throws unless exactly one entry has that date. The date must be at midnight,
            // such as DateTime.Today, to equal Date.Date.
            return service.TodayTasks.Single(item => item.Date.Date == date).SixTaskIds;
        }

        #endregion

        [Fact]
        public void TodayTasksPage_PicksAndTheirOrder_ShowOnTheMainPageAndReachTheService()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            Task report = NewTask("write report", Folder.WorkFolderId, 0, 0);
            Task mom = NewTask("call mom", Folder.FamilyFolderId, 0, 0);
            Put(ticket, report, mom);
            phone.Do("appbar Sync");

            // Rows: 0 work, 1 write report, 2 family, 3 call mom. Tapped in turn, call mom gets 1 and
            // write report 2; then write report's order is set to 1 through the ListPickerPage.
            phone.Do("menu Edit Six Tasks", "select TasksListBox 3", "select TasksListBox 1", "tap TodayOrderTextBlock#0");
            // The order picker lists None as its last choice, at index 6.
            Assert.Contains("   6: None", TestStore.Last(phone.Do("screen")));
            // Index 0 in the picker sets order 1, and save returns to the MainPage.
            string screen = TestStore.Last(phone.Do("select ItemsListBox 0", "appbar save"));

            Assert.StartsWith("== /MainPage.xaml ==", screen);
            // Carriage returns are removed so the two rows match whatever the line endings.
            Assert.Contains("   0: 1 | write report | work | 0 hr\n   1: 2 | call mom | family | 0 hr", screen.Replace("\r", ""));
            phone.Do("appbar Sync");
            // The two picks fill the first two of the six slots, and the third slot stays
            // Guid.Empty.
            Assert.Equal(new[] { report.Id, mom.Id, Guid.Empty }, Picks(Service(ticket), DateTime.Today).Take(3));
        }

        [Fact]
        public void TodayTasksPage_SearchFilterNewTaskAndTomorrow()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            Task report = NewTask("write report", Folder.WorkFolderId, 0, 0);
            Put(ticket, report, NewTask("call mom", Folder.FamilyFolderId, 30, 0));
            phone.Do("appbar Sync", "menu Edit Six Tasks");

            // Searching for "mom" hides the task whose title does not contain it.
            string screen = TestStore.Last(phone.Do("appbar search", "type SearchTextBox mom"));
            Assert.DoesNotContain("write report", screen);
            Assert.Contains("   3: call mom | family |", screen);
            // The future tasks filter leaves out what is due today.
            screen = TestStore.Last(phone.Do("appbar search", "appbar filter", "choose 3"));
            Assert.DoesNotContain("write report", screen);
            Assert.Contains("call mom", screen);
            phone.Do("appbar filter", "choose 3");

            // A pick made for tomorrow, then a new task: the pick is kept on the way back.
            phone.Do("menu tomorrow", "select TasksListBox 1", "menu new task", "type TitleTextBox run 5k", "appbar save");
            screen = TestStore.Last(phone.Do("screen"));
            Assert.Contains("TodayTasksPivot: pivot 0 of tomorrow, about", screen);
            Assert.Contains("run 5k | work |", screen);
            // On tomorrow's pivot item, write report keeps its order of 1 after the round trip
            // through the new-task page.
            Assert.Matches(@"write report \| work \| [^\n]* \| 1\r?\n", screen);

            screen = TestStore.Last(phone.Do("appbar save"));
            // Back on the MainPage, today's list holds only its add-task entry, because the pick
            // belongs to tomorrow.
            Assert.Contains("TodayTasksListBox: list\n\"add task\"", screen.Replace("\r", ""));
            phone.Do("appbar Sync");
            // On the service, the first of tomorrow's slots holds write report.
            Assert.Equal(report.Id, Picks(Service(ticket), DateTime.Today.AddDays(1))[0]);
        }

        [Fact]
        public void Tile_AfterPicksChange_ShowsOpenPicksOverdueCountAndFirstOpenPick()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            // Pay bill is due yesterday and write report is due today.
            Put(ticket, NewTask("write report", Folder.WorkFolderId, 0, 0), NewTask("pay bill", Folder.FamilyFolderId, -1, 0));
            phone.Do("appbar Sync");

            // Rows 1 and 3 of the six-tasks page pick both tasks, since each follows its
            // category's header row.
            string shown = phone.Do("menu Edit Six Tasks", "select TasksListBox 1", "select TasksListBox 3", "appbar save", "tiles");
            // The count is 1, and the back of the tile shows write report, the first open pick.
            Assert.Contains("count 1, back title \"work\", back \"write report\", background /images/Background2.png", shown);

            // Counting only the picks with no time today, a half hour on write report leaves pay bill.
            shown = phone.Do("menu Help", "select TileDisplayTypeListPicker 1", "back", "select TodayTasksListBox 0", "choose 1", "tiles");
            Assert.Contains("count 1, back title \"family\", back \"pay bill\", background /images/Background1.png", shown);
        }

        [Fact]
        public void TodayList_HalfHourAndCompletingAPick_ReachTheTileAndTheService()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            Task report = NewTask("write report", Folder.WorkFolderId, 0, 0);
            // The picks are put straight on the service: write report in the first slot and the
            // other five empty.
            Put(ticket, report, new TodayTasks(DateTime.Today, new[] { report.Id, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty }));
            phone.Do("appbar Sync");

            string screen = TestStore.Last(phone.Do("select TodayTasksListBox 0"));
            // In the command list, index 1 logs half an hour and index 5 marks the task complete.
            Assert.Contains("  1:   + 0.5hr", screen);
            Assert.Contains("  5:   mark complete", screen);
            screen = TestStore.Last(phone.Do("choose 1"));
            Assert.Contains("   0: 1 | write report | work | 0.5 hr", screen);

            // Completing the pick changes the tile's background, and after the sync the command
            // offers to undo the completion.
            string shown = phone.Do("select TodayTasksListBox 0", "choose 5", "tiles", "appbar Sync", "select TodayTasksListBox 0");
            Assert.Contains("background /images/Background_.png", shown);
            Assert.Contains("  5:   mark as not complete", TestStore.Last(shown));
            Task saved = Service(ticket).Tasks.Single(item => item.Id == report.Id);
            Assert.True(saved.IsCompleted);
            // The half hour reaches the service as 30 minutes in today's time log.
            Assert.Equal(30, saved.GetTimeLog(DateTime.Today).TimeSpent);
        }

        [Fact]
        public void Balancemeter_PositionsFromLoggedTimeAndTheCategoryPage()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            // 1000 minutes of work a week ago against 10 hours a week; nothing against family's 5;
            // two hours with friends, who have no goal.
            Put(ticket, new Balance(10, 5, 0, 0, 0), NewTask("old project", Folder.WorkFolderId, -7, 1000 / 60.0),
                NewTask("choir", Folder.FriendsFolderId, -7, 2));

            string screen = TestStore.Last(phone.Do("appbar Sync"));
            // Each category's mark is placed from its logged time and goal. Friends, which has no
            // goal, still gets a mark.
            Assert.Contains("WorkMark: mark at top 90", screen);
            Assert.Contains("FamilyMark: mark at top 120", screen);
            Assert.Contains("FriendsMark: mark at top 100", screen);

            // Tapping a mark opens its category's page, keyed by the folder id in the query
            // string, with every slider disabled.
            screen = TestStore.Last(phone.Do("tap WorkMark"));
            Assert.StartsWith("== /BalancemeterPage.xaml?id=" + WorkId + " ==", screen);
            Assert.Contains("GoalSlider: slider 10 (disabled)", screen);
            Assert.Contains("TimeSpentSlider: slider 14 (disabled)", screen);
            Assert.Contains("TimeSpentGoalSlider: slider 145 (disabled)", screen);
            Assert.Contains("TasksCompletedSlider: slider 0 (disabled)", screen);
            screen = TestStore.Last(phone.Do("tap FamilyMark"));
            Assert.Contains("GoalSlider: slider 5 (disabled)", screen);
            Assert.Contains("TimeSpentGoalSlider: slider 0 (disabled)", screen);
            // Friends has no goal, so its goal slider stays at 0, like family's with no time
            // logged.
            Assert.Contains("TimeSpentGoalSlider: slider 0 (disabled)", TestStore.Last(phone.Do("tap FriendsMark")));
            // The second pivot item leads to the about page.
            Assert.Contains("/Home/AboutBalancemeterPage", TestStore.Last(phone.Do("select BalancemeterPivot 1")));
        }

        [Fact]
        public void BalancemeterSettings_SavesGoalsLocallyAndOnTheService_TextThatIsNoNumberKeepsTheGoal()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            // Family starts with a goal of 4 on the service, and the sync copies it to the phone.
            Put(ticket, new Balance(0, 4, 0, 0, 0));
            phone.Do("appbar Sync");

            // Text that is not a number leaves family's goal at 4, while work's 8 is saved.
            string screen = TestStore.Last(phone.Do("menu Edit balancemeter", "type WorkTextBox 8", "type FamilyTextBox lots", "appbar save"));
            Assert.StartsWith("== /MainPage.xaml ==", screen);

            screen = TestStore.Last(phone.Do("menu Edit balancemeter"));
            Assert.Contains("WorkTextBox: box \"8\"", screen);
            Assert.Contains("FamilyTextBox: box \"4\"", screen);
            // The service received both values: 8 for work and the kept 4 for family.
            Assert.Equal(new Balance(8, 4, 0, 0, 0), Service(ticket).Balance);
        }
    }
}
