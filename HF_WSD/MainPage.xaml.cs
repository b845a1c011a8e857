/*
 * Drives a temperature and humidity device page over serial, TCP client and TCP server links at
 * once. A background thread sends a fixed query frame every five seconds, and every received frame
 * from any link goes through ReceiveByte. ReceiveByte decodes 27-byte info frames into the bound
 * SysParamModel and logs acknowledgements for time sync and address writes. Button handlers build
 * fixed-size command frames, patch in values and an XOR check byte, and send them through
 * SendData. The Continue flag pauses polling while a handler sends its own frames, and IsOpen ends
 * the polling loop for good.
 */
using CommandHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;


namespace HF_WSD
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// Builds the time-sync frames used by the timing buttons; frame parsing, hex conversion
        /// and check bytes come from baseCmd.
        /// </summary>
        HF_WSDCmd cmd = new HF_WSDCmd();
        BaseCmd baseCmd = new BaseCmd();
        /// <summary>
        /// Bound as the page's DataContext, so values written here by HandleReadInfo or by the
        /// alarm handler's rounding show up in the view.
        /// </summary>
        SysParamModel SysParam = new SysParamModel();

        /// <summary>
        /// Read by the polling thread before each query; handlers set it false so the periodic
        /// query is skipped while their own frames go out.
        /// </summary>
        public bool Continue = true;
        /// <summary>
        /// Ends the polling loop once false; ReadData runs only from the constructor, so after
        /// OnPageHide this instance never polls again.
        /// </summary>
        public bool IsOpen = true;
        public MainPage()
        {
            InitializeComponent();
            if (App.SerialPortHelper != null)
                App.SerialPortHelper.BreakTime = 30;
            // The DataContext is set before ReadData starts the polling thread, so the first reply
            // already has a bound model to fill.
            this.DataContext = SysParam;
            ReadData();
        }

        public override byte GetProductCode()
        {
            return 0xff;
        }

        public override void OnPageHide()
        {
            IsOpen = false;
        }

        /// <summary>
        /// 串口接受的数据
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);
        }
        /// <summary>
        /// Tcp客户端接收的数据
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);
        }
        /// <summary>
        /// TCP服务器接收的数据
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="bytes"></param>
        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            ReceiveByte(bytes);
          }
        #region 界面连接
        /// <summary>
        /// Shared entry for all three links, so a reply is handled the same way whichever link
        /// delivered it. The checks are independent: one frame can match the info check, the
        /// old-sync check and the switch.
        /// </summary>
        private void ReceiveByte(byte[] data)
        {
            // Frames of two bytes or fewer are dropped, which keeps the later index 2 read in
            // range.
            if(data.Length>2)
            {
                // A 27-byte frame that starts with 0x42 is taken as a device info report.
                if (data[0] == 0x42 && data.Length == 27)
                {
                    HandleReadInfo(data, SysParam);
                }
                // A 5-byte frame with 0x74 at index 2 is logged as the old-style time sync reply
                // that btnOldTiming_Click expects.
                if (data[2] == 0x74 && data.Length == 5)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.info, "老校时成功");
                }
                // Only frames that baseCmd reports as correct reach the function-code switch; any
                // other frame is ignored here.
                Dictionary<string, string> result = baseCmd.CheckReceiceData(data);
                if (result["DataCorrect"] == "true")
                {
                    // The function code sits at index 6; an 11-byte 0x74 reply is logged as the
                    // new-style time sync success.
                    byte func_code =data[6];
                    
                    switch (func_code)
                    {
                        case 0x74:
                            if (data.Length == 11)
                            {
                                App.AddSystemLog(LogEntity.LogLevelEnum.info, "新校时成功");
                            }
                            break;
                        case BaseCmd.ACTION_READ_ADDRESS:
                            HandleReadAddressResponse(data);
                            break;
                        case BaseCmd.ACTION_WRITE_ADDRESS:
                            App.AddSystemLog(LogEntity.LogLevelEnum.info, "写地址成功");
                            break;
                    }
                }
            }

        }
        /// <summary>
        /// Writes the same bytes to every link. The serial and TCP client sends are skipped when
        /// that helper is null, while the server send is always called.
        /// </summary>
        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }
        /// <summary>
        /// Fills sysParam from a 27-byte info frame. Each field byte is turned into hex text and
        /// parsed as a decimal int, so each byte is read as two decimal digits: if 0x23 gives "23",
        /// the field becomes 23. A byte holding a digit from A to F makes int.Parse throw.
        /// </summary>
        private void HandleReadInfo(byte[] bytes, SysParamModel sysParam)
        {
            byte[] byte_yearhigh = { bytes[1] };
            int yearhigh = int.Parse(BaseCmd.ByteToHexString(byte_yearhigh));
            byte[] byte_yearlow = { bytes[2] };
            int yearlow = int.Parse(BaseCmd.ByteToHexString(byte_yearlow));
            // The low year byte is padded to two digits before joining. For example, high 12 and
            // low 3 give "12" + "03" = "1203".
            sysParam.Year = yearhigh.ToString() + yearlow.ToString("00");
            byte[] byte_month = { bytes[3] };
            sysParam.Month = int.Parse(BaseCmd.ByteToHexString(byte_month));
            byte[] byte_day = { bytes[4] };
            sysParam.Day = int.Parse(BaseCmd.ByteToHexString(byte_day));
            byte[] byte_hour = { bytes[5] };
            int hour = int.Parse(BaseCmd.ByteToHexString(byte_hour));
            byte[] byte_minute = { bytes[6] };
            int minute = int.Parse(BaseCmd.ByteToHexString(byte_minute));
            byte[] byte_second = { bytes[7] };
            int second = int.Parse(BaseCmd.ByteToHexString(byte_second));
            // The time parts are not padded, so hour 9, minute 5 and second 7 give "9:5:7".
            sysParam.Time = hour.ToString() + ":" + minute.ToString() + ":" + second.ToString();
            // The week byte is passed through BytesToUInt instead of the hex-text path used for
            // the other fields.
            sysParam.Week =  baseCmd.BytesToUInt(0,0,0, bytes[8]);
            byte[] byte_temperature = { bytes[9], bytes[10] };
            string temperature = BaseCmd.ByteToHexString(byte_temperature);
            // Temperature and humidity each span two bytes and are scaled by a tenth. Bytes 0x02
            // 0x35 give "0235", which parses to 235, or 23.5.
            sysParam.Temperature = int.Parse (temperature)/10f;
            byte[] byte_humidity = { bytes[11], bytes[12] };
            string humidity = BaseCmd.ByteToHexString(byte_humidity);
            sysParam.Humidity = int.Parse(humidity)/10f;
            byte[] byte_temperatureone = { bytes[13] };
            sysParam.Temperatureone = int.Parse(BaseCmd.ByteToHexString(byte_temperatureone));
            byte[] byte_temperaturetwo = { bytes[14] };
            sysParam.Temperaturetwo = int.Parse(BaseCmd.ByteToHexString(byte_temperaturetwo)) ;
            byte[] byte_humidityone = { bytes[15] };
            sysParam.Humidityone = int.Parse(BaseCmd.ByteToHexString(byte_humidityone));
            byte[] byte_humiditytwo = { bytes[16] };
            sysParam.Humiditytwo = int.Parse(BaseCmd.ByteToHexString(byte_humiditytwo));

            // Byte 17 selects exactly one of the three state flags when it is 1, 2 or 4. Any other
            // value clears all three.
            if (bytes[17] == 1)
            {
                sysParam.Stateone = 1;
                sysParam.StateTwo = 0;
                sysParam.Statethree = 0;
            }
            else if (bytes[17] == 2)
            {
                sysParam.Stateone = 0;
                sysParam.StateTwo = 1;
                sysParam.Statethree = 0;
            }
            else if (bytes[17] == 4)
            {
                sysParam.Stateone = 0;
                sysParam.StateTwo = 0;
                sysParam.Statethree = 1;
            }
            else
            {
                sysParam.Stateone = 0;
                sysParam.StateTwo = 0;
                sysParam.Statethree = 0;
            }
            byte[] targetAddress = { bytes[25] };
            // Dispatcher.Invoke runs the text box update on the UI thread, whichever thread
            // delivered the frame.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TargetAddressTb.Text = BaseCmd.ByteToHexString(targetAddress);
            }));
           
        }

        /// <summary>
        /// baseCmd parses the address reply into a dictionary under the two key names given here. A
        /// null result is logged as a failed read.
        /// </summary>
        private void HandleReadAddressResponse(byte[] bytes)
        {
            string targetAddressKey = "TargetAddressKey";
            string localAddressKey = "LocalAddressKey";

            Dictionary<string, uint> result = baseCmd.HandleReadAddressResponse(bytes, targetAddressKey, localAddressKey);

            if (result != null)
            {
                TargetAddressTb.Text = result[targetAddressKey].ToString();

                App.AddSystemLog(LogEntity.LogLevelEnum.info, "读地址成功");

            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.info, "读地址失败");
            }

        }
        #endregion
        #region 事件
        /// <summary>
        /// Sends an 8-byte address frame. Bytes 2 and 3 carry the address byte, bytes 4 and 5 carry
        /// its complement, byte 6 is the check byte, and the trailing 0xAB is kept.
        /// </summary>
        private void WriteAddressBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Continue = false;
            
            byte[] data = baseCmd.HexStringToByte("AA FB 23 23 dc dc 00 AB");
            
            // The address text is left-padded to four characters before hex conversion, and index
            // 1 is used. For address 35, "0035" gives 0x00 0x35, so 0x35 is sent. PadLeft never
            // shortens longer text.
            byte[] targetAddressBytes = baseCmd.HexStringToByte(App.DeviceTargetAddress.ToString().PadLeft(4,'0'));
            // For a byte, 0xff minus the value equals its bitwise complement. For 0x35 this gives
            // 0xCA.
            byte XorResult = (byte)(0xff - targetAddressBytes[1]);

            data[2] = targetAddressBytes[1];
            data[3] = targetAddressBytes[1];
            data[4] = XorResult;
            data[5] = XorResult;
            // The XOR covers bytes 2 to 5 (Length - 4 = 4 bytes from index 2) and is stored at
            // index 6.
            data[6] = baseCmd.Get_CheckXor(data.Skip(2).Take(data.Length - 4).ToArray());
            SendData( data);
            this.Continue = true;
        }
        /// <summary>
        /// Sends the temperature alarm limits in an F2 frame, waits one second, then sends the
        /// humidity limits in an F3 frame. Each limit is scaled by ten and packed as four decimal
        /// digits across two bytes.
        /// </summary>
        private void btnAlarmRange_Click(object sender, RoutedEventArgs e)
        {
            this.Continue = false;
            double alarmone = 0;
            // Only the lower temperature limit text box is checked here. The values sent come from
            // SysParam, which the bindings fill.
            if(!double.TryParse(txtTemperatureone.Text, out alarmone) || alarmone < 0)
            {
                MessageBox.Show("请输入正确的温度报警下限");
                this.Continue = true;
                return;
            }
            byte[] data = baseCmd.HexStringToByte("AA F2 99 00 00 00 00 22");
            try
            {
                // Each limit is rounded to one decimal so that multiplying by ten gives a whole
                // number of tenths.
                SysParam.Temperatureone =(float)Math.Round(SysParam.Temperatureone,1);
            }
            catch
            {
                MessageBox.Show("请输入正确的温度报警下限");
                return;
            }
            try
            {
                SysParam.Temperaturetwo = (float)Math.Round(SysParam.Temperaturetwo,1);
            }
            catch
            {
                MessageBox.Show("请输入正确的温度报警上限");
                return;
            }
            try
            {
                SysParam.Humidityone = (float)Math.Round(SysParam.Humidityone, 1);
            }
            catch
            {
                MessageBox.Show("请输入正确的湿度报警下限");
                return;
            }
            try
            {
                SysParam.Humiditytwo = (float)Math.Round(SysParam.Humiditytwo, 1);
            }
            catch
            {
                MessageBox.Show("请输入正确的湿度报警上限");
                return;
            }
            // The scaled value's text is padded to four characters and hex-converted. A limit of
            // 25.5 becomes 255, then "0255", then bytes 0x02 0x55, the same digit packing that
            // HandleReadInfo decodes.
            float alarmtemone = SysParam.Temperatureone * 10;
            byte[] temone = baseCmd.HexStringToByte(alarmtemone.ToString().PadLeft(4, '0'));
            data[3] = temone[0];
            data[4] = temone[1];
            float alarmtemtwo = SysParam.Temperaturetwo * 10;
            byte[] temtwo = baseCmd.HexStringToByte(alarmtemtwo.ToString().PadLeft(4, '0'));
            data[5] = temtwo[0];
            data[6] = temtwo[1];
            // Here the XOR spans bytes 2 to 6 (Length - 3 = 5 bytes) and goes into the last byte,
            // index 7. This differs from the address frame's span.
            data[7] = baseCmd.Get_CheckXor(data.Skip(2).Take(data.Length - 3).ToArray());
            SendData( data);


            // Sleeping one second puts a one-second gap between the temperature and humidity
            // frames. The template's preset bytes 3 to 6 are overwritten below.
            Thread.Sleep(1000);
            byte[] redata = baseCmd.HexStringToByte("AA F3 99 04 25 08 60 D0");
            float alarmhumidityone = SysParam.Humidityone * 10;
            byte[] humidityone = baseCmd.HexStringToByte(alarmhumidityone.ToString().PadLeft(4, '0'));
            redata[3] = humidityone[0];
            redata[4] = humidityone[1];
            float alarmhumiditytwo = SysParam.Humiditytwo * 10;
            byte[] humiditytwo = baseCmd.HexStringToByte(alarmhumiditytwo.ToString().PadLeft(4, '0'));
            redata[5] = humiditytwo[0];
            redata[6] = humiditytwo[1];
            // This uses the same check-byte span and position as the temperature frame.
            redata[7] = baseCmd.Get_CheckXor(redata.Skip(2).Take(redata.Length - 3).ToArray());

            SendData(redata);
            this.Continue = true;

        }
        /// <summary>
        /// Sends two frames built by cmd, one second apart, on the calling thread.
        /// </summary>
        private void btnTiming_Click(object sender, RoutedEventArgs e)
        {
            byte[] data = cmd.GetDateTimeSyncCmd();
            SendData(data);
            Thread.Sleep(1000);
            byte[] data2 = cmd.LeiJiaoShiTwo();
            SendData(data2);
        }
        /// <summary>
        /// The reply is logged by ReceiveByte's 5-byte check.
        /// </summary>
        private void btnOldTiming_Click(object sender, RoutedEventArgs e)
        {
            byte[] data = cmd.GetCalibrationCmd(App.DeviceTargetAddress);
            SendData(data);
        }
        /// <summary>
        /// Uses both the target and local addresses. The 11-byte 0x74 reply is logged in
        /// ReceiveByte's switch.
        /// </summary>
        private void btnNewTiming_Click(object sender, RoutedEventArgs e)
        {
            byte[] data = cmd.NewJiaoShi(App.DeviceTargetAddress, App.DeviceLocalAddress);
            SendData(data);
        }


        /// <summary>
        /// Starts the polling loop: every five seconds, while Continue is true, it sends the fixed
        /// query frame on all links.
        /// </summary>
        private void ReadData()
        {
            Thread thread =  new Thread(() =>
            {
                while (IsOpen)
                {
                    try
                    {
                        if (Continue)
                        {
                            byte[] data = baseCmd.HexStringToByte("AA F9 99 66 99 66 00 AB");
                            SendData(data);
                        }
                    }
                    catch (Exception )
                    {
                        // A send failure does not stop the loop. The message box is shown on the
                        // UI thread and polling retries after the usual delay.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBox.Show("未连接！");
                        }));
                    }
                    // The five-second sleep runs even when the query was skipped, so IsOpen is
                    // checked at most every five seconds.
                    Thread.Sleep(5000);
                }

            });
            // As a background thread, the loop does not keep the process alive after the window
            // closes.
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion 
    }
}
