/*
 * A WPF page for building and sending read and write commands for a device's local address and
 * state, and for showing the parsed replies. Button handlers parse the text boxes, ask the shared
 * cmd object for packet bytes, and pass them to SendData, which hands them to each transport.
 * Replies from the serial port, TCP client or TCP server all go through ReceiveData. ReceiveData
 * validates the packet, picks a branch from its command byte, logs the outcome, and writes the
 * values from read replies back into the text boxes.
 */
using CommandHelper;
using CommandHelper.MessageData;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Windows.Markup;
using TestToolMain;


namespace SP_MCW_ZSPA
{
    /// <summary>
    /// MainPage
    /// </summary>
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// The single command builder and parser used for outgoing packets, incoming checks and the
        /// product code.
        /// </summary>
        SPMCWZSPACmd cmd = new SPMCWZSPACmd();

        public MainPage()
        {
            InitializeComponent();
        }

        private void ReadAddressBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reading the address takes no text input, unlike the other three commands.
            byte[] data = cmd.GetReadAddressCmd(1);
            SendData(data);
        }

        private void WriteAddressBtn_Click(object sender, RoutedEventArgs e)
        {
            // TryParse fails on empty, signed, non-numeric or overflowing text, such as "-1" or
            // "abc". In that case the message is shown and nothing is sent.
            if (uint.TryParse(txtLocalAdress.Text, out uint localAddressValue))
            {
                byte[] data = cmd.GetWriteAddressCmd(localAddressValue, 0, 1);
                SendData(data);
            }
            else
            {
                MessageBox.Show("请输入有效的数字！(0 - 255)");
            }
        }

        private void ReadStateBtn_Click(object sender, RoutedEventArgs e)
        {
            if (uint.TryParse(txtLocalAdress.Text, out uint localAddressValue))
            {
                byte[] clientData = cmd.GetReadStateCmd(localAddressValue);
                SendData(clientData);
            }
            else
            {
                MessageBox.Show("请输入有效的数字！(0 - 255)");
            }
        }

        private void WriteStateBtn_Click(object sender, RoutedEventArgs e)
        {
            // The address is checked before the state. On a failure, focus moves to the box that
            // needs correcting and nothing is sent.
            if (!uint.TryParse(txtLocalAdress.Text, out uint localAddressValue))
            {
                MessageBox.Show("请输入有效的数字！(0 - 255)");
                txtLocalAdress.Focus();
                return;
            }

            if (!uint.TryParse(txtState.Text, out uint state))
            {
                MessageBox.Show("请输入有效的数字！(0 - 255)");
                txtState.Focus();
                return;
            }
            // 构建写命令
            byte[] clientData = cmd.GetWriteStateCmd(localAddressValue, state);
            SendData(clientData);
        }

        /// <summary>
        /// TCP客户端收到数据
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            ReceiveData(bytes);
        }

        /// <summary>
        /// 串口收到数据
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            ReceiveData(bytes);
        }

        /// <summary>
        /// TCP服务端收到数据
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="bytes"></param>
        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            ReceiveData(bytes);
        }
        /// <summary>
        /// 设置协议的产品码
        /// </summary>
        /// <returns></returns>
        public override byte GetProductCode()
        {
            // Narrowed to byte to match the override's return type.
            return (byte)cmd.PRODUCT_CODE;
        }
        /// <summary>
        /// The null-conditional calls skip the serial and TCP client channels when their helpers
        /// are null. The server send is always attempted.
        /// </summary>
        private void SendData(byte[] data)
        {
            // 发封包
            App.SerialPortHelper?.SendData(data);
            App.TcpHelper?.SendDataSync(data);
            App.TcpServerSendData(data);
        }

        private void ReceiveData(byte[] bytes)
        {

            // Only the exact string "true" under DataCorrect counts as a valid packet.
            var checkPacketDict = cmd.CheckReceiceData(bytes);
            if (checkPacketDict["DataCorrect"] == "true")
            {
                // Byte 2 is read as the command type only after the check passes. Values not
                // listed in the switch are dropped without a log entry.
                CmdType cmdType = (CmdType)bytes[2];
                switch (cmdType)
                {
                    case CmdType.ReadAddr:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读取地址成功！");
                        HandleReadAddress(bytes);
                        break;
                    case CmdType.ReadState:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读取状态成功！");
                        HandleReadState(bytes);
                        break;
                    case CmdType.WriteAddr:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "写地址成功！");
                        break;
                    case CmdType.WriteState:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "写状态成功！");
                        break;
                }
            }
            else
            {
                // Failed packets are logged with the checker's reason at Info level.
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, checkPacketDict["DataNotCorrectReason"]);
            }
        }

        private void HandleReadState(byte[] bytes)
        {
            string stateKey = "stateKey";
            var resultDict = cmd.HandleReadStateResponse(bytes, stateKey);

            // A null result leaves the text box unchanged.
            if (resultDict != null)
            {
                // Queues the update onto the page's owning thread, since WPF controls can only be
                // changed there. The receive path does not wait for it to run.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtState.Text = resultDict[stateKey].ToString();
                }));
            }
        }

        private void HandleReadAddress(byte[] bytes)
        {
            string localAddressKey = "localAddressKey";

            // The result value comes back in the dictionary under the key passed here.
            var resultDict = cmd.HandleReadAddressResponse(bytes, localAddressKey, "");
            if (resultDict != null)
            {
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.txtLocalAdress.Text = resultDict[localAddressKey].ToString();
                }));
            }
        }
    }
}
