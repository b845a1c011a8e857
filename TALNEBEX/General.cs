/*
 * Holds the data-binding state for a device test screen: MoData groups fixed-size arrays of
 * per-channel models, and each model class raises PropertyChanged from every setter, so a bound
 * view refreshes when a value is assigned. The arrays are created with a fixed length but all
 * their elements start as null, so each slot must be filled with a model instance before anything
 * binds to it or writes through it. Replacing a whole array notifies through MoData, while
 * changing one element's value notifies through that element's own event. WuxianVersion and
 * WirelessSignal are plain lookup records and raise no change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO.Ports;
using TestToolMain;

namespace TALNEBEX
{
    public class MoData : INotifyPropertyChanged
    {
        //输入状态
        private StateModel[] _InputStateArray { get; set; } = new StateModel[16];
        /// <summary>
        /// Changing one element, such as InputStateArray[3].State, fires only that StateModel's
        /// event; this property notifies only when a new array is assigned, and the new array's
        /// length is not checked against 16.
        /// </summary>
        public StateModel[] InputStateArray
        {
            get { return _InputStateArray; }
            set { _InputStateArray = value; OnPropertyChanged("InputStateArray"); }
        }

        //输出状态
        private StateModel[] _OutputStateArray { get; set; } = new StateModel[9];
        public StateModel[] OutputStateArray
        {
            get { return _OutputStateArray; }
            set { _OutputStateArray = value; OnPropertyChanged("OutputStateArray"); }
        }

        //频率
        private CountModel[] _CountArray { get; set; } = new CountModel[8];
        /// <summary>
        /// Holds eight CountModel slots; as with the other arrays, indexing past the allocated
        /// length throws IndexOutOfRangeException rather than growing the array.
        /// </summary>
        public CountModel[] CountArray
        {
            get { return _CountArray; }
            set { _CountArray = value; OnPropertyChanged("CountArray"); }
        }

        //AD
        private ADValuesModel[] _ADValuesArray { get; set; } = new ADValuesModel[4];
        public ADValuesModel[] ADValuesArray
        {
            get { return _ADValuesArray; }
            set { _ADValuesArray = value; OnPropertyChanged("ADValuesArray"); }
        }

        //频率AD模式采集索引
        private int _cbADCollectionModelIndex { get; set; }
        /// <summary>
        /// Unlike the array properties, this holds a single value, and any int is accepted with no
        /// range check against the available modes.
        /// </summary>
        public int cbADCollectionModelIndex
        {
            get { return _cbADCollectionModelIndex; }
            set { _cbADCollectionModelIndex = value; OnPropertyChanged("cbADCollectionModelIndex"); }
        }

        //端口
        private PortModel[] _PortArray { get; set; } = new PortModel[3];
        /// <summary>
        /// PortArray is allocated with three slots, all null until assigned.
        /// </summary>
        public PortModel[] PortArray
        {
            get { return _PortArray; }
            set { _PortArray = value; OnPropertyChanged("PortArray"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is subscribed; the name passed must
        /// match the public property name exactly, or a bound view will not refresh that property.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public MoData()
        {
        }
    }

    /// <summary>
    /// Stores one counter channel's reading together with its step, delay and close parameters, and
    /// notifies bound views on every assignment.
    /// </summary>
    public class CountModel : INotifyPropertyChanged
    {
        private UInt32 _Values { get; set; }
        public UInt32 Values
        {
            get { return _Values; }
            // The setter notifies even when the new value equals the old one, so frequent polling
            // will redraw the bound controls each time.
            set { _Values = value; OnPropertyChanged("Values"); }
        }

        private UInt32 _ParamStepValues { get; set; }
        public UInt32 ParamStepValues
        {
            get { return _ParamStepValues; }
            set { _ParamStepValues = value; OnPropertyChanged("ParamStepValues"); }
        }

        private double _ParamDelayValues { get; set; }
        public double ParamDelayValues
        {
            get { return _ParamDelayValues; }
            set { _ParamDelayValues = value; OnPropertyChanged("ParamDelayValues"); }
        }

        private double _ParamCloseValues { get; set; }
        public double ParamCloseValues
        {
            get { return _ParamCloseValues; }
            set { _ParamCloseValues = value; OnPropertyChanged("ParamCloseValues"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Carries one input or output line's state, a save flag, on and off timing values for the
    /// twinkle setting, and a colour string; every setter raises PropertyChanged for its own
    /// property.
    /// </summary>
    public class StateModel : INotifyPropertyChanged
    {
        private int _State { get; set; }
        public int State
        {
            get { return _State; }
            set { _State = value; OnPropertyChanged("State"); }
        }

        private UInt32 _SaveFlag { get; set; }
        public UInt32 SaveFlag
        {
            get { return _SaveFlag; }
            set { _SaveFlag = value; OnPropertyChanged("SaveFlag"); }
        }

        private double _TwinkON { get; set; }
        public double TwinkON
        {
            get { return _TwinkON; }
            set { _TwinkON = value; OnPropertyChanged("TwinkON"); }
        }

        private double _TwinkOFF { get; set; }
        public double TwinkOFF
        {
            get { return _TwinkOFF; }
            set { _TwinkOFF = value; OnPropertyChanged("TwinkOFF"); }
        }

        private String _Color { get; set; }
        public String Color
        {
            get { return _Color; }
            // Color is stored as a string with no validation, so null or any text is accepted as
            // is.
            set { _Color = value; OnPropertyChanged("Color"); }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Holds a single unsigned AD reading and notifies on every set.
    /// </summary>
    public class ADValuesModel : INotifyPropertyChanged
    {
        private UInt32 _Values { get; set; }
        public UInt32 Values
        {
            get { return _Values; }
            set { _Values = value; OnPropertyChanged("Values"); }
        }
       
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class WirelessSignal
    {
        public int SerialNumber { get; set; }   //信道索引
        public String xhName { get; set; }   //信道名称
    }

    public class WuxianVersion
    {
        public int SerialNumber { get; set; }   //版本索引
        public String xhName { get; set; }   //版本名称

        /// <summary>
        /// The list starts as null and must be assigned before channels are added to it.
        /// </summary>
        public List<WirelessSignal> WuxianXinList { get; set; }  //无线信道list
    }

}
