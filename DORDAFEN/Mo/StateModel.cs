/*
 * Carries one item's state: an integer State, an unsigned SaveFlag, two doubles TwinkON and
 * TwinkOFF, and a Color string. Each setter stores the value and then raises PropertyChanged with
 * its own property name, even when the new value equals the old one.
 */
using System.ComponentModel;
using System.Windows;

namespace DORDAFEN
{
    public class StateModel : INotifyPropertyChanged
    {
        private int _State { get; set; }
        public int State
        {
            get { return _State; }
            set
            {
                _State = value;
                OnPropertyChanged("State");
            }
        }

        private uint _SaveFlag { get; set; }
        public uint SaveFlag
        {
            get { return _SaveFlag; }
            set
            {
                _SaveFlag = value;
                OnPropertyChanged("SaveFlag");
            }
        }

        private double _TwinkON { get; set; }
        public double TwinkON
        {
            get { return _TwinkON; }
            set
            {
                _TwinkON = value;
                OnPropertyChanged("TwinkON");
            }
        }

        private double _TwinkOFF { get; set; }
        public double TwinkOFF
        {
            get { return _TwinkOFF; }
            set
            {
                _TwinkOFF = value;
                OnPropertyChanged("TwinkOFF");
            }
        }

        /// <summary>
        /// Color is null until it is first assigned, so a binding reads nothing before the first
        /// set.
        /// </summary>
        private string _Color { get; set; }
        public string Color
        {
            get { return _Color; }
            set
            {
                _Color = value;
                OnPropertyChanged("Color");
            }
        }        
        
        /// <summary>
        /// 客户端属性改变
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers run synchronously on the thread that set the property, after the new value is
        /// stored, so they read the updated value.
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
