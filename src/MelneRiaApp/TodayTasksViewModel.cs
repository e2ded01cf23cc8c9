/*
 * Keeps the ordered list of chosen tasks for today or tomorrow and shows each task's place in that
 * list on the task view models. After a load CurrentTodayTasks holds at least six slots, with
 * Guid.Empty for free ones. LoadData fills it for the chosen day, UpdateTodayOrder edits it,
 * SetTodayOrder copies positions to TaskItems, and SaveDataAsync sends the slots back as a create
 * or update. Filtering of TaskItems is handed to MainTaskFilterHelper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using LanvoNia;
using System.Diagnostics;
using System.Linq;

namespace MelneRiaApp
{
    public class TodayTasksViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the filter state shared by the toggle and filter methods below.
        /// </summary>
        private MainTaskFilterHelper _helper = new MainTaskFilterHelper();
        private List<Guid> _currentTodayTasks = new List<Guid>();

        public TodayTasksViewModel() : this(null) { }

        public TodayTasksViewModel(Page page) : base(page)
        {
            TaskItems = new ObservableCollection<MainTaskViewModel>();
        }

        public ObservableCollection<MainTaskViewModel> TaskItems { get; private set; }
        public TodayTasks TomorrowTasks { get; private set; }
        /// <summary>
        /// Replacing the list refreshes every TodayOrder right away; null is refused because the
        /// methods here index into the list.
        /// </summary>
        public List<Guid> CurrentTodayTasks { get { return _currentTodayTasks; } set { if (value == null) throw new ArgumentNullException(); _currentTodayTasks = value; SetTodayOrder(); } }
        /// <summary>
        /// LoadData reloads the slots only when the requested day differs from this value.
        /// </summary>
        public DateTime Date { get; private set; }

        public void LoadData(bool isToday, bool doFilter)
        {
            DateTime date = App.Date;
            // Tomorrow is App.Date plus one day.
            if (!isToday) date = date.AddDays(1);

            bool reload = (Date != date);
            if (reload)
            {
                TodayTasks todayTasks;
                if (isToday) todayTasks = App.TodayTasks; // since this doesn't have date info, it updates everytime app.xaml.cs raises the property changed (used for the toast dialog to remove completed tasks)
                else
                {
                    // Tomorrow's tasks are fetched once and cached in TomorrowTasks, so later
                    // loads reuse them.
                    if (TomorrowTasks == null) TomorrowTasks = App.GetTodayTasks(date); // try retrieving tomorrow's tasks
                    todayTasks = TomorrowTasks;
                }

                // Update local cached order values. If the collection is null then all 6 cached order values will be empty ids.
                CurrentTodayTasks.Clear(); // all ids are legal.
                // Ids whose task isn't in App.TaskCollection are dropped, and later ids move up
                // one slot.
                if (todayTasks != null) foreach (Guid id in todayTasks.SixTaskIds) if (App.TaskCollection.ContainsKey(id)) CurrentTodayTasks.Add(id); // ignore unknown ids
                // Example: three known ids give [a, b, c, empty, empty, empty].
                for (int i = CurrentTodayTasks.Count; i < 6; i++) CurrentTodayTasks.Add(Guid.Empty); // pad empty ids

                Date = date;
            }

            // Update task viewmodels
            if (TaskItems.Count == 0)
            {
                Dictionary<Guid, int> todayTasksOrder = new Dictionary<Guid, int>(CurrentTodayTasks.Count);
                // Maps each id to its 1-based slot, so an id at index 2 gets order 3; empty slots
                // are skipped.
                for (int i = 0; i < CurrentTodayTasks.Count; i++) if (CurrentTodayTasks[i] != Guid.Empty) todayTasksOrder.Add(CurrentTodayTasks[i], i + 1);
                // TaskItems is rebuilt only when empty (see InvalidateData); otherwise the
                // existing items just get their orders refreshed.
                MainTaskViewModelUtil.Process(TaskItems, App.FolderCollection, App.TaskCategoryCollection, todayTasksOrder, false);
            }
            else
            {
                SetTodayOrder();
            }
            // Filtering runs after the orders are set and turns the recent-tasks filter on.
            if (doFilter) ApplyFilterTasks();
        }

        // Used when modal dialog closes but without changing the date
        public void UpdateTodayOrder(string item)
        {
            // Toggles a task: an id already present gets order 0 and is removed. A new id takes
            // the first empty slot, or slot 6 when all are full. For example, with [a, b, empty,
            // …], adding x gives order 3.
            Guid id = new Guid(item);
            int idx = CurrentTodayTasks.IndexOf(id);
            int firstEmpty = CurrentTodayTasks.IndexOf(Guid.Empty);
            UpdateTodayOrder(id, idx == -1 ? (firstEmpty == -1 ? 6 : firstEmpty + 1) : 0);
        }

        public void UpdateTodayOrder(Guid id, int todayOrder)
        {
            if (todayOrder > 0) // todayOrder in the range of 1..6
            {
                // Check if the order has changed, do nothing if it does not
                int currentOrder = CurrentTodayTasks.IndexOf(id);
                if (currentOrder < 0 || currentOrder + 1 != todayOrder)
                {
                    // Remove the task id
                    if (currentOrder >= 0) CurrentTodayTasks[currentOrder] = Guid.Empty;

                    // Insert task id
                    if (CurrentTodayTasks[todayOrder - 1] == Guid.Empty)
                        CurrentTodayTasks[todayOrder - 1] = id;
                    else
                    {
                        // An occupied target shifts it and the later ids down one. Example: moving
                        // c from slot 3 to 1 in [a, b, c, empty, empty, empty] first clears slot
                        // 3. It then inserts c before a, and the trim gives [c, a, b, empty,
                        // empty, empty].
                        CurrentTodayTasks.Insert(todayOrder - 1, id);
                        // When slot 6 is the target and full, the id previously there is pushed
                        // past the sixth slot and trimmed away.
                        if (CurrentTodayTasks.Count > 6) CurrentTodayTasks.RemoveRange(6, CurrentTodayTasks.Count - 6);
                    }
                }
            }
            else // todayOrder is not in the range of 1..6
            {
                // Remove the task id
                CurrentTodayTasks.Remove(id);

                // Add padding id
                CurrentTodayTasks.Add(Guid.Empty);
            }

            // Update viewmodel collection
            SetTodayOrder();
        }

        public void InvalidateData()
        {
            // The next LoadData then rebuilds all task view models with the current orders.
            TaskItems.Clear(); // force recreate
        }

        public void SaveDataAsync()
        {
            // Whether a stored record exists decides create versus update: today's comes from
            // App.TodayTasks, tomorrow's from the cached TomorrowTasks.
            TodayTasks todayTasks = (Date == App.Date) ? App.TodayTasks : TomorrowTasks;
            // Every slot, empty ones included, is sent as the new record for Date.
            TodayTasks newTodayTasks = new TodayTasks(Date, CurrentTodayTasks.ToArray());
            TodayTasksRequest request = new TodayTasksRequest(SaveDataCompleteSuccessfully, App.AppSettings.Ticket, App.AppData);
            if (todayTasks == null) request.Create(newTodayTasks, false);
            else request.Update(newTodayTasks, false);
        }

        private void SetTodayOrder()
        {
            foreach (MainTaskViewModel vm in TaskItems)
            {
                if (string.IsNullOrEmpty(vm.Id)) continue; // item separator
                vm.TimeBudget = 0;
                // A leading "_" marks an item hidden by a filter and is stripped before the id is
                // parsed.
                string id = vm.Id.StartsWith("_") ? vm.Id.Substring(1) : vm.Id;
                // IndexOf gives -1 for a task not in the list, so its TodayOrder becomes 0.
                vm.TodayOrder = CurrentTodayTasks.IndexOf(new Guid(id)) + 1;
            }
        }

        public void ToggleImportantTasks()
        {
            _helper.ToggleImportantTasks(TaskItems);
        }

        public void ToggleOverdueTasks()
        {
            _helper.ToggleOverdueTasks(TaskItems);
        }

        public void ToggleFutureTasks()
        {
            _helper.ToggleFutureTasks(TaskItems);
        }

        public void ToggleFilterTasks()
        {
            // Flips the recent-tasks filter through the helper.
            _helper.ToggleRecentTasks(TaskItems);
        }

        public void FilterKeywords(string text)
        {
            _helper.FilterKeywords(TaskItems, text);
        }

        public void ApplyFilterTasks()
        {
            // Forces the recent-tasks filter on before applying it, whatever its toggled state
            // was.
            _helper.ShowRecentTasks = true;
            _helper.ApplyRecentTasks(TaskItems);
        }
    }
}
