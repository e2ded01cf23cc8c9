/*
 * Code-behind for a task list control that turns presses on list items, time-spent badges,
 * today-order marks, completion checkboxes and an add button into events for its host. Two
 * dependency properties and a width setter push values into BindingHelper resources, which the
 * XAML binds against. Each press starts a "select" storyboard and each release or list-wide mouse
 * move starts the matching "unselect" one. Three StoryboardManager instances drive these
 * animations, and each remembers one pressed element and looks up its storyboards by name from
 * TasksListBox upward. Element Tag strings carry task or folder ids, which are passed to the
 * handlers as strings or parsed into Guids.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LanvoNia;

namespace MelneRiaApp
{
    public partial class TasksControl : UserControl
    {
        /// <summary>
        /// Both properties default to true and share one static callback, which routes the change
        /// to the instance by property identity.
        /// </summary>
        public static readonly DependencyProperty ShowCompletedProperty = DependencyProperty.Register("ShowCompleted", typeof(bool), typeof(TasksControl), new PropertyMetadata(true, OnPropertyChanged));
        public static readonly DependencyProperty ShowLine1Property = DependencyProperty.Register("ShowLine1", typeof(bool), typeof(TasksControl), new PropertyMetadata(true, OnPropertyChanged));

        public delegate void ItemSelectedHandler(object sender, SelectionChangedEventArgs e);
        public delegate void CreateNewTaskHandler(string folderId);
        public delegate void TodayOrderSelectedHandler(Guid id);
        public delegate void TaskTimeSpentUpdatedHandler(Guid id, float oldTimeSpent, float newTimeSpent);
        public delegate void TaskIsCompletedUpdatedHandler(string id, bool isCompleted);

        public event ItemSelectedHandler ItemSelected;
        public event CreateNewTaskHandler CreateNewTask;
        public event TodayOrderSelectedHandler TodayOrderSelected;
        public event TaskTimeSpentUpdatedHandler TaskTimeSpentUpdated;
        public event TaskIsCompletedUpdatedHandler TaskIsCompletedUpdated;

        const int BUTTON_WIDTH = 64;

        private bool _respondToEvent;
        /// <summary>
        /// Set when a time-spent badge is pressed; selection changes within 500 ms of it are not
        /// forwarded, so tapping the badge does not also open the task.
        /// </summary>
        private DateTime _timeUpdated;
        /// <summary>
        /// Starts at 2 so that mouse moves before any Add press never reach the drag branch of
        /// Canvas_MouseMove.
        /// </summary>
        private int m_mouseMoveCount = 2;

        StoryboardManager m_taskStoryboardManager = new StoryboardManager("TasksListBox_Select", "TasksListBox_Unselect");
        StoryboardManager m_jumpStoryboardManager = new StoryboardManager("JumpStoryboard_Select", "JumpStoryboard_Unselect");
        /// <summary>
        /// With an empty unselect name, unselecting this manager only stops its select storyboard.
        /// </summary>
        StoryboardManager m_jumpAllStoryboardManager = new StoryboardManager("JumpStoryboard_All", string.Empty);

        public TasksControl()
        {
            InitializeComponent();
        }

        static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ShowCompletedProperty)
            {
                ((TasksControl)obj).OnPropertyChanged("ShowCompleted", e.NewValue);
            }
            else if (e.Property == ShowLine1Property)
            {
                ((TasksControl)obj).OnPropertyChanged("ShowLine1", e.NewValue);
            }
        }

        void OnPropertyChanged(string name, object value)
        {
            var helper = Resources[name] as BindingHelper;
            // A true value maps to an empty string and a false one to "false", written to the
            // BindingHelper resource named after the property, which must exist in Resources.
            helper.Value = (bool)value ? String.Empty : "false";
        }

        public double TasksListWidth
        {
            set
            {
                var helper = Resources["GridWidth"] as BindingHelper;
                helper.Value = value;
                helper = Resources["CategoryWidth"] as BindingHelper;
                // The category column is 64 pixels narrower than the grid; a width of 300 gives
                // 236.
                helper.Value = value - BUTTON_WIDTH;
            }
        }

        public bool ShowCompleted
        {
            get { return (bool)GetValue(ShowCompletedProperty); }
            set { SetValue(ShowCompletedProperty, value); }
        }

        public bool ShowLine1
        {
            get { return (bool)GetValue(ShowLine1Property); }
            set { SetValue(ShowLine1Property, value); }
        }

        public bool RespondToEvent
        {
            get { return _respondToEvent; }
            set { _respondToEvent = value; }
        }

        private void TasksListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            var task = lb.SelectedItem as MainTaskViewModel;
            if (task != null)
            {
                if (string.IsNullOrEmpty(task.Id) == false)
                {
                    // A press on a time-spent badge sets _timeUpdated, and a selection within 500
                    // ms of it is swallowed here.
                    if ((DateTime.Now - _timeUpdated).TotalMilliseconds >= 500)
                    {
                        ItemSelected(sender, e);
                    }
                }
                // Clearing the selection lets the same item be chosen again. The change this
                // raises arrives with no selected item and passes through the null check above.
                lb.SelectedIndex = -1;
            }
        }

        private void TaskIsCompleted_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as FrameworkElement;
            // Checkbox toggles are forwarded only while RespondToEvent is true, and the Tag holds
            // the task id as a string.
            if (_respondToEvent && TaskIsCompletedUpdated != null)
            {
                TaskIsCompletedUpdated.Invoke(cb.Tag as string, true);
            }
        }

        private void TaskIsCompleted_Unchecked(object sender, RoutedEventArgs e)
        {
            var cb = sender as FrameworkElement;
            if (_respondToEvent && TaskIsCompletedUpdated != null)
            {
                TaskIsCompletedUpdated.Invoke(cb.Tag as string, false);
            }
        }

        private void TodayOrder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_jumpStoryboardManager.Select(sender as FrameworkElement, TasksListBox);
            e.Handled = true;
        }

        private void TodayOrder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_jumpStoryboardManager.Unselect(TasksListBox);
            // The Tag must hold a Guid string; it is parsed here before being handed to the
            // handler.
            TodayOrderSelected(new Guid((sender as FrameworkElement).Tag as string));
            e.Handled = true;
        }

        public void AnimateTaskTimeSpent(StackPanel panel)
        {
            var textBlock = panel.Children[0] as TextBlock;
            // Unselecting first clears the remembered element and stops the select storyboard, so
            // Select neither returns early on the same text block nor finds the storyboard still
            // running.
            m_jumpAllStoryboardManager.Unselect(TasksListBox);
            m_jumpAllStoryboardManager.Select(textBlock, TasksListBox);
        }

        private void TaskTimeSpent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var panel = sender as StackPanel;
            var textBlock = panel.Children[0] as TextBlock;
            // A text of a single space marks a badge with nothing to press, and such presses pass
            // through unhandled.
            if (textBlock.Text != " ")
            {
                m_jumpStoryboardManager.Select(textBlock, TasksListBox);
                _timeUpdated = DateTime.Now;
                e.Handled = true;
            }
        }

        private void TaskTimeSpent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var panel = sender as StackPanel;
            var textBlock = panel.Children[0] as TextBlock;
            if (textBlock.Text != " ")
            {
                var taskId = new Guid(textBlock.Tag as string);
                var task = App.TaskCollection[taskId];
                // TimeSpentToday is divided by 60; each release adds 0.5, so 90 gives an old value
                // of 1.5 and a new value of 2.0.
                float oldTimeSpent = task.TimeSpentToday / 60.0f;
                m_jumpStoryboardManager.Unselect(TasksListBox);
                {
                    float newTimeSpent = oldTimeSpent + 0.5f;
                    if (TaskTimeSpentUpdated != null)
                    {
                        TaskTimeSpentUpdated(taskId, oldTimeSpent, newTimeSpent);
                    }
                }
                e.Handled = true;
            }
        }

        private string GetTimeSpentFromText(TextBlock textBlock)
        {
            // Returns the text before the first space.
            return textBlock.Text.Substring(0, textBlock.Text.IndexOf(' '));
        }

        private void TasksListItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemPanel = sender as StackPanel;
            // This relies on the item template's layout: the second child of the item panel is a
            // Grid, and that Grid's second child is the text panel to animate.
            var taskGrid = itemPanel.Children[1] as Grid;
            var textPanel = taskGrid.Children[1] as StackPanel;
            m_taskStoryboardManager.Select(textPanel, TasksListBox);
            // The press is left unhandled so the ListBox still receives it and can change its
            // selection.
            e.Handled = false;
        }

        private void TasksListItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_taskStoryboardManager.Unselect(TasksListBox);
        }

        private void AddTask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_mouseMoveCount = 0;
            m_jumpStoryboardManager.Select(sender as FrameworkElement, TasksListBox);
            e.Handled = true;
        }

        private void AddTask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_jumpStoryboardManager.Unselect(TasksListBox);
            // A drag has already asked for the new task; till the next press moves ask nothing.
            bool dragged = m_mouseMoveCount > 1;
            m_mouseMoveCount = 2;
            if (CreateNewTask != null && !dragged)
            {
                CreateNewTask((sender as FrameworkElement).Tag as string);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The first move after pressing Add is tolerated; a second one counts as a drag and opens
        /// the new task right away, once.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Trace: the press sets the count to 0, the first move finds 0 and leaves 1, and the
            // second move finds 1, fires CreateNewTask and leaves 2, so later moves and the
            // release do not fire again.
            if (m_mouseMoveCount++ == 1)
            {
                m_jumpStoryboardManager.Unselect(TasksListBox);
                if (CreateNewTask != null)
                {
                    CreateNewTask((sender as FrameworkElement).Tag as string);
                }
            }
        }

        /// <summary>
        /// Any move over the list cancels pending press animations of both managers.
        /// </summary>
        private void TasksListBox_MouseMove(object sender, MouseEventArgs e)
        {
            m_taskStoryboardManager.Unselect(TasksListBox);
            m_jumpStoryboardManager.Unselect(TasksListBox);
        }
    }

    /// <summary>
    /// Tracks at most one selected element and plays a named select or unselect storyboard for it.
    /// The storyboards are found by name in the Resources of the given storyboard element or one of
    /// its ancestors.
    /// </summary>
    class StoryboardManager
    {
        private FrameworkElement m_selectedUI;
        private string m_selectStoryboard;
        private string m_unselectStoryboard;
        private bool m_setRenderTransformTarget;

        public StoryboardManager(string selectStoryboard, string unselectStoryboard, bool setRenderTransformTarget = true)
        {
            m_selectStoryboard = selectStoryboard;
            m_unselectStoryboard = unselectStoryboard;
            m_setRenderTransformTarget = setRenderTransformTarget;
        }

        public void Select(FrameworkElement selectedUI)
        {
            Select(selectedUI, selectedUI);
        }

        public void Select(FrameworkElement selectedUI, FrameworkElement storyboardUI)
        {
            // Selecting the already selected element does nothing, so repeated presses do not
            // restart the animation.
            if (m_selectedUI == selectedUI)
            {
                return;
            }

            if (m_selectedUI != null)
            {
                Unselect(storyboardUI);
            }

            // The selected element must be stored before SetTarget runs, because SetTarget
            // retargets the storyboard to this element's RenderTransform.
            m_selectedUI = selectedUI;

            if (!String.IsNullOrEmpty(m_unselectStoryboard))
            {
                // Stop unselect storyboard
                Storyboard s = GetStoryboard(storyboardUI, m_unselectStoryboard);
                StopStoryboard(s);
            }

            // Start select storyboard
            Storyboard sb = GetStoryboard(storyboardUI, m_selectStoryboard);
            // The select storyboard begins only if it is stopped; a still-running one is left as
            // it is.
            if (SetTarget(sb))
            {
                sb.Begin();
            }
        }

        /// <summary>
        /// Uses the selected element itself as the starting point of the storyboard lookup and
        /// returns what was selected, or null.
        /// </summary>
        public FrameworkElement Unselect()
        {
            var selectedUI = m_selectedUI;
            Unselect(m_selectedUI);
            return selectedUI;
        }

        public void Unselect(FrameworkElement storyboardUI)
        {
            // With a null storyboard element, nothing changes and the current selection stays
            // remembered.
            if (storyboardUI != null)
            {
                if (m_selectedUI != null)
                {
                    // Stop select storyboard
                    Storyboard s = GetStoryboard(storyboardUI, m_selectStoryboard);
                    StopStoryboard(s);

                    if (!String.IsNullOrEmpty(m_unselectStoryboard))
                    {
                        // Start unselect storyboard
                        s = GetStoryboard(storyboardUI, m_unselectStoryboard);
                        if (SetTarget(s))
                         {
                             s.Begin();
                         }
                     }

                    // The selection is cleared only after the unselect storyboard has been
                    // targeted, since SetTarget reads m_selectedUI.
                    m_selectedUI = null;
                 }
            }
        }

        private Storyboard GetStoryboard(FrameworkElement elem, string name)
        {
            // Checks the given element and at most five ancestors along Parent, stopping early at
            // a parent that is not a FrameworkElement; null is returned when no Resources entry
            // has the name.
            for (var i = 0; i < 6 && elem != null; elem = elem.Parent as FrameworkElement, ++i)
            {
                if (elem.Resources.Contains(name))
                {
                    return elem.Resources[name] as Storyboard;
                }
            }
            return null;
        }

        private bool SetTarget(Storyboard sb)
        {
            // Only a stopped storyboard is retargeted and reported as startable.
            if (sb.GetCurrentState() == ClockState.Stopped)
            {
                if (m_setRenderTransformTarget)
                {
                    // An exception from Storyboard.SetTarget is swallowed, and the method still
                    // returns true, so the storyboard begins anyway.
                    try
                    {
                        Storyboard.SetTarget(sb, m_selectedUI.RenderTransform);
                    }
                    catch
                    {
                    }
                }

                return true;
            }

            return false;
        }

        private void StopStoryboard(Storyboard sb)
        {
            // Stop is called only on a storyboard that is not already stopped.
            if (sb.GetCurrentState() != ClockState.Stopped)
            {
                sb.Stop();
            }
        }
    }
}
