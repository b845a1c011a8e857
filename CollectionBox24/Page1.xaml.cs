/*
 * Drives a 24-channel collection box over two framings: one whose frames start with the byte
 * GetProductCode returns and are checked by a byte sum, and a Modbus-style one checked by CRC16.
 * Button handlers build requests with CollectionBox24Cmd and SendData pushes them to every open
 * serial or TCP channel. Replies from any channel funnel through ReceiveByte, which picks a parser
 * by an identifier byte; parsers update the address box or the 24 bound Condition states. Optional
 * background loops repeat a state read about once a second; IsReadState, IsReadState_Modbus and
 * readThread decide which loop keeps running.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;
using CommandHelper;

namespace CollectionBox24
{
    public class Model
    {
        public Model()
        {
        }
    }
    /// <summary>
    /// Page1.xaml 的交互逻辑
    /// </summary>
    public partial class Page1 : BasePage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Bindable holder for one channel's value; each assignment to State raises
        /// PropertyChanged, even when the value is unchanged.
        /// </summary>
        public class Condition : System.ComponentModel.INotifyPropertyChanged
        {
            private int state;

            public int State
            {
                get { return state; }
                set
                {
                    state = value;
                    OnPropertyChanged("State");
                }
            }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }
        /// <summary>
        /// Builds every outgoing request and supplies the sum, CRC and byte-joining helpers used to
        /// check replies.
        /// </summary>
        private CommandHelper.CollectionBox24Cmd cmd = new CommandHelper.CollectionBox24Cmd();
        bool IsReadState = false;
        bool IsReadState_Modbus = false;
        /// <summary>
        /// The one thread allowed to keep polling; both loops compare it with their own thread, so
        /// starting a new loop makes any older one exit at its next check.
        /// </summary>
        System.Threading.Thread readThread;
        private System.Collections.ObjectModel.ObservableCollection<Condition> conditionEntity
            = new System.Collections.ObjectModel.ObservableCollection<Condition>();
        public System.Collections.ObjectModel.ObservableCollection<Condition> ConditionEntity
        {
            get { return conditionEntity; }
            set
            {
                if (conditionEntity == value) return;
                conditionEntity = value;
                OnPropertyChanged("ConditionEntity");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public Page1()
        {
            this.InitializeComponent();
            // Fixed at 24 entries; the parsers stop at ConditionEntity.Count, so replies with more
            // values are cut to 24.
            for (int i = 0; i < 24; i++)
            {
                Condition c = new Condition() { State = 0 };
                ConditionEntity.Add(c);
            }
            DataContext = this;
        }

        private void BtnReadState_Click(object sender, RoutedEventArgs e)
        {
            // While polling runs, validation is skipped so the same button can always stop it;
            // when idle, the key lets CommValidate ignore this loop's own flag.
            var validate = IsReadState || this.CommValidate("IsReadState");
            if (!validate)
            {
                return;
            }
            else if (txtAddress.Text == "" && !IsReadState)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "读状态前请输入地址!");
            }
            else
            {
                // Stopping only clears the flag; the loop exits after its current one-second
                // sleep.
                if (IsReadState == true)
                {
                    IsReadState = false;
                    btnReadState.DataContext = false;
                }
                else
                {
                    IsReadState = true;
                    btnReadState.DataContext = true;
                        System.Threading.Thread thread = new System.Threading.Thread(ReadState);
                    thread.IsBackground = true;
                    // Replacing readThread makes an old loop that is still sleeping end even if
                    // the flag was set true again by a quick stop-and-start.
                    readThread = thread;
                    thread.Start();
                }
            }
        }

        private void BtnReadState_modbus_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle logic as BtnReadState_Click, but with the Modbus flag, button and loop.
            var validate = IsReadState_Modbus || this.CommValidate("IsReadState_modbus");
            if (!validate)
            {
                return;
            }
            else if (txtAddress.Text == "" && !IsReadState_Modbus)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "读状态前请输入地址!");
            }
            else
            {
                if (IsReadState_Modbus == true)
                {
                    IsReadState_Modbus = false;
                    btnReadState_modbus.DataContext = false;
                }
                else
                {
                    IsReadState_Modbus = true;
                    btnReadState_modbus.DataContext = true;
                    System.Threading.Thread thread = new System.Threading.Thread(ReadState_Modbus);
                    thread.IsBackground = true;
                    readThread = thread;
                    thread.Start();
                }
            }
        }

        private void ReadState()
        {
            // Runs on a background thread; reading the flag and readThread each pass is what lets
            // the button handlers and OnPageHide end it.
            while (IsReadState == true && readThread == System.Threading.Thread.CurrentThread)
            {
                this.IsNum();
                // The address box can only be read on the UI thread, so parsing and sending both
                // happen inside the dispatcher call.
                this.Dispatcher.Invoke(new Action(()=>
                {
                    int address;
                    if (int.TryParse(txtAddress.Text, out address))
                    {
                        var data = cmd.ReadState(address);
                        this.SendData(data);
                    }
                    else
                    {
                        // A non-numeric address ends polling; IsNum has already shown the message
                        // box for that same pass.
                        IsReadState = false;
                        btnReadState.DataContext = false;
                    }
                }));
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void ReadState_Modbus()
        {
            while (IsReadState_Modbus == true && readThread == System.Threading.Thread.CurrentThread)
            {
                this.IsNum();
                this.Dispatcher.Invoke(new Action(() =>
                {
                    int address;
                    if (int.TryParse(txtAddress.Text, out address))
                    {
                        var data = cmd.ReadState_Modbus(address);
                        this.SendData(data);
                    }
                    else
                    {
                        IsReadState_Modbus = false;
                        btnReadState_modbus.DataContext = false;
                    }
                }));
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void GetState(byte[] data)
        {
            // The sum covers every byte except the first and the last two; for a 30-byte reply
            // that is bytes 1 to 27, compared against byte 28.
            int Sum = cmd.CalcSum(data.Skip(1).Take(data.Length - 3).ToArray());
            if (data[0] == 0x2A && data[2] == CollectionBox24Cmd.ACTION_READ_Data && data[data.Length - 1] == 10)
            {
                if (Sum == data[data.Length - 2])
                {
                    // Values start at byte 4, and Length - 6 leaves out the header and the
                    // trailing check bytes; a 30-byte reply yields 24 values from bytes 4 to 27.
                    for (int i = 0; i < data.Length - 6 && i < ConditionEntity.Count; i++)
                    {
                        ConditionEntity[i].State = data[4 + i];
                    }
                }
            }
        }

        private void GetState_Modbus(byte[] data)
        {
            // The CRC covers all but the last two bytes; crc[0] must match the last byte and
            // crc[1] the one before it.
            var crc = cmd.Crc16(data.Take(data.Length - 2).ToArray());
            if (crc[0] == data[data.Length - 1] && crc[1] == data[data.Length - 2])
            {
                // Up to 48 bytes after the three-byte header give up to 24 two-byte values, one
                // per channel; a shorter reply fills only the first channels.
                byte[] res = data.Skip(3).Take(48).ToArray();
                int j = 0;
                for (int i = 0; i < this.ConditionEntity.Count && j + 1 < res.Length; i++)
                {
                    this.ConditionEntity[i].State = (int)cmd.BytesToUInt(0, 0, res[j], res[j+1]);
                    j += 2;
                }
            }
        }

        private void BtnReadAdd_Click(object sender, RoutedEventArgs e)
        {
            this.ReadAdd();
        }
        private void BtnReadAdd_Modbus_Click(object sender, RoutedEventArgs e)
        {
            // Sends the Modbus address request only when a channel is open and no read loop is
            // active.
            if (this.CommValidate())
                this.SendData(cmd.ReaAddress_Modbus());
        }
        private void BtnWriteAdd_Modbus_Click(object sender, RoutedEventArgs e)
        {
            int address;
            // A non-numeric address is silently ignored here, with no message.
            if (this.CommValidate() && int.TryParse(this.txtAddress.Text, out address))
                this.SendData(cmd.WriteAddress_Modbus(address));
        }
        private void ReadAdd()
        {
            if (!this.CommValidate())
            {
                return;
            }
            else
            {
                var redata = cmd.ReadAddress();
                this.SendData(redata);
            }
        }

        private void GetAdd(byte[] data)
        {
            // For a 6-byte reply the sum covers bytes 1 to 3 and must equal byte 4, byte 5 must be
            // 10, and the address is byte 1.
            int Sum = cmd.CalcSum(data.Skip(1).Take(data.Length - 3).ToArray());
            if (data.Length >= 6 && data[0] == 0x2A && data[5] == 10)
            {
                if (Sum == data[4])
                {
                    // Invoked onto the UI thread so the text box is updated whatever thread
                    // delivered the bytes.
                    this.Dispatcher.Invoke(new Action(()=>
                    {
                        this.txtAddress.Text = data[1].ToString();
                    }));
                    App.AddSystemLog(LogEntity.LogLevelEnum.Info, "读地址成功,地址为" + data[1]);
                }
                else
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Info, "sunpn读地址失败,验证不通过");
                }

            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "sunpn读地址失败,验证不通过");
            }
        }


        private void GetAdd_Modbus(byte[] data)
        {
            var crc = cmd.Crc16(data.Take(data.Length - 2).ToArray());
            // The address is the value BytesToUInt builds from bytes 3 and 4, with the two leading
            // byte arguments set to zero.
            if (data.Length >= 5 && crc[0]  == data[data.Length - 1] && crc[1] == data[data.Length - 2])
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.txtAddress.Text = cmd.BytesToUInt(0,0,data[3],data[4]).ToString();
                }));
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "Modbus读地址成功,地址为" + cmd.BytesToUInt(0,0, data[3], data[4]));
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "Modbus读地址失败,验证不通过");
            }
        }


        private void BtnWriteAdd_Click(object sender, RoutedEventArgs e)
        {
            this.WriteAdd();
        }
        private void WriteAdd()
        {
            // Shows the number prompt before the channel check, so a bad address is reported even
            // when nothing is open.
            this.IsNum();
            if (!this.CommValidate())
            {
                return;
            }
            else
            {
                int address;
                if (!int.TryParse(this.txtAddress.Text, out address))
                {
                    return;
                }
                var redata = cmd.WriteAddress(address);
                this.SendData(redata);
            }
        }

        /// <summary>
        /// 串口数据接收事件
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            // All three transports hand their bytes to ReceiveByte, so replies are handled the
            // same way whichever channel is open.
            this.ReceiveByte(bytes);
        }
        /// <summary>
        /// TCP客户端数据接收事件
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            this.ReceiveByte(bytes);
        }
        /// <summary>
        /// TCP服务端数据接收事件
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="bytes"></param>
        public override void OnTcpServerDataReceive(System.Net.IPEndPoint endPoint, byte[] bytes)
        {
            this.ReceiveByte(bytes);
        }

        public override void OnPageHide()
        {
            // Clearing both flags ends any running loop after its current sleep, so polling does
            // not continue while the page is hidden.
            this.IsReadState = false;
            this.IsReadState_Modbus = false;
            this.btnReadState.DataContext = false;
            this.btnReadState_modbus.DataContext = false;
        }
        public override void OnPageShow()
        {
        }
        public override byte GetProductCode()
        {
            return 0x2A;
        }

        /// <summary>
        /// Single entry point for replies; frames shorter than 3 bytes are dropped before any index
        /// is read.
        /// </summary>
        private void ReceiveByte(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 3)
            {
                return;
            }
            // A 7-byte frame starting with the product byte is routed by byte 2; a 53-byte frame,
            // or any frame with another first byte, is routed by byte 1.
            byte identify = bytes[2];
            if (bytes.Length > 50 || bytes[0] != 0x2A)//Modbus返回按功能码bytes[1]区分
            {
                identify = bytes[1];
            }
            switch (identify)
            {
                case CollectionBox24Cmd.ACTION_Read_Address://5A读地址
                    {
                        this.GetAdd(bytes);
                        break;
                    }
                case CollectionBox24Cmd.ACTION_Read_Address_Modbus:
                    this.GetAdd_Modbus(bytes);
                    break;
                case CollectionBox24Cmd.ACTION_Write_Address://7A写地址
                    {
                        // Same sum rule as the other parsers: bytes 1 to Length - 3, checked here
                        // against byte 4.
                        int Sum = this.cmd.CalcSum(bytes.Skip(1).Take(bytes.Length - 3).ToArray());

                        if (bytes.Length >= 5 && bytes[0] == 0x2A && bytes[bytes.Length - 1] == 10 && Sum == bytes[4])
                        {
                            App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "写地址成功,sunpn与modbus共用地址");
                        }
                        else
                        {
                            App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "写地址返回指令验证失败");
                        }
                    }
                    break;
                // Replies to the Modbus address write match this case and are accepted without any
                // check or log.
                case CollectionBox24Cmd.ACTION_Write_Address_Modbus:
                    break;
                case CollectionBox24Cmd.ACTION_READ_Data:
                    this.GetState(bytes);
                    break;
                case CollectionBox24Cmd.ACTION_READ_Data_Modbus:
                    this.GetState_Modbus(bytes);
                    break;
                default:
                    // Any identifier without a case, including a corrupted frame, only produces a
                    // log entry.
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "未找到相关产品");
                    break;
            }
        }
        /// <summary>
        /// The request goes to every open transport at once: the serial port, the TCP client, and
        /// the TCP server.
        /// </summary>
        public void SendData(byte[] redata)
        {
            if (App.SerialPortHelper != null)
                App.SerialPortHelper.SendData(redata);
            if (App.TcpHelper != null)
                App.TcpHelper.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        /// <summary>
        /// Returns false when no channel is open, or when a read loop is running whose key does not
        /// match, and moves focus to that loop's button so it can be stopped.
        /// </summary>
        public bool CommValidate(string key = "")
        {
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "未打开串口或TCP!");
                return false;
            }
            else if (IsReadState && key != "IsReadState")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "正在读状态，请先关闭!");
                btnReadState.Focus();
                return false;
            }
            else if (this.IsReadState_Modbus && key != "IsReadState_modbus")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "正在读状态，请先关闭!");
                this.btnReadState_modbus.Focus();
                return false;
            }
            return true;
        }


        /// <summary>
        /// Uses the dispatcher because it is also called from the polling threads; it only warns
        /// and never returns the parsed value.
        /// </summary>
        private void IsNum()
        {
            int address = 0;
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!int.TryParse(txtAddress.Text, out address))
                {
                    MessageBox.Show("请输入数字");
                    txtAddress.Focus();
                }
            }));
        }
    }
}
