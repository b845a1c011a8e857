/*
 * Holds one port's on/off flag for data binding; every write to State raises PropertyChanged named
 * "State", even when the value does not change, so a bound view redraws on each write.
 */
using System.ComponentModel;

namespace TestToolMain
{
    /// <summary>
    /// 端口测试的端口状态（TALNEBEX、CYNOREL200A、DORDAFEN、WG200B 页面共用），State 为 true 时端口亮
    /// </summary>
    public class PortModel : INotifyPropertyChanged
    {
        private bool _State { get; set; }
        public bool State
        {
            get => _State;
            set
            {
                _State = value;
                OnPropertyChanged("State");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
