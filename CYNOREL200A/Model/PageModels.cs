/*
 * Defines two bindable models and several plain value/name records. CountModel and StateModel keep
 * private auto-properties as backing stores, and each public setter stores the value and then
 * raises PropertyChanged with the member's name. The setters do this on every assignment, even
 * when the value is unchanged. The other classes only carry data: WuxianVersion groups a list of
 * WuxianXin, and EqupmentVersionClass refers to its device type through EqupmentFlagId.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CYNOREL200A
{
    public class CountModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Notification is unconditional, so setting Values from 5 to 5 still fires a "Values"
        /// change event to every subscriber.
        /// </summary>
        private uint _Values { get; set; }
        public uint Values
        {
            get => _Values;
            set
            {
                _Values = value;
                OnPropertyChanged("Values");
            }
        }
        private uint _ParamStepValues { get; set; }
        public uint ParamStepValues
        {
            get => _ParamStepValues;
            set
            {
                _ParamStepValues = value;
                OnPropertyChanged("ParamStepValues");
            }
        }
        private double _ParamDelayValues { get; set; }
        public double ParamDelayValues
        {
            get => _ParamDelayValues;
            set
            {
                _ParamDelayValues = value;
                OnPropertyChanged("ParamDelayValues");
            }
        }
        private double _ParamCloseValues { get; set; }
        public double ParamCloseValues
        {
            get => _ParamCloseValues;
            set
            {
                _ParamCloseValues = value;
                OnPropertyChanged("ParamCloseValues");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called only after the field is written, so a handler reading the property sees the value
        /// just assigned.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// State is a plain int, so any integer is accepted here, not only the three StateEnum values.
    /// TwinkON and TwinkOFF are doubles, and Color is an unchecked string that starts as null.
    /// </summary>
    public class StateModel : INotifyPropertyChanged
    {
        private int _State { get; set; }
        public int State
        {
            get => _State;
            set
            {
                _State = value;
                OnPropertyChanged("State");
            }
        }
        private uint _SaveFlag { get; set; }
        public uint SaveFlag
        {
            get => _SaveFlag;
            set
            {
                _SaveFlag = value;
                OnPropertyChanged("SaveFlag");
            }
        }
        private double _TwinkON { get; set; }
        public double TwinkON
        {
            get => _TwinkON;
            set
            {
                _TwinkON = value;
                OnPropertyChanged("TwinkON");
            }
        }
        private double _TwinkOFF { get; set; }
        public double TwinkOFF
        {
            get => _TwinkOFF;
            set
            {
                _TwinkOFF = value;
                OnPropertyChanged("TwinkOFF");
            }
        }
        private string _Color { get; set; }
        public string Color
        {
            get => _Color;
            set
            {
                _Color = value;
                OnPropertyChanged("Color");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same pattern as in CountModel: the event fires after the store and is skipped when
        /// nothing has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class RFClass {
        /// <summary>
        /// 射频选择值
        /// </summary>
        public int value { get; set; }
        /// <summary>
        /// name is an int here, while the other records hold their names as strings.
        /// </summary>
        public int name { get; set; }
    }
    public class WuxianXin
    {
        /// <summary>
        /// 索引
        /// </summary>
        public int xh { get; set; }
        public string xhName { get; set; }
    }
    public class WuxianVersion
    {
        /// <summary>
        /// 索引
        /// </summary>
        public int xh { get; set; }
        public string xhName { get; set; }
        /// <summary>
        /// Stays null until assigned, because the class never creates the list itself.
        /// </summary>
        public List<WuxianXin> WuxianXinList { get; set; }
    }
    /// <summary>
    /// 挂载设备类型
    /// </summary>
    public class EqupmentFlagClass
    {
        /// <summary>
        /// values is unsigned, so a negative number cannot be stored in it.
        /// </summary>
        public uint values { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// 挂载设备型号
    /// </summary>
    public class EqupmentVersionClass
    {
        /// <summary>
        /// 所属设备类型
        /// </summary>
        public uint EqupmentFlagId { get; set; }
        public uint values { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// 输出状态：0灭，1亮，2闪烁
    /// </summary>
    public enum StateEnum
    {
        state0 = 0,
        state1 = 1,
        state2 = 2
    }
}
