/*
 * Drives the phone app through PhoneHost with text commands (select, tap, type, appbar, menu,
 * back, close) and checks the text of the screens it prints. Each test starts from a cleared
 * TestStore with the service up, usually signs up through TestStore.SignedUp, and builds folders
 * and goals through the app's own pages. Post puts tasks on the service directly with a login
 * ticket, so the app sees them only after a sync, a sync on login or "get all tasks". Finished
 * polls until no "progress:" line is left, because a reply can arrive after the host thinks the
 * app idle. Row reads list indexes off the latest screen, because rows shift as items are added.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using LanvoNia;
using MelneRia.Host;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// Folders and goals, the MainPage's filters and search, and the settings, run through the
    /// phone host as a user would.
    /// </summary>
    public class FoldersGoalsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every fact: stored data
        /// from earlier tests is dropped and a service left down is brought back up.
        /// </summary>
        public FoldersGoalsTests()
        {
            TestStore.Clear();
            ServiceHost.IsDown = false;
        }

        #region Helpers

        /// <summary>
        /// The index of the list row (of the last screen) that starts with the text.
        /// </summary>
        private static int Row(string shown, string text)
        {
            // With Multiline, ^ matches at each line start; a row is two spaces, a space or '*',
            // the index, ": " and the text. For example, the line "   1: Project A" gives 1. The
            // first matching row wins, and Escape keeps characters such as '+' literal.
            Match match = Regex.Match(TestStore.Last(shown), @"^  [ *](\d+): " + Regex.Escape(text), RegexOptions.Multiline);
            // The message names the missing text when the screen has no such row.
            Assert.True(match.Success, "no row " + text);
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// What the phone shows once the network work that a command started (its progress
        /// indicator on) has finished: a reply can come after the host thought the app idle.
        /// </summary>
        private static string Finished(PhoneHost phone, string shown)
        {
            // At most 50 waits of 0.2 s, about 10 s in all. When the first screen has no progress
            // line, the loop never runs.
            for (int i = 0; i < 50 && TestStore.Last(shown).Contains("progress:"); i++)
                shown = phone.Do("wait 0.2");
            // Still returns the last screen if the progress line outlasts the 50 rounds.
            return TestStore.Last(shown);
        }

        /// <summary>
        /// A new folder made on the MainPage's folders pivot, in the work category.
        /// </summary>
        private static string NewFolder(PhoneHost phone, string name)
        {
            // Pivot 2 is the folders pivot. The folder keeps its default dates and parent.
            return phone.Do("select MainPivot 2", "appbar New folder", "type NameTextBox " + name, "appbar save");
        }

        /// <summary>
        /// A new folder on the MainPage's folders pivot from 2030-01-01 to the end date, in work
        /// unless the commands pick its parent.
        /// </summary>
        private static string DatedFolder(PhoneHost phone, string name, string endDate, params string[] pickParent)
        {
            // The parent-picking commands go between the name and the date steps. For example,
            // ("Sub", "2030-01-31", "appbar folder", "select FolderListBox 1") types Sub, picks
            // picker row 1 as parent, unchecks same-date, sets both dates and saves.
            return phone.Do(new[] { "select MainPivot 2", "appbar New folder", "type NameTextBox " + name }.Concat(pickParent).Concat(new[] {
                "uncheck SameDateAsParentCheckBox", "date StartDatePicker 2030-01-01", "date EndDatePicker " + endDate, "appbar save" }).ToArray());
        }

        /// <summary>
        /// Puts tasks (and today's tasks) on the service, as another device of the user would.
        /// </summary>
        private static void Post(string userName, TodayTasks todayTasks, params Task[] tasks)
        {
            // One login ticket serves every call below.
            string ticket = TestStore.Login(userName);
            // With tasks given, todayTasks is ignored; with none, the single item posted is
            // todayTasks.
            foreach (object item in tasks.Length > 0 ? tasks : new object[] { todayTasks })
            {
                // A fresh completion source and service for each item, so each call is awaited on
                // its own. Both completion events feed it, and TrySetResult ignores any second
                // result.
                var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
                TimeRecorderService service = new TimeRecorderService();
                service.UpdateTaskCompleted += (succeeded, e) => done.TrySetResult(succeeded);
                service.UpdateTodayTasksCompleted += (succeeded, e) => done.TrySetResult(succeeded);
                if (item is Task)
                    service.CreateTaskAsync(ticket, (Task)item);
                else
                    service.CreateTodayTasksAsync(ticket, (TodayTasks)item);
                // Fails on a 10 s timeout or a false result. Result is read only after Wait
                // succeeded.
                Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)) && done.Task.Result);
            }
        }

        /// <summary>
        /// Dates are relative to today; priority is 1 unless given. The other arguments are fixed
        /// as they stand.
        /// </summary>
        private static Task NewTask(string subject, int startDay, int endDay, int priority = 1)
        {
            return new Task(Guid.Empty, Folder.WorkFolderId, subject, Day(startDay), Day(endDay), priority, 0, 0, 0,
                DateTime.Today, DateTimeEx.MinValue, "", "", "", "", "");
        }

        /// <summary>
        /// Day(-1) is yesterday and Day(2) the day after tomorrow, in yyyy-MM-dd form.
        /// </summary>
        private static string Day(int days)
        {
            return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// A signed-up phone with four tasks in work, synced: overdue, due today, important and
        /// starting in ten days, starting in two days.
        /// </summary>
        private static PhoneHost WithTasks(out string userName)
        {
            PhoneHost phone = TestStore.SignedUp(out userName);
            // Lets the sign-up's network work finish before the service gets new tasks.
            Finished(phone, phone.Do("screen"));
            // Old report ended five days ago, Call today ends today, Later trip starts in ten days
            // with priority 0, and Soon meeting starts in two days.
            Post(userName, null, NewTask("Old report", -10, -5), NewTask("Call today", -1, 0),
                NewTask("Later trip", 10, 12, 0), NewTask("Soon meeting", 2, 3));
            // The sync brings the posted tasks down; Finished waits for its reply.
            Finished(phone, phone.Do("appbar Sync"));
            return phone;
        }

        #endregion

        #region Folders

        [Fact]
        public void Folder_NewEditDatesAndDelete()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);

            // A new folder in work becomes row 1, right under the work category at row 0.
            string screen = TestStore.Last(NewFolder(phone, "Project A"));
            Assert.Contains("1: Project A", screen);
            screen = TestStore.Last(phone.Do("select FolderListBox 1", "type NameTextBox Project B", "uncheck SameDateAsParentCheckBox",
                "date StartDatePicker 2031-01-01", "date EndDatePicker 2031-06-30", "appbar save"));
            // Dates show as month/day/year after " | ".
            Assert.Contains("1: Project B | 01/01/2031 - 06/30/2031", screen);

            screen = TestStore.Last(phone.Do("select FolderListBox 1", "check SameDateAsParentCheckBox", "appbar save"));
            // With the same dates as its parent, the row ends right after the name.
            Assert.Matches(@"1: Project B\r?\n", screen);

            screen = TestStore.Last(phone.Do("select FolderListBox 1", "appbar delete"));
            Assert.DoesNotContain("Project B", screen);
            // With the folder gone, row 1 is the next category, family.
            Assert.Contains("1: family | +", screen);
        }

        [Fact]
        public void Folder_Move_PickerLeavesOutTheFolderAndItsChildren()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            NewFolder(phone, "Alpha");
            string shown = NewFolder(phone, "Beta");

            // "appbar folder" on a folder opens the picker for its new parent.
            shown = phone.Do("select FolderListBox " + Row(shown, "Beta"), "appbar folder");
            shown = phone.Do("select FolderListBox " + Row(shown, "Alpha"), "appbar save");
            // A child row is indented two more spaces after its index.
            Assert.Matches(@"Alpha\r?\n.*:   Beta", TestStore.Last(shown));

            string picker = TestStore.Last(phone.Do("select FolderListBox " + Row(shown, "Alpha"), "appbar folder"));
            Assert.StartsWith("== /FolderPickerPage.xaml", picker);
            // Alpha now holds Beta, so the picker offers neither of them.
            Assert.DoesNotContain("Alpha", picker);
            Assert.DoesNotContain("Beta", picker);

            string screen = TestStore.Last(phone.Do("select FolderListBox " + Row(picker, "health"), "appbar save"));
            // Beta moves along with Alpha under health.
            Assert.Matches(@"health \| \+\r?\n.*: Alpha\r?\n.*:   Beta", screen);
        }

        [Fact]
        public void Folder_NewWithAPickedParent_IsListedUnderIt()
        {
            PhoneHost phone = TestStore.SignedUp(out _);

            // With no folders yet, the categories fill rows 0 to 4, so picker row 4 is spirit
            // (compare 5: spirit once one folder exists, below).
            string shown = phone.Do("select MainPivot 2", "tap AddFolderBorder#0", "type NameTextBox Choir", "appbar folder",
                "select FolderListBox 4", "appbar save");
            // Checks the whole output, every screen of the run, not just the last.
            Assert.DoesNotContain("error:", shown);
            Assert.Matches(@"4: spirit \| \+\r?\n.*5: Choir", TestStore.Last(shown));
        }

        [Fact]
        public void Folder_NewGoesPastASiblingsChildren_AndUnderAParentTheFilterHides()
        {
            PhoneHost phone = TestStore.SignedUp(out _);
            // Ends last, its child first: Beta, ending between them, goes below the child.
            DatedFolder(phone, "Alpha", "2030-12-31");
            // Picker row 1 is Alpha, so Sub becomes Alpha's child.
            DatedFolder(phone, "Sub", "2030-01-31", "appbar folder", "select FolderListBox 1");
            string screen = TestStore.Last(DatedFolder(phone, "Beta", "2030-06-30"));
            Assert.Matches(@"1: Alpha.*\r?\n.*2:   Sub.*\r?\n.*3: Beta", screen);

            // The filter hides all three (not active today); Gamma goes under the hidden Alpha.
            string shown = phone.Do("appbar Filter", "appbar New folder", "type NameTextBox Gamma", "appbar folder", "select FolderListBox 1", "appbar save");
            Assert.DoesNotContain("error:", shown);
            // The second "appbar Filter" turns the filter off, so all rows show again, with Gamma
            // placed under Alpha ahead of Sub.
            Assert.Matches(@"1: Alpha.*\r?\n.*2:   Gamma\r?\n.*3:   Sub", TestStore.Last(phone.Do("appbar Filter")));
        }

        [Fact]
        public void Folder_TasksPivot_NewTaskAndGetAllTasksFromTheService()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string shown = NewFolder(phone, "Project A");
            // Pivot 1 of the folder page lists its tasks. A new task from there names the folder,
            // quoted.
            string screen = TestStore.Last(phone.Do("select FolderListBox " + Row(shown, "Project A"), "select FolderPagePivot 1", "appbar New task"));
            Assert.Contains("\"Project A\"", screen);
            shown = phone.Do("type TitleTextBox Local task", "appbar save");
            // Takes the first 36-character id after "id=" on the screen and uses it as the
            // folder's id for the web task.
            Guid folderId = new Guid(Regex.Match(TestStore.Last(shown), "id=([0-9a-f-]{36})").Groups[1].Value);
            Task webTask = NewTask("Web task", 0, 1);
            webTask.FolderId = folderId;
            Post(userName, null, webTask);
            Assert.DoesNotContain("Web task", TestStore.Last(shown));

            // Only tapping this link brings the web task down; the link is gone once it has.
            screen = Finished(phone, phone.Do("tap GetAllTasksTextBlock"));
            Assert.Contains(": Local task", screen);
            Assert.Contains(": Web task | Project A", screen);
            Assert.DoesNotContain("GetAllTasksTextBlock", screen);
        }

        [Fact]
        public void Folder_PinToStart_TheTileOpensTheFolder()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            string shown = NewFolder(phone, "Project A");

            // Pins from the row's context menu, then lists the tiles.
            string tiles = phone.Do("select FolderListBox " + Row(shown, "Project A"), "menu pin to Start", "tiles");
            // Captures the tile's navigation path, up to the ':' before its title.
            Match tile = Regex.Match(tiles, "tile (/FolderPage.xaml[^:]*): title \"Project A\"");
            Assert.True(tile.Success);

            // Goes back, then opens the app at the tile's path as a tile tap would.
            string screen = TestStore.Last(phone.Do("back", "open " + tile.Groups[1].Value));
            Assert.Contains("NameTextBox: box \"Project A\"", screen);
            Assert.DoesNotContain("pin to Start", screen);
        }

        [Fact]
        public void FolderListPage_ListsCategoriesAndFoldersAndOpensThem()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            NewFolder(phone, "Project A");

            string screen = TestStore.Last(phone.Do("open /FolderListPage.xaml"));
            Assert.Contains("0: work | +", screen);
            Assert.Contains("1: Project A", screen);
            // Project A at row 1 pushes spirit from 4 to 5.
            Assert.Contains("5: spirit | +", screen);

            Assert.Contains("NameTextBox: box \"Project A\"", TestStore.Last(phone.Do("select FolderListBox 1")));
            // AddFolderBorder#1 belongs to the family category, row 1 of the categories.
            screen = TestStore.Last(phone.Do("back", "tap AddFolderBorder#1"));
            Assert.StartsWith("== /FolderPage.xaml?fid=" + Folder.SystemFolderId[1], screen);
            Assert.Contains("\"family\"", screen);
        }

        #endregion

        #region Goals

        [Fact]
        public void Goal_InAFolderUnderAParentGoal()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            // Pivot 3 lists goals. AddGoalBorder#0 adds to the first category, work.
            phone.Do("select MainPivot 3", "tap AddGoalBorder#0", "type GoalTextBox Get fit", "appbar save");
            string shown = NewFolder(phone, "Project A");

            string screen = TestStore.Last(phone.Do("select FolderListBox " + Row(shown, "Project A"), "select FolderPagePivot 2", "appbar New goal"));
            // The new goal's page offers the work goal Get fit, since Project A is in work.
            Assert.Contains("0: Get fit", screen);
            screen = TestStore.Last(phone.Do("type GoalTextBox Run 5k", "appbar save"));
            Assert.Matches(@"0: Get fit\r?\n.*1: Run 5k", screen);

            screen = TestStore.Last(phone.Do("back", "select MainPivot 3"));
            // Run 5k follows its parent under work, ahead of the family category.
            Assert.Matches(@"0: work \| \+\r?\n.*1: Get fit\r?\n.*2: Run 5k\r?\n.*3: family", screen);
        }

        [Fact]
        public void Goal_UnderAGoalOfAFolderTree_GoesPastTheSiblingsChildren()
        {
            PhoneHost phone = TestStore.SignedUp(out _);
            phone.Do("select MainPivot 3", "tap AddGoalBorder#0", "type GoalTextBox Get fit", "appbar save");
            DatedFolder(phone, "Alpha", "2030-12-31");
            DatedFolder(phone, "Sub", "2030-01-31", "appbar folder", "select FolderListBox 1");
            DatedFolder(phone, "Beta", "2030-06-30");

            // Each folder's new goal takes the first goal of its parent folder as its parent.
            Action<int, string> newGoal = (row, title) => phone.Do("select MainPivot 2", "select FolderListBox " + row,
                "select FolderPagePivot 2", "appbar New goal", "type GoalTextBox " + title, "appbar save", "back");
            // Row 1 is Alpha, 2 is its child Sub, and 3 is Beta (see the folder test above).
            newGoal(1, "Run 5k");
            // The filter hides Run 5k (not active today) as Sprint comes under it.
            phone.Do("select MainPivot 3", "appbar Filter");
            newGoal(2, "Sprint");
            newGoal(3, "Swim");
            // With the filter off again, Sprint and Swim come after Run 5k and before family.
            string screen = TestStore.Last(phone.Do("select MainPivot 3", "appbar Filter"));
            Assert.Matches(@"1: Get fit\r?\n.*2: Run 5k\r?\n.*3: Sprint\r?\n.*4: Swim\r?\n.*5: family", screen);
        }

        [Fact]
        public void Goal_InASubFolderOfACategoryWithoutGoals()
        {
            PhoneHost phone = TestStore.SignedUp(out _);
            // The folder goes under family, which has no goals.
            string shown = phone.Do("select MainPivot 2", "tap AddFolderBorder#1", "type NameTextBox Cousins", "appbar save");

            shown = phone.Do("select FolderListBox " + Row(shown, "Cousins"), "select FolderPagePivot 2", "appbar New goal",
                "type GoalTextBox Visit cousins", "appbar save", "back", "select MainPivot 3");
            // No step of the run may show an error.
            Assert.DoesNotContain("error:", shown);
            Assert.Contains(": Visit cousins", TestStore.Last(shown));
        }

        [Fact]
        public void Goal_NewMovedEditedAndDeleted()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);

            // "appbar move" opens the folder picker for the unsaved goal.
            string picker = phone.Do("select MainPivot 3", "appbar New goal", "type GoalTextBox Get fit", "appbar move");
            string screen = TestStore.Last(phone.Do("select FolderListBox " + Row(picker, "health"), "appbar save"));
            // The goal lands right after the health category, at row 4.
            Assert.Matches(@"health \| \+\r?\n.*4: Get fit", screen);

            screen = TestStore.Last(phone.Do("select GoalsListBox 4", "type GoalTextBox Get fitter", "appbar save"));
            Assert.Contains("4: Get fitter", screen);

            screen = TestStore.Last(phone.Do("select GoalsListBox 4", "appbar delete"));
            Assert.DoesNotContain("Get fit", screen);
        }

        #endregion

        #region Filters

        [Fact]
        public void Filters_HideTasksByDueDateAndImportance()
        {
            string userName;
            PhoneHost phone = WithTasks(out userName);
            // Pivot 1 lists tasks.
            phone.Do("select MainPivot 1");

            // Each later step chooses the previous option again before the next; the asserts then
            // show only the new option's effect.
            string screen = TestStore.Last(phone.Do("appbar Filter", "choose 0"));
            // Option 0 hides the task starting in ten days but keeps the one in two days.
            Assert.DoesNotContain("Later trip", screen);
            Assert.Contains("Soon meeting", screen);
            screen = TestStore.Last(phone.Do("appbar Filter", "choose 0", "appbar Filter", "choose 1"));
            // Option 1 keeps only the priority-0 task of the two.
            Assert.Contains("Later trip", screen);
            Assert.DoesNotContain("Soon meeting", screen);
            screen = TestStore.Last(phone.Do("appbar Filter", "choose 1", "appbar Filter", "choose 2"));
            // Option 2 keeps the overdue and due-today tasks.
            Assert.Contains("Old report", screen);
            Assert.Contains("Call today", screen);
            Assert.DoesNotContain("Soon meeting", screen);
            screen = TestStore.Last(phone.Do("appbar Filter", "choose 2", "appbar Filter", "choose 3"));
            // Option 3 keeps only the tasks still to start.
            Assert.DoesNotContain("Old report", screen);
            Assert.DoesNotContain("Call today", screen);
            Assert.Contains("Later trip", screen);
            Assert.Contains("Soon meeting", screen);
        }

        [Fact]
        public void Search_ShowsTheTasksWithTheKeyword()
        {
            string userName;
            PhoneHost phone = WithTasks(out userName);

            // Upper-case REPORT still finds "Old report".
            string screen = TestStore.Last(phone.Do("select MainPivot 1", "appbar Search", "type SearchTextBox REPORT"));
            Assert.Contains("Old report", screen);
            Assert.DoesNotContain("Call today", screen);

            // Leaving the pivot and coming back drops the search box and its filter.
            screen = TestStore.Last(phone.Do("select MainPivot 2", "select MainPivot 1"));
            Assert.DoesNotContain("SearchTextBox", screen);
            Assert.Contains("Call today", screen);
        }

        [Fact]
        public void ActiveFoldersAndGoals_HideThoseOutOfTheirDates()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            // Dates long past, so the active filter hides this folder.
            phone.Do("select MainPivot 2", "appbar New folder", "type NameTextBox Past project", "uncheck SameDateAsParentCheckBox",
                "date StartDatePicker 2001-01-01", "date EndDatePicker 2001-06-30", "appbar save");
            string shown = NewFolder(phone, "Current project");
            phone.Do("select MainPivot 3", "tap AddGoalBorder#0", "type GoalTextBox Ship it", "appbar save", "select MainPivot 2");
            // Row reads the same screen, which has both folders. The goal gets the past folder's
            // dates.
            phone.Do("select FolderListBox " + Row(shown, "Past project"), "select FolderPagePivot 2", "appbar New goal",
                "type GoalTextBox Old goal", "appbar save", "back");

            string screen = TestStore.Last(phone.Do("appbar Filter"));
            Assert.Contains("Current project", screen);
            Assert.DoesNotContain("Past project", screen);
            screen = TestStore.Last(phone.Do("select MainPivot 3", "appbar Filter"));
            Assert.Contains("Ship it", screen);
            Assert.DoesNotContain("Old goal", screen);
            // Turning the filter off shows Old goal again. This check reads the whole output, not
            // only the last screen.
            Assert.Contains("Old goal", phone.Do("appbar Filter"));
        }

        #endregion

        #region Settings

        [Fact]
        public void Settings_KeptAcrossARestartAndTakeEffect()
        {
            string userName;
            PhoneHost phone = WithTasks(out userName);
            // Sets each option through its control, then closes the app.
            phone.Do("menu Help", "select TaskOrderByListPicker 0", "select SortOrderListPicker 0", "select FolderOrderByListPicker 0",
                "check SyncOnLoginToggleSwitch", "check FilterItemsOnLoginToggleSwitch", "uncheck ContextMenuOnTaskToggleSwitch",
                "uncheck EnableTileUpdateToggleSwitch", "select TileDisplayTypeListPicker 1", "back", "close");
            // Posted while the app is closed, so only a sync on login can bring these tasks down.
            Post(userName, null, NewTask("Web task", 1, 1), NewTask("Lost deadline", -3, -2));

            string screen;
            // A restart keeps TestStore, so the settings and sign-in carry over.
            phone = PhoneHost.Start(out screen);
            // Waits for the sync on login to end.
            Finished(phone, screen);
            screen = TestStore.Last(phone.Do("menu Help"));
            Assert.Contains("TaskOrderByListPicker: picker order tasks by \"priority, start date\"", screen);
            Assert.Contains("FolderOrderByListPicker: picker order folders by \"start date\"", screen);
            Assert.Contains("SortOrderListPicker: picker sort order \"ascending\"", screen);
            Assert.Contains("SyncOnLoginToggleSwitch: switch sync on login on", screen);
            Assert.Contains("FilterItemsOnLoginToggleSwitch: switch filter items on login on", screen);
            Assert.Contains("ContextMenuOnTaskToggleSwitch: switch context menu on task off", screen);
            Assert.Contains("EnableTileUpdateToggleSwitch: switch update live tile off", screen);
            Assert.Contains("TileDisplayTypeListPicker: picker tile counts \"open tasks with no time today\"", screen);

            // priority first, then start date ascending; the task starting in ten days is filtered
            // out; the tasks put on the service came with the sync on login, but not to the tile
            screen = TestStore.Last(phone.Do("back", "select MainPivot 1"));
            // All five shown tasks have priority 1, so they sort by start date ascending: -10, -3,
            // -1, +1, +2 days. The priority-0 Later trip would come first but is filtered out on
            // login.
            Assert.Matches(@"0: work \| \+\r?\n.*1: \r?\n.*2: Old report.*\r?\n.*3: Lost deadline.*\r?\n.*4: Call today.*\r?\n.*5: Web task.*\r?\n.*6: Soon meeting", screen);
            // Row 2 is the first task row and opens its task page.
            Assert.StartsWith("== /TaskPage.xaml?id=", TestStore.Last(phone.Do("select TasksListBox 2")));
            Assert.Contains("tile /: title \"App\", count 1,", phone.Do("tiles"));
        }

        [Fact]
        public void Settings_TileCounts_TheTasksWithNoTimeToday()
        {
            string userName;
            PhoneHost phone = TestStore.SignedUp(out userName);
            // Unlike NewTask, the eighth and ninth arguments are 1.
            Task busy = new Task(Guid.Empty, Folder.WorkFolderId, "Busy task", Day(0), Day(1), 1, 0, 1, 1,
                DateTime.Today, DateTimeEx.MinValue, "", "", "", "", "");
            Task idle = NewTask("Idle task", 0, 1);
            Finished(phone, phone.Do("screen"));
            Post(userName, null, busy, idle);
            // Lists both tasks for today.
            Post(userName, new TodayTasks(DateTime.Today, new[] { busy.Id, idle.Id }));
            Finished(phone, phone.Do("appbar Sync"));
            // By default the tile's back shows the busy task.
            Assert.Contains("back \"Busy task\"", phone.Do("tiles"));

            // Option 1 is the tile count of open tasks with no time today (see the settings test
            // above).
            phone.Do("menu Help", "select TileDisplayTypeListPicker 1", "back", "close");
            string screen;
            phone = PhoneHost.Start(out screen);
            // After the restart, the tile's back names the idle task.
            Assert.Contains("back \"Idle task\"", phone.Do("tiles"));
        }

        #endregion
    }
}
