/*
 * Serves as the base for view models. It raises PropertyChanged for bindings and a
 * SaveDataCompleted event that derived classes fire through two helpers. When a page was passed to
 * the constructor, completion is posted to that page's Dispatcher, so handlers run later on its
 * thread; without a page, handlers run at once on the calling thread.
 */
namespace MelneRiaApp
{
    using System.ComponentModel;
    using System.Windows.Controls;

    using LanvoNia;

    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only for its Dispatcher; it is null when the parameterless constructor is used.
        /// </summary>
        protected Page _page;

        public BaseViewModel()
        {
        }

        public BaseViewModel(Page page)
        {
            this._page = page;
        }

        public delegate void SaveDataCompletedHandler(bool succeeded, object state);

        public event SaveDataCompletedHandler SaveDataCompleted;

        /// <summary>
        /// Reports true to handlers whatever the result is; the result argument is never read.
        /// </summary>
        protected void SaveDataCompleteSuccessfully(RequestResult result, object state)
        {
            if (this.SaveDataCompleted != null)
            {
                if (this._page != null)
                {
                    // BeginInvoke queues the call instead of waiting for it, so this method
                    // returns before any handler runs.
                    this._page.Dispatcher.BeginInvoke(() =>
                        {
                            // Read again: the last handler may have left before this runs.
                            SaveDataCompletedHandler handler = this.SaveDataCompleted;
                            if (handler != null)
                            {
                                handler(true, state);
                            }
                        });
                }
                else
                {
                    this.SaveDataCompleted(true, state);
                }
            }
        }
        /// <summary>
        /// Reports success only when the result equals RequestResult.Succeeded.
        /// </summary>
        protected void SaveDataComplete(RequestResult result, object state)
        {
            if (this.SaveDataCompleted != null)
            {
                if (this._page != null)
                {
                    this._page.Dispatcher.BeginInvoke(() =>
                    {
                        SaveDataCompletedHandler handler = this.SaveDataCompleted;
                        if (handler != null)
                        {
                            handler(result == RequestResult.Succeeded, state);
                        }
                    });
                }
                else
                {
                    this.SaveDataCompleted(result == RequestResult.Succeeded, state);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
         
        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
