namespace MelneRiaApp
{
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// The strings offered by the list picker page.
    /// </summary>
    public class ListViewModel : BaseViewModel
    {
        public ListViewModel()
        {
            this.Items = new ObservableCollection<string>();
        }

        public ObservableCollection<string> Items { get; private set; }

        /// <summary>
        /// A copy of the items, kept in page state so a recreated page can load them again.
        /// </summary>
        public string[] GetItems()
        {
            return this.Items.ToArray();
        }

        /// <summary>
        /// Replaces the items; null leaves the list empty.
        /// </summary>
        public void LoadItems(string[] items)
        {
            this.Items.Clear();
            if (items != null)
            {
                foreach (string item in items)
                {
                    this.Items.Add(item);
                }
            }
        }
    }
}
