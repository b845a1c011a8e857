/*
 * Drives a WPF test page for a device with relay outputs, inputs, counters, RF settings and
 * mounted-device settings, over whichever serial, TCP client or TCP server link the App has open.
 * Button handlers build command frames with cmd and push them out through SendData. Replies
 * delivered to the three receive overrides all go through ReceiveByte, which dispatches on the
 * frame's function byte to a Handle method that updates the bound model or the controls. The UI
 * thread, the reply handlers and several background loops all share the model and are steered only
 * by bool flags such as IsReadInputState and IsOneTest, while CommValidate keeps other actions out
 * while a polling loop or the one-key test is running. The one-key test instead pairs each request
 * with its reply through the TCP client and checks every answer inline.
 */
using CommandHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TestToolMain;
using System.IO.Ports;
using System.Net;
using LogLevelEnum = TestToolMain.LogEntity.LogLevelEnum;

namespace CYNOREL200A
{
    /// <summary>
    /// Page1.xaml 的交互逻辑
    /// </summary>
    public partial class Page1 : BasePage
    {
        /// <summary>
        /// Builds every outgoing frame and parses every reply; the same instance is used from the
        /// UI thread and from the background loops.
        /// </summary>
        CYNOREL200ACmd cmd = new CYNOREL200ACmd();
        private SerialPort sp = null;

        /// <summary>
        /// 外设编号
        /// </summary>
        uint Cardxh = 1;
        /// <summary>
        /// Run flags for the polling loops: each loop tests its flag once per pass, so clearing it
        /// stops the loop after the current send and sleep. CommValidate reads them to refuse other
        /// actions while a loop is active.
        /// </summary>
        bool IsReadInputState = false;
        bool IsReadOutputState = false;
        bool IsReadCountValues = false;
        /// <summary>
        /// Keeps OutputStateThread alive; OnPageHide and Page_Unloaded clear it, and OnPageShow
        /// sets it again and starts a new loop.
        /// </summary>
        bool IsOutputState = true; //默认程序开启
        MoData mo = new MoData();

        /// <summary>
        /// Three RF bands built in the constructor, each with its own channel list;
        /// cbRFVersion_SelectionChanged looks a band up here by xh to fill the channel combo.
        /// </summary>
        List<WuxianVersion> WuxianVersionList = new List<WuxianVersion>();

        /// <summary>
        /// Device types and their models; a version entry belongs to the type whose values equals
        /// its EqupmentFlagId, which is how cbEqupmentFlag_SelectionChanged filters the version
        /// combo.
        /// </summary>
        List<EqupmentFlagClass> EqupmentFlagList = new List<EqupmentFlagClass>();
        List<EqupmentVersionClass> EqupmentVersionList = new List<EqupmentVersionClass>();
        /// <summary>
        /// Remembered when an all-channel write is sent, because the device's acknowledgement
        /// (position 0x09) carries no state, and HandleWriteOutputStateParam copies this value into
        /// every output entry when that acknowledgement arrives.
        /// </summary>
        int AllOutputState = -1; //输出1-9路的所有的状态
        /// <summary>
        /// Step counter for btnWriteOutputState2_Click, cycling 1 (all on), 2 (all off), 3 (run the
        /// write sequence), then back to 1.
        /// </summary>
        int nums = 1;
        /// <summary>
        /// Frequency-hopping switch value sent by btnWriteRF_Click; RadioButtonRF_Checked sets it
        /// to 1 for RFSwitchOpen and 0 for any other radio button.
        /// </summary>
        uint RFSwitchValues = 0;
        private int TestXh = 0;  //测试串口号0-2
        private bool IsOneTest = false;   //一键测试开关
        /// <summary>
        /// Counts failed steps of the current one-key test; it is reset on every click of the test
        /// button and only a value of 0 at the end reports success.
        /// </summary>
        int failIndex = 0; //测试失败个数  
        private string PortName1 = "COM1";
        /// <summary>
        /// Builds every combo-box list in code, gives each model array its starting values, then
        /// starts the colour-refresh loop. Combo selections set here use SelectedValue, so they
        /// match list items through the value path bound in markup.
        /// </summary>
        public Page1()
        {
            InitializeComponent();
            // Binding source for the page; the Handle methods change its arrays in place, so
            // updates reach the view through binding rather than by setting controls.
            this.DataContext = mo;

            // Every input and output entry starts at State -1, the same marker
            // HandleReadOutputStateParam uses for a mixed state, so nothing is shown as on or off
            // before the first read.
            for (var i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                mo.InputStateArray[i] = new StateModel() { State = -1 };
            }
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                // Blink on and off times default to 0.1, the same values ReductThread writes back
                // to the device when restoring.
                mo.OutputStateArray[i] = new StateModel() { State = -1, TwinkOFF = 0.1, TwinkON = 0.1 };
            }
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                // Counter defaults (step 1, delay 0.01, close 0.01) are the same values
                // ReductThread sends when restoring, so a restore and a fresh page agree.
                mo.CountArray[i] = new CountModel() { Values = 0, ParamStepValues = 1, ParamDelayValues = 0.01, ParamCloseValues = 0.01 };
            }



            // Three 3.5 MHz-wide bands spaced 4 MHz apart, each with eight channels 0.5 MHz apart
            // starting at the band's lower edge.
            double WuxianBaseMHz = 427.5;
            //无线频段
            for (var i = 0; i < 3; i++)
            {
                WuxianVersion Wuxians = new WuxianVersion();
                Wuxians.xh = i + 1;
                // Start is 427.5 + 4·i: i=0 gives 427.5, i=1 gives 431.5, i=2 gives 435.5. The
                // label's upper edge is start + 3.5, so band 2 reads "431.5M-435M".
                var start = WuxianBaseMHz + (i * 3.5 + 0.5 * i);
                Wuxians.xhName = $"{start}M-{WuxianBaseMHz + ((i + 1) * 3.5 + 0.5 * i)}M";
                Wuxians.WuxianXinList = new List<WuxianXin>();
                for (int j = 0; j <= 7; j++)
                {
                    WuxianXin WuxianXins = new WuxianXin();
                    WuxianXins.xh = j;
                    // Channel j sits at start + 0.5·j, so in band 1 channel 0 is 427.5 MHz and
                    // channel 7 is 431 MHz; the channel's xh equals j, which is the number the RF
                    // write sends.
                    WuxianXins.xhName = $"({j}){start + j * 0.5}MHz";   //无线频率
                    Wuxians.WuxianXinList.Add(WuxianXins);
                }

                WuxianVersionList.Add(Wuxians);
            }
            cbRFVersion.ItemsSource = WuxianVersionList;
            cbRFVersion.SelectedValue = 2;
            // Power levels are kept as strings because HandleReadRFParam puts the device's text
            // field straight into SelectedItem, and only an equal string selects an item.
            var RFPowerArray = new string[]{ "0", "1", "2", "3", "4", "5", "6", "7" };
            cbRFPower.ItemsSource = RFPowerArray;
            cbRFPower.SelectedItem = "0";



            // Test ports start dark (State false); Ellipse_MouseLeftButtonDown_1 and
            // HandleReadTest switch them.
            for (var i = 0; i < mo.PortArray?.Count(); i++)
            {
                PortModel port = new PortModel();
                port.State = false;
                mo.PortArray[i] = port;
            }


            // Each model's values is the code sent for it, and it is only unique within its type:
            // SP-WG200A and SP-JD01A both use 1 and are told apart by their type codes 3 and 10.
            EqupmentFlagList.Add(new EqupmentFlagClass() { values = 3, name = "工业网关" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 3, values = 1, name = "SP-WG200A" });



            EqupmentFlagList.Add(new EqupmentFlagClass() { values = 10, name = "静电监控仪" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 10, values = 1, name = "SP-JD01A" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 10, values = 2, name = "SP-JD02A" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 10, values = 3, name = "SP-JD02B" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 10, values = 4, name = "SP-SBJD01" });

            EqupmentFlagList.Add(new EqupmentFlagClass() { values = 11, name = "无线红外传感器" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 11, values = 1, name = "SP-HW100A" });

            EqupmentFlagList.Add(new EqupmentFlagClass() { values = 5, name = "无线按钮盒" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 5, values = 1, name = "SP-AD433A" });

            EqupmentFlagList.Add(new EqupmentFlagClass() { values = 12, name = "工业读卡器" });
            EqupmentVersionList.Add(new EqupmentVersionClass() { EqupmentFlagId = 12, values = 2, name = "SP-SK200A" });



            cbEqupmentFlag.ItemsSource = EqupmentFlagList;
            // Selecting type 10 fills the version combo with its four models through
            // cbEqupmentFlag_SelectionChanged, if that handler is wired to this combo.
            cbEqupmentFlag.SelectedValue = 10;

            //0表示透传+TORMEBEX1表示JSON
            var ProtocolList = new List<WuxianXin>();
            ProtocolList.Add(new WuxianXin() { xh = 0, xhName = "透传+TORMEBEX" });
            ProtocolList.Add(new WuxianXin() { xh = 1, xhName = "JSON" });
            cbProtocol.ItemsSource = ProtocolList;
            cbProtocol.SelectedValue = 0; //填充cb透传+TORMEBEX






            var CommInterfaceList = new List<WuxianXin>();
            CommInterfaceList.Add(new WuxianXin() { xh = 0, xhName = "RS485" });
            CommInterfaceList.Add(new WuxianXin() { xh = 1, xhName = "RF433" });
            cbCommInterface.ItemsSource = CommInterfaceList;
            cbCommInterface.SelectedValue = 0; //填充cbCommInterface

            var CommMothedList = new List<WuxianXin>();
            //通信方式（0表示主动轮询，1表示被动接收）
            CommMothedList.Add(new WuxianXin() { xh = 0, xhName = "主动轮询" });
            CommMothedList.Add(new WuxianXin() { xh = 1, xhName = "被动接收" });
            cbCommMothed.ItemsSource = CommMothedList;
            cbCommMothed.SelectedValue = 0; //填充cbCommMothed



            // Here xh is the code sent to the device, not the rate itself: picking "9600" sends 3,
            // and reading back 3 selects "9600".
            var BaudRateList = new List<WuxianXin>();
            //波特率（0代表1200bps，1代表2400、0X02代表4800、0X03代表9600、0X04代表19200、0X05代表38400、0X06代表57600、      0X07代表115200bps）
            BaudRateList.Add(new WuxianXin() { xh = 0, xhName = "1200" });
            BaudRateList.Add(new WuxianXin() { xh = 1, xhName = "2400" });
            BaudRateList.Add(new WuxianXin() { xh = 2, xhName = "4800" });
            BaudRateList.Add(new WuxianXin() { xh = 3, xhName = "9600" });
            BaudRateList.Add(new WuxianXin() { xh = 4, xhName = "19200" });
            BaudRateList.Add(new WuxianXin() { xh = 5, xhName = "38400" });
            BaudRateList.Add(new WuxianXin() { xh = 6, xhName = "57600" });
            BaudRateList.Add(new WuxianXin() { xh = 7, xhName = "115200" });
            cbBaudRate.ItemsSource = BaudRateList;
            cbBaudRate.SelectedValue = 3; //填充cbBaudRate





            var CheckDigitList = new List<WuxianXin>();
            //检测（0表示无校验，1表示奇校验，默认，2表示偶校验）

            CheckDigitList.Add(new WuxianXin() { xh = 0, xhName = "无校验" });
            CheckDigitList.Add(new WuxianXin() { xh = 1, xhName = "奇校验" });
            CheckDigitList.Add(new WuxianXin() { xh = 2, xhName = "偶校验" });
            cbCheckDigit.ItemsSource = CheckDigitList;
            cbCheckDigit.SelectedValue = 0; //填充cbCheckDigit



            var DataBitsList = new List<WuxianXin>();
            //数据位（0x08表示8位,0x09表示9位，默认为8位）
            DataBitsList.Add(new WuxianXin() { xh = 8, xhName = "8" });
            DataBitsList.Add(new WuxianXin() { xh = 9, xhName = "9" });
            cbDataBits.ItemsSource = DataBitsList;
            cbDataBits.SelectedValue = 8; //填充cbDataBits


            var StopBitsList = new List<WuxianXin>();
            //停止位（默认1位0X01标识1位，0x02标识2位）
            StopBitsList.Add(new WuxianXin() { xh = 1, xhName = "1" });
            StopBitsList.Add(new WuxianXin() { xh = 2, xhName = "2" });
            cbStopBits.ItemsSource = StopBitsList;
            cbStopBits.SelectedValue = 1; //填充cbStopBits

            // The colour loop has to keep running so that blinking outputs (state2) alternate
            // colours; it is a background thread so it does not keep the process alive.
            Thread oThread = new Thread(new ThreadStart(OutputStateThread)); // 建立新线程
            oThread.IsBackground = true;   //指定它为后台线程
            oThread.Start();    // 启动线程

            Thread PortThread1 = new Thread(new ThreadStart(PortThread)); // 建立新线程
            PortThread1.IsBackground = true;   //指定它为后台线程
            PortThread1.Start();    // 启动线程
        }

        private void PortThread()
        {

        }

        /// <summary>
        /// Turns each output entry's numeric State into the Color the view shows, every 200 ms
        /// while IsOutputState is set. It writes the model from this background thread, so colour
        /// changes depend on the model raising its change notifications.
        /// </summary>
        private void OutputStateThread()
        {
            while (IsOutputState)
            {
                for (int i = 0; i < mo.OutputStateArray?.Count(); i++)
                {
                    var state = mo.OutputStateArray[i].State;
                    if (state == (int)StateEnum.state1)
                    {
                        mo.OutputStateArray[i].Color = "green";
                    }
                    else if (state == (int)StateEnum.state0)
                    {
                        mo.OutputStateArray[i].Color = "black";
                    }
                    else if (state == (int)StateEnum.state2)
                    {
                        // Blinking is done here, not on the device: each 200 ms pass swaps green
                        // and Transparent, so a state2 output flashes with a 400 ms period.
                        if (mo.OutputStateArray[i].Color == "green")
                        {
                            mo.OutputStateArray[i].Color = "Transparent";
                        }
                        else
                        {
                            mo.OutputStateArray[i].Color = "green";
                        }
                    }
                    else
                    {
                        // Any other value, including the -1 the constructor and the mixed summary
                        // use, is drawn grey.
                        mo.OutputStateArray[i].Color = "#cccccc";
                    }
                }


                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// All three transports, serial, TCP client and TCP server, feed the same parser; the
        /// server endpoint is dropped, so replies are not told apart by sender.
        /// </summary>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);
        }
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);
        }

        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            ReceiveByte(bytes);
        }

        /// <summary>
        /// Checks the frame with CheckReceiceData, then dispatches a valid frame on byte 6, the
        /// function code, to a handler. An invalid frame only has its reason logged, and if its
        /// first byte is neither 0x2A nor 0x3A it is also logged as GB2312 text.
        /// </summary>
        private void ReceiveByte(byte[] bytes)
        {
            var results = cmd.CheckReceiceData(bytes);

            if (results["DataCorrect"] == "true")
            {
                // Byte 6 holds the function code; the handlers then read byte 9 as the position or
                // sub-index the request named.
                switch (bytes[6])
                {
                    //读ID卡/IC卡/扫描枪/持卡
                    case CYNOREL200ACmd.ACTION_READ_CARD:
                        {
                            HandleReadCard(bytes);
                            break;
                        }
                    //读计数值/参数
                    case CYNOREL200ACmd.ACTION_READ_CountParam:
                        {
                            HandleReadCountParam(bytes);
                            break;
                        }
                    //写计数值/参数
                    case CYNOREL200ACmd.ACTION_WRITE_COUNTParam:
                        {
                            App.AddSystemLog(LogLevelEnum.Info, "写计数值/参数成功");
                            break;
                        }
                    //输入状态
                    case CYNOREL200ACmd.ACTION_READ_INPUTSTATE:
                        {
                            HandleReadInputState(bytes);
                            break;
                        }
                    //输出状态
                    case CYNOREL200ACmd.ACTION_READ_OUTPUTSTATE:
                        {
                            HandleReadOutputStateParam(bytes);
                            break;
                        }
                    //输出状态
                    case CYNOREL200ACmd.ACTION_WRITE_OUTPUTSTATE:
                        {
                            HandleWriteOutputStateParam(bytes);
                            break;
                        }

                    //读无线参数 读挂载设备管理
                    case CYNOREL200ACmd.ACTION_READ_RFPARAM:
                        {
                            HandleReadRFParam(bytes);
                            break;
                        }
                    //写无线参数 写挂载设备管理参数
                    case CYNOREL200ACmd.ACTION_WRITE_RFPARAM:
                        {
                            // RF and mounted-device writes share one function code; byte 9 tells
                            // them apart, 0x07 for RF and anything else for mounted devices, the
                            // same split HandleReadRFParam uses for 0x07 and 0x08.
                            if (bytes[9] == 0x07)
                            {
                                App.AddSystemLog(LogLevelEnum.Info, $"写RF参数成功");
                            }
                            else
                            {
                                App.AddSystemLog(LogLevelEnum.Info, $"写挂载设备管理参数成功");
                            }

                            break;
                        }


                    //读本机地址应答
                    case BaseCmd.ACTION_READ_ADDRESS:
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"读地址成功");
                            break;
                        }


                    //写本机地址应答
                    case BaseCmd.ACTION_WRITE_ADDRESS:
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"写地址成功");
                            break;
                        }

                    //一键测试
                    case CYNOREL200ACmd.ACTION_READ_TEST:
                        {
                            HandleReadTest(bytes);
                            break;
                        }


                    // A valid frame with a function code this page does not handle ends up here
                    // and is only logged.
                    default:
                        App.AddSystemLog(LogLevelEnum.Info, $"未找到相关产品");
                        break;
                }

            }
            else
            {
                App.AddSerialPortLog(LogLevelEnum.Info, results["DataNotCorrectReason"]);

                // Frames that fail the check and do not start with either of these two bytes are
                // taken to be text from the device and decoded with the GB2312 code page for the
                // log.
                if (bytes[0] != 0x2A && bytes[0] != 0x3A)
                {
                    App.AddSystemLog(LogLevelEnum.Info, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
                }
            }
        }



        /// <summary>
        /// Sends the same frame on every link: the serial and TCP client helpers are skipped when
        /// null, and TcpServerSendData is always called.
        /// </summary>
        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        /// <summary>
        /// Maps the three card-type radio buttons to read-card types 1, 2 and 3; any other radio
        /// name leaves Cardxh unchanged.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null) return;
            if (rb.Name == "rbIDCard")
            {
                Cardxh = 1;
            }
            else if (rb.Name == "rbICCard")
            {
                Cardxh = 2;
            }
            else if (rb.Name == "rbSCCard")
            {
                Cardxh = 3;
            }
        }



        private void btnReadCard_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            // Cardxh is whatever the radio buttons last set, starting at 1 when none has fired
            // yet.
            byte[] redata = cmd.GetReadCardCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, Cardxh/**轮询类型**/);
            SendData(redata);

        }

        /// <summary>
        /// Card number comes back under the key passed in; a null result (a reply that could not be
        /// parsed) leaves the text box and the log untouched.
        /// </summary>
        private void HandleReadCard(byte[] redata)
        {
            string CardIdKey = "CardIdKey";

            var result = cmd.HandleReadCardCmdResponse(redata, CardIdKey);
            if (result != null)
            {
                // Goes through the dispatcher because the reply may arrive on a non-UI thread and
                // tbCard is a control.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    tbCard.Text = result[CardIdKey].ToString();
                }));
                App.AddSystemLog(LogLevelEnum.Info, $"读ID卡/IC卡/扫描枪成功");
            }
        }

        /// <summary>
        /// Toggles the counter polling loop on and off. It passes its own key to CommValidate so
        /// that a click while this loop runs is let through to stop it, while any other running
        /// loop blocks the click.
        /// </summary>
        private void btnReadCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadCountValues")) return;
            if (IsReadCountValues)
            {
                IsReadCountValues = false;
                // The button's DataContext carries the on/off state, presumably for styling in
                // markup; it is cleared on stop and set on start.
                btnReadCount.DataContext = false;
                return;
            }
            else
            {
                IsReadCountValues = true;
                btnReadCount.DataContext = true;

                Thread oThread = new Thread(new ThreadStart(ReadCountThread)); // 建立新线程
                oThread.IsBackground = true;   //指定它为后台线程
                oThread.Start();    // 启动线程
            }
        }

        /// <summary>
        /// Asks for the counter values (position 0x09) once a second until IsReadCountValues is
        /// cleared; the replies go through ReceiveByte to HandleReadCountParam.
        /// </summary>
        private void ReadCountThread()
        {
            while (IsReadCountValues)
            {
                //获取本地设备地址
                byte[] redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x09/**位置**/);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }



        /// <summary>
        /// Sends every counter's current value, in array order, as one write at position 0x09; the
        /// device's acknowledgement is only logged.
        /// </summary>
        private void btnWriteCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            uint[] writedata = new uint[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                writedata[i] = mo.CountArray[i].Values;
            }

            byte[] redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x09/**位置**/, writedata);
            SendData(redata);
        }

        /// <summary>
        /// Position 0x13 asks for counter parameters instead of values, and HandleReadCountParam
        /// routes the reply by that byte.
        /// </summary>
        private void btnReadCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x13/**位置**/);
            SendData(redata);
        }

        /// <summary>
        /// Gathers step, delay and close values from every counter entry into three parallel arrays
        /// of the same length and sends them in one frame at position 0x13.
        /// </summary>
        private void btnWriteCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            //获取本地设备地址
            uint[] stepValues = new uint[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                stepValues[i] = mo.CountArray[i].ParamStepValues;
            }
            double[] delayValues = new double[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                delayValues[i] = mo.CountArray[i].ParamDelayValues;
            }
            double[] closeValues = new double[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                closeValues[i] = mo.CountArray[i].ParamCloseValues;
            }
            byte[] redata = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x13/**位置**/, stepValues, delayValues, closeValues);
            SendData(redata);

        }

        /// <summary>
        /// Byte 9 of the reply selects the meaning: 1 to 9 are counter values and 0x0B to 0x13 are
        /// counter parameters, each parsed from a comma-separated string by index into CountArray.
        /// Any other byte is logged with the raw frame in hex.
        /// </summary>
        private void HandleReadCountParam(byte[] redata)
        {
            if (redata[9] >= 0x01 && redata[9] <= 9)
            {
                string CountKey = "CountKey";
                var result = cmd.HandleReadCountResponse(redata, CountKey);
                if (result != null)
                {
                    // Value i of the list goes to counter i, so a reply with fewer values than
                    // counters leaves the remaining counters unchanged.
                    var countArr = result[CountKey].Split(',');
                    for (var i = 0; i < countArr?.Count(); i++)
                    {
                        mo.CountArray[i].Values = cmd.strTouints(countArr[i]);
                    }
                    App.AddSystemLog(LogLevelEnum.Info, $"读计数值成功");
                }

            }
            else if (redata[9] >= 0x0B && redata[9] <= 0x13)
            {
                // The three keys name the step, delay and close lists in the parsed result.
                string StepKey = "StepKey";
                string DelayKey = "DelayKey";
                string CloseKey = "CloseKey";
                //读计数参数返回
                var result = cmd.HandleReadCountParamResponse(redata, StepKey, DelayKey, CloseKey);
                if (result != null)
                {
                    //此处的测试UI界面无法看到读计数的参数;
                    var stepArr = result[StepKey].Split(',');
                    for (var i = 0; i < stepArr?.Count(); i++)
                    {
                        mo.CountArray[i].ParamStepValues = cmd.strTouints(stepArr[i]);
                    }

                    var delayArr = result[DelayKey].Split(',');
                    // The delay and close loops run as many times as there are step values, so all
                    // three lists are expected to have the same length.
                    for (var i = 0; i < stepArr?.Count(); i++)
                    {
                        mo.CountArray[i].ParamDelayValues = cmd.strTodouble(delayArr[i]);
                    }

                    var closeArr = result[CloseKey].Split(',');
                    for (var i = 0; i < stepArr?.Count(); i++)
                    {
                        mo.CountArray[i].ParamCloseValues = cmd.strTodouble(closeArr[i]);
                    }

                    App.AddSystemLog(LogLevelEnum.Info, $"读计数参数成功");
                }
            }
            else
            {
                App.AddSystemLog(LogLevelEnum.Info, $"读计数值/参数序号不正确，返回指令:{BaseCmd.ByteToHexString(redata)}");
                return;
            }
        }

        /// <summary>
        /// Same toggle pattern as btnReadCount_Click, for the input-state loop.
        /// </summary>
        private void btnReadInputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadInputState")) return;
            if (IsReadInputState)
            {
                IsReadInputState = false;
                btnReadInputState.DataContext = false;
                return;
            }
            else
            {
                IsReadInputState = true;
                btnReadInputState.DataContext = true;
                Thread oThread = new Thread(new ThreadStart(ReadInputStateThread)); // 建立新线程
                oThread.IsBackground = true;   //指定它为后台线程
                oThread.Start();    // 启动线程
            }
        }

        /// <summary>
        /// Asks for input state at 0x11 once a second while IsReadInputState is set;
        /// HandleReadInputState applies the replies.
        /// </summary>
        private void ReadInputStateThread()
        {
            while (IsReadInputState)
            {
                byte[] redata = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 0x01, 0x11/**单机地址**/);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Reads input states as single bytes starting at byte 10, up to 16 of them, and puts byte
        /// i into input entry i.
        /// </summary>
        private void HandleReadInputState(byte[] redata)
        {
            //共8个继电器
            byte[] relayState = redata.Skip(10).Take(16).ToArray();
            for (var i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                // The check does not depend on i, so when the frame gives fewer state bytes than
                // there are input entries, the method returns on the first pass without changing
                // anything and without logging.
                if (mo.InputStateArray?.Count() > relayState?.Count()) return;
                mo.InputStateArray[i].State = relayState[i];
            }

            App.AddSystemLog(LogLevelEnum.Info, $"读输入状态成功");
        }
        private void btnReadOutputState_Click(object sender, RoutedEventArgs e)
        {
            // Passes the output-state key, but this click sends one read (position 0x09) rather
            // than starting ReadOutputStateThread, so IsReadOutputState stays false.
            if (!CommValidate("IsReadOutputState")) return;
            byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 0x01, 0x09/**单机地址**/);
            SendData(redata);
        }

        /// <summary>
        /// Periodic version of the output-state read: once a second while IsReadOutputState is set.
        /// </summary>
        private void ReadOutputStateThread()
        {
            while (IsReadOutputState)
            {
                byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 0x01, 0x09/**单机地址**/);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Position 0x13 reads output parameters (save flag, blink on and off times) instead of
        /// states.
        /// </summary>
        private void btnReadOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 0x01, 0x13/**单机地址**/);
            SendData(redata);
        }

        /// <summary>
        /// Builds the output-parameter write from entries 1 onward: entry 0 is the all-channel
        /// summary and is left out. With nine entries the three arrays each hold eight values,
        /// taken from entries 1 to 8.
        /// </summary>
        private void btnWriteOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            uint[] saveFlagValues = new uint[mo.OutputStateArray.Count() - 1];
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                // Stops at the last entry, because value i is read from entry i + 1.
                if ((i + 1) >= mo.OutputStateArray?.Count()) continue;
                saveFlagValues[i] = mo.OutputStateArray[i + 1].SaveFlag;
            }
            double[] twinkOffValues = new double[mo.OutputStateArray.Count() - 1];
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray?.Count()) continue;
                twinkOffValues[i] = mo.OutputStateArray[i + 1].TwinkOFF;
            }
            double[] twinkOnValues = new double[mo.OutputStateArray.Count() - 1];
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray?.Count()) continue;
                twinkOnValues[i] = mo.OutputStateArray[i + 1].TwinkON;
            }

            // The on times come before the off times in this call, the reverse of the order they
            // are collected in above.
            byte[] redata = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x13/**位置**/, saveFlagValues, twinkOnValues, twinkOffValues);
            SendData(redata);
        }

        /// <summary>
        /// Each click advances nums: the first sends all eight outputs on at position 0x9, the
        /// second all off, and the third starts WriteOutputStateThread and sets nums back to 1.
        /// AllOutputState is set before each all-channel write so that the acknowledgement can
        /// apply it.
        /// </summary>
        private void btnWriteOutputState2_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            uint[] writedata = new uint[8];
            byte[] redata = null;
            switch (nums)
            {
                case 1:
                    AllOutputState = 1;
                    for (var i = 0; i < writedata?.Count(); i++)
                    {
                        writedata[i] = (uint)StateEnum.state1;
                    }

                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x9/**位置**/, writedata);
                    SendData(redata);
                    nums++;
                    break;
                case 2:
                    AllOutputState = 0;
                    for (var i = 0; i < writedata?.Count(); i++)
                    {
                        writedata[i] = (uint)StateEnum.state0;
                    }

                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x9/**位置**/, writedata);
                    SendData(redata);
                    nums++;
                    break;
                // This step sends nothing itself; the sequence thread does the writing.
                case 3:
                    nums = 1;
                    Thread oThread = new Thread(new ThreadStart(WriteOutputStateThread)); // 建立新线程
                    oThread.IsBackground = true;   //指定它为后台线程
                    oThread.Start();    // 启动线程
                    break;
            }


        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Sends the toggled state of the clicked output circle (elOutState1 to elOutState8 map to
        /// entries and positions 1 to 8) without changing the model. The on-screen state flips only
        /// when the device acknowledges that position and HandleWriteOutputStateParam toggles the
        /// entry.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            if (!CommValidate()) return;
            var selfellipse = sender as Ellipse;
            if (selfellipse == null) return;

            // A name outside the eight cases leaves position 0x01 and value 0, so that frame
            // writes 0 to output 1.
            uint[] writedata = new uint[1];
            uint xh = 0x01;
            switch (selfellipse.Name)
            {
                case "elOutState1":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[1].State);
                    xh = 0x01;
                    break;
                case "elOutState2":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[2].State);
                    xh = 0x02;
                    break;
                case "elOutState3":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[3].State);
                    xh = 0x03;
                    break;
                case "elOutState4":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[4].State);
                    xh = 0x04;
                    break;
                case "elOutState5":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[5].State);
                    xh = 0x05;
                    break;
                case "elOutState6":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[6].State);
                    xh = 0x06;
                    break;
                case "elOutState7":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[7].State);
                    xh = 0x07;
                    break;
                case "elOutState8":
                    writedata[0] = (uint)ChangeOutputState2(mo.OutputStateArray[8].State);
                    xh = 0x08;
                    break;
            }


            byte[] redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, xh/**位置**/, writedata);
            SendData(redata);
        }

        /// <summary>
        /// Starts WriteOutputStateThread; each click starts another thread, and nothing here checks
        /// whether one is already running.
        /// </summary>
        private void btnWriteOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            Thread oThread = new Thread(new ThreadStart(WriteOutputStateThread)); // 建立新线程
            oThread.IsBackground = true;   //指定它为后台线程
            oThread.Start();    // 启动线程
        }

        /// <summary>
        /// Steps through outputs 1 to 6, three rounds, switching each on then off, and reads the
        /// input state after every write. That is 36 writes, each followed by about 600 ms of
        /// sleeps, so a run takes over 21 seconds. The button label is changed through the
        /// dispatcher because this runs off the UI thread.
        /// </summary>
        private void WriteOutputStateThread()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "写入中...";
            }));
            for (var j = 0; j < 3; j++)
            {
                for (var i = 1; i <= 6; i++)
                {
                    //1开
                    for (var xx = 0; xx < 2; xx++)
                    {
                        uint[] writedata = new uint[1];
                        if (xx == 0)
                        {
                            // On is written as the literal 1 and off as state0; the replies are
                            // handled by ReceiveByte as usual, so the model follows the
                            // acknowledgements.
                            writedata[0] = 1;
                        }
                        else
                        {
                            writedata[0] = (uint)StateEnum.state0;
                        }


                        // The position is i passed through its string form, so 1 to 6.
                        byte[] redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, cmd.strTouints(i.ToString())/**位置**/, writedata);
                        SendData(redata);
                        // The 100 ms gap before the input read is meant to give the output time to
                        // change first; the 500 ms after it spaces the next write.
                        System.Threading.Thread.Sleep(100);

                        //读输入状态
                        byte[] redata1 = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 0x01, 0x11/**单机地址**/);
                        SendData(redata1);
                        Thread.Sleep(500);
                    }


                }
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "轮询写输出状态";
            }));
        }

        /// <summary>
        /// Two-way toggle used for clicks and acknowledgements: state1 becomes state0 and any other
        /// value, including -1 and state2, becomes state1.
        /// </summary>
        public int ChangeOutputState2(int State)
        {
            if ((int)StateEnum.state1 == State)
            {
                return (int)StateEnum.state0;
            }
            else
            {
                return (int)StateEnum.state1;
            }
        }

        /// <summary>
        /// Three-way cycle state1 → state2 → state0 → state1; any other value goes to state1.
        /// </summary>
        public int ChangeOutputState(int State)
        {
            if ((int)StateEnum.state1 == State)
            {
                return (int)StateEnum.state2;
            }
            else if ((int)StateEnum.state2 == State)
            {
                return (int)StateEnum.state0;
            }
            else if ((int)StateEnum.state0 == State)
            {
                return (int)StateEnum.state1;
            }
            else
            {
                return (int)StateEnum.state1;
            }
        }

        /// <summary>
        /// Handles an output-write acknowledgement by byte 9. Positions 1 to 8 toggle that entry's
        /// local state, so the model follows each acknowledged click, and a duplicated
        /// acknowledgement flips it twice, back to where it was. Position 9 sets every entry to
        /// AllOutputState. Other positions (such as the 0x13 parameter write) are only logged.
        /// </summary>
        private void HandleWriteOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 0x01 && redata[9] <= 0x09)
            {
                switch (redata[9])
                {
                    case 0x09:
                        // Applies to every entry, including entry 0, so after an all-on write the
                        // summary circle shows on too.
                        OutputStateChange(AllOutputState);
                        break;
                    case 0x01:
                        mo.OutputStateArray[1].State = ChangeOutputState2(mo.OutputStateArray[1].State);
                        break;

                    case 0x02:
                        mo.OutputStateArray[2].State = ChangeOutputState2(mo.OutputStateArray[2].State);
                        break;

                    case 0x03:
                        mo.OutputStateArray[3].State = ChangeOutputState2(mo.OutputStateArray[3].State);
                        break;
                    case 0x04:
                        mo.OutputStateArray[4].State = ChangeOutputState2(mo.OutputStateArray[4].State);
                        break;
                    case 0x05:
                        mo.OutputStateArray[5].State = ChangeOutputState2(mo.OutputStateArray[5].State);
                        break;
                    case 0x06:
                        mo.OutputStateArray[6].State = ChangeOutputState2(mo.OutputStateArray[6].State);
                        break;
                    case 0x07:
                        mo.OutputStateArray[7].State = ChangeOutputState2(mo.OutputStateArray[7].State);
                        break;
                    case 0x08:
                        mo.OutputStateArray[8].State = ChangeOutputState2(mo.OutputStateArray[8].State);
                        break;
                }
            }
            else
            {
                App.AddSystemLog(LogLevelEnum.Info, $"写输出参数成功!");
            }
        }

        /// <summary>
        /// Sets every output entry, summary included, to the same state.
        /// </summary>
        private void OutputStateChange(int state)
        {
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                mo.OutputStateArray[i].State = state;
            }
        }

        /// <summary>
        /// Applies an output-state or output-parameter reply, chosen by byte 9 as in
        /// HandleReadCountParam. Parsed values fill entries 1 onward, and entry 0 is then derived
        /// as a summary of them.
        /// </summary>
        private void HandleReadOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 0x01 && redata[9] <= 0x09)
            {
                string OutputKey = "OutputStateKey";
                var result = cmd.HandleReadOutputStateCmdResponse(redata, OutputKey);
                if (result != null)
                {
                    // int.Parse throws on any field that is not a plain integer, so a malformed
                    // list stops the handler with an exception.
                    var resultArr = Array.ConvertAll(result[OutputKey].Split(','), int.Parse);

                    for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
                    {
                        if (i >= resultArr?.Count()) continue;
                        // Value i goes to entry i + 1, leaving entry 0 for the summary computed
                        // below.
                        mo.OutputStateArray[i + 1].State = resultArr[i];
                    }
                    // Entry 0 takes a state only when every other entry has it. With eight
                    // channels all state1 it becomes state1, and with seven on and one off no
                    // check matches and it becomes -1.
                    int sameStateCount = mo.OutputStateArray?.Skip(1).ToArray().Where(item => item.State == (int)StateEnum.state1).Count() ?? 0;
                    if (sameStateCount == mo.OutputStateArray?.Count() - 1)
                    {
                        mo.OutputStateArray[0].State = (int)StateEnum.state1;
                        return;
                    }

                    sameStateCount = mo.OutputStateArray?.Skip(1).ToArray().Where(item => item.State == (int)StateEnum.state0).Count() ?? 0;
                    if (sameStateCount == mo.OutputStateArray?.Count() - 1)
                    {
                        mo.OutputStateArray[0].State = (int)StateEnum.state0;
                        return;
                    }

                    sameStateCount = mo.OutputStateArray?.Skip(1).ToArray().Where(item => item.State == (int)StateEnum.state2).Count() ?? 0;
                    if (sameStateCount == mo.OutputStateArray?.Count() - 1)
                    {
                        mo.OutputStateArray[0].State = (int)StateEnum.state2;
                        return;
                    }
                    else
                    {
                        // -1 means the channels disagree; OutputStateThread then paints the
                        // summary grey.
                        mo.OutputStateArray[0].State = -1;
                        return;
                    }
                }


            }
            else if (redata[9] >= 0x0B && redata[9] <= 0x13)
            {
                // The save flag, on time and off time lists are written to entries 1 onward, one
                // list at a time.
                string SaveFlagKey = "SaveFlagKey";
                string TwinkONKey = "TwinkONKey";
                string TwinkOFFKey = "TwinkOFFKey";
                var result = cmd.HandleReadOutputParamCmdResponse(redata, SaveFlagKey, TwinkONKey, TwinkOFFKey);
                if (result != null)
                {
                    var saveFlagArr = result[SaveFlagKey].Split(',');
                    for (var i = 0; i < saveFlagArr?.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].SaveFlag = cmd.strTouints(saveFlagArr[i]);
                    }
                    var twinkOnArr = result[TwinkONKey].Split(',');
                    for (var i = 0; i < twinkOnArr?.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].TwinkON = cmd.strTodouble(twinkOnArr[i]);
                    }
                    var twinkOffArr = result[TwinkOFFKey].Split(',');
                    for (var i = 0; i < twinkOffArr?.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].TwinkOFF = cmd.strTodouble(twinkOffArr[i]);
                    }
                }



            }
        }

        /// <summary>
        /// The reply comes back under the RF read function code with byte 9 set to 0x07, and
        /// HandleReadRFParam loads it into the RF controls.
        /// </summary>
        private void btnReadRF_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadRFParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/);
            SendData(redata);
        }
        /// <summary>
        /// Sends the switch value last set by the radio buttons, the channel's value and the power
        /// level, the last two converted from their selection strings.
        /// </summary>
        private void btnWriteRF_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            //通道1表示跳频关闭，0表示跳频开启
 
            uint Channelvalues = cmd.strTouints(cbRFChannel.SelectedValue?.ToString());

            uint RfPower = cmd.strTouints( cbRFPower.SelectedItem?.ToString() );
            byte[] redata = cmd.GetWriteRFParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, RFSwitchValues, Channelvalues, RfPower);
            SendData(redata);
        }

        /// <summary>
        /// Byte 9 picks the kind of reply: 0x07 is RF parameters and 0x08 is mounted-device
        /// settings; any other value is ignored without a log.
        /// </summary>
        private void HandleReadRFParam(byte[] redata)
        {
            var resultxh = redata[9];
            if (resultxh == 0x07)
            {
                string RfParamKey = "RFParamKey";
                var result = cmd.HandleReadRFParamCmdResponse(redata, RfParamKey);
                if (result != null)
                {
                    var RfParamValues = result[RfParamKey];
                    string[] RFParamValuesArray = RfParamValues?.Split(',');
                    // RF fields arrive comma-separated as switch, channel, power; fewer than three
                    // fields means no UI update and no log.
                    if (RFParamValuesArray?.Count() >= 3)
                    {
                        base.Dispatcher.Invoke(new Action(() => {

                            // "1" checks the open radio button and anything else checks the closed
                            // one, which in turn updates RFSwitchValues through
                            // RadioButtonRF_Checked if that handler is wired to both.
                            if (RFParamValuesArray[0] == "1")
                            {
                                RFSwitchOpen.IsChecked = true;
                            }
                            else
                            {
                                RFSwitchClose.IsChecked = true;
                            }


                            //此处本带有个信道二;
                            cbRFChannel.SelectedValue = RFParamValuesArray[1];
                            // The power text must equal one of "0" to "7" to select an item; any
                            // other text matches nothing in the list.
                            cbRFPower.SelectedItem = RFParamValuesArray[2];
                        }));



                        App.AddSystemLog(LogLevelEnum.Info, $"读RF参数成功");
                    }


                }


            }
            else if (resultxh == 0x08)
            {
                // The parsed MountClass fills every mounted-device control on the UI thread; text
                // boxes get the numbers' string form.
                string MountParamKey = "MountParamKey";
                var result = cmd.HandleReadMountCmdResponse(redata, MountParamKey);
                if (result != null)
                {
                    base.Dispatcher.Invoke(new Action(() => {
                        MountClass mount = result[MountParamKey];
                        cbProtocol.SelectedValue = mount.Protocol;
                        tbCycleTime.Text = mount.CycleTime + "";
                        // Type and version are assigned as strings while the other combos get the
                        // raw values, so selection depends on how each combo's value path compares
                        // with what it is given.
                        cbEqupmentFlag.SelectedValue = mount.EqupmentFlag + "";
                        cbEqupmentVersion.SelectedValue = mount.EqupmentVersion + "";
                        tbEqupmentNums.Text = mount.EqupmentNums + "";
                        cbCommInterface.SelectedValue = mount.CommInterface;
                        cbCommMothed.SelectedValue = mount.CommMothed;
                        tbPollDelay.Text = mount.PollDelay + "";
                        tbPollReceive.Text = mount.PollReceive + "";
                        cbBaudRate.SelectedValue = mount.BaudRate;
                        cbCheckDigit.SelectedValue = mount.CheckDigit;
                        cbDataBits.SelectedValue = mount.DataBits;
                        cbStopBits.SelectedValue = mount.StopBits;
                    }));


                    App.AddSystemLog(LogLevelEnum.Info, $"读挂载设备成功");
                }

            }

        }

        /// <summary>
        /// Only the button named RFSwitchOpen gives 1; every other radio button routed here gives
        /// 0.
        /// </summary>
        private void RadioButtonRF_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null) return;
            if (rb.Name == "RFSwitchOpen")
            {
                RFSwitchValues = 0x01;
            }
            else
            {
                RFSwitchValues = 0x00;
            }
        }

        /// <summary>
        /// Swaps the channel list to the chosen band's eight channels and preselects value 0x07,
        /// the highest xh in each list. The Find cannot miss, because the selected item comes from
        /// the same WuxianVersionList.
        /// </summary>
        private void cbRFVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbRFVersion.SelectedItem == null) return;
            var version = cbRFVersion.SelectedItem as WuxianVersion;
            int xh = version.xh;
            cbRFChannel.ItemsSource = WuxianVersionList.Find(item => item.xh == xh).WuxianXinList;
            cbRFChannel.SelectedValue = 0x07;
        }

        /// <summary>
        /// The reply arrives under the RF read code with byte 9 = 0x08 and is shown by
        /// HandleReadRFParam.
        /// </summary>
        private void btnReadMount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadMountCmd(App.DeviceLocalAddress, 0x01/**单机地址**/);
            SendData(redata);
        }
        /// <summary>
        /// Checks the three numeric text fields, focusing the first one that fails, then copies
        /// every mounted-device control into one MountClass and sends it. Combo values are
        /// converted from their string form with strTouints.
        /// </summary>
        private void btnWriteMount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            //上传周期时间| 4 | 单精度浮点数 | 需序列化
            if (!cmd.strIsFloat(tbCycleTime.Text.Trim()))
            {
                MessageBox.Show("上传周期时间必须为数字!");
                tbCycleTime.Focus();
                return;
            }

            //挂载设备数量 | 4 | 无符号整数 | 不需序列化 最大32个设备
            if (!cmd.strIsInt(tbEqupmentNums.Text.Trim()))
            {
                MessageBox.Show("挂载设备数量必须为数字!");
                tbEqupmentNums.Focus();
                return;
            }

            //轮询延时 | 4 | 单精度浮点数 | 需序列化
            if (!cmd.strIsFloat(tbPollDelay.Text.Trim()))
            {
                MessageBox.Show("轮询延时必须为数字!");
                tbPollDelay.Focus();
                return;
            }
            MountClass mount = new MountClass();
            mount.Protocol = cmd.strTouints(cbProtocol.SelectedValue?.ToString());
            mount.CycleTime = cmd.strToFloat(tbCycleTime.Text.Trim());
            mount.EqupmentFlag = cmd.strTouints(cbEqupmentFlag.SelectedValue?.ToString());
            mount.EqupmentVersion = cmd.strTouints(cbEqupmentVersion.SelectedValue?.ToString());
            mount.EqupmentNums = cmd.strTouints(tbEqupmentNums.Text.Trim());

            mount.CommInterface = cmd.strTouints(cbCommInterface.SelectedValue?.ToString());
            mount.CommMothed = cmd.strTouints(cbCommMothed.SelectedValue?.ToString());

            mount.PollDelay = cmd.strToFloat(tbPollDelay.Text.Trim());
            // tbPollReceive is converted without the numeric check the other three text fields
            // get.
            mount.PollReceive = cmd.strToFloat(tbPollReceive.Text.Trim());
            mount.BaudRate = cmd.strTouints(cbBaudRate.SelectedValue?.ToString());
            mount.CheckDigit = cmd.strTouints(cbCheckDigit.SelectedValue?.ToString());
            mount.DataBits = cmd.strTouints(cbDataBits.SelectedValue?.ToString());
            mount.StopBits = cmd.strTouints(cbStopBits.SelectedValue?.ToString());
            byte[] redata = cmd.GetWriteMountCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, mount);
            SendData(redata);



        }

        /// <summary>
        /// Narrows the version list to models of the chosen type and selects the first.
        /// Where(...).ToList() never returns null, so the null check always passes, and every type
        /// added in the constructor has at least one model.
        /// </summary>
        private void cbEqupmentFlag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbEqupmentFlag.SelectedItem == null) return;
            EqupmentFlagClass eq = cbEqupmentFlag.SelectedItem as EqupmentFlagClass;

            cbEqupmentVersion.ItemsSource = EqupmentVersionList.Where(item => item.EqupmentFlagId == eq.values).ToList();
            if (cbEqupmentVersion.ItemsSource != null)
            {
                cbEqupmentVersion.SelectedIndex = 0;
            }

        }




        /// <summary>
        /// Handles a click on one of the three test-port circles: darkens that port and sends a
        /// test command for port 1, 2 or 3. An unknown name sends port 0. The port lights again
        /// only when HandleReadTest gets a positive reply.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (!CommValidate()) return;
            Ellipse ellipse = sender as Ellipse;
            if (ellipse == null) return;
            uint xh = 0x00;
            switch (ellipse.Name)
            {
                case "Port1":
                    mo.PortArray[0].State = false;
                    xh = 0x01;
                    break;
                case "Port2":
                    mo.PortArray[1].State = false;
                    xh = 0x02;
                    break;
                case "Port3":
                    mo.PortArray[2].State = false;
                    xh = 0x03;
                    break;
            }

            //获取本地设备地址
            byte[] redata = cmd.GetReadTestCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, xh);
            SendData(redata);
        }

        /// <summary>
        /// On a positive test reply, byte 9 gives the 1-based port number; out-of-range numbers are
        /// dropped. The port lights up and a timer thread darkens it again after five seconds.
        /// </summary>
        public void HandleReadTest(byte[] data)
        {

            string StateKey = "StateKey";
            var result = cmd.HandleReadTestCmdResponse(data, StateKey);
            if (result != null)
            {
                if (result[StateKey] == true)
                {
                    if (data[9] < 1 || mo.PortArray?.Count() < data[9]) return;

                    mo.PortArray[data[9] - 1].State = true;
                    // The port index is copied into a local before starting the thread, so the
                    // lambda keeps this reply's port even if a later reply overwrites TestXh.
                    TestXh = data[9] - 1;
                    int xh = TestXh;
                    Thread oThread = new Thread(() => ReadTestThread(xh)); // 建立新线程
                    oThread.IsBackground = true;   //指定它为后台线程
                    oThread.Start();    // 启动线程
                }
            }
        }

        /// <summary>
        /// Clears the port's light after 5 s. A new positive reply for the same port during that
        /// time starts its own timer, and the earlier timer can still darken the port first.
        /// </summary>
        private void ReadTestThread(int xh)
        {
            Thread.Sleep(5000);
            mo.PortArray[xh].State = false;
        }

        /// <summary>
        /// Stops the input-read loop and the colour loop when the page unloads; see OnPageHide for
        /// the fuller stop used when the page is hidden.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IsReadInputState = false;
            IsReadOutputState = false;
            IsOutputState = false;
        }

        /// <summary>
        /// Returns false, logging why, when no link is open (serial, TCP client or a TCP server
        /// session), unless isYzCK is false. Then it refuses any action while a polling loop or the
        /// one-key test runs, unless key names that same activity, which lets the activity's own
        /// button stop it.
        /// </summary>
        public bool CommValidate(string key = "", bool isYzCK = true)
        {
            if (isYzCK)
            {
                if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
                {
                    App.AddSystemLog(LogLevelEnum.Info, $"未打开串口或TCP或未选择TCP连接!");
                    return false;
                }
            }


            // Checked in a fixed order, so if several flags were set only the first one's message
            // is logged and its button focused.
            if (IsReadInputState && key != "IsReadInputState")
            {
                App.AddSystemLog(LogLevelEnum.Info, $"正在读输入状态，请先关闭!");
                btnReadInputState.Focus();
                return false;
            }
            else if (IsReadOutputState && key != "IsReadOutputState")
            {
                App.AddSystemLog(LogLevelEnum.Info, $"正在读输出状态，请先关闭!");
                btnReadOutputState.Focus();
                return false;
            }
            else if (IsReadCountValues && key != "IsReadCountValues")
            {
                App.AddSystemLog(LogLevelEnum.Info, $"正在读计数值，请先关闭!");
                btnReadCount.Focus();
                return false;
            }
            else if (IsOneTest && key != "IsOneTest")
            {
                App.AddSystemLog(LogLevelEnum.Info, $"正在一键测试，请先关闭!");
                btnOneTest.Focus();
                return false;
            }


            return true;
        }

        /// <summary>
        /// Tells the host which product code this page handles.
        /// </summary>
        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }


        /// <summary>
        /// Stops every loop this page controls except the one-key test, which runs until it
        /// finishes or the user stops it.
        /// </summary>
        public override void OnPageHide()
        {
            IsReadInputState = false;
            IsReadOutputState = false;
            IsReadCountValues = false;
            IsOutputState = false;
        }

        /// <summary>
        /// Starts a fresh colour loop only when the flag is off, so showing an already visible page
        /// does not add a second loop.
        /// </summary>
        public override void OnPageShow()
        {
            if (!IsOutputState) { IsOutputState = true; new Thread(OutputStateThread) { IsBackground = true }.Start(); }
        }

        /// <summary>
        /// 恢复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReduct_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            // The restore runs on its own thread because it sleeps 500 ms between its four writes.
            Thread oThread = new Thread(new ThreadStart(ReductThread)); // 建立新线程
            oThread.IsBackground = true;   //指定它为后台线程
            oThread.Start();    // 启动线程
        }

        /// <summary>
        /// Restores defaults in four writes: all counters to 0, counter parameters to step 1, delay
        /// 0.01 and close 0.01, all eight outputs on, then output parameters with save flag 0 and
        /// 0.1 blink times. The model is only changed by the replies, as with the single writes.
        /// </summary>
        private void ReductThread()
        {
            //设置计数值为0
            uint[] countValues = new uint[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                countValues[i] = 0;
            }

            // Same frame as btnWriteCount_Click, with zeros in place of the entered values.
            byte[] redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x09/**位置**/, countValues);
            SendData(redata);
            // The pauses space the frames so each one is sent after the previous one had time to
            // be handled.
            System.Threading.Thread.Sleep(500);
            //设置模拟量为0
            uint[] stepValues = new uint[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                stepValues[i] = 1;
            }
            double[] delayValues = new double[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                delayValues[i] = 0.01;
            }
            double[] closeValues = new double[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                closeValues[i] = 0.01;
            }
            byte[] redata1 = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x13/**位置**/, stepValues, delayValues, closeValues);
            SendData(redata1);
            System.Threading.Thread.Sleep(500);
            //所有1-8路闭合指示灯常亮
            uint[] outputStateValues = new uint[8];
            // Set before the all-channel write so that its 0x09 acknowledgement turns every output
            // entry on.
            AllOutputState = 1;
            for (var i = 0; i < outputStateValues?.Count(); i++)
            {
                outputStateValues[i] = 1;
            }
            byte[] redata2 = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x9/**位置**/, outputStateValues);
            SendData(redata2);
            System.Threading.Thread.Sleep(500);
            //设置所有1-8路电机参数模拟量为0，开闭时间为100 + param[0]* 10ms,固定为0.1秒，点动关闭后时间为100 + param[1]*10ms，默认0.1秒
            uint[] saveFlagValues = new uint[mo.OutputStateArray.Count() - 1];
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray?.Count()) continue;
                saveFlagValues[i] = 0;
            }
            double[] twinkOffValues = new double[mo.OutputStateArray.Count() - 1];
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray?.Count()) continue;
                twinkOffValues[i] = 0.1;
            }
            double[] twinkOnValues = new double[mo.OutputStateArray.Count() - 1];
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray?.Count()) continue;
                twinkOnValues[i] = 0.1;
            }

            // As in btnWriteOutputParam_Click, entry 0 is left out, so each array has one value
            // per channel.
            redata1 = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 0x01/**单机地址**/, 0x13/**位置**/, saveFlagValues, twinkOnValues, twinkOffValues);
            SendData(redata1);
        }

        /// <summary>
        /// 一键测试
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOneTest_Click(object sender, RoutedEventArgs e)
        {
            // Uses the test's own key so that a click while the test runs can stop it.
            if (!CommValidate("IsOneTest")) return;

            // The test only works through the TCP client, because it uses SendAndReceviceData to
            // get each reply directly.
            if (App.TcpHelper == null)
            {
                App.AddSystemLog(LogLevelEnum.Info, $"一键测试软件必须使用Tcp客户端模式");
                return;
            }
            else
            {
                // Reset on both the start and the stop click.
                failIndex = 0;
                if (IsOneTest)
                {
                    IsOneTest = false;
                    btnOneTest.DataContext = false;
                    return;
                }
                else
                {
                    // Auto-read on the TCP client is turned off before the test; if that reports
                    // failure the test does not start. OneTestThread turns it back on at the end.
                    var SettingResults = await App.TcpHelper.StopAutoRead();
                    if(SettingResults == false)
                    {
                        App.AddSystemLog(LogLevelEnum.Info, $"TCP自动返回设置不成功，请联系管理员");
                        return;
                    }
                    
                    IsOneTest = true;
                    btnOneTest.DataContext = true;

                    Thread oThread = new Thread(new ThreadStart(OneTestThread)); // 建立新线程
                    oThread.IsBackground = true;   //指定它为后台线程
                    oThread.Start();    // 启动线程
                }
            }
        }

        /// <summary>
        /// Walks the output channels, and for each switches it on then off and checks three
        /// replies: the write acknowledgement, the matching input, and the counter. Every missing
        /// or wrong reply adds one to failIndex. It stops early when IsOneTest is cleared and turns
        /// TCP auto-read back on at the end. After the first await the rest can continue on another
        /// thread.
        /// </summary>
        private async void OneTestThread()
        {
            try
            {
                uint deviceAddress = App.DeviceLocalAddress;
                uint xh = 1;
                // Runs xh from 1 while xh < Count - 2, so with nine output entries it tests
                // outputs 1 to 6.
                for (; xh < mo.OutputStateArray?.Count() - 2 && IsOneTest; xh++)
                {

                    for (var a = 0; a < 2 && IsOneTest; a++)
                    {
                        //写输出开关量，打开或关闭 
                        uint[] outputState1 = new uint[1];
                        // a = 0 writes on (1) and a = 1 writes off (0).
                        if (a == 0)
                        {
                            outputState1[0] = 1;
                        }
                        else
                        {
                            outputState1[0] = 0;
                        }
                        byte[] reSetOutputState1 = cmd.GetWriteOutputStateCmd(deviceAddress, 0x01/**单机地址**/, xh/**位置**/, outputState1);
                        // Each exchange uses the TCP client's request/reply call; its reply is
                        // then checked with the same CheckReceiceData used for ordinary frames.
                        var writeOutputResponse = await App.TcpHelper.SendAndReceviceData(reSetOutputState1, 100, 100, 100);
                        //一键测试：第1路写输出状态成功：
                        var revData1 = cmd.CheckReceiceData(writeOutputResponse);
                        var oneTestName1 = $"一键测试：写第【{xh}】路状态【{outputState1[0]}】";
                        // Entry xh is updated only from an acknowledged write; a failure leaves it
                        // as it was.
                        if (revData1["DataCorrect"] == "true")
                        {
                            mo.OutputStateArray[xh].State = cmd.strToints(outputState1[0].ToString());
                            App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName1}成功！");
                        }
                        else
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName1}失败！");
                            failIndex++;
                        }
                        System.Threading.Thread.Sleep(100);
                        //输入xx路,使用读输入应答指令|主机地址|功能码=0x49|数据域长度=2
                        //| 继电器1状态 | 输入端口1状态
                        //主0x01写输出地址[2路是05]:第1路写输出09吗(2~8路用)
                        uint jdqIndex = xh;
                        // Outputs 5 and 6 are checked against inputs and counters 1 and 2; outputs
                        // 1 to 4 use the input of the same number.
                        if (xh == 5)
                        {
                            jdqIndex = 1;
                        }
                        else if (xh == 6)
                        {
                            jdqIndex = 2;
                        }
                        byte[] readInput2 = cmd.GetReadInputStateCmd(deviceAddress, 0x01/**单机地址**/, jdqIndex);
                        //第几路状态: 正反制正||正制正返回
                        //发送指令
                        var readInputResponse = await App.TcpHelper.SendAndReceviceData(readInput2, 100, 100, 100);
                        //确定工操
                        var revData2 = cmd.CheckReceiceData(readInputResponse);
                        var oneTestName2 = $"一键测试：第【{jdqIndex}】路";
                        if (revData2["DataCorrect"] == "true")
                        {
                            // The input byte must equal a, so after writing on (a = 0) the input
                            // must read 0 and after writing off it must read 1. For example,
                            // output 3 switched on passes only if byte 10 is 0.
                            if (readInputResponse[10] == a)
                            {
                                mo.InputStateArray[jdqIndex - 1].State = readInputResponse[10];
                                App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName2}输入状态与输出状态相符合，成功！");
                            }
                            else
                            {
                                App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName2}输入状态与输出状态不符合，失败！");
                                failIndex++;
                            }
                        }
                        else
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName2}输入状态无返回，失败！");
                            failIndex++;
                        }

                        System.Threading.Thread.Sleep(100);

                        //读计数参数
                        //主0x01
                        //功能码=0x51,
                        //数据域长度=0x02
                        //| 继电器1状态 | 输入端口1状态 指定第几路
                        byte[] readOutputCount = cmd.GetReadCountParamCmd(deviceAddress, 0x01/**单机地址**/, jdqIndex);
                        //发送指令
                        var readCountResponse = await App.TcpHelper.SendAndReceviceData(readOutputCount, 100, 100, 100);
                        //确定工操
                        var revData3 = cmd.CheckReceiceData(readCountResponse);
                        var oneTestName3 = $"一键测试：第【{jdqIndex}】路";
                        if (revData3["DataCorrect"] == "true")
                        {
                            // The counter is built from the four bytes at 10 to 13 of the reply
                            // and stored in counter jdqIndex - 1.
                            uint countvalues = cmd.BytesToUInt(readCountResponse[10], readCountResponse[11], readCountResponse[12], readCountResponse[13]);
                            mo.CountArray[jdqIndex - 1].Values = countvalues;
                            App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName3}计数【{countvalues}】，成功！");
                        }
                        else
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName3}计数无返回，失败！");
                            failIndex++;
                        }

                        // The longer pause ends each on or off step before the next write.
                        System.Threading.Thread.Sleep(500);
                    }
                }

                // A user stop leaves IsOneTest false and logs no result. A finished run with no
                // failures logs success and clears the flag and the button.
                if (IsOneTest && failIndex == 0)
                {
                    App.AddSystemLog(LogLevelEnum.Info, "一键测试成功!");
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        btnOneTest.DataContext = false;
                    }));
                    IsOneTest = false;
                }
                else if (IsOneTest)
                {
                    // After a failed run IsOneTest stays set and the button stays on, so
                    // CommValidate keeps blocking other actions until the test button is clicked
                    // again.
                    App.AddSystemLog(LogLevelEnum.Info, "一键测试失败!");
                }
                // Turns back on the auto-read switched off in btnOneTest_Click; a false result is
                // only logged.
                var SettingResults = await App.TcpHelper.StartAutoRead();

                if (SettingResults == false)
                {
                    App.AddSystemLog(LogLevelEnum.Info, $"TCP事件返回设置不成功，请联系管理员");
                    return;
                }

            }
            catch (Exception msg)
            {
                // Any exception ends the test and shows its stack trace, then auto-read is turned
                // back on if the TCP client still exists; IsOneTest is not changed here.
                MessageBox.Show(msg.StackTrace);
                if (App.TcpHelper != null) await App.TcpHelper.StartAutoRead();
            }

        }
    }
}
