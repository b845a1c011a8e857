/*
 * Holds the values one test page binds to: ten input states, nine output states, eight counters,
 * three ports and the chosen AD sampling scheme. Each setter stores the value and raises
 * PropertyChanged with the property's name. The event fires only when a whole array or the index
 * is replaced; writing one element of an array raises nothing from this class.
 */
using System.ComponentModel;
using CYNOREL200A;
using TestToolMain;

namespace WG200B
{
    /// <summary>
    /// 页面数据集（StateModel、CountModel 与 CYNOREL200A 共用）
    /// </summary>
    public class MoData : INotifyPropertyChanged
    {
        //10路数字量输入（读输入状态只取10个字节）
        private StateModel[] _InputStateArray { get; set; } = new StateModel[10];
        public StateModel[] InputStateArray
        {
            get => _InputStateArray;
            set
            {
                _InputStateArray = value;
                OnPropertyChanged("InputStateArray");
            }
        }
        /// <summary>
        /// Nine outputs against ten inputs, so code that fills or walks these arrays has to use
        /// each array's own length.
        /// </summary>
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
        /// <summary>
        /// PortModel is a class, so these three slots start out null and each entry must be created
        /// before a view or handler reads its State.
        /// </summary>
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
        //AD采样方案
        private int _cbADCollectionModelIndex { get; set; }
        public int cbADCollectionModelIndex
        {
            get => _cbADCollectionModelIndex;
            set
            {
                _cbADCollectionModelIndex = value;
                OnPropertyChanged("cbADCollectionModelIndex");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
