/*
 * Shows a list of strings, records the one the user selects and goes back, exposing the choice
 * through IListPickerPage's SelectedItem. Items are handed in through the write-only Items
 * property and loaded into a ListViewModel. When the page is left, the item array, list selection
 * and scroll position are kept in State, and a re-created page loads them again.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Windows.Controls;
namespace MelneRiaApp
{
    public partial class ListPickerPage : BasePage, IListPickerPage
    {
        private const string ITEMS = "ListPickerPage.Items";

        public ListPickerPage()
        {
            InitializeComponent();
            // Called right after InitializeComponent so the Closed storyboard is found before any
            // GoBack.
            GoToOpenState(LayoutRoot);

            DataContext = new ListViewModel();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            StateUtil.PreserveState(State, ItemsScrollViewer);
            StateUtil.PreserveState(State, ItemsListBox);
            // The array itself is stored so the list can be rebuilt after the page object is
            // re-created.
            State[ITEMS] = (DataContext as ListViewModel).GetItems();

            SetPreservePageState();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (CanRestorePageState())
            {
                StateUtil.RestoreState(State, ItemsScrollViewer);
                StateUtil.RestoreState(State, ItemsListBox, ItemsListBox.SelectedIndex);
                // Goes through the Items setter, so the view model is reloaded from the saved
                // array.
                Items = State[ITEMS] as string[];
            }
        }

        private string _selectedItem;

        private void ItemsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            // Any selection change records the item and leaves the page. SelectedItem stays null
            // until that happens.
            _selectedItem = listBox.SelectedItem as string;

            GoBack();
        }

        #region IListPickerPage Members

        public string[] Items
        {
            set
            {
                (DataContext as ListViewModel).LoadItems(value);
            }
        }

        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }
        }

        #endregion
    }
}
