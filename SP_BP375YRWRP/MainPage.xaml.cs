/*
 * A WPF page that sends read and write commands for a single status value to a device, and shows
 * the value from replies in the CBStatus combo box. MoData is the data context: two radio handlers
 * set its ProtocolCoding to pick one of two command encodings, and its M_Address text gives the
 * device address for encoding 2. The button handlers first check that a link is open, then build a
 * frame with the shared cmd object and send it through SendData. The three receive overrides all
 * pass data to ReceiveByte, which parses it by protocol and function code and updates the combo on
 * the UI thread. While ProtocolCoding is still 0, no command is sent and no reply is handled.
 */
using CommandHelper;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TestToolMain;

namespace SP_BP375YRWRP
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// One command builder and parser, used for both sending and receiving.
        /// </summary>
        private SPBP375YRWRPCmd cmd = new SPBP375YRWRPCmd();

        /// <summary>
        /// ProtocolCoding starts at 0, so the switches below do nothing until a protocol radio
        /// button is checked.
        /// </summary>
        MoData mo = new MoData();

        public MainPage()
        {
            InitializeComponent();
            this.DataContext = mo;
        }
        private void ProtocolChecked1(object sender, RoutedEventArgs e)
        {
            mo.ProtocolCoding = 1;
        }

        private void ProtocolChecked2(object sender, RoutedEventArgs e)
        {
            mo.ProtocolCoding = 2;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 通信验证
        /// </summary>
        public bool CommValidate()
        {
            // Fails only when the serial and TCP client helpers are both null and the TCP server
            // has no session; any one open link is enough.
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.OtherException, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            return true;
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] redata = null;
            uint m_Address = 1;
            // TryParse leaves 0 on failure, so the fallback sets the address to 1 instead; for
            // example "abc" or "-3" gives 1, and "12" gives 12.
            if (!uint.TryParse(mo.M_Address, out m_Address)) m_Address = 1;
            switch (mo.ProtocolCoding)
            {
                case 1:
                    // Encoding 1 uses App.DeviceLocalAddress and ignores the typed M_Address.
                    redata = cmd.GetReadStatusCmd(App.DeviceLocalAddress);
                    SendData(redata);
                    break;
                case 2:
                    redata = cmd.GetReadStateCmd(m_Address);
                    SendData(redata);
                    break;
            }

        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] redata = null;
            // The index of the selected combo item is the value written, and -1 (nothing selected)
            // stops before anything is sent.
            int state = CBStatus.SelectedIndex;
            if (state < 0)
            {
                return;
            }
            uint m_Address = 1;
            if (!uint.TryParse(mo.M_Address, out m_Address)) m_Address = 1;
            switch (mo.ProtocolCoding)
            {
                case 1:
                    redata = cmd.GetWriteStatusCmd(App.DeviceLocalAddress, Convert.ToUInt32(state));

                    SendData(redata);
                    break;
                case 2:
                    redata = cmd.GetWriteStateCmd(m_Address, Convert.ToUInt32(state));

                    SendData(redata);
                    break;
            }

        }

        /// <summary>
        /// 串口数据处理
        /// </summary>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            // Each receive override passes the raw bytes to the same parser, whichever link
            // delivered them.
            ReceiveByte(bytes);
        }
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);
        }

        public override void OnTcpServerDataReceive(System.Net.IPEndPoint endPoint, byte[] bytes)
        {
            ReceiveByte(bytes);
        }
        /// <summary>
        /// 数据解析
        /// </summary>
        private void ReceiveByte(byte[] bytes)
        {
            // Replies are parsed with the protocol selected now, so if the protocol is changed
            // while a reply is pending, that reply is parsed under the new encoding.
            switch (mo.ProtocolCoding)
            {
                case 1:
                    var describe = cmd.CheckReceiceData(bytes);
                    // Byte index 2 is read as the function code only after the check marks the
                    // frame correct.
                    if (describe["DataCorrect"] == "true")//指令正确
                    {
                        switch (bytes[2])
                        {
                            case (byte)SPBP375YRWRPCmd.ACTION_READ_STATUS://读状态
                                HandleReadStatus(bytes);
                                break;
                            case (byte)SPBP375YRWRPCmd.ACTION_WRITE_STATUS://遥控指定蹲位状态
                                App.AddSystemLog(LogEntity.LogLevelEnum.OtherException, "写蹲位状态成功");
                                break;
                        }
                    }
                    else
                    {
                        App.AddSerialPortLog(LogEntity.LogLevelEnum.OtherException, describe["DataNotCorrectReason"]);
                    }
                    break;
                case 2:
                    // The address expected in the reply is parsed again from the current text,
                    // with the same fallback to 1 that sending uses.
                    uint m_Address = 1;
                    if (!uint.TryParse(mo.M_Address, out m_Address)) m_Address = 1;
                    if (bytes == null || bytes.Length == 0)
                    {
                        App.AddSerialPortLog(LogEntity.LogLevelEnum.OtherException, "数据为空");
                        return;
                    }
                    // Frames shorter than seven bytes are logged and dropped before byte 1 is read
                    // as the function code.
                    if (bytes.Length < 7)
                    {
                        App.AddSerialPortLog(LogEntity.LogLevelEnum.OtherException, "数据长度不匹配，数据长度不小于7");
                        return;
                    }

                    switch (bytes[1])
                    {
                        case SPBP375YRWRPCmd.ACTION_READ_STATE://读状态
                            HandleReadState(bytes, m_Address);
                            break;
                        case SPBP375YRWRPCmd.ACTION_WRITE_STATE://遥控单个蹲位状态
                            App.AddSystemLog(LogEntity.LogLevelEnum.OtherException, "写单个寄存器成功");
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// The frame goes to every open link (serial, TCP client sending synchronously, and TCP
        /// server); the ?. operator skips null helpers.
        /// </summary>
        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        #region 处理回复
        private void HandleReadStatus(byte[] bytes)
        {
            uint status = cmd.HandleReadStatusResponse(bytes);
            // Only the value 9999 blocks the update, and any other status becomes the combo index.
            if (status != 9999)
            {
                // Dispatcher.Invoke runs the combo update on the page's UI thread and waits for it
                // to finish, so this works whichever thread delivered the reply.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    CBStatus.SelectedIndex = Convert.ToInt32(status);
                }));
            }
        }
        private void HandleReadState(byte[] bytes, uint m_Address)
        {
            uint status = cmd.HandleReadStateResponse(bytes, m_Address);
            // The three special codes mean address, function code and CRC mismatch; any other
            // value is used as the combo index, so 2 selects the third item.
            if (status == 99991)
            {
                App.AddSerialPortLog(LogEntity.LogLevelEnum.OtherException, "地址码有误");
            }
            else if (status == 99992)
            {
                App.AddSerialPortLog(LogEntity.LogLevelEnum.OtherException, string.Format("功能码不匹配，预期功能码 - {0}，实际功能码 - {1}", SPBP375YRWRPCmd.ACTION_READ_STATE, bytes[1]));
            }
            else if (status == 99993)
            {
                App.AddSerialPortLog(LogEntity.LogLevelEnum.OtherException, "CRC校验不匹配");
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    CBStatus.SelectedIndex = Convert.ToInt32(status);
                }));
            }
        }

        #endregion

    }
    /// <summary>
    /// Each setter raises PropertyChanged with its property's name so that bound controls refresh.
    /// </summary>
    public class MoData : INotifyPropertyChanged
    {
        private int _ProtocolCoding;

        public int ProtocolCoding
        {
            get { return _ProtocolCoding; }
            set { _ProtocolCoding = value; OnPropertyChanged("ProtocolCoding"); }
        }

        private string m_Address;

        public string M_Address
        {
            get { return m_Address; }
            set { m_Address = value; OnPropertyChanged("M_Address"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // If no handler is attached, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
