/*
 * A WPF page that requests a device's status and shows the reply. Bytes from the serial port, the
 * TCP client and the TCP server all go to one handler. That handler checks the frame with the
 * command helper, picks an action from the function code byte, and fills four text boxes from the
 * parsed values. A frame that fails the check shows its reason in a message box.
 */
using CommandHelper;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;

namespace SP_JD02A
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
        SPJD02ACmd cmd = new SPJD02ACmd();
        public MainPage()
        {
            InitializeComponent();
            if (App.SerialPortHelper != null) App.SerialPortHelper.BreakTime = 30;
        }
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            OnDataReceive(bytes);
        }
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            OnDataReceive(bytes);
        }
        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            OnDataReceive(bytes);
        }
        private void OnDataReceive(byte[] bytes)
        {
            // The check result is a string-keyed dictionary, so success is the string "true"
            // rather than a boolean.
            var checkResult = cmd.CheckReceiceData(bytes);
            if (checkResult["DataCorrect"] == "true")
            {
                // The byte at index 6 is the function code; any code other than read-status falls
                // to the default branch and is ignored.
                int funcCode = bytes[6];
                switch (funcCode)
                {
                    case SPJD02ACmd.ACTION_READ_DEVICE_STATUS: // 读取设备状态
                        HandleReadDeviceStatus(bytes);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                MessageBox.Show(checkResult["DataNotCorrectReason"]);
            }
        }


        
        private void HandleReadDeviceStatus(byte[] bytes)
        {
            var key1 = "DeviceStatusKey1";
            var key2 = "DeviceStatusKey2";

            var esdKey1 = "esdValue1";
            var esdKey2 = "esdValue2";
            // These four keys are passed in and read back below, so the helper stores each parsed
            // value under the key it was given.
            var hashResult = cmd.HandleReadDeviceStatusResponse(bytes, key1, key2, esdKey1, esdKey2);
            var deviceStatus1 = hashResult[key1];
            var deviceStatus2 = hashResult[key2];

            var esdValue1 = hashResult[esdKey1];
            var esdValue2 = hashResult[esdKey2];
            DeviceStatus1TB.Text = deviceStatus1.ToString();
            DeviceStatus2TB.Text = deviceStatus2.ToString();

            ESDValue1TB.Text = esdValue1.ToString();
            ESDValue2TB.Text = esdValue2.ToString();
        }





        private void ReadStatusBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each transport is sent the same read command built for the local address with the
            // argument 1.
            App.SerialPortHelper?.SendData(cmd.GetReadDeviceStatusCmd(App.DeviceLocalAddress, 1));
            App.TcpHelper?.SendDataSync(cmd.GetReadDeviceStatusCmd(App.DeviceLocalAddress, 1));
            App.TcpServerSendData(cmd.GetReadDeviceStatusCmd(App.DeviceLocalAddress, 1));
        }
        /// <summary>
        /// Supplies the command helper's product code to the base page.
        /// </summary>
        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }
    }
}
