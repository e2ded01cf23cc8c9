/*
 * Shows the folder list: on first load it starts a data sync and fills its FolderListViewModel
 * with the root folder once the sync completes, or at once when no sync is started. Tapping a row
 * opens the folder page by folder id or category id. Press, release and move events on rows and on
 * the add-folder element play select and unselect storyboards as touch feedback. The list state is
 * saved when the user navigates away and restored when the page can restore it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using LanvoNia;
using Microsoft.Phone.Controls;

namespace MelneRiaApp
{
	public partial class FolderListPage : BasePage
	{
		/// <summary>
		/// One manager per kind of touched element, so feedback for category headers, folder rows
		/// and add-folder runs independently.
		/// </summary>
		private StoryboardManager m_categoryStoryboardManager = new StoryboardManager(
			CATEGORY_SELECT, CATEGORY_UNSELECT, true);
		private StoryboardManager m_folderStoryboardManager = new StoryboardManager(
			FOLDER_SELECT, FOLDER_UNSELECT, true);
		private StoryboardManager m_addFolderStoryboardManager = new StoryboardManager(
			ADDFOLDER_SELECT, ADDFOLDER_UNSELECT, false);

		private const string CATEGORY_SELECT = "FolderListBox_CategorySelect";
		private const string CATEGORY_UNSELECT = "FolderListBox_CategoryUnselect";
		private const string FOLDER_SELECT = "FolderListBox_Select";
		private const string FOLDER_UNSELECT = "FolderListBox_Unselect";
		private const string ADDFOLDER_SELECT = "AddFolder_Select";
		private const string ADDFOLDER_UNSELECT = "AddFolder_Unselect";

		public FolderListPage()
		{
			InitializeComponent();
			InitializeProgressIndicator(false);
			DataContext = new FolderListViewModel();
		}

		private void FolderListPage_Loaded(object sender, RoutedEventArgs e)
		{
			BasePage_Loaded();
		}

		protected override void OnPageLoaded(bool succeeded)
		{
			base.OnPageLoaded(succeeded);
			// Sync and state restore run only for a new page instance, not when returning to a
			// page kept in memory.
			if (IsNewPageInstance)
			{
				// Subscribing before the sync starts means a completion raised during
				// SyncDataAsync is still handled.
				App.SyncDataCompleted += OnLoadData;
				if (App.SyncDataAsync())
				{
					ShowNetworkProgress();
				}
				else
				{
					// No sync was started, so the data is loaded already.
					OnLoadData(true);
				}
				SetAutoWidth(FolderListBox, false, 6);
				if (CanRestorePageState())
				{
					// Reads what OnNavigatedFrom saved with PreserveState.
					StateUtil.RestoreState(State, FolderListBox, FolderListBox.SelectedIndex);
				}
				else
				{
					GoToOpenState(LayoutRoot);
				}
			}
		}

		private void OnLoadData(bool succeeded)
		{
			// Unsubscribing first makes the handler run once per subscription while the page stays
			// alive. The success flag is ignored, so the root folder list is loaded after a failed
			// sync too.
			App.SyncDataCompleted -= OnLoadData;
			FolderListViewModel viewModel = DataContext as FolderListViewModel;
            viewModel.LoadData(Folder.RootFolderId, false);
			HideNetworkProgress();
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);
			StateUtil.PreserveState(State, FolderListBox);
			SetPreservePageState();
		}

		private void FolderListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox listBox = sender as ListBox;
			MainFolderViewModel item = listBox.SelectedItem as MainFolderViewModel;
			// Clearing the selection at the end re-raises this event with no selected item; that
			// call does nothing, and the same row can then be tapped again.
			if (item != null)
			{
				// A folder row navigates by its Id and a category header by CategoryId; rows with
				// neither only clear the selection.
				if (!string.IsNullOrEmpty(item.Id))
				{
					NavigateTo(string.Format("/FolderPage.xaml?id={0}", item.Id), false);
				}
				else if (!string.IsNullOrEmpty(item.CategoryId))
				{
					NavigateTo(string.Format("/FolderPage.xaml?id={0}", item.CategoryId), false);
				}

				// disable selection
				listBox.SelectedIndex = -1;
			}
		}

		protected override void ShowNetworkProgress()
		{
			ShowProgressIndicator(true);
		}

		protected override void HideNetworkProgress()
		{
			ShowProgressIndicator(false);
		}

		private void FolderListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			StackPanel rowPanel = sender as StackPanel;
			// In each row the first child is a header panel, visible only on group headers, and
			// the second is the folder content; the highlight goes to the header grid's first
			// child or to the folder content.
			StackPanel headerPanel = rowPanel.Children[0] as StackPanel;
			if (headerPanel.Visibility == Visibility.Visible)
			{
				// Group header
				Grid headerGrid = headerPanel.Children[0] as Grid;
				m_categoryStoryboardManager.Select(headerGrid.Children[0] as FrameworkElement);
			}
			else
			{
				// Folder
				m_folderStoryboardManager.Select(rowPanel.Children[1] as FrameworkElement);
			}

			e.Handled = false; // navigate to the Folder page
		}

		private void FolderListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Releasing ends any category or folder highlight.
			m_categoryStoryboardManager.Unselect();
			m_folderStoryboardManager.Unselect();
		}

		private void AddFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marking press and release as handled keeps the row handlers beneath from
			// highlighting or navigating on this tap.
			m_addFolderStoryboardManager.Select(sender as FrameworkElement);
			e.Handled = true; // do not navigate to the Folder page
		}

		private void AddFolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			m_addFolderStoryboardManager.Unselect();
			NavigateTo("/FolderPage.xaml?fid=" + ((FrameworkElement)sender).Tag, false);
			e.Handled = true;
		}

		private void FolderListBox_MouseMove(object sender, MouseEventArgs e)
		{
			// Any movement cancels all three highlights, so dragging or scrolling leaves nothing
			// shown as pressed.
			m_categoryStoryboardManager.Unselect();
			m_folderStoryboardManager.Unselect();
			m_addFolderStoryboardManager.Unselect();
		}
	}
}
