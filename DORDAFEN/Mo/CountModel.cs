/*
 * Keeps six counter and parameter values, four unsigned and two double. Each assignment raises
 * PropertyChanged with the matching property name, so bindings follow each value separately.
 */
using System.ComponentModel;

namespace DORDAFEN
{
    public class CountModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each backing member is a private auto-property. The public property beside it is the
        /// only path that raises a notification, so writing a backing member directly leaves
        /// bindings stale.
        /// </summary>
        private uint _Values { get; set; }
        public uint Values
        {
            get { return _Values; }
            set
            {
                _Values = value;
                // The string must equal the property name exactly, since listeners match on it.
                // Setting a value equal to the old one still notifies.
                OnPropertyChanged("Values");
            }
        }


        private uint _jinValues { get; set; }
        public uint jinValues
        {
            get { return _jinValues; }
            set
            {
                _jinValues = value;
                OnPropertyChanged("jinValues");
            }
        }

        private uint _chuValues { get; set; }
        public uint chuValues
        {
            get { return _chuValues; }
            set
            {
                _chuValues = value;
                OnPropertyChanged("chuValues");
            }
        }

        private uint _ParamStepValues { get; set; }
        public uint ParamStepValues
        {
            get { return _ParamStepValues; }
            set
            {
                _ParamStepValues = value;
                OnPropertyChanged("ParamStepValues");
            }
        }
        
        /// <summary>
        /// The delay and close parameters are doubles, unlike the unsigned counters above, so they
        /// accept fractions and negative numbers.
        /// </summary>
        private double _ParamDelayValues { get; set; }
        public double ParamDelayValues
        {
            get { return _ParamDelayValues; }
            set
            {
                _ParamDelayValues = value;
                OnPropertyChanged("ParamDelayValues");
            }
        }

        private double _ParamCloseValues { get; set; }
        public double ParamCloseValues
        {
            get { return _ParamCloseValues; }
            set
            {
                _ParamCloseValues = value;
                OnPropertyChanged("ParamCloseValues");
            }
        }

        /// <summary>
        /// 客户端属性改变
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached; otherwise it passes this instance as the
        /// sender.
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
