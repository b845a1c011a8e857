/*
 * Gathers the displayed state into fixed-size arrays: eight input and six output StateModel
 * entries, two sets of four CountModel entries, four ADModel entries and three PortModel entries.
 * Each array property raises PropertyChanged only when the whole array is replaced. Changes inside
 * an element are reported by that element's own event. Assigning one slot, as in
 * InputStateArray[0] = x, raises nothing here, so a view bound to the array will not see it.
 */
using System.ComponentModel;
using System.Windows;
using TestToolMain;

namespace DORDAFEN
{
    public class MoData : INotifyPropertyChanged
    {
        /// <summary>
        /// The array starts with eight null slots. Each slot must be filled with a StateModel
        /// before code or bindings read its members.
        /// </summary>
        private StateModel[] _InputStateArray { get; set; } = new StateModel[8];
        public StateModel[] InputStateArray
        {
            get { return _InputStateArray; }
            set
            {
                _InputStateArray = value;
                OnPropertyChanged("InputStateArray");
            }
        }

        private StateModel[] _OutputStateArray { get; set; } = new StateModel[6];
        public StateModel[] OutputStateArray
        {
            get { return _OutputStateArray; }
            set
            {
                _OutputStateArray = value;
                OnPropertyChanged("OutputStateArray");
            }
        }

        private CountModel[] _CountArray { get; set; } = new CountModel[4];
        public CountModel[] CountArray
        {
            get { return _CountArray; }
            set
            {
                _CountArray = value;
                OnPropertyChanged("CountArray");
            }
        }

        private CountModel[] _CountFxArray { get; set; } = new CountModel[4];
        public CountModel[] CountFxArray
        {
            get { return _CountFxArray; }
            set
            {
                _CountFxArray = value;
                OnPropertyChanged("CountFxArray");
            }
        }

        /// <summary>
        /// The setter accepts an array of any length, so a replacement does not keep the initial
        /// length of four.
        /// </summary>
        private ADModel[] _ADArray { get; set; } = new ADModel[4];
        public ADModel[] ADArray
        {
            get { return _ADArray; }
            set
            {
                _ADArray = value;
                OnPropertyChanged("ADArray");
            }
        }

        private PortModel[] _PortArray { get; set; } = new PortModel[3];
        public PortModel[] PortArray
        {
            get { return _PortArray; }
            set
            {
                _PortArray = value;
                OnPropertyChanged("PortArray");
            }
        }

        /// <summary>
        /// 客户端属性改变
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
