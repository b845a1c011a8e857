/*
 * Bindable model for one device info report plus the alarm limits edited on the page. Each setter
 * stores the value and always raises PropertyChanged with the matching property name, without
 * comparing to the old value. MainPage fills it from received frames, and its alarm handler reads
 * and rounds the four limit properties before sending them.
 */
using System.ComponentModel;

namespace HF_WSD
{
    public class SysParamModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Year and Time are strings because MainPage builds them by joining decoded digits, such
        /// as "1203" or "9:5:7".
        /// </summary>
        private string year;
        private float month;
        private float day;
        private string time;
        /// <summary>
        /// Week is set from the value BytesToUInt returns for the single week byte.
        /// </summary>
        private float week;
        /// <summary>
        /// These hold the decoded readings after the frame value is divided by ten, so 235 becomes
        /// 23.5.
        /// </summary>
        private float temperature;
        private float humidity;
        /// <summary>
        /// The four alarm limits are whole numbers when decoded from a frame, but can hold tenths
        /// when set through bindings. They are sent scaled by ten.
        /// </summary>
        private float temperatureone;
        private float temperaturetwo;
        private float humidityone;
        private float humiditytwo;
        /// <summary>
        /// At most one of these three flags is 1 after a frame is decoded, chosen by frame byte 17.
        /// </summary>
        private int stateone;
        private int statetwo;
        private int statethree;

        public string Year
        {
            get { return year; }
            set
            {
                year = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Year"));
            }
        }

        public float Month
        {
            get { return month; }
            set
            {
                month = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Month"));
            }
        }

        public float Day
        {
            get { return day; }
            set
            {
                day = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Day"));
            }
        }

        public string Time
        {
            get { return time; }
            set
            {
                time = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Time"));
            }
        }

        public float Week
        {
            get { return week; }
            set
            {
                week = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Week"));
            }
        }

        public float Temperature
        {
            get { return temperature; }
            set
            {
                temperature = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Temperature"));
            }
        }

        public float Humidity
        {
            get { return humidity; }
            set
            {
                humidity = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Humidity"));
            }
        }

        public float Temperatureone
        {
            get { return temperatureone; }
            set
            {
                temperatureone = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Temperatureone"));
            }
        }

        public float Temperaturetwo
        {
            get { return temperaturetwo; }
            set
            {
                temperaturetwo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Temperaturetwo"));
            }
        }

        public float Humidityone
        {
            get { return humidityone; }
            set
            {
                humidityone = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Humidityone"));
            }
        }

        public float Humiditytwo
        {
            get { return humiditytwo; }
            set
            {
                humiditytwo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Humiditytwo"));
            }
        }

        public int Stateone
        {
            get { return stateone; }
            set
            {
                stateone = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Stateone"));
            }
        }

        public int StateTwo
        {
            get { return statetwo; }
            set
            {
                statetwo = value;
                // The event name matches the property's casing, StateTwo, so bindings to StateTwo
                // update.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StateTwo"));
            }
        }

        public int Statethree
        {
            get { return statethree; }
            set
            {
                statethree = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Statethree"));
            }
        }

        /// <summary>
        /// Raised by every setter above. It stays null until a binding or other handler subscribes,
        /// and the null-conditional calls make a raise with no subscribers a no-op.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
