/*
 * Holds one page's input states, output states, counters and ports as fixed-size arrays. Assigning
 * a whole new array raises PropertyChanged with that property's name, so anything bound to it can
 * refresh.
 */
using System.ComponentModel;
using TestToolMain;

namespace CYNOREL200A
{
    public class MoData : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as 16 null slots, since a new array of a reference type holds no objects until
        /// elements are assigned. Writing an element in place raises no notice here; only assigning
        /// a new array through InputStateArray does.
        /// </summary>
        private StateModel[] _InputStateArray { get; set; } = new StateModel[16];
        public StateModel[] InputStateArray
        {
            get => _InputStateArray;
            set
            {
                _InputStateArray = value;
                OnPropertyChanged("InputStateArray");
            }
        }
        private StateModel[] _OutputStateArray { get; set; } = new StateModel[9];
        public StateModel[] OutputStateArray
        {
            get => _OutputStateArray;
            set
            {
                _OutputStateArray = value;
                OnPropertyChanged("OutputStateArray");
            }
        }
        private CountModel[] _CountArray { get; set; } = new CountModel[8];
        public CountModel[] CountArray
        {
            get => _CountArray;
            set
            {
                _CountArray = value;
                OnPropertyChanged("CountArray");
            }
        }
        private PortModel[] _PortArray { get; set; } = new PortModel[3];
        public PortModel[] PortArray
        {
            get => _PortArray;
            set
            {
                _PortArray = value;
                OnPropertyChanged("PortArray");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs after the backing value is stored, so handlers already read the new array. With no
        /// subscribers, the null-conditional call does nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
