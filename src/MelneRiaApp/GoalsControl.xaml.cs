/*
 * Displays a goals list in which each row has an add-goal button. It raises ItemSelected when an
 * item with an Id is chosen and NewGoalCreated when a row's button is released. After each
 * selection the list is cleared so the same item can be picked again. Two StoryboardManager
 * instances drive the press highlight, one for list items and one for the add buttons. Any move
 * cancels both highlights.
 */
namespace MelneRiaApp
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Goals list.
    /// </summary>
    public partial class GoalsControl : UserControl
    {
        public delegate void ItemSelectedHandler(object sender, SelectionChangedEventArgs e);
        public delegate void NewGoalCreatedHandler(string fid);

        private const int BUTTON_WIDTH          =  48;
        private const string STORYBOARD_SELECT  = "GoalsListBox_Select";
        private const string STORYBOARD_UNSELECT= "GoalsListBox_Unselect";
        private const string ADDGOAL_SELECT     = "AddGoal_Select";
        private const string ADDGOAL_UNSELECT   = "AddGoal_Unselect";

        public event ItemSelectedHandler ItemSelected;
        public event NewGoalCreatedHandler NewGoalCreated;

        private StoryboardManager m_manager = new StoryboardManager(STORYBOARD_SELECT, STORYBOARD_UNSELECT, true);
        private StoryboardManager m_addGoalStoryboardManager = new StoryboardManager(ADDGOAL_SELECT , ADDGOAL_UNSELECT, true);

        /// <summary>
        /// Constructor.
        /// </summary>
        public GoalsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets width.
        /// </summary>
        public double GoalsListWidth
        {
            set
            {
                var bh = this.Resources["GridWidth"] as BindingHelper;

                // Each row's width is reduced by the button column. For example, setting 480 gives
                // rows 432 wide.
                bh.Value = value - BUTTON_WIDTH;
            }
        }

        private void GoalsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            MainGoalViewModel mgvm = lb.SelectedItem as MainGoalViewModel;
            if (mgvm != null)
            {
                if (!string.IsNullOrEmpty(mgvm.Id))
                {
                    // ItemSelected is called without a null check, so a handler must be attached
                    // before any item with an Id is selected.
                    ItemSelected(sender, e);
                }

                // Resetting to -1 raises SelectionChanged again with no selected item, which the
                // null check above ignores.
                lb.SelectedIndex = -1;
            }
        }

        private void AddGoal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_addGoalStoryboardManager.Select(sender as FrameworkElement, GoalsListBox);
            // Marking the press handled keeps it from reaching the list, so tapping the button
            // does not select the row.
            e.Handled = true;
        }

        private void AddGoal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_addGoalStoryboardManager.Unselect(this.GoalsListBox);
            e.Handled = true;

            if (this.NewGoalCreated != null)
            {
                // The button's Tag carries the string passed to subscribers. It is null if the Tag
                // is not a string.
                this.NewGoalCreated((sender as FrameworkElement).Tag as string);
            }
        }

        private void GoalsListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_manager.Select(sender as FrameworkElement, GoalsListBox);
        }

        private void GoalsListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_manager.Unselect(GoalsListBox);
        }

        private void GoalsListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // A move ends both highlights, covering a press that started on either an item or an
            // add button.
            m_manager.Unselect(GoalsListBox);
            m_addGoalStoryboardManager.Unselect(GoalsListBox);
        }
    }
}
