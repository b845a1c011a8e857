/*
 * Holds the data behind a WPF page: one shared MoData instance, reached through a static field of
 * ChangeText, exposes collections of counting parameters, output parameters, call statuses and two
 * groups of integer input states. Each model class raises PropertyChanged from a setter only when
 * the new value differs from the stored one, so bound controls refresh without redundant events.
 * An IValueConverter turns an integer state into a brush for a status lamp. None of the
 * collections is created here, so each stays null until code assigns it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Media;

namespace SP_GWJ100A
{
    #region 数据模型
    //更改状态及内容
    public class ChangeText
    {
        /// <summary>
        /// Does nothing; the class is used only for its static field.
        /// </summary>
        public ChangeText() { }
        /// <summary>
        /// Created once per process; code that writes to it and bindings that read it must use this
        /// same field for changes made on one side to reach the other.
        /// </summary>
        public static MoData dataListModel = new MoData();
    }
    //页面参数
    public class MoData : INotifyPropertyChanged
    {
        /// <summary>
        /// Replacing the collection raises StateWcOne, but adding, removing or setting items on the
        /// existing collection raises only that collection's own CollectionChanged.
        /// </summary>
        private ObservableCollection<int> stateWcOne;
        /// <summary>
        /// 万次开入第一组
        /// </summary>
        public ObservableCollection<int> StateWcOne
        {
            get { return stateWcOne; }
            set
            {
                // This compares references, so assigning the same collection again raises nothing,
                // even if its items have changed.
                if (stateWcOne == value) return;
                stateWcOne = value;
                OnPropertyChanged("StateWcOne");
            }
        }
        private ObservableCollection<JiShuParam> jsParams;
        /// <summary>
        /// 计数参数
        /// </summary>
        public ObservableCollection<JiShuParam> JsParams
        {
            get { return jsParams; }
            set
            {
                if (jsParams == value) return;
                jsParams = value;
                OnPropertyChanged("JsParams");
            }
        }
        private ObservableCollection<int> stateWcTwo;
        /// <summary>
        /// 万次开入第二组
        /// </summary>
        public ObservableCollection<int> StateWcTwo
        {
            get { return stateWcTwo; }
            set
            {
                if (stateWcTwo == value) return;
                stateWcTwo = value;
                OnPropertyChanged("StateWcTwo");
            }
        }
        /// <summary>
        /// Like the other collection properties, this starts out null and is replaced as a whole
        /// through its setter.
        /// </summary>
        private ObservableCollection<ShuChuParam> scParams;
        public ObservableCollection<ShuChuParam> ScParams
        {
            get { return scParams; }
            set
            {
                if (scParams == value) return;
                scParams = value;
                OnPropertyChanged("ScParams");
            }
        }
        private ObservableCollection<CallStatus> hjStates;
        /// <summary>
        /// 呼叫状态
        /// </summary>
        public ObservableCollection<CallStatus> HjStates
        {
            get { return hjStates; }
            set
            {
                if (hjStates == value) return;
                hjStates = value;
                OnPropertyChanged("HjStates");
            }
        }
        // 继承INotifyPropertyChangedinterface中的事件
        public event PropertyChangedEventHandler PropertyChanged;
        // 创建OnPropertyChanged方法
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing, so setters can be used
            // before any binding attaches.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    //呼叫状态
    public class CallStatus : INotifyPropertyChanged
    {
        private bool callIndent;
        /// <summary>
        /// 呼叫状态
        /// </summary>
        public bool CallIndent
        {
            get { return callIndent; }
            set
            {
                // Only a real change from true to false or back raises the event.
                if (callIndent == value) return;
                callIndent = value;
                OnPropertyChanged("CallIndent");

            }
        }
        private int callState;
        public int CallState
        {
            get { return callState; }
            set
            {
                // Assigning the same integer again raises no notification.
                if (callState == value) return;
                callState = value;
                OnPropertyChanged("CallState");
            }
        }
        // 继承INotifyPropertyChangedinterface中的事件
        public event PropertyChangedEventHandler PropertyChanged;
        // 创建OnPropertyChanged方法
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    //输出参数
    public class ShuChuParam : INotifyPropertyChanged
    {
        /// <summary>
        /// New entries start unsaved.
        /// </summary>
        private bool saveIdent = false;
        /// <summary>
        /// 保存
        /// </summary>
        public bool SaveIdent
        {
            get { return saveIdent; }
            set
            {
                if (saveIdent == value) return;
                saveIdent = value;
                OnPropertyChanged("SaveIdent");

            }
        }
        /// <summary>
        /// Times are kept as display text, not numbers, starting at "0.0".
        /// </summary>
        private string openTime = "0.0" ;
        /// <summary>
        /// 合闸时间
        /// </summary>
        public string OpenTime
        {
            get { return openTime; }
            set
            {
                // String equality is ordinal, so setting "0.00" over "0.0" counts as a change and
                // raises the event even though the number is equal.
                if (openTime == value) return;
                openTime = value;
                OnPropertyChanged("OpenTime");
            }
        }
        private string breakTime = "0.0" ;
        /// <summary>
        /// 分闸时间
        /// </summary>
        public string BreakTime
        {
            get { return breakTime; }
            set
            {
                if (breakTime == value) return;
                breakTime = value;
                OnPropertyChanged("BreakTime");
            }
        }
        // 继承INotifyPropertyChangedinterface中的事件
        public event PropertyChangedEventHandler PropertyChanged;
        // 创建OnPropertyChanged方法
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    //计数参数
    public class JiShuParam : INotifyPropertyChanged
    {
        private int stepsValue = 0;
        /// <summary>
        /// 实时动作次数值
        /// </summary>
        public int StepsValue
        {
            get { return stepsValue; }
            set
            {
                // Setting the current count again, for example 3 over 3, raises nothing.
                if (stepsValue == value) return;
                stepsValue = value;
                OnPropertyChanged("StepsValue");

            }
        }
        /// <summary>
        /// Starts at "0.00" with two decimals, unlike the "0.0" default of the output times.
        /// </summary>
        private string jianGesValue = "0.00";
        /// <summary>
        /// 总间隔值
        /// </summary>
        public string JianGesValue
        {
            get { return jianGesValue; }
            set
            {
                // Text comparison, so different formatting of the same value still notifies.
                if (jianGesValue == value) return;
                jianGesValue = value; 
                OnPropertyChanged("JianGesValue");
            }
        }
        private string biHesValue = "0.00";
        /// <summary>
        /// 平均不合闸
        /// </summary>
        public string BiHesValue
        {
            get { return biHesValue; }
            set
            {
                if (biHesValue == value) return;
                biHesValue = value;
                OnPropertyChanged("BiHesValue");
            }
        }
        // 继承INotifyPropertyChangedinterface中的事件
        public event PropertyChangedEventHandler PropertyChanged;
        // 创建OnPropertyChanged方法
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion

    #region 状态灯
    /// <summary>
    /// Maps a lamp state to a brush: -1 gives grey, 0 gives black, and every other value gives
    /// green.
    /// </summary>
    public class IntToColorConvert1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An as-cast to int? gives null for a null value or any non-int type, such as a long
            // or a string; null equals neither -1 nor 0, so such input falls through to green.
            var i = value as int?;
            if (i == -1)
            {
                // RGB 204, 204, 204 is a light grey; a new brush is created on each call.
                return new SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 204, 204));
            }
            else if (i == 0) 
            {
                return new SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            // Reached for every int other than -1 and 0, so both 1 and 5 give green.
            return new SolidColorBrush(System.Windows.Media.Colors.Green);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null because the lamp brush is never converted back into a state, so the
            // converter only works for one-way bindings.
            return null;
        }
    }
    #endregion
}
