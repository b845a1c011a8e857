/*
 * Builds command frames for one device, sends them over every open transport, and shows the parsed
 * replies on this page. Each button asks cmd for a frame and passes it to SendData. Replies from
 * the serial port, the TCP client or the TCP server all go to ReceiveByte, which checks the frame
 * and then picks a handler by its seventh byte. Each handler parses the payload with cmd and
 * updates the UI through the dispatcher: device state goes into the bound mo object, and info and
 * content go straight into text boxes.
 */
using CommandHelper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;

namespace SP_CW_JGGY
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// A single instance both builds outgoing frames and checks and parses the incoming ones.
        /// </summary>
        SP_CW_JGGYCmd cmd = new SP_CW_JGGYCmd();

        /// <summary>
        /// The constructor sets this as the DataContext, so bindings follow State when
        /// HandleReadState assigns it.
        /// </summary>
        MoData mo = new MoData();

        public MainPage()
        {
            InitializeComponent();
            // BreakTime is set only when a serial helper exists; otherwise this step is skipped.
            if (App.SerialPortHelper != null)
                App.SerialPortHelper.BreakTime = 30;
            // Selecting the first option makes Set_Click send 0x0A unless the user changes it.
            cbFrequency.SelectedIndex = 0;
            this.DataContext = mo;
        }

        public override byte GetProductCode()
        {
            //设定本程序能处理的产品代码
            return 255;
        }

        public override void OnSerialPortDataReceive(byte[] bytes)
        {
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

        void ReceiveByte(byte[] bytes)
        {
            // The result is a string dictionary: only the exact value "true" for DataCorrect
            // counts as valid, and any other value takes the else branch, which reads
            // DataNotCorrectReason.
            Dictionary<string, string> checkResult = cmd.CheckReceiceData(bytes, null);
            if (checkResult["DataCorrect"] == "true")
            {
                // Byte index 6 holds the action code; codes not listed here fall through with no
                // handling and no log.
                switch (bytes[6])
                {
                    case SP_CW_JGGYCmd.ACTION_WRITE_DEVICE_RESET:
                        {
                            App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Important, "设备复位成功");
                            break;
                        }
                    case SP_CW_JGGYCmd.ACTION_RESPONSE_DEVICE_LINK:
                        {
                            App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Important, "设备联机成功");
                            break;
                        }
                    case SP_CW_JGGYCmd.ACTION_READ_DEVICE_INFO:
                        {
                            HandleReadInfo(bytes);
                            break;
                        }
                    case SP_CW_JGGYCmd.ACTION_READ_DEVICE_STATE:
                        {
                            HandleReadState(bytes);
                            break;
                        }
                    case SP_CW_JGGYCmd.ACTION_READ_DEVICE_CONTENT:
                        {
                            HandleReadDeviceContent(bytes);
                            break;
                        }
                }
            }
            else
            {
                App.AddSerialPortLog(TestToolMain.LogEntity.LogLevelEnum.Important, checkResult["DataNotCorrectReason"]);
                // The raw bytes are also decoded as GB2312 text, so a reply that is not a valid
                // frame can still be read in the log.
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Important, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
            }
        }

        private void HandleReadDeviceContent(byte[] bytes)
        {
            string IDoneKey = "IDoneKey";
            string IDtwoKey = "IDtwoKey";
            string IDthreeKey = "IDthreeKey";
            string IDfourKey = "IDfourKey";
            string IDfiveKey = "IDfiveKey";
            string IDsixKey = "IDsixKey";
            string IDsevenKey = "IDsevenKey";
            // Each key names the slot where the parser stores one part of the ID; the same strings
            // are read back below.
            var result = cmd.HandleReadDeviceContentResponse(bytes, IDoneKey, IDtwoKey, IDthreeKey, IDfourKey, IDfiveKey, IDsixKey, IDsevenKey);

            // Invoke runs the update on the UI thread and blocks the receiving thread until the
            // text is set.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The seven parts are joined with no separator, in key order from one to seven.
                ID.Text = result[IDoneKey] + result[IDtwoKey] + result[IDthreeKey] + result[IDfourKey] + result[IDfiveKey] + result[IDsixKey] + result[IDsevenKey];
            }));
        }

        private void HandleReadState(byte[] bytes)
        {
            string stateKey = "stateKey";
            var result = cmd.HandleReadStateResponse(bytes, stateKey);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Assigning through the State property raises PropertyChanged, so controls bound
                // to State refresh; the parsed value is cast to int first.
                mo.State = (int)result[stateKey];
            }));
        }

        private void HandleReadInfo(byte[] bytes)
        {
            string ascKey = "ascKey";
            var result = cmd.HandleReadInfoResponse(bytes, ascKey);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DeviceInfoTb.Text = result[ascKey];
            }));

        }

        /// <summary>
        /// 外部过程监控程序调用此方法发送内容
        /// </summary>
        /// <param name="redata"></param>
        public void SendData(byte[] redata)
        {
            // The null-conditional calls skip a serial or TCP client helper that is null, while
            // TcpServerSendData is always called.
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);

        }


        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            // The second argument here is the fixed value 1, where the other commands pass
            // App.DeviceTargetAddress.
            var data = cmd.GetWriteDeviceResetCmd(App.DeviceLocalAddress, 1);
            this.SendData(data);
        }

        private void LinkBtn_Click(object sender, RoutedEventArgs e)
        {
            // A reply to the link request is recognised in ReceiveByte by
            // ACTION_RESPONSE_DEVICE_LINK and only logged.
            var data = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, App.DeviceTargetAddress);
            this.SendData(data);
        }

        private void DeviceInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            var data = cmd.GetReadInfoCmd(App.DeviceLocalAddress, App.DeviceTargetAddress);
            this.SendData(data);
        }

        private void DeviceContent_Click(object sender, RoutedEventArgs e)
        {
            var data = cmd.GetReadDeviceContentCmd(App.DeviceLocalAddress, App.DeviceTargetAddress);
            this.SendData(data);
        }

        private void State_Click(object sender, RoutedEventArgs e)
        {
            var data = cmd.GetReadDeviceStateCmd(App.DeviceLocalAddress, App.DeviceTargetAddress);
            this.SendData(data);
        }

        private void Set_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 maps to 0x0A; any other index maps to 0xFA, including -1 when nothing is
            // selected.
            byte frequency = 0x00;
            if (cbFrequency.SelectedIndex == 0)
            {
                frequency = 0x0A;
            }
            else
            {
                frequency = 0xFA;
            }
            var data = cmd.GetSetFrequencyCmd(frequency);
            this.SendData(data);
        }

        private void SaveSet_Click(object sender, RoutedEventArgs e)
        {
            // Like the frequency command, the save command is built without any device address.
            var data = cmd.GetSaveSetCmd();
            this.SendData(data);
        }

    }
}
