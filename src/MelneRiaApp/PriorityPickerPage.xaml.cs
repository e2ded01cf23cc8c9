/*
 * Lets the user pick one of four priority quadrants by tapping a text block. The tapped block
 * shows its roman numeral, the others go blank, and Priority holds the choice as 0 to 3. A first
 * choice can come from the pri query value. On leaving, the four texts and the choice are saved in
 * page State, and they are restored when the page comes back after tombstoning. OK goes back
 * keeping the choice, and Cancel clears it to null first. Pressing a block plays the select
 * storyboard, and releasing on the first block or the canvas plays the unselect one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace MelneRiaApp
{
    public partial class PriorityPickerPage : BasePage, IPriorityPickerPage
    {
        public PriorityPickerPage()
        {
            InitializeComponent();
            GoToOpenState(LayoutRoot);
        }

        private int? _priority;
        /// <summary>
        /// Null when nothing was picked or the user cancelled; otherwise the 0-based quadrant
        /// index.
        /// </summary>
        public int? Priority { get { return _priority; } }

        private StoryboardManager _quadrantStoryboardManager = new StoryboardManager("Quadrant_Select", "Quadrant_Unselect", true);

        private System.Windows.Controls.TextBlock[] _textBlocks;
        /// <summary>
        /// Built once, in Q1 to Q4 order, so index i belongs to quadrant i+1.
        /// </summary>
        private System.Windows.Controls.TextBlock[] QuadrantTextBlocks
        {
            get
            {
                if (_textBlocks == null)
                {
                    _textBlocks = new System.Windows.Controls.TextBlock[]
                        {
                            Q1TextBlock,
                            Q2TextBlock,
                            Q3TextBlock,
                            Q4TextBlock
                        };
                }
                return _textBlocks;
            }
        }

        /// <summary>
        /// Int32.Parse throws if pri isn't an integer.
        /// </summary>
        private void PriorityPage_Loaded(object sender, RoutedEventArgs e)
        {
            var queryString = this.NavigationContext.QueryString;
            // A page restored after tombstoning keeps the choice it had instead.
            if (queryString.ContainsKey("pri") && !CanRestorePageState())
            {
                SetQuadrantText(Int32.Parse(queryString["pri"]));
            }
        }

        /// <summary>
        /// Saves each block's text and the choice so OnNavigatedTo can rebuild the page without the
        /// query string.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            foreach (var textBlock in QuadrantTextBlocks)
            {
                StateUtil.PreserveState(this.State, textBlock);
            }
            this.State["Priority"] = _priority;

            SetPreservePageState();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (CanRestorePageState())
            {
                foreach (var textBlock in QuadrantTextBlocks)
                {
                    StateUtil.RestoreState(this.State, textBlock, textBlock.Text);
                }
                // The stored value is a boxed int? and may be null when nothing had been picked.
                _priority = (int?)this.State["Priority"];
            }
        }

        private void Q1TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetQuadrantText(0);
            _quadrantStoryboardManager.Select(sender as FrameworkElement);
        }

        private void Q2TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetQuadrantText(1);
            _quadrantStoryboardManager.Select(sender as FrameworkElement);
        }

        private void Q3TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetQuadrantText(2);
            _quadrantStoryboardManager.Select(sender as FrameworkElement);
        }

        private void Q4TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetQuadrantText(3);
            _quadrantStoryboardManager.Select(sender as FrameworkElement);
        }

        private void Q1TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _quadrantStoryboardManager.Unselect();
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _quadrantStoryboardManager.Unselect();
        }

        /// <summary>
        /// For example, selected 2 sets Priority to 2, shows III on the third block and blanks the
        /// other three. A value outside 0 to 3 blanks all four blocks yet still becomes Priority.
        /// </summary>
        private void SetQuadrantText(int selected)
        {
            _priority = selected;
            for (int i = 0; i < QuadrantTextBlocks.Length; i++)
            {
                QuadrantTextBlocks[i].Text = (i == selected) ? ToRomanNumeral(i + 1) : "    ";
            }
        }

        /// <summary>
        /// Maps 1 to 4 to padded numerals; any other number gives an empty string.
        /// </summary>
        private string ToRomanNumeral(int num)
        {
            switch (num)
            {
                case 1:
                    return "  I  ";
                case 2:
                    return " II ";
                case 3:
                    return " III ";
                case 4:
                    return " IV ";
                default:
                    return String.Empty;
            }
        }

        private void ApplicationBar_Ok(object sender, EventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Priority is cleared before going back, so the calling page sees null and no choice is
        /// taken.
        /// </summary>
        private void ApplicationBar_Cancel(object sender, EventArgs e)
        {
            _priority = null;
            GoBack();
        }
    }
}
