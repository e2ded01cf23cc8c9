/*
 * Keeps one double that XAML elements bind to, and raises PropertyChanged only when a set brings a
 * different number, so all bound elements move together.
 */
namespace MelneRiaApp
{
    using System.ComponentModel;

    /// <summary>
    /// BindingHelper for a double, so a width or a position can be bound without a conversion.
    /// </summary>
    public class DoubleBindingHelper : INotifyPropertyChanged
    {
        private double _value;

        public double Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Exact comparison: NaN never equals itself, so assigning NaN raises the event on
                // every set.
                if (value != this._value)
                {
                    this._value = value;
                    this.NotifyPropertyChanged("Value");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Read into a local first, so a subscriber removed between the check and the call
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
