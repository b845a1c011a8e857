/*
 * Runs a WPF test page for one device. It sends command frames over every open link and shows the
 * replies. Bytes from the TCP client, the TCP server and the serial port all go to ReceiveByte.
 * ReceiveByte checks each frame with the shared command helper and branches on the command byte.
 * Each reply handler asks the helper to parse values into a dictionary under local keys. It then
 * writes scaled values to text boxes on the UI thread. The button handlers build request frames
 * with the same helper and send them through SendData.
 */
using CommandHelper;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;

namespace SP_MPT2RS485
{
    /// <summary>
    /// MainPage1.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage1 : BasePage
    {
        /// <summary>
        /// One helper both builds outgoing frames and validates and parses incoming ones, so the
        /// product code and frame layout stay the same in both directions.
        /// </summary>
        private SPMPT2RS485Cmd cmd = new SPMPT2RS485Cmd();

        public MainPage1()
        {
            InitializeComponent();
        }

        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);
        }

        public override void OnTcpServerDataReceive(System.Net.IPEndPoint endPoint, byte[] bytes)
        {
            ReceiveByte(bytes);
        }

        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            this.ReceiveByte(bytes);
        }

        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }

        private void ReceiveByte(byte[] bytes)
        {
            // The helper reports through string keys: "DataCorrect" is "true" for a valid frame,
            // and otherwise "DataNotCorrectReason" explains the failure.
            var result = cmd.CheckReceiceData(bytes);
            if (result["DataCorrect"] == "true")
            {
                // The command is read from offset 6 and the channel number from offset 9. Only the
                // AD reply uses the number.
                var command = bytes[6];
                var number=bytes[9];
                switch (command)
                {
                    case SPMPT2RS485Cmd.ACTION_WRITE_DEVICE_RESET:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.INFO, "写设备复位成功");
                        return;
                    case 0x21:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.INFO, "写设备联机成功");
                        return;
                    case SPMPT2RS485Cmd.ACTION_READ_DEVICE_INFO:
                        HandleReadDeviceInfoResponse(bytes);
                        return;
                    case SPMPT2RS485Cmd.ACTION_READ_THValue:
                        HandleReadTHValueResponse(bytes);
                        break;
                    case SPMPT2RS485Cmd.ACTION_READ_ADValue:
                        HandleReadADValueResponse(bytes,number);
                        break;
                }

            }
            else
            {
                App.AddSerialPortLog(TestToolMain.LogEntity.LogLevelEnum.INFO, result["DataNotCorrectReason"]);
                // A rejected frame is also logged as GB2312 text, so a device that sends readable
                // text instead of a frame still shows something.
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.INFO, Encoding.GetEncoding("gb2312").GetString(bytes));
            }
        }

        private void HandleReadADValueResponse(byte[] bytes,byte number)
        {
            var ADValueKey = "ADValue";
            var ADValueKey2 = "ADValue2";
      
           // A null result means the helper could not parse the frame, and nothing is updated.
           var result= cmd.HandleReadADValueResponse(bytes,ADValueKey, ADValueKey2);
            if(result!=null)
            {
                // The text boxes belong to the UI thread, so the update is run there with a
                // blocking Invoke.
                Application.Current.Dispatcher.Invoke(new Action(()=> {
                    switch (number)
                    {
                        case 0x01:
                            // The cast to short makes a 16-bit raw value above 32767 read as
                            // negative before scaling. For example, 65526 becomes -10 and is shown
                            // as -1.
                            AD1Tb.Text = ((short)(result[ADValueKey]) / 10.0f).ToString();
                            break;
                        case 0x02:
                            AD2Tb.Text = ((short)(result[ADValueKey]) / 10.0f).ToString();
                            break;
                        case 0x03:
                            AD3Tb.Text = ((short)(result[ADValueKey]) / 10.0f).ToString();
                            break;
                        case 0x04:
                            AD4Tb.Text = ((short)(result[ADValueKey]) / 10.0f).ToString();
                            break;
                        case 0x05:
                            // Channels 5 and 6 show two values. The second has 1 added before it
                            // is divided by 10, so a raw 249 is shown as 25.
                            AD5Tb.Text = $"{((short)(result[ADValueKey]) / 10.0f).ToString()}，{((result[ADValueKey2]+1) / 10.0f).ToString()}";
                            break;
                        case 0x06:
                            AD6Tb.Text = $"{((short)(result[ADValueKey]) / 10.0f).ToString()}，{((result[ADValueKey2]+1) / 10.0f).ToString()}";
                            break;

                    }
                }));
            }
        }

        private void HandleReadDeviceInfoResponse(byte[] bytes)
        {
            var DeviceInfoKey = "DeviceInfo";
            var result = cmd.HandleReadDeviceInfoResponse(bytes, DeviceInfoKey);
            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DeviceInfoTb.Text = $"版本号：{result[DeviceInfoKey].ToString()}";
                }));
            }
        }

        void HandleReadTHValueResponse(byte[] bytes)
        {
            var TempKey = "Temp";
            var TempKey2 = "Temp2";
            var HumiKey = "Humi";
            var result = cmd.HandleReadTHValueResponse(bytes, TempKey, HumiKey, TempKey2);
            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Each reading is in tenths, so a raw 253 is shown as 25.3.
                    SHT1TTb.Text = (result[TempKey] / 10.0f).ToString();
                    SHT1HTb.Text = (result[HumiKey] / 10.0f).ToString();
                    B20TTb.Text = (result[TempKey2] / 10.0f).ToString();
                }));
            }
        }

        /// <summary>
        /// The same frame goes out on each link. The serial and TCP client helpers are skipped when
        /// null. The server send is always called.
        /// </summary>
        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendBytes = cmd.GetWriteDeviceResetCmd(App.DeviceLocalAddress, 1);
           SendData(sendBytes);
        }

        private void LinkBtn_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendBytes = cmd.GetWriteDeviceOnlineCmd(App.DeviceLocalAddress, 1);
            SendData(sendBytes);
        }

        private void DeviceInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendBytes = cmd.GetReadDeviceInfoCmd(App.DeviceLocalAddress, 1,1);
            SendData(sendBytes);
        }

        private void THBtn_Click(object sender, RoutedEventArgs e)
        {
            byte[] sendBytes = cmd.GetReadTHValueCmd(App.DeviceLocalAddress, 1, 3);
            SendData(sendBytes);
        }

        private void BtnReadADValue_Click(object sender, RoutedEventArgs e)
        {
            // The loop runs on a background task, so the 200 ms pauses between the six channel
            // requests do not freeze the UI. Each reply is matched to its text box by the number
            // byte.
            Task.Factory.StartNew(()=> { 
            for(uint i=1;i<=6;i++)
            {
                byte[] sendBytes = cmd.GetReadADValueCmd(App.DeviceLocalAddress, 1, i);
                    SendData(sendBytes);
                    System.Threading.Thread.Sleep(200);
            }});
            
        }
        private void BtnAdCorrect_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The button's Tag must hold a decimal channel number. Otherwise Parse throws.
            var number = uint.Parse(btn.Tag.ToString());
            byte[] sendBytes = cmd.GetWriteADCmd(App.DeviceLocalAddress, 1,number);
            SendData(sendBytes);
        }
    }
}
