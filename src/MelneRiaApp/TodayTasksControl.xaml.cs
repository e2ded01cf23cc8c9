/*
 * Code-behind for a control that lists today's tasks. It turns presses on the add and edit
 * buttons, task rows, time-spent labels and context menu items into two things: press and release
 * storyboard calls, and events that carry task ids. The real work is left to subscribers. Two
 * fields, _timeUpdated and _inContextMenu, let the selection handler ignore a selection caused by
 * a time-spent tap or made while a context menu is open. List width and edit-button visibility are
 * pushed into BindingHelper resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MelneRiaApp
{
    public partial class TodayTasksControl : UserControl
    {
        /// <summary>
        /// Both events take no arguments and are raised on mouse release of the matching button,
        /// and only when they have a subscriber.
        /// </summary>
        public delegate void TodayTasksHandler();
        public event TodayTasksHandler EditTodayTasks;
        public event TodayTasksHandler AddTodayTasks;

        public delegate void ItemSelectedHandler(object sender, SelectionChangedEventArgs e);
        public event ItemSelectedHandler ItemSelected;

        public delegate void TaskTimeSpentUpdatedHandler(Guid id);
        public event TaskTimeSpentUpdatedHandler TaskTimeSpentUpdated;

        /// <summary>
        /// isCompleted is true from the "mark as complete" menu item and false from the "not
        /// complete" one.
        /// </summary>
        public delegate void TaskCompletedHandler(Guid id, bool isCompleted);
        public event TaskCompletedHandler TaskCompleted;

        /// <summary>
        /// There is one manager for each pressable area. Each gets Select on mouse down and
        /// Unselect on mouse up, on mouse move, or when a context menu loads.
        /// </summary>
        private StoryboardManager _todayTasksStoryboardManager = new StoryboardManager("TodayTasks_Select", "TodayTasks_Unselect", true);
        private StoryboardManager _taskStoryboardManager = new StoryboardManager("TodayTasksBox_Select", "TodayTasksBox_Unselect", true);
        private StoryboardManager _jumpStoryboardManager = new StoryboardManager("JumpStoryboard_Select", "JumpStoryboard_Unselect", true);

        private const int BUTTON_WIDTH = 48;
        /// <summary>
        /// Set when a time-spent label is pressed; any row selection within the next 500 ms is
        /// ignored.
        /// </summary>
        private DateTime _timeUpdated;
        /// <summary>
        /// True between the context menu's Loaded and Unloaded events.
        /// </summary>
        private bool _inContextMenu;

        public TodayTasksControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only. A value of 300 sets GridWidth to 300 and LabelWidth to 300 - 48 = 252. Both
        /// resources must be BindingHelper instances, or the cast yields null and setting Value
        /// throws.
        /// </summary>
        public double TasksListWidth
        {
            set
            {
                BindingHelper binding = this.Resources["GridWidth"] as BindingHelper;
                binding.Value = value;

                binding = this.Resources["LabelWidth"] as BindingHelper;
                binding.Value = value - BUTTON_WIDTH;
            }
        }

        public bool EditButtonVisible
        {
            get { return (bool)GetValue(EditButtonVisibleProperty); }
            set { SetValue(EditButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to true; every change is routed to the instance method below.
        /// </summary>
        public static readonly DependencyProperty EditButtonVisibleProperty = DependencyProperty.Register(
            "EditButtonVisible", typeof(bool), typeof(TodayTasksControl),
            new PropertyMetadata(true, OnPropertyChanged));

        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((TodayTasksControl)obj).OnPropertyChanged("EditButtonVisible", e.NewValue);
        }

        /// <summary>
        /// Stores the string "true" when visible and null when hidden in the resource of the same
        /// name.
        /// </summary>
        private void OnPropertyChanged(string name, object value)
        {
            if (name == "EditButtonVisible")
            {
                BindingHelper binding = this.Resources[name] as BindingHelper;
                binding.Value = (bool)value ? "true" : null;
            }
        }

        /// <summary>
        /// Keeps the canvas clip equal to its new size; this assumes Clip is already a
        /// RectangleGeometry.
        /// </summary>
        private void TodayTasksListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            RectangleGeometry clip = canvas.Clip as RectangleGeometry;
            clip.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// Opening the menu releases any pressed row animation and sets the flag that suppresses
        /// selection.
        /// </summary>
        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            _taskStoryboardManager.Unselect(TodayTasksListBox);
            _inContextMenu = true;
        }

        private void ContextMenu_Unloaded(object sender, RoutedEventArgs e)
        {
            _inContextMenu = false;
        }

        private void ContextMenuMarkAsComplete_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuMarkAsComplete(sender, true);
        }

        private void ContextMenuMarkAsNotComplete_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuMarkAsComplete(sender, false);
        }

        /// <summary>
        /// The Tag must hold a Guid string, or the Guid constructor throws. It is parsed only when
        /// TaskCompleted has a subscriber.
        /// </summary>
        private void ContextMenuMarkAsComplete(object sender, bool isCompleted)
        {
            if (TaskCompleted != null)
            {
                FrameworkElement el = sender as FrameworkElement;
                TaskCompleted(new Guid(el.Tag as string), isCompleted);
            }
        }

        private void AddTodayTasks_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _todayTasksStoryboardManager.Select(sender as FrameworkElement);
        }

        private void AddTodayTasks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _todayTasksStoryboardManager.Unselect();
            if (AddTodayTasks != null)
            {
                AddTodayTasks();
            }
        }

        private void EditTodayTasks_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _todayTasksStoryboardManager.Select(sender as FrameworkElement);
        }

        private void EditTodayTasks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _todayTasksStoryboardManager.Unselect();
            if (EditTodayTasks != null)
            {
                EditTodayTasks();
            }
        }

        private void TodayTasksListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            MainTaskViewModel model = listBox.SelectedItem as MainTaskViewModel;

            // ItemSelected fires only if four conditions hold: at least 500 ms have passed since
            // the last time-spent press, no context menu is open, Id is non-empty, and there is a
            // subscriber. For example, a time-spent press at t followed by a selection at t+200 ms
            // is skipped.
            if (model != null)
            {
                // Prevent selection when we tap title and the time spent at the same time.
                if ((DateTime.Now - _timeUpdated).TotalMilliseconds >= 500 && !_inContextMenu && !String.IsNullOrEmpty(model.Id) && ItemSelected != null)
                {
                    ItemSelected(sender, e);
                }

                // Clearing the selection lets the same row be chosen again. The handler then runs
                // once more with SelectedItem null, and the model null check ends it.
                listBox.SelectedIndex = -1;
            }
        }

        private void TodayTasksItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StackPanel sp = sender as StackPanel;
            _taskStoryboardManager.Select(sp, TodayTasksListBox);
            // Leaving the press unhandled lets it reach the ListBox, so the row can still be
            // selected.
            e.Handled = false;
        }

        private void TodayTasksItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _taskStoryboardManager.Unselect(TodayTasksListBox);
        }

        private void TaskTimeSpent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StackPanel sp = sender as StackPanel;
            // The panel's first child must be a TextBlock; its Tag carries the task id.
            TextBlock textBlock = sp.Children[0] as TextBlock;

            _jumpStoryboardManager.Select(textBlock, TodayTasksListBox);
            _timeUpdated = DateTime.Now;
            // Marked handled so the press does not go on to the row handlers; the timestamp covers
            // a selection that happens anyway.
            e.Handled = true;
        }

        private void TaskTimeSpent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _jumpStoryboardManager.Unselect(TodayTasksListBox);
            if (TaskTimeSpentUpdated != null)
            {
                StackPanel sp = sender as StackPanel;
                TextBlock textBlock = sp.Children[0] as TextBlock;

                TaskTimeSpentUpdated(new Guid(textBlock.Tag as string));
            }

            e.Handled = true;
        }

        /// <summary>
        /// Any pointer movement over the panel releases all three press animations.
        /// </summary>
        private void StackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            _todayTasksStoryboardManager.Unselect();
            _taskStoryboardManager.Unselect(TodayTasksListBox);
            _jumpStoryboardManager.Unselect(TodayTasksListBox);
        }
    }
}
