/*
 * Drives a device test page that builds command frames through cmd, sends them over the serial
 * port, TCP client and TCP server together, and decodes the replies. The three receive overrides
 * all funnel into ReceiveByte, which validates the frame and dispatches on its command byte to
 * handlers that update text boxes through the dispatcher. The radio-button handler records the
 * chosen operation in deviceOperate, which BtnWriteDevice_Click reads later to pick the reset or
 * connect frame.
 */
using CommandHelper;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;
using static TestToolMain.LogEntity;

namespace SP_MHT2RS485
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// Builds every outgoing frame, validates incoming frames and parses replies; it also
        /// supplies the product code returned by GetProductCode.
        /// </summary>
        private SPMHT2RS485Cmd cmd = new SPMHT2RS485Cmd();
        /// <summary>
        /// Chosen write operation: 0x01 selects reset and 0x02 selects connect. It starts at 1, so
        /// reset applies until another radio button is checked.
        /// </summary>
        private uint deviceOperate = 1;
        /// <summary>
        /// Counts the first Checked event so that RbReset_Checked can ignore it; any value other
        /// than 0 means that first event has already been seen.
        /// </summary>
        private int index = 0;
        public MainPage()
        {
            InitializeComponent();
            if (App.SerialPortHelper != null)
            {
                // Applied only when a serial helper exists at the moment this page is constructed.
                App.SerialPortHelper.BreakTime = 30;
            }
        }

        /// <summary>
        /// 通讯检查
        /// </summary>
        /// <returns></returns>
        public bool CommValidate(String key = "")
        {
            // Passes as soon as any one of the serial port, the TCP client or a TCP server session
            // is available.
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogLevelEnum.Message, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            return true;
        }

        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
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

        private void ReceiveByte(byte[] bytes)
        {
            // Returns a string-keyed result: "DataCorrect" is "true" for a valid frame, and
            // otherwise "DataNotCorrectReason" explains the failure.
            var result = cmd.CheckReceiceData(bytes);

            if (result["DataCorrect"] == "true")//校验通过才做处理
            {
                byte funCode = bytes[6];//获取命令位的值
                byte Xh = bytes[9];//序号,0x01(主控端,设备1)、0x02(设备2)、0x03(设备3)、0x04(设备4)

                // 'S' and '?' replies only log success; 'V' and 'H' carry data to parse. Any other
                // command byte falls to the default log.
                switch (funCode)
                {
                    case (byte)'S'://设备1复位
                        App.AddSystemLog(LogLevelEnum.Message, "设备复位成功");
                        break;

                    case (byte)'?'://设备联机
                        App.AddSystemLog(LogLevelEnum.Message, "设备联机成功");
                        break;

                    case (byte)'V':
                        HandleReadDeviceInfo(bytes, Xh);
                        break;

                    case (byte)'H':
                        HandleReadWSDValue(bytes);
                        break;

                    default:
                        App.AddSystemLog(LogLevelEnum.Message, "未找到相关产品");
                        break;
                }
            }
            else
            {
                App.AddSerialPortLog(LogLevelEnum.Message, result["DataNotCorrectReason"]);
                // Also logs the raw rejected bytes decoded as GB2312 text, so a human-readable
                // reply still shows up in the system log.
                App.AddSystemLog(LogLevelEnum.Message, Encoding.GetEncoding("gb2312").GetString(bytes));
            }
        }

        public void SendData(byte[] redata)
        {
            // Sends to every available channel: the serial and TCP client sends are skipped when
            // their helper is null.
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        private void HandleReadWSDValue(byte[] bytes)
        {
            string TempKey = "Temp";
            string HumiKey = "Humi";
            string TempKey2 = "Temp2";
            var result = cmd.HandleReadWSDValueResponse(bytes, TempKey, HumiKey, TempKey2);

            if (result != null)
            {
                // Replies may arrive on a thread other than the UI thread, so the text boxes are
                // set through the dispatcher.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.txtWSD1.Text = result[TempKey].ToString();
                    this.txtWSD2.Text = result[HumiKey].ToString();
                    this.txtWSD3.Text = result[TempKey2].ToString();
                }));
            }
        }

        private void HandleReadDeviceInfo(byte[] bytes, byte xuHao)
        {
            string DeviceInfoKey = "DeviceInfo";
            var result = cmd.HandleReadDeviceInfoResponse(bytes, DeviceInfoKey);

            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Only sequence numbers 1 and 2 have a text box; a reply from any other device
                    // is parsed but not shown.
                    if (xuHao == 1)
                    {
                        this.txtDevice1.Text = result[DeviceInfoKey].ToString();
                    }
                    else if (xuHao == 2)
                    {
                        this.txtDevice2.Text = result[DeviceInfoKey].ToString();
                    }
                }));
            }
        }

        private void RbReset_Checked(object sender, RoutedEventArgs e)
        {
            //默认第一次选中，启动时。
            //第二次之后按控件名称确定操作。
            if (index == 0)
            {
                // This first event comes from the default check made during startup, so
                // deviceOperate keeps its initial value of 1.
                index = 1;
            }
            else
            {
                RadioButton rb = sender as RadioButton;
                if (rb == null) return;
                else
                {
                    // A radio button whose name is neither of these two leaves deviceOperate
                    // unchanged.
                    if (rb.Name == "rbReset")
                    {
                        deviceOperate = 0x01;
                    }
                    else if (rb.Name == "rbConnec")
                    {
                        deviceOperate = 0x02;
                    }
                }
            }
        }

        private void BtnWriteDevice_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }

            // If deviceOperate holds any value other than 0x01 or 0x02, the click sends nothing.
            if (deviceOperate == 0x01)
            {
                //复位
                byte[] senddata = cmd.GetWriteDeviceResetCmd(App.DeviceLocalAddress, 0x01);
                SendData(senddata);
            }
            else if (deviceOperate == 0x02)
            {
                //联机
                byte[] senddata = cmd.GetWriteDeviceConnectCmd(App.DeviceLocalAddress, 0x01);
                SendData(senddata);
            }
        }

        private void BtnReadDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // The request may span several frames, so the command returns a list of frames to
            // send.
            var sendDataList = cmd.GetReadDeviceInfoCmd(App.DeviceLocalAddress, 0x01);
            for (int i = 0; i < sendDataList.Count; i++)
            {
                SendData(sendDataList[i]);
                // Pauses after every frame, including the last, and this blocks the click
                // handler's thread; with two frames the click takes about 500 ms.
                System.Threading.Thread.Sleep(250);
            }
        }

        private void BtnReadWSD_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Its reply has command byte 'H' and is shown by HandleReadWSDValue in three text
            // boxes.
            byte[] senddata = cmd.GetReadWSDValueCmd(App.DeviceLocalAddress, 0x01);
            SendData(senddata);
        }
    }
}
