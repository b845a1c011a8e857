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
    /// Page1.xaml ÁöÑ‰∫§‰∫íÈÄªËæë
    /// </summary>
    public partial class Page1 : BasePage
    {
        CYNOREL200ACmd cmd = new CYNOREL200ACmd();
        private SerialPort sp = null;

        /// <summary>
        /// Â§ñËÆæÁºñÂè∑
        /// </summary>
        uint Cardxh = 1;
        bool IsReadInputState = false;
        bool IsReadOutputState = false;
        bool IsReadCountValues = false;
        bool IsOutputState = true; //ÈªòËÆ§Á®ãÂ∫èÂºÄÂêØ
        MoData mo = new MoData();

        List<WuxianVersion> WuxianVersionList = new List<WuxianVersion>();

        List<EqupmentFlagClass> EqupmentFlagList = new List<EqupmentFlagClass>();
        List<EqupmentVersionClass> EqupmentVersionList = new List<EqupmentVersionClass>();
        int AllOutputState = -1; //ËæìÂá∫1-9Ë∑ØÁöÑÊâÄÊúâÁöÑÁä∂ÊÄÅ
        int nums = 1;
        uint RFSwitchValues = 0;
        private int TestXh = 0;  //ÊµãËØï‰∏≤Âè£Âè∑0-2
        private bool IsOneTest = false;   //‰∏ÄÈîÆÊµãËØïÂºÄÂÖ≥
        int failIndex = 0; //ÊµãËØïÂ§±Ë¥•‰∏™Êï∞  
        private string PortName1 = "COM1";
        public Page1()
        {
            InitializeComponent();
            this.DataContext = mo;

            for (var i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                mo.InputStateArray[i] = new StateModel() { State = -1 };
            }
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                mo.OutputStateArray[i] = new StateModel() { State = -1, TwinkOFF = 0.1, TwinkON = 0.1 };
            }
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                mo.CountArray[i] = new CountModel() { Values = 0, ParamStepValues = 1, ParamDelayValues = 0.01, ParamCloseValues = 0.01 };
            }



            double WuxianBaseMHz = 427.5;
            //Êó†Á∫øÈ¢ëÊÆµ
            for (var i = 0; i < 3; i++)
            {
                WuxianVersion Wuxians = new WuxianVersion();
                Wuxians.xh = i + 1;
                var start = WuxianBaseMHz + (i * 3.5 + 0.5 * i);
                Wuxians.xhName = $"{start}M-{WuxianBaseMHz + ((i + 1) * 3.5 + 0.5 * i)}M";
                Wuxians.WuxianXinList = new List<WuxianXin>();
                for (int j = 0; j <= 7; j++)
                {
                    WuxianXin WuxianXins = new WuxianXin();
                    WuxianXins.xh = j;
                    WuxianXins.xhName = $"({j}){start + j * 0.5}MHz";   //Êó†Á∫øÈ¢ëÁéá
                    Wuxians.WuxianXinList.Add(WuxianXins);
                }

                WuxianVersionList.Add(Wuxians);
            }
            cbRFVersion.ItemsSource = WuxianVersionList;
            cbRFVersion.SelectedValue = 2;
            var RFPowerArray = new string[]{ "0", "1", "2", "3", "4", "5", "6", "7" };
            cbRFPower.ItemsSource = RFPowerArray;
            cbRFPower.SelectedItem = "0";



            for (var i = 0; i < mo.PortArray?.Count(); i++)
            {
                PortModel port = new PortModel();
                port.State = false;
                mo.PortArray[i] = port;
            }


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
            cbEqupmentFlag.SelectedValue = 10;

            //0Ë°®Á§∫ÈÄè‰º†+TORMEBEX1Ë°®Á§∫JSON
            var ProtocolList = new List<WuxianXin>();
            ProtocolList.Add(new WuxianXin() { xh = 0, xhName = "透传+TORMEBEX" });
            ProtocolList.Add(new WuxianXin() { xh = 1, xhName = "JSON" });
            cbProtocol.ItemsSource = ProtocolList;
            cbProtocol.SelectedValue = 0; //Â°´ÂÖÖcbÈÄè‰º†+TORMEBEX






            var CommInterfaceList = new List<WuxianXin>();
            CommInterfaceList.Add(new WuxianXin() { xh = 0, xhName = "RS485" });
            CommInterfaceList.Add(new WuxianXin() { xh = 1, xhName = "RF433" });
            cbCommInterface.ItemsSource = CommInterfaceList;
            cbCommInterface.SelectedValue = 0; //Â°´ÂÖÖcbCommInterface

            var CommMothedList = new List<WuxianXin>();
            //ÈÄö‰ø°ÊñπÂºèÔºà0Ë°®Á§∫‰∏ªÂä®ËΩÆËØ¢Ôºå1Ë°®Á§∫Ë¢´Âä®Êé•Êî∂Ôºâ
            CommMothedList.Add(new WuxianXin() { xh = 0, xhName = "主动轮询" });
            CommMothedList.Add(new WuxianXin() { xh = 1, xhName = "被动接收" });
            cbCommMothed.ItemsSource = CommMothedList;
            cbCommMothed.SelectedValue = 0; //Â°´ÂÖÖcbCommMothed



            var BaudRateList = new List<WuxianXin>();
            //Ê≥¢ÁâπÁéáÔºà0‰ª£Ë°®1200bpsÔºå1‰ª£Ë°®2400„ÄÅ0X02‰ª£Ë°®4800„ÄÅ0X03‰ª£Ë°®9600„ÄÅ0X04‰ª£Ë°®19200„ÄÅ0X05‰ª£Ë°®38400„ÄÅ0X06‰ª£Ë°®57600„ÄÅ      0X07‰ª£Ë°®115200bpsÔºâ
            BaudRateList.Add(new WuxianXin() { xh = 0, xhName = "1200" });
            BaudRateList.Add(new WuxianXin() { xh = 1, xhName = "2400" });
            BaudRateList.Add(new WuxianXin() { xh = 2, xhName = "4800" });
            BaudRateList.Add(new WuxianXin() { xh = 3, xhName = "9600" });
            BaudRateList.Add(new WuxianXin() { xh = 4, xhName = "19200" });
            BaudRateList.Add(new WuxianXin() { xh = 5, xhName = "38400" });
            BaudRateList.Add(new WuxianXin() { xh = 6, xhName = "57600" });
            BaudRateList.Add(new WuxianXin() { xh = 7, xhName = "115200" });
            cbBaudRate.ItemsSource = BaudRateList;
            cbBaudRate.SelectedValue = 3; //Â°´ÂÖÖcbBaudRate





            var CheckDigitList = new List<WuxianXin>();
            //Ê£ÄÊµãÔºà0Ë°®Á§∫Êó†Ê†°È™åÔºå1Ë°®Á§∫Â•áÊ†°È™åÔºåÈªòËÆ§Ôºå2Ë°®Á§∫ÂÅ∂Ê†°È™åÔºâ

            CheckDigitList.Add(new WuxianXin() { xh = 0, xhName = "无校验" });
            CheckDigitList.Add(new WuxianXin() { xh = 1, xhName = "奇校验" });
            CheckDigitList.Add(new WuxianXin() { xh = 2, xhName = "偶校验" });
            cbCheckDigit.ItemsSource = CheckDigitList;
            cbCheckDigit.SelectedValue = 0; //Â°´ÂÖÖcbCheckDigit



            var DataBitsList = new List<WuxianXin>();
            //Êï∞ÊçÆ‰ΩçÔºà0x08Ë°®Á§∫8‰Ωç,0x09Ë°®Á§∫9‰ΩçÔºåÈªòËÆ§‰∏∫8‰ΩçÔºâ
            DataBitsList.Add(new WuxianXin() { xh = 8, xhName = "8" });
            DataBitsList.Add(new WuxianXin() { xh = 9, xhName = "9" });
            cbDataBits.ItemsSource = DataBitsList;
            cbDataBits.SelectedValue = 8; //Â°´ÂÖÖcbDataBits


            var StopBitsList = new List<WuxianXin>();
            //ÂÅúÊ≠¢‰ΩçÔºàÈªòËÆ§1‰Ωç0X01Ê†áËØÜ1‰ΩçÔºå0x02Ê†áËØÜ2‰ΩçÔºâ
            StopBitsList.Add(new WuxianXin() { xh = 1, xhName = "1" });
            StopBitsList.Add(new WuxianXin() { xh = 2, xhName = "2" });
            cbStopBits.ItemsSource = StopBitsList;
            cbStopBits.SelectedValue = 1; //Â°´ÂÖÖcbStopBits

            Thread oThread = new Thread(new ThreadStart(OutputStateThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
            oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
            oThread.Start();    // ÂêØÂä®Á∫øÁ®ã

            Thread PortThread1 = new Thread(new ThreadStart(PortThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
            PortThread1.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
            PortThread1.Start();    // ÂêØÂä®Á∫øÁ®ã
        }

        private void PortThread()
        {

        }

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
                        mo.OutputStateArray[i].Color = "#cccccc";
                    }
                }


                Thread.Sleep(200);
            }
        }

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

        private void ReceiveByte(byte[] bytes)
        {
            var results = cmd.CheckReceiceData(bytes);

            if (results["DataCorrect"] == "true")
            {
                switch (bytes[6])
                {
                    //ËØªIDÂç°/ICÂç°/Êâ´ÊèèÊû™/ÊåÅÂç°
                    case CYNOREL200ACmd.ACTION_READ_CARD:
                        {
                            HandleReadCard(bytes);
                            break;
                        }
                    //ËØªËÆ°Êï∞ÂÄº/ÂèÇÊï∞
                    case CYNOREL200ACmd.ACTION_READ_CountParam:
                        {
                            HandleReadCountParam(bytes);
                            break;
                        }
                    //ÂÜôËÆ°Êï∞ÂÄº/ÂèÇÊï∞
                    case CYNOREL200ACmd.ACTION_WRITE_COUNTParam:
                        {
                            App.AddSystemLog(LogLevelEnum.Info, "写计数值/参数成功");
                            break;
                        }
                    //ËæìÂÖ•Áä∂ÊÄÅ
                    case CYNOREL200ACmd.ACTION_READ_INPUTSTATE:
                        {
                            HandleReadInputState(bytes);
                            break;
                        }
                    //ËæìÂá∫Áä∂ÊÄÅ
                    case CYNOREL200ACmd.ACTION_READ_OUTPUTSTATE:
                        {
                            HandleReadOutputStateParam(bytes);
                            break;
                        }
                    //ËæìÂá∫Áä∂ÊÄÅ
                    case CYNOREL200ACmd.ACTION_WRITE_OUTPUTSTATE:
                        {
                            HandleWriteOutputStateParam(bytes);
                            break;
                        }

                    //ËØªÊó†Á∫øÂèÇÊï∞ ËØªÊåÇËΩΩËÆæÂ§áÁÆ°ÁêÜ
                    case CYNOREL200ACmd.ACTION_READ_RFPARAM:
                        {
                            HandleReadRFParam(bytes);
                            break;
                        }
                    //ÂÜôÊó†Á∫øÂèÇÊï∞ ÂÜôÊåÇËΩΩËÆæÂ§áÁÆ°ÁêÜÂèÇÊï∞
                    case CYNOREL200ACmd.ACTION_WRITE_RFPARAM:
                        {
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


                    //ËØªÊú¨Êú∫Âú∞ÂùÄÂ∫îÁ≠î
                    case BaseCmd.ACTION_READ_ADDRESS:
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"读地址成功");
                            break;
                        }


                    //ÂÜôÊú¨Êú∫Âú∞ÂùÄÂ∫îÁ≠î
                    case BaseCmd.ACTION_WRITE_ADDRESS:
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"写地址成功");
                            break;
                        }

                    //‰∏ÄÈîÆÊµãËØï
                    case CYNOREL200ACmd.ACTION_READ_TEST:
                        {
                            HandleReadTest(bytes);
                            break;
                        }


                    default:
                        App.AddSystemLog(LogLevelEnum.Info, $"未找到相关产品");
                        break;
                }

            }
            else
            {
                App.AddSerialPortLog(LogLevelEnum.Info, results["DataNotCorrectReason"]);

                if (bytes[0] != 0x2A && bytes[0] != 0x3A)
                {
                    App.AddSystemLog(LogLevelEnum.Info, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
                }
            }
        }



        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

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
            byte[] redata = cmd.GetReadCardCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, Cardxh/**¬÷—Ø¿‡–Õ**/);
            SendData(redata);

        }

        private void HandleReadCard(byte[] redata)
        {
            string CardIdKey = "CardIdKey";

            var result = cmd.HandleReadCardCmdResponse(redata, CardIdKey);
            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    tbCard.Text = result[CardIdKey].ToString();
                }));
                App.AddSystemLog(LogLevelEnum.Info, $"读ID卡/IC卡/扫描枪成功");
            }
        }

        private void btnReadCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadCountValues")) return;
            if (IsReadCountValues)
            {
                IsReadCountValues = false;
                btnReadCount.DataContext = false;
                return;
            }
            else
            {
                IsReadCountValues = true;
                btnReadCount.DataContext = true;

                Thread oThread = new Thread(new ThreadStart(ReadCountThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
                oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
                oThread.Start();    // ÂêØÂä®Á∫øÁ®ã
            }
        }

        private void ReadCountThread()
        {
            while (IsReadCountValues)
            {
                //Ëé∑ÂèñÊú¨Âú∞ËÆæÂ§áÂú∞ÂùÄ
                byte[] redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x09/**Œª÷√**/);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }



        private void btnWriteCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            uint[] writedata = new uint[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                writedata[i] = mo.CountArray[i].Values;
            }

            byte[] redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x09/**Œª÷√**/, writedata);
            SendData(redata);
        }

        private void btnReadCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x13/**Œª÷√**/);
            SendData(redata);
        }

        private void btnWriteCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            //Ëé∑ÂèñÊú¨Âú∞ËÆæÂ§áÂú∞ÂùÄ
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
            byte[] redata = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x13/**Œª÷√**/, stepValues, delayValues, closeValues);
            SendData(redata);

        }

        private void HandleReadCountParam(byte[] redata)
        {
            if (redata[9] >= 0x01 && redata[9] <= 9)
            {
                string CountKey = "CountKey";
                var result = cmd.HandleReadCountResponse(redata, CountKey);
                if (result != null)
                {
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
                string StepKey = "StepKey";
                string DelayKey = "DelayKey";
                string CloseKey = "CloseKey";
                //ËØªËÆ°Êï∞ÂèÇÊï∞ËøîÂõû
                var result = cmd.HandleReadCountParamResponse(redata, StepKey, DelayKey, CloseKey);
                if (result != null)
                {
                    //Ê≠§Â§ÑÁöÑÊµãËØïUIÁïåÈù¢Êó†Ê≥ïÁúãÂà∞ËØªËÆ°Êï∞ÁöÑÂèÇÊï∞;
                    var stepArr = result[StepKey].Split(',');
                    for (var i = 0; i < stepArr?.Count(); i++)
                    {
                        mo.CountArray[i].ParamStepValues = cmd.strTouints(stepArr[i]);
                    }

                    var delayArr = result[DelayKey].Split(',');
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
                Thread oThread = new Thread(new ThreadStart(ReadInputStateThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
                oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
                oThread.Start();    // ÂêØÂä®Á∫øÁ®ã
            }
        }

        private void ReadInputStateThread()
        {
            while (IsReadInputState)
            {
                byte[] redata = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 0x01, 0x11/**µ•ª˙µÿ÷∑**/);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }
        private void HandleReadInputState(byte[] redata)
        {
            //ÂÖ±8‰∏™ÁªßÁîµÂô®
            byte[] relayState = redata.Skip(10).Take(16).ToArray();
            for (var i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                if (mo.InputStateArray?.Count() > relayState?.Count()) return;
                mo.InputStateArray[i].State = relayState[i];
            }

            App.AddSystemLog(LogLevelEnum.Info, $"读输入状态成功");
        }
        private void btnReadOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadOutputState")) return;
            byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 0x01, 0x09/**µ•ª˙µÿ÷∑**/);
            SendData(redata);
        }

        private void ReadOutputStateThread()
        {
            while (IsReadOutputState)
            {
                byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 0x01, 0x09/**µ•ª˙µÿ÷∑**/);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }

        private void btnReadOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 0x01, 0x13/**µ•ª˙µÿ÷∑**/);
            SendData(redata);
        }

        private void btnWriteOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            uint[] saveFlagValues = new uint[mo.OutputStateArray.Count() - 1];
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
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

            byte[] redata = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x13/**Œª÷√**/, saveFlagValues, twinkOnValues, twinkOffValues);
            SendData(redata);
        }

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

                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x9/**Œª÷√**/, writedata);
                    SendData(redata);
                    nums++;
                    break;
                case 2:
                    AllOutputState = 0;
                    for (var i = 0; i < writedata?.Count(); i++)
                    {
                        writedata[i] = (uint)StateEnum.state0;
                    }

                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x9/**Œª÷√**/, writedata);
                    SendData(redata);
                    nums++;
                    break;
                case 3:
                    nums = 1;
                    Thread oThread = new Thread(new ThreadStart(WriteOutputStateThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
                    oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
                    oThread.Start();    // ÂêØÂä®Á∫øÁ®ã
                    break;
            }


        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Ellipse_MouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            if (!CommValidate()) return;
            var selfellipse = sender as Ellipse;
            if (selfellipse == null) return;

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


            byte[] redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, xh/**Œª÷√**/, writedata);
            SendData(redata);
        }

        private void btnWriteOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            Thread oThread = new Thread(new ThreadStart(WriteOutputStateThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
            oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
            oThread.Start();    // ÂêØÂä®Á∫øÁ®ã
        }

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
                    //1ÂºÄ
                    for (var xx = 0; xx < 2; xx++)
                    {
                        uint[] writedata = new uint[1];
                        if (xx == 0)
                        {
                            writedata[0] = 1;
                        }
                        else
                        {
                            writedata[0] = (uint)StateEnum.state0;
                        }


                        byte[] redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, cmd.strTouints(i.ToString())/**Œª÷√**/, writedata);
                        SendData(redata);
                        System.Threading.Thread.Sleep(100);

                        //ËØªËæìÂÖ•Áä∂ÊÄÅ
                        byte[] redata1 = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 0x01, 0x11/**µ•ª˙µÿ÷∑**/);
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

        private void HandleWriteOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 0x01 && redata[9] <= 0x09)
            {
                switch (redata[9])
                {
                    case 0x09:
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

        private void OutputStateChange(int state)
        {
            for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                mo.OutputStateArray[i].State = state;
            }
        }

        private void HandleReadOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 0x01 && redata[9] <= 0x09)
            {
                string OutputKey = "OutputStateKey";
                var result = cmd.HandleReadOutputStateCmdResponse(redata, OutputKey);
                if (result != null)
                {
                    var resultArr = Array.ConvertAll(result[OutputKey].Split(','), int.Parse);

                    for (var i = 0; i < mo.OutputStateArray?.Count(); i++)
                    {
                        if (i >= resultArr?.Count()) continue;
                        mo.OutputStateArray[i + 1].State = resultArr[i];
                    }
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
                        mo.OutputStateArray[0].State = -1;
                        return;
                    }
                }


            }
            else if (redata[9] >= 0x0B && redata[9] <= 0x13)
            {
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

        private void btnReadRF_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadRFParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/);
            SendData(redata);
        }
        private void btnWriteRF_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            //ÈÄöÈÅì1Ë°®Á§∫Ë∑≥È¢ëÂÖ≥Èó≠Ôºå0Ë°®Á§∫Ë∑≥È¢ëÂºÄÂêØ
 
            uint Channelvalues = cmd.strTouints(cbRFChannel.SelectedValue?.ToString());

            uint RfPower = cmd.strTouints( cbRFPower.SelectedItem?.ToString() );
            byte[] redata = cmd.GetWriteRFParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, RFSwitchValues, Channelvalues, RfPower);
            SendData(redata);
        }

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
                    if (RFParamValuesArray?.Count() >= 3)
                    {
                        base.Dispatcher.Invoke(new Action(() => {

                            if (RFParamValuesArray[0] == "1")
                            {
                                RFSwitchOpen.IsChecked = true;
                            }
                            else
                            {
                                RFSwitchClose.IsChecked = true;
                            }


                            //Ê≠§Â§ÑÊú¨Â∏¶Êúâ‰∏™‰ø°ÈÅì‰∫å;
                            cbRFChannel.SelectedValue = RFParamValuesArray[1];
                            cbRFPower.SelectedItem = RFParamValuesArray[2];
                        }));



                        App.AddSystemLog(LogLevelEnum.Info, $"读RF参数成功");
                    }


                }


            }
            else if (resultxh == 0x08)
            {
                string MountParamKey = "MountParamKey";
                var result = cmd.HandleReadMountCmdResponse(redata, MountParamKey);
                if (result != null)
                {
                    base.Dispatcher.Invoke(new Action(() => {
                        MountClass mount = result[MountParamKey];
                        cbProtocol.SelectedValue = mount.Protocol;
                        tbCycleTime.Text = mount.CycleTime + "";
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

        private void cbRFVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbRFVersion.SelectedItem == null) return;
            var version = cbRFVersion.SelectedItem as WuxianVersion;
            int xh = version.xh;
            cbRFChannel.ItemsSource = WuxianVersionList.Find(item => item.xh == xh).WuxianXinList;
            cbRFChannel.SelectedValue = 0x07;
        }

        private void btnReadMount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            byte[] redata = cmd.GetReadMountCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/);
            SendData(redata);
        }
        private void btnWriteMount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            //‰∏ä‰º†Âë®ÊúüÊó∂Èó¥| 4 | ÂçïÁ≤æÂ∫¶ÊµÆÁÇπÊï∞ | ÈúÄÂ∫èÂàóÂåñ
            if (!cmd.strIsFloat(tbCycleTime.Text.Trim()))
            {
                MessageBox.Show("上传周期时间必须为数字!");
                tbCycleTime.Focus();
                return;
            }

            //ÊåÇËΩΩËÆæÂ§áÊï∞Èáè | 4 | Êó†Á¨¶Âè∑Êï¥Êï∞ | ‰∏çÈúÄÂ∫èÂàóÂåñ ÊúÄÂ§ß32‰∏™ËÆæÂ§á
            if (!cmd.strIsInt(tbEqupmentNums.Text.Trim()))
            {
                MessageBox.Show("挂载设备数量必须为数字!");
                tbEqupmentNums.Focus();
                return;
            }

            //ËΩÆËØ¢Âª∂Êó∂ | 4 | ÂçïÁ≤æÂ∫¶ÊµÆÁÇπÊï∞ | ÈúÄÂ∫èÂàóÂåñ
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
            mount.PollReceive = cmd.strToFloat(tbPollReceive.Text.Trim());
            mount.BaudRate = cmd.strTouints(cbBaudRate.SelectedValue?.ToString());
            mount.CheckDigit = cmd.strTouints(cbCheckDigit.SelectedValue?.ToString());
            mount.DataBits = cmd.strTouints(cbDataBits.SelectedValue?.ToString());
            mount.StopBits = cmd.strTouints(cbStopBits.SelectedValue?.ToString());
            byte[] redata = cmd.GetWriteMountCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, mount);
            SendData(redata);



        }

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

            //Ëé∑ÂèñÊú¨Âú∞ËÆæÂ§áÂú∞ÂùÄ
            byte[] redata = cmd.GetReadTestCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, xh);
            SendData(redata);
        }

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
                    TestXh = data[9] - 1;
                    int xh = TestXh;
                    Thread oThread = new Thread(() => ReadTestThread(xh)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
                    oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
                    oThread.Start();    // ÂêØÂä®Á∫øÁ®ã
                }
            }
        }

        private void ReadTestThread(int xh)
        {
            Thread.Sleep(5000);
            mo.PortArray[xh].State = false;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IsReadInputState = false;
            IsReadOutputState = false;
            IsOutputState = false;
        }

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

        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }


        public override void OnPageHide()
        {
            IsReadInputState = false;
            IsReadOutputState = false;
            IsReadCountValues = false;
            IsOutputState = false;
        }

        public override void OnPageShow()
        {
            if (!IsOutputState) { IsOutputState = true; new Thread(OutputStateThread) { IsBackground = true }.Start(); }
        }

        /// <summary>
        /// ÊÅ¢Â§ç
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReduct_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate()) return;
            Thread oThread = new Thread(new ThreadStart(ReductThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
            oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
            oThread.Start();    // ÂêØÂä®Á∫øÁ®ã
        }

        private void ReductThread()
        {
            //ËÆæÁΩÆËÆ°Êï∞ÂÄº‰∏∫0
            uint[] countValues = new uint[mo.CountArray.Count()];
            for (var i = 0; i < mo.CountArray?.Count(); i++)
            {
                countValues[i] = 0;
            }

            byte[] redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x09/**Œª÷√**/, countValues);
            SendData(redata);
            System.Threading.Thread.Sleep(500);
            //ËÆæÁΩÆÊ®°ÊãüÈáè‰∏∫0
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
            byte[] redata1 = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x13/**Œª÷√**/, stepValues, delayValues, closeValues);
            SendData(redata1);
            System.Threading.Thread.Sleep(500);
            //ÊâÄÊúâ1-8Ë∑ØÈó≠ÂêàÊåáÁ§∫ÁÅØÂ∏∏‰∫Æ
            uint[] outputStateValues = new uint[8];
            AllOutputState = 1;
            for (var i = 0; i < outputStateValues?.Count(); i++)
            {
                outputStateValues[i] = 1;
            }
            byte[] redata2 = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x9/**Œª÷√**/, outputStateValues);
            SendData(redata2);
            System.Threading.Thread.Sleep(500);
            //ËÆæÁΩÆÊâÄÊúâ1-8Ë∑ØÁîµÊú∫ÂèÇÊï∞Ê®°ÊãüÈáè‰∏∫0ÔºåÂºÄÈó≠Êó∂Èó¥‰∏∫100 + param[0]* 10ms,Âõ∫ÂÆö‰∏∫0.1ÁßíÔºåÁÇπÂä®ÂÖ≥Èó≠ÂêéÊó∂Èó¥‰∏∫100 + param[1]*10msÔºåÈªòËÆ§0.1Áßí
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

            redata1 = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 0x01/**µ•ª˙µÿ÷∑**/, 0x13/**Œª÷√**/, saveFlagValues, twinkOnValues, twinkOffValues);
            SendData(redata1);
        }

        /// <summary>
        /// ‰∏ÄÈîÆÊµãËØï
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOneTest_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsOneTest")) return;

            if (App.TcpHelper == null)
            {
                App.AddSystemLog(LogLevelEnum.Info, $"一键测试软件必须使用Tcp客户端模式");
                return;
            }
            else
            {
                failIndex = 0;
                if (IsOneTest)
                {
                    IsOneTest = false;
                    btnOneTest.DataContext = false;
                    return;
                }
                else
                {
                    var SettingResults = await App.TcpHelper.StopAutoRead();
                    if(SettingResults == false)
                    {
                        App.AddSystemLog(LogLevelEnum.Info, $"TCP自动返回设置不成功，请联系管理员");
                        return;
                    }
                    
                    IsOneTest = true;
                    btnOneTest.DataContext = true;

                    Thread oThread = new Thread(new ThreadStart(OneTestThread)); // Âª∫Á´ãÊñ∞Á∫øÁ®ã
                    oThread.IsBackground = true;   //ÊåáÂÆöÂÆÉ‰∏∫ÂêéÂè∞Á∫øÁ®ã
                    oThread.Start();    // ÂêØÂä®Á∫øÁ®ã
                }
            }
        }

        private async void OneTestThread()
        {
            try
            {
                uint deviceAddress = App.DeviceLocalAddress;
                uint xh = 1;
                for (; xh < mo.OutputStateArray?.Count() - 2 && IsOneTest; xh++)
                {

                    for (var a = 0; a < 2 && IsOneTest; a++)
                    {
                        //ÂÜôËæìÂá∫ÂºÄÂÖ≥ÈáèÔºåÊâìÂºÄÊàñÂÖ≥Èó≠ 
                        uint[] outputState1 = new uint[1];
                        if (a == 0)
                        {
                            outputState1[0] = 1;
                        }
                        else
                        {
                            outputState1[0] = 0;
                        }
                        byte[] reSetOutputState1 = cmd.GetWriteOutputStateCmd(deviceAddress, 0x01/**µ•ª˙µÿ÷∑**/, xh/**Œª÷√**/, outputState1);
                        var writeOutputResponse = await App.TcpHelper.SendAndReceviceData(reSetOutputState1, 100, 100, 100);
                        //‰∏ÄÈîÆÊµãËØïÔºöÁ¨¨1Ë∑ØÂÜôËæìÂá∫Áä∂ÊÄÅÊàêÂäüÔºö
                        var revData1 = cmd.CheckReceiceData(writeOutputResponse);
                        var oneTestName1 = $"一键测试：写第【{xh}】路状态【{outputState1[0]}】";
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
                        //ËæìÂÖ•xxË∑Ø,‰ΩøÁî®ËØªËæìÂÖ•Â∫îÁ≠îÊåá‰ª§|‰∏ªÊú∫Âú∞ÂùÄ|ÂäüËÉΩÁ†Å=0x49|Êï∞ÊçÆÂüüÈïøÂ∫¶=2
                        //| ÁªßÁîµÂô®1Áä∂ÊÄÅ | ËæìÂÖ•Á´ØÂè£1Áä∂ÊÄÅ
                        //‰∏ª0x01ÂÜôËæìÂá∫Âú∞ÂùÄ[2Ë∑ØÊòØ05]:Á¨¨1Ë∑ØÂÜôËæìÂá∫09Âêó(2~8Ë∑ØÁî®)
                        uint jdqIndex = xh;
                        if (xh == 5)
                        {
                            jdqIndex = 1;
                        }
                        else if (xh == 6)
                        {
                            jdqIndex = 2;
                        }
                        byte[] readInput2 = cmd.GetReadInputStateCmd(deviceAddress, 0x01/**µ•ª˙µÿ÷∑**/, jdqIndex);
                        //Á¨¨Âá†Ë∑ØÁä∂ÊÄÅ: Ê≠£ÂèçÂà∂Ê≠£||Ê≠£Âà∂Ê≠£ËøîÂõû
                        //ÂèëÈÄÅÊåá‰ª§
                        var readInputResponse = await App.TcpHelper.SendAndReceviceData(readInput2, 100, 100, 100);
                        //Á°ÆÂÆöÂ∑•Êìç
                        var revData2 = cmd.CheckReceiceData(readInputResponse);
                        var oneTestName2 = $"一键测试：第【{jdqIndex}】路";
                        if (revData2["DataCorrect"] == "true")
                        {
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

                        //ËØªËÆ°Êï∞ÂèÇÊï∞
                        //‰∏ª0x01
                        //ÂäüËÉΩÁ†Å=0x51,
                        //Êï∞ÊçÆÂüüÈïøÂ∫¶=0x02
                        //| ÁªßÁîµÂô®1Áä∂ÊÄÅ | ËæìÂÖ•Á´ØÂè£1Áä∂ÊÄÅ ÊåáÂÆöÁ¨¨Âá†Ë∑Ø
                        byte[] readOutputCount = cmd.GetReadCountParamCmd(deviceAddress, 0x01/**µ•ª˙µÿ÷∑**/, jdqIndex);
                        //ÂèëÈÄÅÊåá‰ª§
                        var readCountResponse = await App.TcpHelper.SendAndReceviceData(readOutputCount, 100, 100, 100);
                        //Á°ÆÂÆöÂ∑•Êìç
                        var revData3 = cmd.CheckReceiceData(readCountResponse);
                        var oneTestName3 = $"一键测试：第【{jdqIndex}】路";
                        if (revData3["DataCorrect"] == "true")
                        {
                            uint countvalues = cmd.BytesToUInt(readCountResponse[10], readCountResponse[11], readCountResponse[12], readCountResponse[13]);
                            mo.CountArray[jdqIndex - 1].Values = countvalues;
                            App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName3}计数【{countvalues}】，成功！");
                        }
                        else
                        {
                            App.AddSystemLog(LogLevelEnum.Info, $"{oneTestName3}计数无返回，失败！");
                            failIndex++;
                        }

                        System.Threading.Thread.Sleep(500);
                    }
                }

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
                    App.AddSystemLog(LogLevelEnum.Info, "一键测试失败!");
                }
                var SettingResults = await App.TcpHelper.StartAutoRead();

                if (SettingResults == false)
                {
                    App.AddSystemLog(LogLevelEnum.Info, $"TCP事件返回设置不成功，请联系管理员");
                    return;
                }

            }
            catch (Exception msg)
            {
                MessageBox.Show(msg.StackTrace);
                if (App.TcpHelper != null) await App.TcpHelper.StartAutoRead();
            }

        }
    }
}
