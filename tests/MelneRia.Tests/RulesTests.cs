/*
 * Checks the library's storage and rules directly in the test process, without the phone host.
 * Each test starts from a cleared store and, for most, an AppStorage fixed to one date. Server
 * versions go in through the Sync methods and user edits through the Modify methods. The tests
 * then check what Save wrote to the isolated store, what a fresh AppStorage loads back, and the
 * merged views that combine the two. The named mutex test and the recurrence test also exercise
 * the lock between processes and the path a TaskRequest takes through AppData.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Linq;
using System.Threading;
using LanvoNia;
using TimeRecorderSite.Models;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// The library's rules that the jobs rest on: storage, merging of server changes with pending
    /// edits, the folder tree with pending edits, recurrence and the balance meter.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// A fixed date keeps the archive cutoff and the recurrence results the same on every run;
        /// 18 March 2026 is a Wednesday, so this is a Friday.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2026, 3, 20);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an empty store
        /// whatever ran before it.
        /// </summary>
        public RulesTests()
        {
            TestStore.Clear();
        }

        /// <summary>
        /// Loads whatever the cleared store holds, then sets a fresh root; later lookups such as
        /// Find(Folder.FamilyFolderId) depend on that root.
        /// </summary>
        private static AppStorage NewStorage()
        {
            AppStorage storage = new AppStorage(Date);
            storage.Load();
            storage.SetRoot(TestStore.NewRoot());
            return storage;
        }

        /// <summary>
        /// daysAgo counts back from Date, so daysAgo 44 gives 5 February 2026; the date is stored
        /// in UTC.
        /// </summary>
        private static Task Completed(string subject, int daysAgo)
        {
            Task task = TestStore.NewTask(subject, Folder.WorkFolderId);
            task.CompletedDate = Date.AddDays(-daysAgo).ToUniversalTime();
            return task;
        }

        /// <summary>
        /// FileMode.Open throws if the file was never written, so a missing file fails the test
        /// rather than reading as empty.
        /// </summary>
        private static string ReadFile(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(store.OpenFile(name, FileMode.Open)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void SaveAndLoad_KeepsDataAndArchivesTasksCompletedBeforeTheDate()
        {
            AppStorage storage = NewStorage();
            Task open = TestStore.NewTask("open", Folder.WorkFolderId);
            // The recurrence is set so the test can check that the master flag survives a save and
            // a load.
            open.SetRecurrence(new TaskWeeklyRecurrence(1, RecurrenceDayOfWeek.Monday), Guid.Empty, 2, DateTimeEx.MinValue);
            // 0, 44 and 46 days straddle the archive cutoff: 44 days goes to TasksCompleted.txt
            // and still loads, while 46 days does not load at all.
            Task today = Completed("today", 0), recent = Completed("recent", 44), old = Completed("old", 46);
            foreach (Task task in new[] { open, today, recent, old })
                storage.SyncTask(task);
            storage.SyncBalance(new Balance(10, 8, 4, 3, 2));
            storage.Save();

            Assert.Contains(today.Id.ToString(), ReadFile("Tasks.txt"));
            Assert.DoesNotContain(recent.Id.ToString(), ReadFile("Tasks.txt"));
            Assert.Contains(recent.Id.ToString(), ReadFile("TasksCompleted.txt"));

            AppStorage loaded = new AppStorage(Date);
            Assert.True(loaded.Load());
            // Sorting by position in the expected array makes the check independent of load order.
            // It also proves that exactly these three loaded, so the task completed 46 days ago is
            // absent.
            Assert.Equal(new[] { open.Id, today.Id, recent.Id }, loaded.Tasks.Select(item => item.Id).OrderBy(id => Array.IndexOf(new[] { open.Id, today.Id, recent.Id }, id)));
            Task openLoaded = loaded.Tasks.Single(item => item.Id == open.Id);
            Assert.Equal(open, openLoaded);
            Assert.True(openLoaded.IsRecurringMasterTask);
            Assert.Equal(new Balance(10, 8, 4, 3, 2), loaded.Balance);
            // Folder.SystemFolderId is compared as a sequence, so after a load the root holds
            // exactly the system folders, in that order.
            Assert.Equal(Folder.SystemFolderId, loaded.Folders.Children.Select(item => item.Id));
        }

        [Fact]
        public void SyncTask_ParksADifferingServerVersionAndDropsTheEditOnAServerDelete()
        {
            AppStorage storage = NewStorage();
            Task kept = TestStore.NewTask("kept", Folder.WorkFolderId), dropped = TestStore.NewTask("dropped", Folder.WorkFolderId);
            storage.SyncTask(kept);
            storage.SyncTask(dropped);

            // In these tests false marks an edit to an object already synced, and true marks a
            // newly created one.
            storage.ModifyTask(TestStore.NewTask("mine", Folder.WorkFolderId, kept.Id), false);
            storage.ModifyTask(TestStore.NewTask("dropped", Folder.WorkFolderId, dropped.Id), false);

            // The server's "theirs" differs from the pending "mine", so it is parked:
            // GetModifiedTask returns it while Tasks still shows the user's edit.
            storage.SyncTask(TestStore.NewTask("theirs", Folder.WorkFolderId, kept.Id));
            // The server deletes the task that still has a pending edit; the assertions below
            // expect both the task and its edit to be gone.
            Task deleted = TestStore.NewTask("dropped", Folder.WorkFolderId, dropped.Id);
            deleted.IsDeleted = true;
            storage.SyncTask(deleted);

            Assert.Equal("theirs", storage.GetModifiedTask(kept).Subject);
            Assert.Equal(new[] { "mine" }, storage.Tasks.Select(item => item.Subject));
            // A parked edit waits for the user, so nothing is left to upload.
            Assert.Empty(storage.GetModifiedObjects());
        }

        [Fact]
        public void GetModifiedObjects_ReturnsTheOldestEditsFirstUpToTheCount()
        {
            AppStorage storage = NewStorage();
            Folder folder = new Folder(Guid.Empty, Folder.FamilyFolderId, "garden", false, null, null);
            Task task = TestStore.NewTask("dig", folder.Id);
            // Six ids, with the unused slots left empty.
            TodayTasks picks = new TodayTasks(Date, new[] { task.Id, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty });
            storage.ModifyFolder(folder, true);
            storage.ModifyTodayTasks(picks, true);
            storage.ModifyTask(task, true);

            // The edits come back in the order they were made: folder, picks, task. A count of 2
            // stops before the task.
            Assert.Equal(new object[] { folder, picks, task }, storage.GetModifiedObjects().Select(item => item.Yours));
            Assert.Equal(new object[] { folder, picks }, storage.GetModifiedObjects(2).Select(item => item.Yours));
        }

        [Fact]
        public void Folders_AppliesPendingFolderAndGoalEditsToACopyOfTheTree()
        {
            AppStorage storage = NewStorage();
            Folder house = new Folder(Guid.Empty, Folder.FamilyFolderId, "house", false, null, null);
            Folder car = new Folder(Guid.Empty, Folder.FamilyFolderId, "car", false, null, null);
            storage.SyncFolder(house);
            storage.SyncFolder(car);

            Folder renamed = house.Clone();
            renamed.Name = "home";
            storage.ModifyFolder(renamed, false);
            Folder removed = car.Clone();
            removed.IsDeleted = true;
            storage.ModifyFolder(removed, false);
            Folder added = new Folder(Guid.Empty, house.Id, "roof", false, null, null);
            storage.ModifyFolder(added, true);
            Goal goal = new Goal(Guid.Empty, house.Id, Goal.RootGoalId, "fix the roof");
            storage.ModifyGoal(goal, true);

            // Folders is the tree with the pending edits applied: house renamed to home, car
            // removed, and roof and the goal added under it. OriginalFolders still shows the
            // synced house and car.
            Folder family = storage.Folders.Find(Folder.FamilyFolderId);
            Assert.Equal(new[] { "home" }, family.Children.Select(item => item.Name));
            Assert.Equal(new[] { "roof" }, family.Children[0].Children.Select(item => item.Name));
            Assert.Equal(new[] { goal.Id }, family.Children[0].Goals.Select(item => item.Id));
            Assert.Equal(new[] { "house", "car" }, storage.OriginalFolders.Find(Folder.FamilyFolderId).Children.Select(item => item.Name));
        }

        [Fact]
        public void Storage_ReleasesItsLockForTheAgentWaitingOnIt()
        {
            // The agent's process has the lock open, waiting for it, while the app loads.
            using (Mutex agent = new Mutex(false, "MelneRia.AppStorage.Mutex"))
            {
                // A Mutex belongs to the thread that acquires it. If this thread kept the lock
                // after loading, the other thread's Load would block and Join would never return.
                NewStorage();
                bool loaded = false;
                // The mutex opened above is not owned, since initiallyOwned is false, so only the
                // storage's own handling decides whether this thread can get in.
                Thread other = new Thread(() => loaded = new AppStorage(Date).Load());
                other.Start();
                other.Join();
                Assert.True(loaded);
            }
        }

        [Fact]
        public void SyncFolder_AFolderMovedUnderAParentThatArrivesLaterKeepsItsChildrenAndGoals()
        {
            AppStorage storage = NewStorage();
            Folder house = new Folder(Guid.Empty, Folder.FamilyFolderId, "house", false, null, null);
            storage.SyncFolder(house);
            storage.SyncFolder(new Folder(Guid.Empty, house.Id, "roof", false, null, null));
            storage.SyncGoal(new Goal(Guid.Empty, house.Id, Goal.RootGoalId, "fix the roof"));
            Folder home = new Folder(Guid.Empty, Folder.FamilyFolderId, "home", false, null, null);
            Folder moved = new Folder(house.Id, home.Id, "house", false, null, null);

            // The delta lists the moved folder before its new parent, so it is retried after it.
            Assert.False(storage.SyncFolder(moved));
            // Once home exists, the retried folder is placed under it.
            Assert.True(storage.SyncFolder(home));
            Assert.True(storage.SyncFolder(moved));

            Folder family = storage.Folders.Find(Folder.FamilyFolderId);
            Assert.Equal(new[] { "home" }, family.Children.Select(item => item.Name));
            // Children[0] is home, its single child is the moved house, and roof is still under
            // house.
            Assert.Equal(new[] { "roof" }, family.Children[0].Children.Single().Children.Select(item => item.Name));
            Assert.Equal(new[] { "fix the roof" }, family.Children[0].Children.Single().Goals.Select(item => item.Description));
        }

        [Fact]
        public void Recurrence_NextOccurrence()
        {
            // every second week on Monday and Wednesday: from Wednesday 18 March past the week's end
            Assert.Equal(new DateTime(2026, 3, 30), new TaskWeeklyRecurrence(2, RecurrenceDayOfWeek.Monday | RecurrenceDayOfWeek.Wednesday).GetNextOccurrence(new DateTime(2026, 3, 18)));
            // every month on the 31st: February has no 31st
            Assert.Equal(new DateTime(2026, 2, 28), new TaskMonthlyRecurrence(1, 31).GetNextOccurrence(new DateTime(2026, 1, 31)));
            // every year on 29 February: the next year has no 29 February
            Assert.Equal(new DateTime(2025, 2, 28), new TaskYearlyRecurrence(1, new DateTime(2024, 2, 29)).GetNextOccurrence(new DateTime(2024, 2, 29)));
            // A bare TaskRecurrence has no next occurrence and answers DateTimeEx.MaxValue.
            Assert.Equal(DateTimeEx.MaxValue, new TaskRecurrence().GetNextOccurrence(Date));
        }

        [Fact]
        public void CompletingAnOccurrence_CreatesTheNextOne()
        {
            AppStorage storage = NewStorage();
            Task master = TestStore.NewTask("water plants", Folder.HealthFolderId);
            // Every three days, with 2 as the span that shows up between each occurrence's start
            // and end.
            master.SetRecurrence(new TaskDailyRecurrence(3), Guid.Empty, 2, DateTimeEx.MinValue);
            master.EndDate = DateTimeEx.MaxValue;
            Task first = master.CreateRecurringTask(master.StartDate);
            storage.SyncTask(master);
            storage.SyncTask(first);
            // Saved so that AppData's Initialize reads the master and its first occurrence back
            // from the store.
            storage.Save();
            AppData appData = new AppData(Date);
            appData.Initialize(true);

            RequestResult result = RequestResult.Failed;
            // The result is read straight after the call, so this setup expects the callback to
            // have run before UpdateIsCompletedAsync returns.
            new TaskRequest((r, _) => result = r, "ticket", appData).UpdateIsCompletedAsync(first.Id, true);

            Assert.Equal(RequestResult.Succeeded, result);
            Task next = appData.TaskCollection.Values.Single(item => item.IsRecurringTask && !item.IsCompleted);
            Assert.Equal(master.Id, next.RecurrenceParent);
            // The next occurrence starts at the first one's start plus 3 days and ends 2 days
            // later.
            Assert.Equal(first.StartDate.AddDays(3), next.StartDate);
            Assert.Equal(next.StartDate.AddDays(2), next.EndDate);
            // The master records the start of the occurrence it last created.
            Assert.Equal(next.StartDate, appData.TaskCollection[master.Id].RecurrenceProcessedDate);
        }

        [Fact]
        public void BalanceUtil_GetPosition()
        {
            // With the other arguments fixed at 60, 1 and 7: 90 gives 2, 60 gives 0 and 6000 gives
            // 10. A first argument of 0 gives 0.
            Assert.Equal(2, BalanceUtil.GetPosition(60, 1, 7, 90));
            Assert.Equal(0, BalanceUtil.GetPosition(60, 1, 7, 60));
            Assert.Equal(10, BalanceUtil.GetPosition(60, 1, 7, 6000));
            Assert.Equal(0, BalanceUtil.GetPosition(0, 1, 7, 90));
        }
    }
}
