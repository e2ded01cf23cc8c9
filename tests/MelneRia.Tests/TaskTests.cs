/*
 * Drives the phone host through the task screens as a user would, then checks the result on screen
 * and on the service. Each test signs up a new user through SignedUp and builds tasks with
 * NewTask. It reaches rows and their commands through Row and Choose, and reads the service's copy
 * back with a second login's ticket through ServiceTasks. Screens are read as text: TestStore.Last
 * keeps only the final page a Do call printed, and the regexes parse index numbers out of it. One
 * rule test bypasses the screens and calls AppData and TaskRequest directly, reading the requests
 * recorded in ServiceHost.Calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LanvoNia;
using MelneRia.Host;
using TimeRecorderSite.Models;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// Tasks through the phone host: the TaskPage and its pickers, the task list's command list,
    /// reminders and tiles; and the rules they rest on.
    /// </summary>
    public class TaskTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It empties
        /// the isolated store the app and its agent read, and sets the simulated service back up
        /// after any test that marked it down.
        /// </summary>
        public TaskTests()
        {
            TestStore.Clear();
            ServiceHost.IsDown = false;
        }

        #region Helpers

        private static List<Task> ServiceTasks(string ticket)
        {
            // Uses a separate client, as another device would, so the result shows what the
            // phone's sync uploaded. The window runs from one month ago to now, and only the Tasks
            // list is kept.
            return TestStore.Wait<SyncTasksResult>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.SyncTasksCompleted += (result, e) => set(result);
                service.SyncTasksAsync(ticket, 0, DateTime.UtcNow.AddMonths(-1), DateTime.UtcNow, 0);
            }).Tasks;
        }

        /// <summary>
        /// Waits only on UpdateTaskCompleted, and callers pass Update, Delete and Create calls
        /// through it. A call that reported through another event would make TestStore.Wait fail
        /// with "no answer" after ten seconds.
        /// </summary>
        private static bool Send(Action<TimeRecorderService> call)
        {
            return TestStore.Wait<bool>(set =>
            {
                TimeRecorderService service = new TimeRecorderService();
                service.UpdateTaskCompleted += (succeeded, e) => set(succeeded);
                call(service);
            });
        }

        /// <summary>
        /// A phone on the MainPage of a new user once its first sync has ended: the progress
        /// indicator shows until then.
        /// </summary>
        private static PhoneHost SignedUp(out string userName)
        {
            PhoneHost phone = TestStore.SignedUp(out userName);
            // Polls at most 50 times with 0.2 second waits, about ten seconds in all, reading only
            // the last screen each time. If the indicator still shows after that, the phone is
            // returned anyway.
            for (int i = 0; i < 50 && TestStore.Last(phone.Do("screen")).Contains("progress: "); i++)
                phone.Do("wait 0.2");
            return phone;
        }

        /// <summary>
        /// Creates a task on the TaskPage with a title, a start date and more lines, and saves it.
        /// </summary>
        /// <summary>
        /// Creates a task with a title, a start (and due) date and the further lines, and saves it.
        /// </summary>
        private static void NewTask(PhoneHost phone, string title, string startDate, params string[] more)
        {
            // Start and due are set to the same day, and the TaskPage stays open for the extra
            // lines.
            phone.Do("appbar New task", "type TitleTextBox " + title, "date StartDatePicker " + startDate, "date EndDatePicker " + startDate);
            // The extra lines run on the still-open TaskPage before save, so they can switch pivot
            // items or open pickers first.
            phone.Do(more.Concat(new[] { "appbar save" }).ToArray());
        }

        /// <summary>
        /// Taps the task in the task list: its command list shows.
        /// </summary>
        private static string Row(PhoneHost phone, string title)
        {
            // Switches to the task list and takes the row index printed before the title. The
            // trailing " \|" keeps "Walk" from matching the row of "Walk the dog". Regex.Escape
            // lets titles with parentheses, such as "Report (mine)", match literally.
            string row = Regex.Match(TestStore.Last(phone.Do("select MainPivot 1")), "(\\d+): " + Regex.Escape(title) + " \\|").Groups[1].Value;
            return TestStore.Last(phone.Do("select TasksListBox " + row));
        }

        private static string Choose(PhoneHost phone, string shown, string command)
        {
            // Finds the index of the line that ends with the command, allowing padding after the
            // colon and a trailing carriage return. For the line "  1:   + 0.5hr" it sends "choose
            // 1".
            string index = Regex.Match(shown, "(\\d+): +" + Regex.Escape(command) + "\\r?$", RegexOptions.Multiline).Groups[1].Value;
            return TestStore.Last(phone.Do("choose " + index));
        }

        private static string[] Reminders(PhoneHost phone)
        {
            // The host prints each reminder on one line starting with "reminder ". TrimEnd drops a
            // trailing carriage return so the assertions can compare whole lines.
            return Regex.Matches(phone.Do("reminders"), "^reminder .*$", RegexOptions.Multiline).Select(item => item.Value.TrimEnd()).ToArray();
        }

        #endregion

        #region Jobs

        [Fact]
        public void NewTask_EveryFieldIsSavedOnTheServiceAndTheTaskShowsUnderItsCategory()
        {
            string userName;
            PhoneHost phone = SignedUp(out userName);

            // Save stays disabled until a title is typed.
            Assert.Contains("appbar 0: save (disabled)", TestStore.Last(phone.Do("appbar New task")));
            // The recurrence editor starts with today's weekday checked, so that box is unchecked
            // first. The weekly days then end up as exactly Tuesday and Thursday on whatever day
            // the test runs.
            phone.Do("type TitleTextBox Buy milk", "date StartDatePicker 2030-01-08", "date EndDatePicker 2030-01-10",
                "tap PriorityButton", "tap Q3TextBlock", "appbar ok", "slide BudgetSlider 3", "slide TimeSlider 1.5",
                "appbar folder", "select FolderListBox 1", "select TaskPivot 1", "type NotesTextBox some notes",
                "type UrlTextBox example.com", "type PhoneTextBox 555-1234", "type LocationTextBox Main St",
                "time ReminderTimePicker 09:30", "select TaskPivot 2", "select RecurrenceListPicker 2",
                "type WeeklyTextBox 2", "uncheck " + DateTime.Today.DayOfWeek + "CheckBox", "check TuesdayCheckBox", "check ThursdayCheckBox");
            // The list is captured before the sync so it shows the local copy. The sync that
            // follows uploads the task for the checks on the service.
            string tasks = TestStore.Last(phone.Do("appbar save", "select MainPivot 1"));
            phone.Do("select MainPivot 0", "appbar Sync");

            // The category's header row comes before its task. The task row shows the category,
            // the notes in parentheses and the start-to-due range.
            Assert.Matches("1: family \\| \\+\\s+2: Buy milk \\| family \\(some notes\\) \\| 01/08/2030 - 01/10/2030", tasks);
            Task master = ServiceTasks(TestStore.Login(userName)).Single(item => item.IsRecurringMasterTask);
            // Slider hours arrive as minutes: a budget of 3 gives 180 and time spent of 1.5 gives
            // 90. The third quadrant is saved as priority 2.
            Assert.Equal(new object[] { "Buy milk", Folder.FamilyFolderId, new DateTime(2030, 1, 8), 2, 2, 180, 90, "some notes", "example.com", "555-1234", "Main St" },
                new object[] { master.Subject, master.FolderId, master.StartDate, master.RecurrenceDuration, master.Priority, master.TimeBudget, master.TimeSpent, master.Notes, master.Url, master.Phone, master.Location });
            // The service's reminder time is converted to local time here. It combines the start
            // date with the picked reminder time.
            Assert.Equal(new DateTime(2030, 1, 8, 9, 30, 0, DateTimeKind.Local), master.ReminderDateTime.ToLocalTime());
            Assert.Equal(new TaskWeeklyRecurrence(2, RecurrenceDayOfWeek.Tuesday | RecurrenceDayOfWeek.Thursday), master.Recurrence);
        }

        [Fact]
        public void NewTask_EachKindOfRecurrenceIsSaved()
        {
            string userName;
            PhoneHost phone = SignedUp(out userName);

            // Picker index 1 is daily, 3 is monthly and 4 is yearly; 2 is weekly, as in the test
            // above. All three tasks start on the same day.
            NewTask(phone, "daily", "2030-01-08", "select TaskPivot 2", "select RecurrenceListPicker 1", "type DailyTextBox 3");
            NewTask(phone, "monthly", "2030-01-08", "select TaskPivot 2", "select RecurrenceListPicker 3", "type MonthlyTextBox 2");
            NewTask(phone, "yearly", "2030-01-08", "select TaskPivot 2", "select RecurrenceListPicker 4", "type YearlyTextBox 1");
            phone.Do("appbar Sync");

            // Keeps the tasks whose IsRecurringTask is false. ToDictionary throws on a repeated
            // subject, so each title must leave exactly one such task.
            Dictionary<string, TaskRecurrence> saved = ServiceTasks(TestStore.Login(userName)).Where(item => !item.IsRecurringTask).ToDictionary(item => item.Subject, item => item.Recurrence);
            Assert.Equal(new TaskDailyRecurrence(3), saved["daily"]);
            // The monthly rule takes its day of month, 8, from the start date; the yearly rule
            // takes the whole start date.
            Assert.Equal(new TaskMonthlyRecurrence(2, 8), saved["monthly"]);
            Assert.Equal(new TaskYearlyRecurrence(1, new DateTime(2030, 1, 8)), saved["yearly"]);
        }

        [Fact]
        public void EditTask_ShowsTheSavedValuesKeepsTheChangesAndDeletes()
        {
            string userName;
            PhoneHost phone = SignedUp(out userName);
            // The fourth quadrant is saved and later shown back as priority "3".
            NewTask(phone, "Walk", "2030-01-08", "tap PriorityButton", "tap Q4TextBlock", "appbar ok");

            // For a task with no recurrence, the first entry in the command list is edit.
            Assert.Matches("0: edit\\r?\\n", Row(phone, "Walk"));
            string shown = TestStore.Last(phone.Do("choose 0"));
            phone.Do("type TitleTextBox Walk the dog", "check IsCompletedToggleSwitch", "slide BudgetSlider 2", "appbar save");
            // Finding the row under the new title shows that the rename reached the list.
            Row(phone, "Walk the dog");
            string edited = TestStore.Last(phone.Do("choose 0"));
            // Delete on the edit page returns to a screen on which the title no longer appears.
            string deleted = TestStore.Last(phone.Do("appbar delete"));

            Assert.Matches("TitleTextBox: box \"Walk\"\\s+.*\\s+StartDatePicker: picker  \"01/08/2030\"(.|\\s)*PriorityButton: button \"3\"", shown);
            Assert.Matches("TitleTextBox: box \"Walk the dog\"(.|\\s)*switch completed on(.|\\s)*BudgetSlider: slider 2", edited);
            Assert.DoesNotContain("Walk", deleted);
        }

        [Fact]
        public void Conflict_AServiceChangeWhileALocalEditIsPendingShowsTheConflictItem()
        {
            string userName;
            PhoneHost phone = SignedUp(out userName);
            NewTask(phone, "Report", "2030-01-08");
            phone.Do("appbar Sync");
            string ticket = TestStore.Login(userName);
            Task theirs = ServiceTasks(ticket).Single();
            theirs.Subject = "Report (theirs)";
            // A second client, logged in separately, renames the synced task on the service before
            // the phone edits it.
            Assert.True(Send(service => service.UpdateTaskAsync(ticket, theirs)));

            Row(phone, "Report");
            // The phone's own rename is still pending when it syncs, so the sync meets the
            // service's other change.
            phone.Do("choose 0", "type TitleTextBox Report (mine)", "appbar save", "select MainPivot 0", "appbar Sync");
            Row(phone, "Report (mine)");
            string page = TestStore.Last(phone.Do("choose 0"));

            // The conflict appears as a fourth pivot item, index 3, which holds the service's
            // version of the task.
            Assert.Contains("TaskPivot: pivot 0 of task, advanced, recurrence, conflict", page);
            Assert.Contains("\"title: Report (theirs)\"", TestStore.Last(phone.Do("select TaskPivot 3")));
        }

        [Fact]
        public void TaskList_TheRowsCheckBoxCompletesTheTaskOnTheService()
        {
            string userName;
            PhoneHost phone = SignedUp(out userName);
            NewTask(phone, "Walk", "2030-01-08");

            // CompletedCheckBox#0 is the checkbox in the first row. The sync then carries the
            // completion to the service.
            phone.Do("select MainPivot 1", "check CompletedCheckBox#0", "select MainPivot 0", "appbar Sync");

            Assert.True(ServiceTasks(TestStore.Login(userName)).Single().IsCompleted);
        }

        [Fact]
        public void CommandList_LogsTime()
        {
            PhoneHost phone = SignedUp(out _);
            NewTask(phone, "Walk", "2030-01-08");

            // Each command returns to the list, so the row is opened again before the next one.
            // 0.5 plus 2 gives 2.5, and the unit changes from "hr" to "hrs".
            Assert.Contains("1: Walk | work | 01/08/2030 | 0.5 hr", Choose(phone, Row(phone, "Walk"), "+ 0.5hr"));
            Assert.Contains("1: Walk | work | 01/08/2030 | 2.5 hrs", Choose(phone, Row(phone, "Walk"), "+ 2hrs"));
        }

        [Fact]
        public void CommandList_CompletingAnOccurrenceCreatesTheNext()
        {
            PhoneHost phone = SignedUp(out _);
            NewTask(phone, "Run", "2030-01-08", "select TaskPivot 2", "select RecurrenceListPicker 1");
            // Row 1 of the six-tasks page picks the task, because row 0 there is its category's
            // header.
            phone.Do("menu Edit Six Tasks", "select TasksListBox 1", "appbar save");

            // Completing a task from today's list swaps its command to the opposite one; undoing
            // the completion restores the original command.
            Choose(phone, TestStore.Last(phone.Do("select TodayTasksListBox 0")), "mark complete");
            string completed = TestStore.Last(phone.Do("select TodayTasksListBox 0"));
            Choose(phone, completed, "mark as not complete");

            Assert.Contains("mark as not complete", completed);
            Assert.Contains("mark complete", TestStore.Last(phone.Do("select TodayTasksListBox 0")));
            phone.Do("back");
            // The occurrence one day after the start stays in the task list even though the
            // completion was undone.
            Assert.Contains("Run | work | 01/09/2030", TestStore.Last(phone.Do("select MainPivot 1")));
        }

        [Fact]
        public void CommandList_EditOneOpensTheOccurrenceAndEditAllTheSeries()
        {
            PhoneHost phone = SignedUp(out _);
            // The weekly series falls on the day the recurrence editor first offers: today's.
            NewTask(phone, "Run", "2030-01-08", "select TaskPivot 2", "select RecurrenceListPicker 2", "type WeeklyTextBox 2");

            // The command list of a recurring task offers edit all at index 1 next to edit at
            // index 0.
            Assert.Contains("1: edit all", Row(phone, "Run"));
            // A single occurrence opens without the recurrence pivot item.
            Assert.Matches("TaskPivot: pivot 0 of task, advanced\\r?\\n", TestStore.Last(phone.Do("choose 0")));
            phone.Do("back");
            Row(phone, "Run");
            phone.Do("choose 1");
            // Edit all opens the series, whose recurrence item keeps the weekly rule, its interval
            // and today's day.
            string series = TestStore.Last(phone.Do("select TaskPivot 2"));

            Assert.Contains("picker repeat \"weekly\"", series);
            Assert.Contains("WeeklyTextBox: box \"2\"", series);
            Assert.Contains(DateTime.Today.DayOfWeek + "CheckBox: [x]", series);
        }

        [Fact]
        public void Reminder_IsScheduledReplacedAndRemovedAndOpensItsTask()
        {
            PhoneHost phone = SignedUp(out _);
            // Setting the reminder time on the advanced pivot item schedules a reminder at that
            // time on the start date.
            NewTask(phone, "Dentist", "2030-01-08", "select TaskPivot 1", "time ReminderTimePicker 09:30");
            string[] scheduled = Reminders(phone);
            Row(phone, "Dentist");
            phone.Do("choose 0", "select TaskPivot 1", "time ReminderTimePicker 10:45", "appbar save");
            string[] replaced = Reminders(phone);
            // The reminder's id, taken from its line, names the task to open, the same way a
            // reminder or tile would.
            string id = Regex.Match(replaced[0], "id=([0-9a-f-]+)").Groups[1].Value;
            string opened = TestStore.Last(phone.Do("open /TaskPage.xaml?tile=true&id=" + id));
            // Tapping ReminderTextBlock and then saving clears the reminder, which the last
            // assertion checks.
            phone.Do("select TaskPivot 1", "tap ReminderTextBlock", "appbar save");

            Assert.Matches("^reminder [0-9a-f-]+: \"Dentist\" at 2030-01-08 09:30, opens /TaskPage.xaml\\?tile=true&id=", Assert.Single(scheduled));
            // Assert.Single shows the edit replaced the reminder instead of adding a second one.
            Assert.Contains("\"Dentist\" at 2030-01-08 10:45", Assert.Single(replaced));
            Assert.Contains("TitleTextBox: box \"Dentist\"", opened);
            Assert.Empty(Reminders(phone));
        }

        [Fact]
        public void PinToStart_CreatesATileThatOpensTheTask()
        {
            PhoneHost phone = SignedUp(out _);
            NewTask(phone, "Walk", "2030-01-08");
            Row(phone, "Walk");
            phone.Do("choose 0", "menu pin to Start");

            // The tile opens the same TaskPage URI as a reminder. It shows the title on the front,
            // no count, and the category on the back.
            Assert.Matches("tile /TaskPage.xaml\\?tile=true&id=[0-9a-f-]+: title \"Walk\", count , back title \"work\", back \"Walk\"", phone.Do("tiles"));
        }

        #endregion

        #region Rules

        [Fact]
        public void Update_SendsTheTimeSpentOnlyWhenTodaysTimeChanged()
        {
            string userName;
            SignedUp(out userName);
            string ticket = TestStore.Login(userName);
            // Works below the phone screens: AppData is started and synced so that TaskRequest has
            // the user's data before the task is created.
            AppData data = new AppData(DateTime.Today);
            data.Initialize(false);
            Assert.True(TestStore.Wait<bool>(set =>
            {
                data.SyncDataCompleted += (succeeded, foldersSyncTime, tasksSyncTime) => set(succeeded);
                data.SyncDataAsync(ticket, 0, 0);
            }));
            // Both time arguments are 1.5 and the date is today, so this is the baseline for
            // today's time that the updates compare against.
            Task task = new Task(Guid.Empty, Folder.WorkFolderId, "report", "", "", 1, 2, 1.5, 1.5, DateTime.Today, DateTimeEx.MinValue, "", "", "", "", "");
            Assert.Equal(RequestResult.Succeeded, TestStore.Wait<RequestResult>(set => new TaskRequest((r, _) => set(r), ticket, data).Create(task)));

            Func<string, double, string[]> update = (subject, timeSpent) =>
            {
                // Calls is cleared first so each run returns only the requests of its own update.
                // The task id is replaced by {id} so the expected strings stay fixed.
                ServiceHost.Calls.Clear();
                Task edited = new Task(task.Id, Folder.WorkFolderId, subject, "", "", 1, 2, timeSpent, timeSpent, DateTime.Today, DateTimeEx.MinValue, "", "", "", "", "");
                Assert.Equal(RequestResult.Succeeded, TestStore.Wait<RequestResult>(set => new TaskRequest((r, _) => set(r), ticket, data).Update(edited)));
                return ServiceHost.Calls.Select(call => call.Replace(task.Id.ToString(), "{id}")).ToArray();
            };

            // With today's time kept at 1.5, a single PUT of the task is sent. Moving today's time
            // to 2 adds the TimeSpent PUT.
            Assert.Equal(new[] { "PUT /TimeRecorderService/Task" }, update("report, edited", 1.5));
            Assert.Equal(new[] { "PUT /TimeRecorderService/Task", "PUT /TimeRecorderService/Task/{id}/TimeSpent" }, update("report, edited", 2));
        }

        [Fact]
        public void SetReminder_RemovesTheReminderOfACompletedOrDeletedTask()
        {
            PhoneHost phone = SignedUp(out _);
            NewTask(phone, "Alpha", "2030-01-08", "select TaskPivot 1", "time ReminderTimePicker 09:30");
            NewTask(phone, "Beta", "2030-01-09", "select TaskPivot 1", "time ReminderTimePicker 09:30");
            // The two tasks start on different days and each has a reminder, giving two reminders.
            Assert.Equal(2, Reminders(phone).Length);

            Row(phone, "Alpha");
            // Completing Alpha removes its reminder and keeps Beta's.
            phone.Do("choose 0", "check IsCompletedToggleSwitch", "appbar save");
            Assert.Contains("\"Beta\"", Assert.Single(Reminders(phone)));
            Row(phone, "Beta");
            // Deleting Beta removes the last reminder.
            phone.Do("choose 0", "appbar delete");
            Assert.Empty(Reminders(phone));
        }

        [Fact]
        public void SyncReminders_AfterTheAgentSyncedReplacesAddsAndRemovesReminders()
        {
            string userName;
            PhoneHost phone = SignedUp(out userName);
            NewTask(phone, "Alpha", "2030-01-08", "select TaskPivot 1", "time ReminderTimePicker 09:30");
            NewTask(phone, "Beta", "2030-01-09", "select TaskPivot 1", "time ReminderTimePicker 09:30");
            phone.Do("appbar Sync");
            string ticket = TestStore.Login(userName);
            List<Task> tasks = ServiceTasks(ticket);
            Task alpha = tasks.Single(item => item.Subject == "Alpha");
            Task beta = tasks.Single(item => item.Subject == "Beta");
            // The service is changed without the phone knowing: Alpha's reminder moves one hour
            // later, Beta is deleted, and a new task, Gamma, takes Beta's values.
            alpha.ReminderDateTime = alpha.ReminderDateTime.AddHours(1);
            Assert.True(Send(service => service.UpdateTaskAsync(ticket, alpha)));
            Assert.True(Send(service => service.DeleteTaskAsync(beta.Id, Guid.Empty, ticket)));
            // A new id makes Gamma a separate task, not the deleted Beta coming back.
            beta.Id = Guid.NewGuid();
            beta.Subject = "Gamma";
            Assert.True(Send(service => service.CreateTaskAsync(ticket, beta)));

            // The agent runs in this process, which shares the phone's isolated store (an agent
            // process of the host would have a store of its own here).
            phone.Do("deactivate");
            // A return value of 0 is asserted as the agent's result. The phone is deactivated
            // during the run and activated afterwards so it reads the store the agent left.
            Assert.Equal(0, Phone.RunAgent(true));
            phone.Do("activate");
            string[] reminders = Reminders(phone);

            // Two reminders remain: Alpha's, kept under its id and moved from 09:30 to 10:30, and
            // Gamma's at Beta's old time. Beta's reminder is gone.
            Assert.Equal(2, reminders.Length);
            Assert.Contains(reminders, item => item.StartsWith("reminder " + alpha.Id + ": \"Alpha\" at 2030-01-08 10:30"));
            Assert.Contains(reminders, item => item.Contains("\"Gamma\" at 2030-01-09 09:30"));
        }

        #endregion
    }
}
