/*
 * Shows a page that reads and writes a device's address registers and two switch values over
 * serial, TCP client and TCP server at the same time. Each button checks the text boxes, builds a
 * frame with cmd and sends it to every channel that exists, then records which register it asked
 * for. The receive handlers check each reply, branch on its action byte and, for reads, on that
 * recorded register, then parse it and write the values into the text boxes on the UI thread.
 * Serial replies use panDuanByte; TCP server and client replies share panDuanByte2.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Net;

// 添加公共库和命令的的引用
using CommandHelper;
using TestToolMain;

namespace SP_MK2RS485
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
        /// <summary>
        ///  命令
        /// </summary>
        SPMK2RS485Cmd cmd = new SPMK2RS485Cmd();

        /// <summary>
        /// 上一次的命令类型
        /// </summary>
        byte panDuanByte = 0xFF;
        /// <summary>
        /// Plays the same role as panDuanByte, but for replies from the TCP server and TCP client,
        /// and starts at the same 0xFF.
        /// </summary>
        byte panDuanByte2 = 0xFF;

        public MainPage()
        {
            InitializeComponent();
            //此处添加当前页面的初始化代码
            if (App.SerialPortHelper != null) App.SerialPortHelper.BreakTime = 30;
        }


        /// <summary>
        /// 重写公共页面的相关事件和方法
        /// </summary>
        #region 重写公共页面的相关事件和方法


        public override byte GetProductCode()
        {
            return 0xFF;
        }

        /// <summary>
        /// 接收到串口数据
        /// </summary>
        /// <param name="bytes">接收到的数据</param>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            #region 添加接收到的数据自动解析显示的代码


            // Returns string flags, not a bool: "DataCorrect" holds "true" on success, and
            // "DataNotCorrectReason" holds the text shown to the user on failure.
            var checkResult = cmd.CheckReceiceData(bytes);

            if (checkResult["DataCorrect"] == "true")
            {


                // Byte 1 of an accepted frame is the action code. A read reply doesn't say which
                // register it answers, so the inner switch relies on the last read button pressed.
                switch (bytes[1])
                {
                    case SPMK2RS485Cmd.ACTION_READ:
                        // Set by the read buttons; any other value, such as the starting 0xFF,
                        // matches no case and the reply is dropped.
                        switch (panDuanByte)
                        {
                            case SPMK2RS485Cmd.REGISTER_LOCAL_ADRESS:
                                HandleReadLocalAdress(bytes);
                                break;
                            case SPMK2RS485Cmd.REGISTER_SWITCH_ONE:
                                HandleReadSwitchOne(bytes);
                                break;
                            case SPMK2RS485Cmd.REGISTER_SWITCH_TWO:
                                HandleReadSwitchTwo(bytes);
                                break;
                        }
                        break;
                    case SPMK2RS485Cmd.ACTION_WRITE:
                        // A write reply needs no parsing, so it is handled by its action code
                        // alone, whatever panDuanByte holds.
                        App.AddSystemLog(LogEntity.LogLevelEnum.Debug, $"写本机地址成功");
                        break;
                } 
            }
            else
            {
                // A failed check stops processing here and shows a blocking message box.
                MessageBox.Show($"{checkResult["DataNotCorrectReason"]}");
            }

            #endregion
        }

        /// <summary>
        ///  处理获到开关2返回信息
        /// </summary>
        /// <param name="bytes">接收到的数据</param>
        private void HandleReadSwitchTwo(byte[] bytes)
        {
            string SwitchTwoKey = "SwitchTwo";

            // The key passed in becomes the key of the returned dictionary, so the lookup below
            // must use the same string.
            Dictionary<string, uint> result = cmd.HandleReadSwitchOneResponse(bytes, SwitchTwoKey);

            // Receive callbacks can run off the UI thread and WPF controls may only be touched on
            // it, so the update is queued; the parsed dictionary is captured and read later.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtSwitchTwo.Text = result[SwitchTwoKey].ToString();
            }));
        }


        /// <summary>
        ///  处理获到开关1返回信息
        /// </summary>
        /// <param name="bytes">接收到的数据</param>
        private void HandleReadSwitchOne(byte[] bytes)
        {
            // Must match the key read back from the result below.
            string SwitchOneKey = "SwitchOne";

            Dictionary<string, uint> result = cmd.HandleReadSwitchOneResponse(bytes, SwitchOneKey);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtSwitchOne.Text = result[SwitchOneKey].ToString();
            }));
        }


        /// <summary>
        /// 处理获取本机地址返回数据
        /// </summary>
        /// <param name="bytes">接收到的数据</param>
        private void HandleReadLocalAdress(byte[] bytes)
        {
            string AdressKey = "Adress";
            string LocalAdressKey = "LocalAdress";

            // One reply holds two values; both keys are passed so the parser can store each under
            // its own name.
            Dictionary<string, uint> result = cmd.HandleReadLocalAdressResponse(bytes, AdressKey, LocalAdressKey);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtAdress.Text = result[AdressKey].ToString();
                // Fills the same boxes the write and switch-read buttons read, so a read address
                // can be edited and written back at once.
                this.txtLocalAdress.Text = result[LocalAdressKey].ToString();
            }));
        }

        /// <summary>
        /// 从TCP服务获取到数据
        /// </summary>
        /// <param name="endPoint">客户端IPEndPoint</param>
        /// <param name="bytes">接收到的数据</param>
        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            #region 添加接收到的数据自动解析显示的代码


            // Same flow as the serial handler, but for replies from TCP clients, keyed on
            // panDuanByte2.
            var checkResult = cmd.CheckReceiceData(bytes);

            if (checkResult["DataCorrect"] == "true")
            {
                switch (bytes[1])
                {
                    case SPMK2RS485Cmd.ACTION_READ:
                        // Shared with OnTcpClientDataReceive, so a read from one TCP side sets how
                        // the other parses its next read reply.
                        switch (panDuanByte2)
                        {
                            case SPMK2RS485Cmd.REGISTER_LOCAL_ADRESS:
                                HandleReadLocalAdress(bytes);
                                break;
                            case SPMK2RS485Cmd.REGISTER_SWITCH_ONE:
                                HandleReadSwitchOne(bytes);
                                break;
                            case SPMK2RS485Cmd.REGISTER_SWITCH_TWO:
                                HandleReadSwitchTwo(bytes);
                                break;
                        }
                        break;
                    case SPMK2RS485Cmd.ACTION_WRITE:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Debug, $"写本机地址成功");
                        break;
                } 
            }
            else
            {
                MessageBox.Show($"{checkResult["DataNotCorrectReason"]}");
            }

            #endregion
        }

        /// <summary>
        /// 从TCP客户端获取到数据
        /// </summary>
        /// <param name="bytes">接收到的数据</param>
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            #region 添加接收到的数据自动解析显示的代码


            // Same flow as the TCP server handler and shares panDuanByte2 with it.
            var checkResult = cmd.CheckReceiceData(bytes);

            if (checkResult["DataCorrect"] == "true")
            {
                switch (bytes[1])
                {
                    case SPMK2RS485Cmd.ACTION_READ:
                        switch (panDuanByte2)
                        {
                            case SPMK2RS485Cmd.REGISTER_LOCAL_ADRESS:
                                HandleReadLocalAdress(bytes);
                                break;
                            case SPMK2RS485Cmd.REGISTER_SWITCH_ONE:
                                HandleReadSwitchOne(bytes);
                                break;
                            case SPMK2RS485Cmd.REGISTER_SWITCH_TWO:
                                HandleReadSwitchTwo(bytes);
                                break;
                        }
                        break;
                    case SPMK2RS485Cmd.ACTION_WRITE:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Debug, $"写本机地址成功");
                        break;
                } 
            }
            else
            {
                MessageBox.Show($"{checkResult["DataNotCorrectReason"]}");
            }

            #endregion
        }


        #endregion

        /// <summary>
        /// Takes no input; the frame is built once per channel and sent to serial, TCP client and
        /// TCP server in turn, skipping a helper that is null.
        /// </summary>
        private void ReadLocalAdressBtn_Click(object sender, RoutedEventArgs e)
        {
            App.SerialPortHelper?.SendData(cmd.GetReadLocalAdress());
            App.TcpHelper?.SendDataSync(cmd.GetReadLocalAdress());

            App.TcpServerSendData(cmd.GetReadLocalAdress());

            // Both flags are set so the next read reply is parsed as an address on whichever
            // channel it comes back on.
            panDuanByte = SPMK2RS485Cmd.REGISTER_LOCAL_ADRESS;
            panDuanByte2 = SPMK2RS485Cmd.REGISTER_LOCAL_ADRESS;
        }

        /// <summary>
        /// Checks the address and then the local address for empty text and parse failure before
        /// either range check, so the first bad field gets the focus. For example "300" parses but
        /// fails the range check, and "-1" or "abc" fails uint.TryParse.
        /// </summary>
        private void WriteLocalAdressBtn_Click(object sender, RoutedEventArgs e)
        {
            uint localAdress = 0;
            uint adress = 0;

            if (string.IsNullOrWhiteSpace(txtAdress.Text))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "请输入地址");
                txtAdress.Focus();
                return;
            }
            bool tryAdress = uint.TryParse(txtAdress.Text, out adress);
            if (!tryAdress)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "地址请输入数字");
                txtAdress.Focus();
                return;
            }


            if (string.IsNullOrWhiteSpace(txtLocalAdress.Text))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "请输入本机地址");
                txtLocalAdress.Focus();
                return;
            }
            bool tryLocalAdress = uint.TryParse(txtLocalAdress.Text, out localAdress);
            if (!tryLocalAdress)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "本机地址请输入数字");
                txtLocalAdress.Focus();
                return;
            }

            // Accepts 0x01 to 0xFF inclusive; 0 and anything above 255 are rejected.
            if (adress < 0x01 || adress > 0xFF)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "地址只能 1-254");
                txtAdress.Focus();
                return;
            }
            if (localAdress < 0x01 || localAdress > 0xFF)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "本机地址只能 1-254");
                txtLocalAdress.Focus();
                return;
            }

            // The flags are not touched because write replies are dispatched by action code alone.
            App.SerialPortHelper?.SendData(cmd.GetWriteLocalAdress(adress, localAdress));
            App.TcpHelper?.SendDataSync(cmd.GetWriteLocalAdress(adress, localAdress));

            App.TcpServerSendData(cmd.GetWriteLocalAdress(adress, localAdress));
        }


        /// <summary>
        /// Needs only the local address, which goes into the read frame; validation matches the
        /// write handler, so an empty, non-numeric or out-of-range value stops before sending.
        /// </summary>
        private void ReadSwitchOneBtn_Click(object sender, RoutedEventArgs e)
        {
            uint localAdress = 0;

            if (string.IsNullOrWhiteSpace(txtLocalAdress.Text))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "请输入本机地址");
                txtLocalAdress.Focus();
                return;
            }
            bool tryLocalAdress = uint.TryParse(txtLocalAdress.Text, out localAdress);
            if (!tryLocalAdress)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "本机地址请输入数字");
                txtLocalAdress.Focus();
                return;
            }
            if (localAdress < 0x01 || localAdress > 0xFF)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "本机地址只能 1-254");
                txtLocalAdress.Focus();
                return;
            }

            App.SerialPortHelper?.SendData(cmd.GetReadSwitchOneCmd(localAdress));
            App.TcpHelper?.SendDataSync(cmd.GetReadSwitchOneCmd(localAdress));

            App.TcpServerSendData(cmd.GetReadSwitchOneCmd(localAdress));

            // Tells both receive paths to parse the next read reply as switch one.
            panDuanByte = SPMK2RS485Cmd.REGISTER_SWITCH_ONE;
            panDuanByte2 = SPMK2RS485Cmd.REGISTER_SWITCH_ONE;
        }

        /// <summary>
        /// Same checks and sending as the switch-one button; only the frame builder and the
        /// register flag differ.
        /// </summary>
        private void ReadSwitchTwoBtn_Click(object sender, RoutedEventArgs e)
        {
            uint localAdress = 0;

            if (string.IsNullOrWhiteSpace(txtLocalAdress.Text))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "请输入本机地址");
                txtLocalAdress.Focus();
                return;
            }
            bool tryLocalAdress = uint.TryParse(txtLocalAdress.Text, out localAdress);
            if (!tryLocalAdress)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "本机地址请输入数字");
                txtLocalAdress.Focus();
                return;
            }
            if (localAdress < 0x01 || localAdress > 0xFF)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Debug, "本机地址只能 1-254");
                txtLocalAdress.Focus();
                return;
            }


            App.SerialPortHelper?.SendData(cmd.GetReadSwitchTwoCmd(localAdress));
            App.TcpHelper?.SendDataSync(cmd.GetReadSwitchTwoCmd(localAdress));

            App.TcpServerSendData(cmd.GetReadSwitchTwoCmd(localAdress));

            // Tells both receive paths to parse the next read reply as switch two, which fills
            // txtSwitchTwo.
            panDuanByte = SPMK2RS485Cmd.REGISTER_SWITCH_TWO;
            panDuanByte2 = SPMK2RS485Cmd.REGISTER_SWITCH_TWO;
        }
    }
}
