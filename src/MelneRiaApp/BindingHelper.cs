namespace MelneRiaApp
{
    using System.ComponentModel;

    /// <summary>
    /// Binding source kept as a XAML resource: elements bind to it with
    /// {Binding Value, Source={StaticResource Key}} and code sets Value to move them all at once.
    /// </summary>
    public class BindingHelper : INotifyPropertyChanged
    {
        private object _value;

        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                if (!object.Equals(value, this._value))
                {
                    this._value = value;
                    this.NotifyPropertyChanged("Value");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
