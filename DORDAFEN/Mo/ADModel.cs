/*
 * Wraps one unsigned value and raises PropertyChanged on each assignment, so a bound view can
 * refresh when the value is replaced.
 */
using System.ComponentModel;
namespace DORDAFEN
{
    public class ADModel : INotifyPropertyChanged
    {
        private uint _values = 0;
        public uint values
        {
            get { return _values; }
            set
            {
                _values = value;
                OnPropertyChanged("values");
            }
        }

        /// <summary>
        /// 客户端属性改变
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached; with no
        /// subscribers it does nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
