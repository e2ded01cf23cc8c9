/*
 * Draws a five-bar balance meter whose visuals are driven through helper objects held in the
 * control's resources. Every registered dependency property goes through one static change
 * callback. That callback looks up the property's name and hands the new value to the instance
 * handler. The handler copies brushes, category texts and opacity straight into same-named
 * helpers, and converts each position from the MIN_VALUE..MAX_VALUE scale into a pixel value along
 * the track. Pressing a bar selects it in a shared StoryboardManager. Releasing on the bar
 * unselects it, records the bar's Tag as the selected Guid and raises BalanceSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MelneRiaApp
{
    public partial class BalancemeterControl : UserControl
    {
        /// <summary>
        /// Subscribers receive the Guid parsed from the Tag of the bar on which the mouse button
        /// was released.
        /// </summary>
        public delegate void BalanceSelectHandler(Guid categoryId);
        /// <summary>
        /// Raised only from a mouse-up on a bar; when nothing is subscribed, that mouse-up does not
        /// update SelectedItem either.
        /// </summary>
        public event BalanceSelectHandler BalanceSelected;

        /// <summary>
        /// Position limits: the change handler throws for values outside them, and MAX_VALUE is
        /// also the divisor that scales a position into pixels.
        /// </summary>
        public const int MAX_VALUE = 10;
        public const int MIN_VALUE = -10;

        //Constants
        private const string BALANCE_SELECT = "Balance_Select";
        /// <summary>
        /// Together with BALANCE_SELECT, names the storyboards handed to the StoryboardManager
        /// below.
        /// </summary>
        private const string BALANCE_UNSELECT = "Balance_Unselect";


        /// <summary>
        /// Category strings, like the brushes, are copied unchanged into BindingHelper resources
        /// keyed by the property name.
        /// </summary>
        public static readonly DependencyProperty WorkCategoryProperty =
            DependencyProperty.Register("WorkCategory", typeof(string), typeof(BalancemeterControl),
            new PropertyMetadata(string.Empty, OnPropertyChanged));

        public static readonly DependencyProperty FamilyCategoryProperty =
            DependencyProperty.Register("FamilyCategory", typeof(string), typeof(BalancemeterControl),
            new PropertyMetadata(string.Empty, OnPropertyChanged));

        public static readonly DependencyProperty FriendsCategoryProperty =
            DependencyProperty.Register("FriendsCategory", typeof(string), typeof(BalancemeterControl),
            new PropertyMetadata(string.Empty, OnPropertyChanged));

        public static readonly DependencyProperty HealthCategoryProperty =
            DependencyProperty.Register("HealthCategory", typeof(string), typeof(BalancemeterControl),
            new PropertyMetadata(string.Empty, OnPropertyChanged));

        public static readonly DependencyProperty SpiritCategoryProperty =
            DependencyProperty.Register("SpiritCategory", typeof(string), typeof(BalancemeterControl),
            new PropertyMetadata(string.Empty, OnPropertyChanged));

        /// <summary>
        /// Positions default to 100, outside the allowed range, but WPF does not run the change
        /// callback for a default value, so the range check only sees values that are actually set.
        /// </summary>
        public static readonly DependencyProperty WorkPositionProperty =
            DependencyProperty.Register("WorkPosition", typeof(int), typeof(BalancemeterControl),
            new PropertyMetadata(100, OnPropertyChanged));

        public static readonly DependencyProperty FamilyPositionProperty =
            DependencyProperty.Register("FamilyPosition", typeof(int), typeof(BalancemeterControl),
            new PropertyMetadata(100, OnPropertyChanged));

        public static readonly DependencyProperty FriendsPositionProperty =
            DependencyProperty.Register("FriendsPosition", typeof(int), typeof(BalancemeterControl),
            new PropertyMetadata(100, OnPropertyChanged));

        public static readonly DependencyProperty HealthPositionProperty =
            DependencyProperty.Register("HealthPosition", typeof(int), typeof(BalancemeterControl),
            new PropertyMetadata(100, OnPropertyChanged));

        public static readonly DependencyProperty SpiritPositionProperty =
            DependencyProperty.Register("SpiritPosition", typeof(int), typeof(BalancemeterControl),
            new PropertyMetadata(100, OnPropertyChanged));

        public static readonly DependencyProperty WorkBrushProperty =
            DependencyProperty.Register("WorkBrush", typeof(Brush), typeof(BalancemeterControl),
            new PropertyMetadata(null, OnPropertyChanged));

        public static readonly DependencyProperty FamilyBrushProperty =
            DependencyProperty.Register("FamilyBrush", typeof(Brush), typeof(BalancemeterControl),
            new PropertyMetadata(null, OnPropertyChanged));

        public static readonly DependencyProperty FriendsBrushProperty =
            DependencyProperty.Register("FriendsBrush", typeof(Brush), typeof(BalancemeterControl),
            new PropertyMetadata(null, OnPropertyChanged));

        public static readonly DependencyProperty HealthBrushProperty =
            DependencyProperty.Register("HealthBrush", typeof(Brush), typeof(BalancemeterControl),
            new PropertyMetadata(null, OnPropertyChanged));

        public static readonly DependencyProperty SpiritBrushProperty =
            DependencyProperty.Register("SpiritBrush", typeof(Brush), typeof(BalancemeterControl),
            new PropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// The one double-valued property that skips the position scaling and reaches its
        /// DoubleBindingHelper unchanged.
        /// </summary>
        public static readonly DependencyProperty BalanceOpacityProperty =
            DependencyProperty.Register("BalanceOpacity", typeof(double), typeof(BalancemeterControl),
            new PropertyMetadata(0.0, OnPropertyChanged));

        /// <summary>
        /// Maps each registered property to the name the instance handler uses both to pick a
        /// branch and as a resource key; a property missing from this map would make the lookup
        /// throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<DependencyProperty, string> _propertyName = new Dictionary<DependencyProperty, string>()
        {
            {WorkCategoryProperty, "WorkCategory"},
            {FamilyCategoryProperty, "FamilyCategory"},
            {FriendsCategoryProperty, "FriendsCategory"},
            {HealthCategoryProperty, "HealthCategory"},
            {SpiritCategoryProperty, "SpiritCategory"},
            {WorkPositionProperty, "WorkPosition"},
            {FamilyPositionProperty, "FamilyPosition"},
            {FriendsPositionProperty, "FriendsPosition"},
            {HealthPositionProperty, "HealthPosition"},
            {SpiritPositionProperty, "SpiritPosition"},
            {WorkBrushProperty, "WorkBrush"},
            {FamilyBrushProperty, "FamilyBrush"},
            {FriendsBrushProperty, "FriendsBrush"},
            {HealthBrushProperty, "HealthBrush"},
            {SpiritBrushProperty, "SpiritBrush"},
            {BalanceOpacityProperty, "BalanceOpacity"}
        };

        /// <summary>
        /// Shared change callback for every property above; it expects the owner to be a
        /// BalancemeterControl.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as BalancemeterControl).OnPropertyChanged(_propertyName[e.Property], e.NewValue);
        }

        private void OnPropertyChanged(string name, object value)
        {
            // Dispatch is by name: only BalanceOpacity is a double, names ending in Brush or
            // Category hold plain objects, and every other name is taken to be an int position.
            if (name == "BalanceOpacity")
            {
                // Requires a DoubleBindingHelper resource keyed by the property name.
                DoubleBindingHelper obj = Resources[name] as DoubleBindingHelper;
                obj.Value = (double)value;
            }
            else if (name.EndsWith("Brush") || name.EndsWith("Category"))
            {
                BindingHelper obj = Resources[name] as BindingHelper;
                obj.Value = value;
            }
            else
            {
                // Without a usable Height there is no track length to scale against, so the
                // position is left unapplied and this handler does not come back to it.
                if (double.IsNaN(Height) || Height <= 0.0)
                {
                    return;
                }

                int pos = (int)value;

                // The range check comes after the Height guard, so an out-of-range value set while
                // Height is unset is not rejected.
                if (pos > MAX_VALUE || pos < MIN_VALUE)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // The ellipse height plus a 20% margin is reserved, and half of the remaining
                // height is the travel from the centre to either end.
                double ellipseHeight = ((double)Resources["EllipseHeight"]) * 1.2;
                double height = (Height - ellipseHeight) / 2;
                // The division by MAX_VALUE makes the extreme positions land at the ends of the
                // track.
                double offset = height * pos / MAX_VALUE;
                DoubleBindingHelper obj = Resources[name] as DoubleBindingHelper;
                // Worked example: Height 200 and EllipseHeight 50 give ellipseHeight 60 and height
                // 70, so position 10 yields 0, position 0 yields 70 and position -10 yields 140;
                // larger positions give smaller values.
                obj.Value = (height - offset);
            }
        }

        /// <summary>
        /// One manager is shared by all bars: a press selects a bar, and a release or any mouse
        /// move over the grid unselects it.
        /// </summary>
        private StoryboardManager m_balanceStoryboardManager = new StoryboardManager(BALANCE_SELECT, BALANCE_UNSELECT, true);

        public BalancemeterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clips each bar to a strip as wide as the ellipse and as tall as the control; the foreach
        /// casts every LayoutRoot child to Canvas, and a NaN Height fails the check so no clip is
        /// set.
        /// </summary>
        private void BalancemeterControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Height > 0.0)
            {
                foreach (Canvas item in LayoutRoot.Children)
                {
                    item.Clip = new RectangleGeometry()
                    {
                        Rect = new Rect(0, 0, (double)Resources["EllipseHeight"], Height)
                    };
                }
            }
        }

        private void BalanceCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_balanceStoryboardManager.Select(sender as FrameworkElement);
        }

        private void BalanceCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The press state is ended before the selection is reported.
            m_balanceStoryboardManager.Unselect();

            if (null != BalanceSelected)
            {
                // The bar's Tag must hold text in a Guid format, or the Guid constructor throws.
                object tag = (((FrameworkElement)sender).Tag);
                Guid categoryId = new Guid(tag.ToString());

                // The selection is stored before the event fires, so handlers that read
                // SelectedItem already see the new value.
                SelectedItem = categoryId;
                BalanceSelected(categoryId);
            }
        }

        private void BalanceGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_balanceStoryboardManager.Unselect();
        }

        private void BalanceGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Any movement over the grid unselects, even while the button is still held after a
            // press.
            m_balanceStoryboardManager.Unselect();
        }

        //Properties
        public string WorkCategory
        {
            get { return (string)GetValue(WorkCategoryProperty); }
            set { SetValue(WorkCategoryProperty, value); }
        }

        public string FamilyCategory
        {
            get { return (string)GetValue(FamilyCategoryProperty); }
            set { SetValue(FamilyCategoryProperty, value); }
        }

        public string FriendsCategory
        {
            get { return (string)GetValue(FriendsCategoryProperty); }
            set { SetValue(FriendsCategoryProperty, value); }
        }

        public string HealthCategory
        {
            get { return (string)GetValue(HealthCategoryProperty); }
            set { SetValue(HealthCategoryProperty, value); }
        }

        public string SpiritCategory
        {
            get { return (string)GetValue(SpiritCategoryProperty); }
            set { SetValue(SpiritCategoryProperty, value); }
        }

        public int WorkPosition
        {
            get { return (int)GetValue(WorkPositionProperty); }
            set { SetValue(WorkPositionProperty, value); }
        }

        public int FamilyPosition
        {
            get { return (int)GetValue(FamilyPositionProperty); }
            set { SetValue(FamilyPositionProperty, value); }
        }

        public int FriendsPosition
        {
            get { return (int)GetValue(FriendsPositionProperty); }
            set { SetValue(FriendsPositionProperty, value); }
        }

        public int HealthPosition
        {
            get { return (int)GetValue(HealthPositionProperty); }
            set { SetValue(HealthPositionProperty, value); }
        }

        public int SpiritPosition
        {
            get { return (int)GetValue(SpiritPositionProperty); }
            set { SetValue(SpiritPositionProperty, value); }
        }

        public Brush WorkBrush
        {
            get { return (Brush)GetValue(WorkBrushProperty); }
            set { SetValue(WorkBrushProperty, value); }
        }

        public Brush FamilyBrush
        {
            get { return (Brush)GetValue(FamilyBrushProperty); }
            set { SetValue(FamilyBrushProperty, value); }
        }

        public Brush FriendsBrush
        {
            get { return (Brush)GetValue(FriendsBrushProperty); }
            set { SetValue(FriendsBrushProperty, value); }
        }

        public Brush HealthBrush
        {
            get { return (Brush)GetValue(HealthBrushProperty); }
            set { SetValue(HealthBrushProperty, value); }
        }

        public Brush SpiritBrush
        {
            get { return (Brush)GetValue(SpiritBrushProperty); }
            set { SetValue(SpiritBrushProperty, value); }
        }

        /// <summary>
        /// Kept as a string in the SelectedItem BindingHelper resource; the setter writes
        /// Guid.ToString's hyphenated form, which the getter's Guid constructor parses back, and an
        /// unset or empty value reads as Guid.Empty.
        /// </summary>
        public Guid SelectedItem
        {
            get
            {
                BindingHelper selectedItem = Resources["SelectedItem"] as BindingHelper;

                if (!string.IsNullOrEmpty(selectedItem.Value as string))
                {
                    return new Guid((string)selectedItem.Value);
                }

                return Guid.Empty;
                
            }
            set
            {
                BindingHelper selectedItem = Resources["SelectedItem"] as BindingHelper;
                selectedItem.Value = value.ToString();
            }
        }

        public double BalanceOpacity
        {
            get { return (double)GetValue(BalanceOpacityProperty); }
            set { SetValue(BalanceOpacityProperty, value); }
        }
    }
}
