/*
 * Fills a view model for two pages from shared static App state (App.Date, App.Balance,
 * App.FolderCollection, App.TaskCategoryCollection). For the settings page, LoadDataSettings
 * copies folder names and weekly hour goals into the name and position properties, and
 * SaveDataSettingsAsync builds a Balance from the positions and sends it with a BalanceRequest.
 * For the balancemeter, LoadData hands the work to BalanceViewModelUtil.Process, while UpdateData
 * computes one category's stats itself from task statistics over a three-week window. Every
 * property setter raises PropertyChanged only when the new value differs, so assigning the same
 * value causes no refresh. SaveDataSettingsAsync reads the positions as they stand, so calling it
 * before LoadDataSettings saves zero for every category.
 */
namespace MelneRiaApp
{
    using System;
    using System.Windows.Controls;

    using LanvoNia;

    /// <summary>
    /// Holds the weekly hour goals per category for the settings page, and one category's stats for
    /// the balancemeter.
    /// </summary>
    public class BalanceViewModel : BaseViewModel
    {
        private bool _visible;

        /// <summary>
        /// Display names of the five category folders, set only by LoadDataSettings.
        /// </summary>
        private string _workCategory;
        private string _familyCategory;
        private string _friendsCategory;
        private string _healthCategory;
        private string _spiritCategory;

        /// <summary>
        /// Weekly hour goals as edited on the settings page: LoadDataSettings fills them from
        /// App.Balance, SaveDataSettingsAsync reads them back into a new Balance, and Clear zeroes
        /// them.
        /// </summary>
        private int _workPosition;
        private int _familyPosition;
        private int _friendsPosition;
        private int _healthPosition;
        private int _spiritPosition;

        /// <summary>
        /// Stats for one category, written by UpdateData: hours per week for the goal, budget and
        /// time spent, a percent of goal, and a count of completed tasks.
        /// </summary>
        private string _category;
        private double _timeSpentVsGoal;
        private int _timeGoal;
        private int _timeGoalMax;
        private int _timeBudget;
        private int _timeSpent;
        private double _tasksCompleted;

        /// <summary>
        /// With no page, the base class raises SaveDataCompleted on the calling thread instead of
        /// dispatching it to a page.
        /// </summary>
        public BalanceViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// The page is kept by the base class only for its Dispatcher, which sends save results
        /// back to the UI thread.
        /// </summary>
        public BalanceViewModel(Page page)
            : base(page)
        {
        }

        public bool Visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                if (this._visible != value)
                {
                    this._visible = value;
                    this.NotifyPropertyChanged("Visible");
                }
            }
        }

        public string WorkCategory
        {
            get
            {
                return this._workCategory;
            }
            set
            {
                if (this._workCategory != value)
                {
                    this._workCategory = value;
                    this.NotifyPropertyChanged("WorkCategory");
                }
            }
        }

        public string FamilyCategory
        {
            get
            {
                return this._familyCategory;
            }
            set
            {
                if (this._familyCategory != value)
                {
                    this._familyCategory = value;
                    this.NotifyPropertyChanged("FamilyCategory");
                }
            }
        }

        public string FriendsCategory
        {
            get
            {
                return this._friendsCategory;
            }
            set
            {
                if (this._friendsCategory != value)
                {
                    this._friendsCategory = value;
                    this.NotifyPropertyChanged("FriendsCategory");
                }
            }
        }

        public string HealthCategory
        {
            get
            {
                return this._healthCategory;
            }
            set
            {
                if (this._healthCategory != value)
                {
                    this._healthCategory = value;
                    this.NotifyPropertyChanged("HealthCategory");
                }
            }
        }

        public string SpiritCategory
        {
            get
            {
                return this._spiritCategory;
            }
            set
            {
                if (this._spiritCategory != value)
                {
                    this._spiritCategory = value;
                    this.NotifyPropertyChanged("SpiritCategory");
                }
            }
        }

        public int WorkPosition
        {
            get
            {
                return this._workPosition;
            }
            set
            {
                if (this._workPosition != value)
                {
                    this._workPosition = value;
                    this.NotifyPropertyChanged("WorkPosition");
                }
            }
        }

        public int FamilyPosition
        {
            get
            {
                return this._familyPosition;
            }
            set
            {
                if (this._familyPosition != value)
                {
                    this._familyPosition = value;
                    this.NotifyPropertyChanged("FamilyPosition");
                }
            }
        }

        public int FriendsPosition
        {
            get
            {
                return this._friendsPosition;
            }
            set
            {
                if (this._friendsPosition != value)
                {
                    this._friendsPosition = value;
                    this.NotifyPropertyChanged("FriendsPosition");
                }
            }
        }

        public int HealthPosition
        {
            get
            {
                return this._healthPosition;
            }
            set
            {
                if (this._healthPosition != value)
                {
                    this._healthPosition = value;
                    this.NotifyPropertyChanged("HealthPosition");
                }
            }
        }

        public int SpiritPosition
        {
            get
            {
                return this._spiritPosition;
            }
            set
            {
                if (this._spiritPosition != value)
                {
                    this._spiritPosition = value;
                    this.NotifyPropertyChanged("SpiritPosition");
                }
            }
        }

        public string Category
        {
            get
            {
                return this._category;
            }
            set
            {
                if (this._category != value)
                {
                    this._category = value;
                    this.NotifyPropertyChanged("Category");
                }
            }
        }

        public double TimeSpentVsGoal
        {
            get
            {
                return this._timeSpentVsGoal;
            }
            set
            {
                if (this._timeSpentVsGoal != value)
                {
                    this._timeSpentVsGoal = value;
                    this.NotifyPropertyChanged("TimeSpentVsGoal");
                }
            }
        }

        public int TimeGoal
        {
            get
            {
                return this._timeGoal;
            }
            set
            {
                if (this._timeGoal != value)
                {
                    this._timeGoal = value;
                    this.NotifyPropertyChanged("TimeGoal");
                }
            }
        }

        public int TimeGoalMax
        {
            get
            {
                return this._timeGoalMax;
            }
            set
            {
                if (this._timeGoalMax != value)
                {
                    this._timeGoalMax = value;
                    this.NotifyPropertyChanged("TimeGoalMax");
                }
            }
        }

        public int TimeBudget
        {
            get
            {
                return this._timeBudget;
            }
            set
            {
                if (this._timeBudget != value)
                {
                    this._timeBudget = value;
                    this.NotifyPropertyChanged("TimeBudget");
                }
            }
        }

        public int TimeSpent
        {
            get
            {
                return this._timeSpent;
            }
            set
            {
                if (this._timeSpent != value)
                {
                    this._timeSpent = value;
                    this.NotifyPropertyChanged("TimeSpent");
                }
            }
        }

        public double TasksCompleted
        {
            get
            {
                return this._tasksCompleted;
            }
            set
            {
                if (this._tasksCompleted != value)
                {
                    this._tasksCompleted = value;
                    this.NotifyPropertyChanged("TasksCompleted");
                }
            }
        }

        public void LoadData()
        {
            // Passes a null array, leaving the category choice to BalanceViewModelUtil.Process.
            this.LoadData(null);
        }

        /// <summary>
        /// Because of params, callers can pass one id, several ids, or an array; no arguments gives
        /// an empty array, unlike the null passed by the overload above.
        /// </summary>
        public void LoadData(params Guid[] categoryIds)
        {
            // The 3 is the number of weeks looked back, matching the window UpdateData uses.
            BalanceViewModelUtil.Process(this, categoryIds, App.Date, 3, App.Balance, App.TaskCategoryCollection);
        }

        /// <summary>
        /// Computes the stats for a single folder id here, not through Process, using the same
        /// 21-day look-back.
        /// </summary>
        public void UpdateData(Guid id)
        {
            // The root folder and unknown ids are skipped, so the properties keep their old
            // values.
            if (App.FolderCollection.ContainsKey(id) && id != Folder.RootFolderId)
            {
                // If GetTasksStat leaves start unchanged, workingDays below is Ceiling(0) + 1 = 1,
                // so the goal covers one day of the 21.
                DateTime start = App.Date;
                int timeBudget;
                int timeSpent;
                int numberOfCompletedTasks;
                // Looks back 3 weeks (21 days) from App.Date; start returns as the earliest date
                // actually counted.
                BalanceViewModelUtil.GetTasksStat(App.TaskCategoryCollection[id], App.Date.AddDays(-3 * 7), App.Date, ref start, out timeBudget, out timeSpent, out numberOfCompletedTasks);
                // Counts days inclusively, e.g. start 10 days back gives 11 days.
                double workingDays = Math.Ceiling((App.Date - start).TotalDays) + 1;
                // Share of the 21-day window covered, e.g. 11 days gives about 0.52.
                double workingWeeksFor3Weeks = workingDays / 21;                
                // The covered days in weeks, used to turn total minutes into hours per week; e.g.
                // 14 days gives 2.0, so 1200 minutes becomes 10 hours.
                double workingWeeksFor1Week = workingDays / 7;

                // Goal minutes for the covered span: 3 weeks times the weekly hours times 60,
                // scaled. E.g. 10 h with 11 days gives 3*10*60*0.52, about 943.
                double goalTimeSpentForPeriod = 3 * App.Balance[id] * 60 * workingWeeksFor3Weeks;
                // Category is set before GetGoal runs, so if GetGoal throws, the name has already
                // changed while the other stats keep their old values.
                this.Category = GetCategory(id);
                // GetGoal throws for any folder that passes the check above but is not one of the
                // five category folders.
                this.TimeGoal = GetGoal(id, App.Balance);
                // Twice the weekly goal, e.g. 10 hours gives 20; it must follow the TimeGoal
                // assignment because it reads that property back.
                this.TimeGoalMax = this.TimeGoal * 2;
                // Percent of goal: the logged minutes over the minute goal; with no goal it is 0.
                this.TimeSpentVsGoal = goalTimeSpentForPeriod > 0 ? (int)(timeSpent / goalTimeSpentForPeriod * 100) : 0;
                // Average hours per week over the covered days, e.g. 6300 min over 11 days is 105
                // h / 1.57, about 66.
                this.TimeBudget = (int)((double)timeBudget / 60 / workingWeeksFor1Week);
                // Averaged like TimeBudget and truncated by the int cast, e.g. 1300 minutes over 7
                // days is 21.67 hours, stored as 21.
                this.TimeSpent = (int)((double)timeSpent / 60 / workingWeeksFor1Week);
                // The integer count is widened to double to fit the property type.
                this.TasksCompleted = numberOfCompletedTasks;
            }
        }

        /// <summary>
        /// Its only caller is UpdateData, which has already checked that the id is in
        /// FolderCollection.
        /// </summary>
        private string GetCategory(Guid id)
        {
            return App.FolderCollection[id].Name;
        }

        /// <summary>
        /// Throws ArgumentException for any id that is not one of the five category folders.
        /// </summary>
        private int GetGoal(Guid id, Balance balance)
        {
            // Checks the fixed folder ids in turn and reads the hours from the Balance passed in,
            // so the caller decides which Balance is used.
            if (id == Folder.WorkFolderId)
            {
                return balance.WorkHours;
            }
            else if (id == Folder.FamilyFolderId)
            {
                return balance.FamilyHours;
            }
            else if (id == Folder.FriendsFolderId)
            {
                return balance.FriendsHours;
            }
            else if (id == Folder.HealthFolderId)
            {
                return balance.HealthHours;
            }
            else if (id == Folder.SpiritFolderId)
            {
                return balance.SpiritHours;
            }
            else
            {
                throw new ArgumentException("Invalid id: " + id);
            }
        }

        /// <summary>
        /// Throws if any of the five category folders is missing from FolderCollection.
        /// </summary>
        public void LoadDataSettings()
        {
            // Read once into a local so all five positions come from the same Balance object.
            Balance balance = App.Balance;
            this.WorkCategory = App.FolderCollection[Folder.WorkFolderId].Name;
            this.FamilyCategory = App.FolderCollection[Folder.FamilyFolderId].Name;
            this.FriendsCategory = App.FolderCollection[Folder.FriendsFolderId].Name;
            this.HealthCategory = App.FolderCollection[Folder.HealthFolderId].Name;
            this.SpiritCategory = App.FolderCollection[Folder.SpiritFolderId].Name;
            this.WorkPosition = balance.WorkHours;
            this.FamilyPosition = balance.FamilyHours;
            this.FriendsPosition = balance.FriendsHours;
            this.HealthPosition = balance.HealthHours;
            this.SpiritPosition = balance.SpiritHours;
        }

        /// <summary>
        /// Returns nothing to wait on; callers learn that the save finished only through the base
        /// class's SaveDataCompleted event.
        /// </summary>
        public void SaveDataSettingsAsync()
        {
            // Arguments go in the order work, family, friends, health, spirit, the same order
            // LoadDataSettings reads them.
            Balance balance = new Balance(this.WorkPosition, this.FamilyPosition, this.FriendsPosition, this.HealthPosition, this.SpiritPosition);
            // Uses the always-success callback, so the page goes back even when the update fails.
            // Saved locally, then sent to the service at once: the sync's replay of local changes
            // (ModifiedRequest) carries no balance.
            BalanceRequest request = new BalanceRequest(this.SaveDataCompleteSuccessfully, App.AppSettings.Ticket, App.AppData);           
            request.Update(balance);
        }

        /// <summary>
        /// Resets only the goal hours; category names and stats are left as they are.
        /// </summary>
        public void Clear()
        {
            // Each position that was non-zero raises a change notice; saving afterwards stores
            // zero hours for every category.
            this.WorkPosition = 0;
            this.FamilyPosition = 0;
            this.FriendsPosition = 0;
            this.HealthPosition = 0;
            this.SpiritPosition = 0;
        }
    }
}
