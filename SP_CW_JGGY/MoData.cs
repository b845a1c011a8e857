using System.ComponentModel;

namespace SP_CW_JGGY
{
    public class MoData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Writing this field directly raises no PropertyChanged; only State's setter notifies
        /// listeners.
        /// </summary>
        public int _State = 3;

        public int State
        {
            get
            {
                return _State;
            }
            // Every assignment raises PropertyChanged, even when the new value equals the old one.
            set
            {
                _State = value;
                OnPropertyChanged("State");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raise the PropertyChanged event, passing the name of the property whose value has changed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
