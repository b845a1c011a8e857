/*
 * Holds one integer State, starting at 3, and raises PropertyChanged named "State" on every set,
 * even when the value does not change.
 */
using System.ComponentModel;

namespace HF_WSD
{
    public class MoData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int _State = 3;

        public int State
        {
            get { return _State; }
            set
            {
                _State = value;
                this.OnPropertyChanged("State");
            }
        }


        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
