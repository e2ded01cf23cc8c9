/*
 * Shows a debug page that, once loaded, fills a text box with the modified-file content returned
 * by the app's storage object.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;

using LanvoNia;

namespace MelneRiaApp
{
    public partial class DebugPage : BasePage
    {
        public DebugPage()
        {
            InitializeComponent();
        }

        private void DebugPage_Loaded(object sender, RoutedEventArgs e)
        {
            ModifiedTextBox.Text = App.AppData.AppStorage.GetModifiedFileContent();
        }

        private void RunUnitTests_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
