/*
 * Drives a device test page. Button handlers build command frames through SPYJZDW100BCmd and send
 * them with SendData to whichever serial, TCP client and TCP server links the App holds. Every
 * reply comes back through the three On...DataReceive overrides into ReceiveByte, which checks the
 * frame and dispatches on its action byte to a Handle method that writes the parsed values into
 * the bound MoData model. Continuous reads run on background threads that loop while a per-feature
 * bool flag stays true, and CommValidate refuses most actions while another such flag is set.
 * OutputStateThread repaints output indicators every 200 ms, and the one-key and RS-232 tests open
 * COM ports directly through sp and sp2.
 */
using CommandHelper;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TestToolMain;
using DORDAFEN;
using WuxianVersion = CYNOREL200A.WuxianVersion;
using WuxianXin = CYNOREL200A.WuxianXin;

namespace SPYJZDW100B
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
       
        /// <summary>
        /// Port used by the direct COM tests. SendSport2 and ReceiveSport2 set its PortName
        /// whenever it is closed, but HuTong assigns PortName1 only when it creates the object, so
        /// callers set it to null before switching ports.
        /// </summary>
        SerialPort sp;
        /// <summary>
        /// Second port for the HuTong loopback tests. It is created with PortName2 only when null,
        /// and HuTong closes it and sets it back to null when it finishes, whether or not the
        /// transfer succeeded.
        /// </summary>
        SerialPort sp2;
        /// <summary>
        /// Builds every outgoing frame and parses every reply. Its PRODUCT_CODE is also what
        /// GetProductCode reports to the base page.
        /// </summary>
        SPYJZDW100BCmd cmd = new SPYJZDW100BCmd();
        /// <summary>
        /// Card type sent by btnReadCard_Click. RadioButton_Checked sets it to 1, 2 or 3, and it
        /// starts at 1.
        /// </summary>
        uint Cardxh = 1;
        /// <summary>
        /// Keeps OutputStateThread looping. OnPageHide clears it to stop the repaint loop, and
        /// OnPageShow sets it again and starts a new thread.
        /// </summary>
        bool IsOutputState = true;
        List<ADPatternModel> ADPatternList = new List<ADPatternModel>();
        /// <summary>
        /// Three frequency bands are built in the constructor, each holding eight channel entries.
        /// cbRFVersion_SelectionChanged looks the selected band up here by xh.
        /// </summary>
        List<WuxianVersion> WuxianVersionList = new List<WuxianVersion>();
        /// <summary>
        /// View model bound as DataContext. Index 0 of OutputStateArray holds the combined state of
        /// all outputs, while indices 1 onward hold the individual channels addressed by the output
        /// commands.
        /// </summary>
        MoData mo = new MoData();


        public MainPage()
        {
            InitializeComponent();
            DataContext = mo; //视图初始化
            // Every model slot gets a fresh entry so the bindings have objects before any reply
            // arrives. The counter defaults are step 1, delay 0.01 and close 0.01, which are the
            // same values ReductThread later writes back to the device.
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                CountModel cm = new CountModel();
                cm.Values = 0;
                cm.ParamStepValues = 1;
                cm.ParamDelayValues = 0.01;
                cm.ParamCloseValues = 0.01;
                mo.CountArray[i] = cm;
            }
            // Direction counters start with zero in and out counts, and with 0.05 for both delay
            // and close.
            for (int i = 0; i < mo.CountFxArray.Count(); i++)
            {
                CountModel cm = new CountModel();
                cm.jinValues = 0;
                cm.chuValues = 0;
                cm.ParamStepValues = 1;
                cm.ParamDelayValues = 0.05;
                cm.ParamCloseValues = 0.05;
                mo.CountFxArray[i] = cm;
            }
            // A state of -1 marks a value as not read yet. For output entries, OutputStateThread
            // paints that value grey.
            for (int i = 0; i < mo.InputStateArray.Count(); i++)
            {
                StateModel sm = new StateModel();
                sm.State = -1;
                mo.InputStateArray[i] = sm;
            }
            
            // Output entries start unknown, with 0.1 for both blink times. These match the blink
            // times ReductThread restores.
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                StateModel sm = new StateModel();
                sm.State = -1;
                sm.TwinkOFF = 0.1;
                sm.TwinkON = 0.1;
                mo.OutputStateArray[i] = sm;
            }
            for (int i = 0; i < mo.ADArray.Count(); i++)
            {
                ADModel am = new ADModel();
                am.values = 0;
                mo.ADArray[i] = am;
            }
            ADPatternList.Add(new ADPatternModel { PatternValues = (int)AD_PatternEnum.单端, PatternName = "单端" });
            ADPatternList.Add(new ADPatternModel {PatternValues=(int)AD_PatternEnum.差分,PatternName="差分" });
            cbADPattern.ItemsSource = ADPatternList;
            cbADPattern.SelectedValue = 0;
            // Band labels start at 427.5 MHz. Each band is 3.5 MHz wide, and the next band starts
            // 0.5 MHz after the previous one ends, so band xh 1 is labelled "427.5M-431M".
            double smaleValue = 427.5;
            for (int i = 0; i < 3; i++)
            {
                WuxianVersion versionModel = new WuxianVersion();
                versionModel.xh = i+1;
                // Each band starts i*4 MHz above 427.5. For i = 1 the start is 431.5, and the
                // label end is 427.5 + 2*3.5 + 0.5 = 435, giving "431.5M-435M".
                double xSmaleValue = smaleValue + (i * 3.5 + i * 0.5);
                versionModel.xhName = xSmaleValue + "M-" + (smaleValue + (((i+1) * 3.5) + i * 0.5))+"M";
                versionModel.WuxianXinList = new List<WuxianXin>();
                // Eight channels, 0 to 7, are spaced 0.5 MHz apart from the band start. In the
                // first band, channel 7 reads "(7)431MHz", which equals the band's upper edge.
                for (int j = 0; j <= 7; j++)
                {
                    WuxianXin wuxianXin = new WuxianXin();
                    wuxianXin.xh = j;
                    wuxianXin.xhName = "("+j+")" + (xSmaleValue + (j * 0.5)) + "MHz";
                    versionModel.WuxianXinList.Add(wuxianXin);
                }
                WuxianVersionList.Add(versionModel);
            }

            cbRFVersion.ItemsSource = WuxianVersionList;
            // Any selection change this causes runs cbRFVersion_SelectionChanged, which fills
            // cbRFChannel with that band's channels.
            cbRFVersion.SelectedValue = 2;

            // Power levels are kept as strings because HandleReadRFParam assigns the power field
            // of a reply, which is text, straight to SelectedItem.
            string[] Power = { "0", "1", "2", "3", "4", "5", "6","7" };
            cbRFPower.ItemsSource = Power;
            cbRFPower.SelectedItem = "0";
            // The thread is a background thread, so the repaint loop does not keep the process
            // alive after the window closes.
            Thread outputThread = new Thread(OutputStateThread)
            {
                IsBackground = true
            };
            outputThread.Start();

        }

        /// <summary>
        /// Runs until IsOutputState is cleared and maps each output's State to a color on every
        /// pass. State 1 is green and 0 is black. State 2 alternates between green and transparent,
        /// so a flashing output completes one blink every 400 ms. Any other value, including the
        /// initial -1, is grey.
        /// </summary>
        private void OutputStateThread()
        {
            while (IsOutputState)
            {
                for (int i = 0; i < mo.OutputStateArray.Count(); i++)
                {
                    int state = mo.OutputStateArray[i].State;
                    if (state == 1)
                    {
                        mo.OutputStateArray[i].Color = "green"; //开启
                    }
                    else if (state == 0)//关闭
                    {
                        mo.OutputStateArray[i].Color = "black";
                    } 
                    else if (state == 2) //闪烁
                    {
                        // Flashing works by flipping the color on each pass, so an entry that was
                        // black or grey before turns green on its first flashing pass.
                        if (mo.OutputStateArray[i].Color=="green")
                        {
                            mo.OutputStateArray[i].Color = "Transparent";
                        }
                        else
                        {
                            mo.OutputStateArray[i].Color = "green";
                        }
                    }
                    else //未知
                    {
                        mo.OutputStateArray[i].Color = "#cccccc";
                    }
                   
                }
                Thread.Sleep(200);
            }
        }

        #region 串口处理
        /// <summary>
        /// All three transports feed the same parser, so a reply is handled the same way whichever
        /// link carried it.
        /// </summary>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);

        }
        #endregion



        #region TCP客户端
        /// <summary>
        /// 数据接收
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            ReceiveByte(bytes);
        }
        #endregion

        #region TCP 服务端
        /// <summary>
        /// 数据接收
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="bytes"></param>
        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            ReceiveByte(bytes);

        }
        #endregion

        /// <summary>
        /// Validates one received frame and routes it by action code. A valid frame goes to the
        /// matching Handle method, or, for plain write acknowledgements, just produces a log line.
        /// An invalid frame logs the rejection reason.
        /// </summary>
        private void ReceiveByte(byte[] bytes)
        {
            // The frame is processed only when the DataCorrect entry is the string "true".
            // Otherwise, DataNotCorrectReason is written to the serial log.
            Dictionary<string, string> dic = cmd.CheckReceiceData(bytes);
            if (dic["DataCorrect"] == "true")
            {
                // Byte 6 holds the action code. Most handlers then read byte 9 as the channel,
                // group or selector index.
                switch (bytes[6])
                {
                    case SPYJZDW100BCmd.ACTION_READ_CARD://读产品参数
                        HandleReadCard(bytes);
                        break;

                    case SPYJZDW100BCmd.ACTION_READ_CountParam://读计数值/参数
                        HandleReadCountParam(bytes);
                        break;
                    case SPYJZDW100BCmd.ACTION_WRITE_COUNTParam://写计数值/参数
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "写计数值/参数成功");
                        break;
                    case SPYJZDW100BCmd.ACTION_READ_FxCount://读带方向计数值
                        HandleReadFxCount(bytes);
                        break;
                    case SPYJZDW100BCmd.ACTION_WRITE_FxCount: //写带方向计数值
                        // Byte 9 of a direction-counter write acknowledgement is the group number
                        // that was written.
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"写第{bytes[9]}组带方向计数值成功");
                        break;
                    case SPYJZDW100BCmd.ACTION_READ_INPUTSTATE://读输入状态
                        HandleReadInputState(bytes);
                        break;
                    case SPYJZDW100BCmd.ACTION_READ_OUTPUTSTATE://读输出状态参数
                        HandleReadOutputStateParam(bytes);
                        break;
                    case SPYJZDW100BCmd.ACTION_WRITE_OUTPUTSTATE://写输出状态参数
                        HandleWriteOutputStateParam(bytes);
                        break;
                    case SPYJZDW100BCmd.ACTION_READ_ADValues://读AD采集
                        HandleReadAD(bytes);
                        break;
                    case SPYJZDW100BCmd.ACTION_WRITE_ADValues://写AD采集模式
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"写AD采集模式成功");
                        break;
                    case SPYJZDW100BCmd.ACTION_READ_RFPARAM://读RF工作参数
                        HandleReadRFParam(bytes);
                        break;
                    case SPYJZDW100BCmd.ACTION_WRITE_RFPARAM://写RF工作参数
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"写RF参数成功");
                        break;
                    case SPYJZDW100BCmd.ACTION_READ_ADDRESS://读远程地址
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"读地址成功");
                        break;
                    case SPYJZDW100BCmd.ACTION_WRITE_ADDRESS://写远程地址
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"写地址成功");
                        break;
                    // Action 0x21 is accepted and ignored.
                    case 0x21://卡号
                        break;
                    default:
                        // An action byte with no case here is logged as an unknown product.
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"未找到相关产品");
                        break;

                }
            }
            else
            {
                App.AddSerialPortLog(LogEntity.LogLevelEnum.Fail, dic["DataNotCorrectReason"]);
                // Frames that fail the check and do not start with either of these two header
                // bytes are also shown as GB2312 text, so plain text sent by the device appears in
                // the system log.
                if (bytes[0] != 0x2a && bytes[0] != 0x3A)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, Encoding.GetEncoding("gb2312").GetString(bytes));
                }
            }
        }


        /// <summary>
        /// 同时向串口、TCP客户端、TCP服务端发送数据
        /// </summary>
        /// <param name="redata"></param>
        public void SendData(byte[] redata)
        {
            // The serial and TCP client helpers are skipped when null, and the server send is
            // always attempted, so one command goes out on every available link.
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }
        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }

        /// <summary>
        /// Leaving the page clears the polling flags and the repaint flag, and each loop exits
        /// after its current sleep. The one-key test flag is left as it is.
        /// </summary>
        public override void OnPageHide()
        {
            IsReadInputState = false;
            IsReadOutputState = false;
            IsReadCountValues = false;
            IsOutputState = false;
            IsReadFxCountValues = false;
            IsReadADValues = false;
        }

        public override void OnPageShow()
        {
            // The repaint thread is restarted only if OnPageHide stopped it, so showing the page
            // repeatedly does not start parallel repaint loops.
            if (!IsOutputState) { IsOutputState = true; new Thread(OutputStateThread) { IsBackground = true }.Start(); }
        }

        #region 计数值
        bool IsReadCountValues = false;
        /// <summary>
        /// Passing its own key lets CommValidate accept the click while this poll runs, so the same
        /// button both starts and stops it. The button's DataContext mirrors the running state.
        /// </summary>
        private void btnReadCount_Click(object sender, RoutedEventArgs e)
        {

            if (!CommValidate("IsReadCountValues"))
            {
                return;
            }
            if (IsReadCountValues)
            {
                IsReadCountValues = false;
                btnReadCount.DataContext = false;
            }
            else
            {
                IsReadCountValues = true;
                btnReadCount.DataContext = true;
                Thread readCountThread = new Thread(ReadCountThread)
                {
                    IsBackground = true
                };
                readCountThread.Start();
            }
        }
        /// <summary>
        /// Requests index 9 once a second. HandleReadCountParam treats replies with index 1 to 9 as
        /// counter values.
        /// </summary>
        private void ReadCountThread()
        {
            while (IsReadCountValues)
            {
                byte[] CmdCode = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 1, 9);
                SendData(CmdCode);
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Sends the current Values of every counter with index 9, in CountArray order.
        /// </summary>
        private void btnWriteCount_Click(object sender, RoutedEventArgs e)
        {

            if (!CommValidate())
            {
                return;
            }
            uint[] values = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                values[i] = mo.CountArray[i].Values;
            }
            byte[] CmdCode = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 1, 9, values);
            SendData(CmdCode);

        }

        /// <summary>
        /// Index 19 selects the parameter block. Replies with index 11 to 19 are parsed as step,
        /// delay and close lists.
        /// </summary>
        private void btnReadCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] CmdCode = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 1, 19);
            SendData(CmdCode);
        }

        /// <summary>
        /// Step, delay and close are gathered into three parallel arrays, so element i of each
        /// belongs to CountArray[i].
        /// </summary>
        private void btnWriteCountParam_Click(object sender, RoutedEventArgs e)
        {

            if (!CommValidate())
            {
                return;
            }
            uint[] values = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                values[i] = mo.CountArray[i].ParamStepValues;
            }
            double[] delays = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                delays[i] = mo.CountArray[i].ParamDelayValues;
            }
            double[] closes = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                closes[i] = mo.CountArray[i].ParamCloseValues;
            }
            byte[] CmdCode = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 1, 19, values, delays, closes);
            SendData(CmdCode);
        }

        /// <summary>
        /// Byte 9 picks the reply type. Values 1 to 9 carry comma-separated counter values, and 11
        /// to 19 carry three comma-separated lists for step, delay and close. Any other index is
        /// logged together with the raw frame in hex.
        /// </summary>
        private void HandleReadCountParam(byte[] redata)
        {
            if (redata[9] > 0 && redata[9]<=9)
            {
                string CountKey = "CountKey";
                Dictionary<string, string> dic = cmd.HandleReadCountResponse(redata, CountKey);
                if (dic != null)
                {
                    // Values are assigned by position, so the first field goes to CountArray[0]. A
                    // null dictionary leaves the model unchanged.
                    string[] CountValuesArray = dic[CountKey].Split(',');
                    for (int i = 0; i < CountValuesArray.Count(); i++)
                    {
                        mo.CountArray[i].Values = cmd.strTouints(CountValuesArray[i]);
                    }
                }
            }
            else if (redata[9] >=11 && redata[9] <= 19)
            {
                #region key
                string StepKey = "StepKey";
                string DelayKey = "DelayKey";
                string CloseKey = "CloseKey";
                #endregion
                // The three keys name the dictionary entries the parser fills with the step, delay
                // and close lists.
                Dictionary<string, string> dic = cmd.HandleReadCountParamResponse(redata, StepKey, DelayKey, CloseKey);
                if (dic != null)
                {
                    #region step
                    string[] StepValuesArray = dic[StepKey].Split(',');
                    for (int i = 0; i < StepValuesArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamStepValues = cmd.strTouints(StepValuesArray[i]);
                    }
                    #endregion

                    #region delay
                    string[] delayValuesArray = dic[DelayKey].Split(',');
                    for (int i = 0; i < StepValuesArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamDelayValues = cmd.strTodouble(delayValuesArray[i]);
                    }
                    #endregion

                    #region Close
                    string[] CloseValuesArray = dic[CloseKey].Split(',');
                    for (int i = 0; i < StepValuesArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamCloseValues = cmd.strTodouble(CloseValuesArray[i]);
                    }
                    #endregion
                }
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail,$"读计数值/参数序号不正确，返回指令:{BaseCmd.ByteToHexString(redata)}");
            }
        }
        #endregion

        #region 带方向计数值
        /// <summary>
        /// Running flag for the direction-counter poll, also checked by CommValidate.
        /// </summary>
        bool IsReadFxCountValues = false;
        private void btnReadFxCount_Click(object sender, RoutedEventArgs e)
        {

            if (!CommValidate("IsReadFxCountValues"))
            {
                return;
            }
            if (IsReadFxCountValues)
            {
                IsReadFxCountValues = false;
                btnReadFxCount.DataContext = false;
            }
            else
            {
                IsReadFxCountValues = true;
                btnReadFxCount.DataContext = true;
                Thread readFxCountThread = new Thread(ReadFxCountThread)
                {
                    IsBackground = true
                };
                readFxCountThread.Start();
            }
        }
        /// <summary>
        /// Polls each direction-counter group in turn, from 1 up to the number of CountFxArray
        /// entries, 500 ms apart, and repeats until the flag clears. With four groups, one full
        /// sweep takes about 2 s.
        /// </summary>
        private void ReadFxCountThread()
        {
            while (IsReadFxCountValues)
            {
                for (uint i = 1; i <= mo.CountFxArray.Count(); i++)
                {
                    byte[] CmdCode = cmd.GetReadFxCountCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, i);
                    SendData(CmdCode);
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Byte 9 is the group number from 1 to 4, and the reply fills the in and out counts of
        /// entry group-1. For example, group 3 updates CountFxArray[2]. Group numbers beyond the
        /// array length are ignored.
        /// </summary>
        private void HandleReadFxCount(byte[] redata)
        {
            if (redata[9] > 0 && redata[9] <= 4)
            {
                string jinCountKey = "jinCountKey";
                string chuCountKey = "chuCountKey";
                Dictionary<string, string> dic = cmd.HandleReadFxCountResponse(redata, jinCountKey, chuCountKey);
                if (dic != null && redata[9] <= mo.CountFxArray.Count())
                {
                    mo.CountFxArray[redata[9] - 1].jinValues = cmd.strTouints(dic[jinCountKey]);
                    mo.CountFxArray[redata[9] - 1].chuValues = cmd.strTouints(dic[chuCountKey]);                    
                }
            }
        }

        /// <summary>
        /// Writes each group in turn with 1-based group numbers and pauses 500 ms between frames.
        /// The pauses run inside the click handler, so the page waits about half a second per
        /// group.
        /// </summary>
        private void btnWriteFxCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            for (uint i = 0; i < mo.CountFxArray.Count(); i++)
            {
                byte[] CmdCode = cmd.GetWriteFxCountCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, i+1, mo.CountFxArray[i].jinValues, mo.CountFxArray[i].chuValues);
                SendData(CmdCode);
                Thread.Sleep(500);
            }

        }
        #endregion

        #region 输入状态        
        bool IsReadInputState = false;
        private void btnReadInputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadInputState"))
            {
                return;
            }
            if (IsReadInputState)
            {
                IsReadInputState = false;
                btnReadInputState.DataContext = false;
            }
            else
            {
                IsReadInputState = true;
                btnReadInputState.DataContext = true;
                Thread readInputThread = new Thread(ReadInputStateThread)
                {
                    IsBackground = true
                };
                readInputThread.Start();
            }
        }
        /// <summary>
        /// Requests the input block at index 17 once a second. Replies are handled by
        /// HandleReadInputState.
        /// </summary>
        private void ReadInputStateThread()
        {
            while (IsReadInputState)
            {
                byte[] CmdCode = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 1, 17);
                SendData(CmdCode);
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Input states are the 16 bytes starting at offset 10, and byte 10+i becomes
        /// InputStateArray[i]. If the array has more entries than bytes were available, nothing is
        /// updated.
        /// </summary>
        private void HandleReadInputState(byte[] redata)
        {
            byte[] InputValues = redata.Skip(10).Take(16).ToArray();
            for (int i = 0; i < mo.InputStateArray.Count(); i++)
            {
                if (mo.InputStateArray.Count() > InputValues.Count())
                {
                    return;
                }
                mo.InputStateArray[i].State = InputValues[i];
            }
        }
        #endregion

        #region 输出状态
        bool IsReadOutputState = false;

        /// <summary>
        /// Sends a single read at index 9 instead of toggling a poll. Its key only exempts this
        /// button's own flag from CommValidate.
        /// </summary>
        private void btnReadOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadOutputState"))
            {
                return;
            }
            byte[] CmdCode = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 9);
            SendData(CmdCode);
        }
        /// <summary>
        /// Loop body for a once-a-second output-state read that runs while IsReadOutputState is
        /// set.
        /// </summary>
        private void ReadOutputStateThread()
        {
            while (IsReadOutputState)
            {
                byte[] CmdCode = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 9);
                SendData(CmdCode);
                Thread.Sleep(1000);
            }
        }

        private void btnReadOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Index 19 asks for the output parameter block, which HandleReadOutputStateParam
            // parses when the reply carries index 11 to 19.
            byte[] CmdCode = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 19);
            SendData(CmdCode);
        }

        private void btnWriteOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // The arrays skip the combined entry at index 0. With nine entries, each array has
            // eight slots, and slot i comes from OutputStateArray[i + 1]. The pass where i + 1
            // reaches the count is skipped.
            uint[] Values = new uint[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray.Count())
                {
                    continue;
                }
                Values[i] = mo.OutputStateArray[i + 1].SaveFlag;

            }
            double[] TwinkOFF = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray.Count())
                {
                    continue;
                }
                TwinkOFF[i] = mo.OutputStateArray[i + 1].TwinkOFF;

            }
            double[] TwinkON = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray.Count())
                {
                    continue;
                }
                TwinkON[i] = mo.OutputStateArray[i + 1].TwinkON;


            }
            byte[] CmdCode = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 1, 19, Values, TwinkON, TwinkOFF);
            SendData(CmdCode);
        }
        /// <summary>
        /// Remembers the value last sent to all outputs, so HandleWriteOutputStateParam can apply
        /// it when the device acknowledges index 9.
        /// </summary>
        int AllOutputState = -1;
        /// <summary>
        /// Position in the three-click cycle of btnWriteOutputState2_Click: 1 sends all on, 2 sends
        /// all off, and 3 runs the sweep.
        /// </summary>
        int nums = 1;
        /// <summary>
        /// Each click advances nums. The first click sends on to all eight outputs with index 9,
        /// the second sends off, and the third resets to 1 and starts the per-channel sweep. The
        /// local model is not touched here; it changes only when the acknowledgement arrives.
        /// </summary>
        private void btnWriteOutputState2_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] OutputValues = new uint[8];
            byte[] CmdCodeValues = null;
            switch (nums)
            {
                case 1:
                    AllOutputState = 1;
                    for (int i = 0; i < OutputValues.Count(); i++)
                    {
                        OutputValues[i] = 1;
                    }
                    CmdCodeValues = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, OutputValues);
                    SendData(CmdCodeValues);
                    nums++;
                    break;
                case 2:
                    AllOutputState = 0;
                    for (int i = 0; i < OutputValues.Count(); i++)
                    {
                        OutputValues[i] = 0;
                    }
                    CmdCodeValues = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, OutputValues);
                    SendData(CmdCodeValues);
                    nums++;
                    break;
                case 3:
                    nums = 1;
                    Thread outputThread = new Thread(WriteOutputStateThread)
                    {
                        IsBackground = true
                    };
                    outputThread.Start();
                    break;

                default:
                    break;
            }
        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Clicking an output indicator sends the opposite of its current state to that single
        /// channel. For example, elOutState3 with State 1 sends 0 to channel 3, and any state other
        /// than 1 sends 1.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {

            if (!CommValidate())
            {
                return;
            }
            Ellipse el = sender as Ellipse;
            if (el == null)
            {
                return;
            }
            uint[] OutputValues = new uint[1];
            uint OutputID = 1;
            switch (el.Name)
            {
                case "elOutState1":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[1].State);
                    OutputID = 1;
                    break;
                case "elOutState2":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[2].State);
                    OutputID = 2;
                    break;
                case "elOutState3":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[3].State);
                    OutputID = 3;
                    break;
                case "elOutState4":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[4].State);
                    OutputID = 4;
                    break;
                case "elOutState5":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[5].State);
                    OutputID = 5;
                    break;
                case "elOutState6":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[6].State);
                    OutputID = 6;
                    break;
                case "elOutState7":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[7].State);
                    OutputID = 7;
                    break;
                case "elOutState8":
                    OutputValues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[8].State);
                    OutputID = 8;
                    break;
                default:
                    break;
            }
            // The model is not changed here. HandleWriteOutputStateParam toggles the channel when
            // the device acknowledges the write.
            byte[] CmdCode = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, OutputID, OutputValues);
            SendData(CmdCode);

        }
        private void btnWriteOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            Thread outputThread = new Thread(WriteOutputStateThread)
            {
                IsBackground = true
            };
            outputThread.Start();

        }

        /// <summary>
        /// The button text is changed through the dispatcher because this runs on a worker thread.
        /// Three rounds go over channels 1 to Count-1, switching each on and then off. After every
        /// write the thread waits 100 ms, requests the inputs at index 17 and waits 500 ms. With
        /// nine entries, that is 3 × 8 × 2 = 48 steps of about 0.6 s, roughly 29 s.
        /// </summary>
        private void WriteOutputStateThread()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "写入中...";
            }));

            for (int j = 0; j < 3; j++)
            {
                for (int i = 1; i < mo.OutputStateArray.Count(); i++)//循环8个
                {
                    for (int k = 0; k < 2; k++)
                    {
                        uint[] OutputValues = new uint[1];
                        if (k == 0)
                        {
                            OutputValues[0] = 1;
                        }
                        else
                        {
                            OutputValues[0] = 0;
                        }
                        // The loop index is turned into the uint channel number through
                        // strTouints, so channel i addresses the same output as
                        // OutputStateArray[i].
                        byte[] CmdCodeOutput = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, cmd.strTouints($"{i}"), OutputValues);
                        SendData(CmdCodeOutput);
                        Thread.Sleep(100);//暂停
                        byte[] CmdCodeInput = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 1, 17);
                        SendData(CmdCodeInput);
                        Thread.Sleep(500);//暂停,保证有返回结果
                    }
                }
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "轮询写输出状态";
            }));
        }
        /// <summary>
        /// 开关状态切换
        /// </summary>
        /// <param name="State"></param>
        /// <returns></returns>
        public int ChangeOutputState2(int State)
        {
            if (State == 1)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        #region
        /// <summary>
        /// Three-step cycle: on becomes flashing, flashing becomes off, and off becomes on, so 1 →
        /// 2, 2 → 0 and 0 → 1.
        /// </summary>
        public int ChangeOutputState(int State)
        {
            if (State == 1)
            {
                return 2;
            }
            else if (State == 2)
            {
                return 0;
            }
            else if (State == 0)
            {
                return 1;
            }
            else//默认显示开
            {
                return 1;
            }
        }
        #endregion


        /// <summary>
        /// Handles acknowledgements for output writes. Index 9 applies AllOutputState to every
        /// entry, including the combined one. Indices 1 to 8 toggle that channel with
        /// ChangeOutputState2. Other indices, such as the 19 used by the parameter write, only log
        /// success.
        /// </summary>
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
                    default:
                        break;
                }

            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "写输出参数成功!");
            }
        }

        /// <summary>
        /// Sets every entry, including the combined entry at index 0, to the same state.
        /// </summary>
        private void OutputStateChange(int state)
        {
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                mo.OutputStateArray[i].State = state;
            }
        }


        /// <summary>
        /// Index 1 to 9 carries comma-separated channel states, and value i goes to channel i+1,
        /// leaving index 0 for the combined state. Index 11 to 19 carries save flags and blink on
        /// and off times, stored the same way starting at entry 1.
        /// </summary>
        private void HandleReadOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 0x01 && redata[9] <= 0x09)//获取输出状态
            {
                string OutputStateKey = "OutputStateKey";

                Dictionary<string, string> dic = cmd.HandleReadOutputStateCmdResponse(redata, OutputStateKey);
                if (dic != null)
                {
                    // int.Parse throws on any non-numeric field, so every state field in the reply
                    // must be a plain integer.
                    int[] OutputStatevalues = Array.ConvertAll(dic[OutputStateKey].Split(','), int.Parse);
                    for (int i = 0; i < mo.OutputStateArray.Count(); i++)
                    {
                        if (i >= OutputStatevalues.Count())
                        {
                            continue;
                        }
                        mo.OutputStateArray[i + 1].State = OutputStatevalues[i];
                    }
                    // The combined entry takes a state only when every channel shares it. The
                    // checks run in order: all FIRST_ALARM_GREEN, then all CLOSE_BLACK, then all
                    // GREEN_FLASH. Any mix sets INIT, so seven channels green and one black gives
                    // INIT.
                    int ValuesNum = mo.OutputStateArray.Skip(1).ToArray().Where(item => item.State == (int)HardwareState.FIRST_ALARM_GREEN).Count();
                    if (ValuesNum == mo.OutputStateArray.Count() - 1)
                    {
                        mo.OutputStateArray[0].State = (int)HardwareState.FIRST_ALARM_GREEN;
                    }
                    else
                    {
                        ValuesNum = mo.OutputStateArray.Skip(1).ToArray().Where(item => item.State == (int)HardwareState.CLOSE_BLACK).Count();
                        if (ValuesNum == mo.OutputStateArray.Count() - 1)
                        {
                            mo.OutputStateArray[0].State = (int)HardwareState.CLOSE_BLACK;
                        }
                        else
                        {
                            ValuesNum = mo.OutputStateArray.Skip(1).ToArray().Where(item => item.State == (int)HardwareState.GREEN_FLASH).Count();
                            if (ValuesNum == mo.OutputStateArray.Count() - 1)
                            {
                                mo.OutputStateArray[0].State = (int)HardwareState.GREEN_FLASH;
                            }
                            else
                            {
                                mo.OutputStateArray[0].State = (int)HardwareState.INIT;
                            }
                        }
                    }
                }
            }
            else if (redata[9] >= 0x0B && redata[9] <= 0x13)//获取输出参数
            {
                #region key
                string SaveFlagKey = "SaveFlagKey";
                string TwinkONKey = "TwinkONKey";
                string TwinkOFFKey = "TwinkOFFKey";
                #endregion
                Dictionary<string, string> dic = cmd.HandleReadOutputParamCmdResponse(redata, SaveFlagKey, TwinkONKey,TwinkOFFKey);
                if (dic != null)
                {
                    #region SaveFlag
                    // Each list is split on commas and assigned by position from entry 1. The
                    // number of fields decides how many channels are updated.
                    string[] SaveFlagValuesArray = dic[SaveFlagKey].Split(',');
                    for (int i = 0; i < SaveFlagValuesArray.Count(); i++)
                    {
                        mo.OutputStateArray[i+1].SaveFlag = cmd.strTouints(SaveFlagValuesArray[i]);
                    }
                    #endregion

                    #region TwinkON
                    string[] TwinkONValuesArray = dic[TwinkONKey].Split(',');
                    for (int i = 0; i < TwinkONValuesArray.Count(); i++)
                    {
                        mo.OutputStateArray[i+1].TwinkON = cmd.strTodouble(TwinkONValuesArray[i]);
                    }
                    #endregion

                    #region TwinkOFF
                    string[] TwinkOFFValuesArray = dic[TwinkOFFKey].Split(',');
                    for (int i = 0; i < TwinkOFFValuesArray.Count(); i++)
                    {
                        mo.OutputStateArray[i+1].TwinkOFF = cmd.strTodouble(TwinkOFFValuesArray[i]);
                    }
                    #endregion
                }
            }
        }
        #endregion

        #region AD
        /// <summary>
        /// Running flag for the AD poll, also checked by CommValidate.
        /// </summary>
        bool IsReadADValues = false;
        private void btnReadAD_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadADValues"))
            {
                return;
            }
            if (IsReadADValues)
            {
                IsReadADValues = false;
                btnReadAD.DataContext = false;
            }
            else
            {
                IsReadADValues = true;
                btnReadAD.DataContext = true;
                Thread readADThread = new Thread(ReadADThread)
                {
                    IsBackground = true
                };
                readADThread.Start();
            }

        }
        /// <summary>
        /// Requests all AD channels with the Sample_All selector once a second.
        /// </summary>
        private void ReadADThread()
        {
            while (IsReadADValues)
            {
                byte[] Cmdcode = cmd.GetReadADCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, (uint)ADEnum.Sample_All);
                SendData(Cmdcode);
                Thread.Sleep(1000);
            }
        }
        private void btnReadADPattern_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] Cmdcode = cmd.GetReadADCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, (uint)ADEnum.Pattern);
            SendData(Cmdcode);
        }

        private void btnWriteADPattern_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // The selected pattern value is converted from its text form before being packed into
            // the AD write frame.
            uint values = cmd.strTouints(cbADPattern.SelectedValue.ToString());
            byte[] Cmdcode = cmd.GetWriteADCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, (uint)ADEnum.Pattern, values);
            SendData(Cmdcode);
        }

        /// <summary>
        /// Byte 9 says which AD value the reply carries. Sample_All fills ADArray by position,
        /// Sample_1 to Sample_4 each fill one slot, and Pattern updates the combo box through the
        /// dispatcher so the control is touched on the UI thread.
        /// </summary>
        private void HandleReadAD(byte[] bytes)
        {
            string valuesKey = "valuesKey";
            Dictionary<string, string> dic = cmd.HandleReadADResponse(bytes, valuesKey);
            if (dic != null)
            {
                string values = dic[valuesKey];
                int adSele = bytes[9];
                if (adSele == (int)ADEnum.Sample_All)
                {
                    string[] ADValuesArray = values.Split(',');
                    for (int i = 0; i < ADValuesArray.Count(); i++)
                    {
                        // Nothing is written unless the reply carries at least as many values as
                        // ADArray has slots.
                        if (ADValuesArray.Count() < mo.ADArray.Count())
                        {
                            continue;
                        }
                        mo.ADArray[i].values = cmd.strTouints(ADValuesArray[i]);
                    }
                }
                else if (adSele >= (int)ADEnum.Sample_1 && adSele <= (int)ADEnum.Sample_4)
                {
                    // The selector itself is used as a 1-based slot number, so selector 1 maps to
                    // ADArray[0]. Zero, or a selector beyond the array length, is dropped.
                    if (adSele > mo.ADArray.Count())
                    {
                        return;
                    }
                    if (adSele == 0 || adSele > mo.ADArray.Count())
                    {
                        return;
                    }
                    mo.ADArray[adSele - 1].values = cmd.strTouints(values);
                }
                else if (adSele == (int)ADEnum.Pattern)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        cbADPattern.SelectedValue = cmd.strTouints(values);
                    }));
                }
            }
        }

        #endregion

        #region RF参数
        private void btnReadRF_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Requests the RF switch, channel and power settings, which HandleReadRFParam shows in
            // the controls.
            byte[] cmdCode = cmd.GetReadRFParamCmd(App.DeviceLocalAddress, 1);
            SendData(cmdCode);

        }
        /// <summary>
        /// Switch value sent with the RF write: 1 when RFSwitchOpen is checked, otherwise 0.
        /// RadioButtonRF_Checked keeps it current.
        /// </summary>
        uint RFSwitchValues = 0;
        private void btnWriteRF_Click(object sender, RoutedEventArgs e)
        {

            if (!CommValidate())
            {
                return;
            }
            // The channel comes from the combo box value and the power from the selected string
            // item, matching how HandleReadRFParam sets them.
            uint rfChannel = cmd.strTouints(cbRFChannel.SelectedValue?.ToString());
            uint rfPower = cmd.strTouints(cbRFPower.SelectedItem?.ToString());
            byte[] cmdCode = cmd.GetWriteRFParamCmd(App.DeviceLocalAddress, 1, RFSwitchValues, rfChannel, rfPower);
            SendData(cmdCode);
        }


        /// <summary>
        /// The reply holds switch, channel and power as comma-separated text, and a reply with
        /// fewer than three fields is ignored. A switch field of "1" checks RFSwitchOpen, and
        /// anything else checks RFSwitchClose.
        /// </summary>
        private void HandleReadRFParam(byte[] redata)
        {
            string rfParamValuesKey = "RFParamKey";
            Dictionary<string, string> result = cmd.HandleReadRFParamCmdResponse(redata, rfParamValuesKey);
            if (result != null)
            {
                string rfParamValues = result[rfParamValuesKey];
                string[] RFParamValuesArray = rfParamValues.Split(',');
                if (RFParamValuesArray != null && RFParamValuesArray.Count() >= 3)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (RFParamValuesArray[0] == "1")
                        {
                            RFSwitchOpen.IsChecked = true;
                        }
                        else
                        {
                            RFSwitchClose.IsChecked = true;
                        }
                        cbRFChannel.SelectedValue = RFParamValuesArray[1];
                        cbRFPower.SelectedItem = RFParamValuesArray[2];
                    }));
                }
            }
        }

        private void RadioButtonRF_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null)
            {
                return;
            }

            if (rb.Name == "RFSwitchOpen")
            {
                RFSwitchValues = 1;
            }
            else
            {
                RFSwitchValues = 0;
            }
        }
        /// <summary>
        /// Rebuilds the channel list from the band in WuxianVersionList with the same xh, then
        /// selects channel value 7.
        /// </summary>
        private void cbRFVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbRFVersion.SelectedItem == null)
            {
                return;
            }
            WuxianVersion wuxian = cbRFVersion.SelectedItem as WuxianVersion;
            int xh = wuxian.xh;
            cbRFChannel.ItemsSource = WuxianVersionList.Find(item => item.xh == xh).WuxianXinList;
            cbRFChannel.SelectedValue = 7;
        }

        #endregion

        #region 读卡
        /// <summary>
        /// Maps the three card-type radio buttons to 1, 2 and 3. Any other radio button leaves
        /// Cardxh unchanged.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null)
            {
                return;
            }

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
            if (!CommValidate())
            {
                return;
            }
            byte[] cmdCode = cmd.GetReadCardCmd(App.DeviceLocalAddress, 1, Cardxh);
            SendData(cmdCode);
        }

        /// <summary>
        /// The card id from the reply is written to tbCard through the dispatcher, so the text box
        /// is updated on the UI thread.
        /// </summary>
        private void HandleReadCard(byte[] redata)
        {
            string CardIdKey = "CardIdKey";
            Dictionary<string, string> result = cmd.HandleReadCardCmdResponse(redata, CardIdKey);
            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    tbCard.Text = result[CardIdKey].ToString();
                }));


            }
        }
        #endregion

        #region 读写恢复

        /// <summary>
        /// Restoring defaults runs on a worker thread because it sleeps 500 ms between frames.
        /// </summary>
        private void btnReduct_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            Thread reductThread = new Thread(ReductThread)
            {
                IsBackground = true
            };
            reductThread.Start();
        }
        /// <summary>
        /// Writes factory values in a fixed order, about 500 ms apart: counters are set to zero,
        /// counter parameters to step 1 with delay and close 0.01, all outputs are switched on,
        /// output parameters get save flag 0 with both blink times 0.1, and finally the AD pattern
        /// currently selected is written.
        /// </summary>
        private void ReductThread()
        {

            uint[] CountValues = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                CountValues[i] = 0;
            }
            byte[] CmdCode = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 1, 9, CountValues);
            SendData(CmdCode);
            System.Threading.Thread.Sleep(500);
            uint[] ParamStepValues = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                ParamStepValues[i] = 1;
            }
            double[] ParamDelayValues = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                ParamDelayValues[i] = 0.01;
            }

            double[] ParamCloseValues = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                ParamCloseValues[i] = 0.01;
            }
            byte[] CmdCode2 = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 1, 19, ParamStepValues, ParamDelayValues, ParamCloseValues);
            SendData(CmdCode2);
            System.Threading.Thread.Sleep(500);
            uint[] OutputValues = new uint[8];
            // AllOutputState is set to 1 before the all-outputs write, so the index 9
            // acknowledgement turns every indicator on.
            AllOutputState = 1;
            for (int i = 0; i < OutputValues.Count(); i++)
            {
                OutputValues[i] = 1;
            }
            byte[] CmdCode3 = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, OutputValues);
            SendData(CmdCode3);
            System.Threading.Thread.Sleep(500);
            // As in btnWriteOutputParam_Click, the parameter arrays have one slot per channel,
            // excluding the combined entry at index 0.
            uint[] SaveFlagValues = new uint[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray.Count())
                {
                    continue;
                }
                SaveFlagValues[i] = 0;

            }
            double[] TwinkOFFValues = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray.Count())
                {
                    continue;
                }
                TwinkOFFValues[i] = 0.1;

            }
            double[] TwinkONValues = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if ((i + 1) >= mo.OutputStateArray.Count())
                {
                    continue;
                }
                TwinkONValues[i] = 0.1;


            }
            byte[] CmdCode4 = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 1, 19, SaveFlagValues, TwinkONValues, TwinkOFFValues);
            SendData(CmdCode4);
            // The AD pattern write reads cbADPattern, so it runs through the dispatcher on the UI
            // thread. The current selection is written, not a fixed default.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                uint values = cmd.strTouints(cbADPattern.SelectedValue.ToString());
                byte[] Cmdcode = cmd.GetWriteADCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, (uint)ADEnum.Pattern, values);
                SendData(Cmdcode);
            }));
        }
        #endregion

        #region 测试代码------------------------------------------------

        /// <summary>
        /// 检查串口 是否打开 数据验证
        /// </summary>
        /// <returns></returns>
        public bool CommValidate(string key = "",bool isYzCK=true)
        {

            if (isYzCK)
            {
                if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "未打开串口或TCP或未选择TCP连接!");
                    return false;
                }
            }
            else
            {
                if (App.SerialPortHelper != null)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "一键测试请关闭上方串口，否则会影响一键测试的功能!");
                    return false;
                }
            }
            if (IsReadInputState && key!= "IsReadInputState")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "正在读输入状态，请先关闭!");
                btnReadInputState.Focus();
                return false;
            }
            if (IsReadOutputState && key != "IsReadOutputState")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "正在读输出状态，请先关闭!");
                btnReadOutputState.Focus();
                return false;
            }
            if (IsReadCountValues && key != "IsReadCountValues")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "正在读计数值，请先关闭!");
                btnReadCount.Focus();
                return false;
            }
            if (IsReadFxCountValues && key != "IsReadFxCountValues")
            {

                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "正在读带方向计数值，请先关闭!");
                btnReadFxCount.Focus();
                return false;
            }
            if (IsReadADValues && key != "IsReadADValues")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "正在读AD值，请先关闭!");
                btnReadAD.Focus();
                return false;
            }
            if (IsOneTest && key != "IsOneTest")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "正在一键测试，请先关闭!");
                btnOneTest.Focus();
                return false;
            }
          
           
            return true;
        }

        #region 一键测试
        /// <summary>
        ///  串口一
        /// </summary>
        string PortName1 = "COM1";
        /// <summary>
        /// 串口二
        /// </summary>
        string PortName2 = "COM2";
        /// <summary>
        /// Running flag for the one-key test. While it is set, CommValidate blocks every other
        /// command.
        /// </summary>
        bool IsOneTest = false;
        /// <summary>
        /// Count of failed checks in the current one-key or RS-232 test. Zero at the end means the
        /// test passed.
        /// </summary>
        int failIndex = 0;
        /// <summary>
        /// Toggles the one-key test, and failIndex is reset on every click. Passing isYzCK false
        /// means the click is refused while the main serial port is open.
        /// </summary>
        private void btnOneTest_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsOneTest",false))
            {
                return;
            }
            failIndex = 0;
            if (IsOneTest)
            {
                IsOneTest = false;
                btnOneTest.DataContext = false;
            }
            else
            {
                IsOneTest = true;
                btnOneTest.DataContext = true;
                Thread oneTestThread = new Thread(OneTestThread)
                {
                    IsBackground = true
                };
                oneTestThread.Start();
            }
        }
        /// <summary>
        /// Talks to the device directly on COM1, one request and reply at a time through
        /// SendTestData. For each output channel it writes on and then off, and after each write
        /// reads back the mapped input and that input's counter. It then runs the COM1/COM2
        /// loopback in both directions. Every failed step adds to failIndex, and the loops stop
        /// early when IsOneTest is cleared.
        /// </summary>
        private void OneTestThread()
        {
            // The address is captured once, so every frame in this run uses the same device
            // address.
            uint localAddress = App.DeviceLocalAddress;

            PortName1 = "COM1";
            //写输出状态，并读输入状态
            for (uint i = 1; i < mo.OutputStateArray.Count() && IsOneTest; i++)//循环8个
            {
                // When k is 0 the step writes on, and when k is 1 it writes off. Each step checks
                // the write reply, the input state and the counter.
                for (int k = 0; k < 2 && IsOneTest; k++)
                {
                    uint[] OutputValues = new uint[1];
                    if (k == 0)
                    {
                        OutputValues[0] = 1;
                    }
                    else
                    {
                        OutputValues[0] = 0;
                    }
                    byte[] CmdCodeOutput = cmd.GetWriteOutputStateCmd(localAddress, 1, i, OutputValues);

                    byte[] Bytes = SendTestData(PortName1, CmdCodeOutput);

                    string msg = $"一键测试：写第【{i}】路状态【{OutputValues[0]}】";
                    Dictionary<string, string> dicCheck = cmd.CheckReceiceData(Bytes);
                    if (dicCheck["DataCorrect"] == "true")
                    {
                        // The model records the value that was written, but only when the reply
                        // frame passes the check.
                        mo.OutputStateArray[i].State = cmd.strToints($"{OutputValues[0]}");
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"{msg}成功！");
                    }
                    else
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"{msg}失败！");
                        failIndex++;
                    }
                     Thread.Sleep(100);//暂停后读输入状态

                    // Outputs 7 and 8 are read back on inputs 1 and 2, and outputs 1 to 6 use the
                    // same number. For example, output 8 is checked against input 2 and counter 2.
                    uint channel = i;
                    if (i == 7)
                    {
                        channel = 1;
                    }
                    else if (i == 8)
                    {
                        channel = 2;
                    }
                    byte[] CmdCodeInput = cmd.GetReadInputStateCmd(localAddress, 1, channel);
                    byte[] Bytes2 = SendTestData(PortName1, CmdCodeInput);

                    string msg2 = $"一键测试：第【{channel}】路";
                    Dictionary<string, string> dicCheck2 = cmd.CheckReceiceData(Bytes2);
                    if (dicCheck2["DataCorrect"] == "true")
                    {

                        if (Bytes2[10] == k) //因为内部有反向，所以这里输入输出判断是反的
                        {
                            // Input slots are 0-based, so channel 1 is stored in
                            // InputStateArray[0].
                            mo.InputStateArray[channel - 1].State = Bytes2[10];
                            App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"{msg2}输入状态与输出状态相符合，成功！");
                        }
                        else
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"{msg2}输入状态与输出状态不符合，失败！");
                            failIndex++;
                        }
                    }
                    else
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"{msg2}输入状态无返回，失败！");
                        failIndex++;
                    }
                    Thread.Sleep(100);//暂停后读计数值

                    //读计数值
                    byte[] CmdCodeCountValues = cmd.GetReadCountParamCmd(localAddress, 1, channel);
                    byte[] Bytes3 = SendTestData(PortName1, CmdCodeCountValues);

                    string msg3 = $"一键测试：第【{channel}】路";
                    Dictionary<string, string> dicCheck3 = cmd.CheckReceiceData(Bytes3);
                    if (dicCheck3["DataCorrect"] == "true")
                    {
                        // The counter value is taken from reply bytes 10 to 13 and stored in slot
                        // channel-1.
                        uint values =cmd.BytesToUInt(Bytes3[10], Bytes3[11], Bytes3[12], Bytes3[13]);
                        mo.CountArray[channel-1].Values = values;
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"{msg3}计数【{values}】，成功！");
                    }
                    else
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"{msg3}计数无返回，失败！");
                        failIndex++;
                    }
                     Thread.Sleep(500);//暂停
                }
            }
            // A test cancelled during the channel loop stops here, without running the loopback or
            // reporting a result.
            if (!IsOneTest)
            {
                return;
            }
            // Setting both ports to null makes HuTong create fresh ones, and creation is the only
            // point where it assigns PortName1 and PortName2.
            sp = null;
            sp2 = null;
            PortName1 = "COM1";
            PortName2 = "COM2";
            string Str = "COM1==>COM2互通测试";
            byte[] huTongResult = HuTong(Str, true);
            // byteToasc decodes the received bytes. The test passes only when they equal the sent
            // text exactly, so a partial read fails.
            if (cmd.byteToasc(huTongResult) == Str)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"一键测试：{Str}成功！");
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"一键测试：{Str}失败！");
                failIndex++;
            }
            Thread.Sleep(100);
            string Str2 = "COM2==>COM1互通测试";
            byte[] huTongResult2 = HuTong(Str2, false );
            if (cmd.byteToasc(huTongResult2) == Str2)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"一键测试：{Str2}成功！");
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"一键测试：{Str2}失败！");
                failIndex++;
            }
            // Only a run with no failures clears IsOneTest and resets the button. After any
            // failure the flag stays set, so CommValidate keeps blocking other commands until the
            // button is clicked again.
            if (failIndex == 0)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"一键测试成功!");
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    btnOneTest.DataContext = false;
                }));
                IsOneTest = false;
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"一键测试失败!");
            }
            //测试结束
        }
        #endregion
        #region 232测试
        /// <summary>
        /// Runs the same two-way loopback as the end of the one-key test, but between COM2 and
        /// COM3, directly in the click handler. Its waits therefore happen on the calling thread.
        /// </summary>
        private void btn232Test_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("",false))
            {
                return;
            }
            failIndex = 0;
            sp = null;
            sp2 = null;
            PortName1 = "COM2";
            PortName2 = "COM3";
            string Str = "COM2==>COM3互通测试";
            byte[] huTongResult = HuTong(Str, true);
            if (cmd.byteToasc(huTongResult) == Str)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"232测试：{Str}成功！");
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"232测试：{Str}失败！");
                failIndex++;
            }
            Thread.Sleep(100);
            string Str2 = "COM3==>COM2互通测试";
            byte[] huTongResult2 = HuTong(Str2, false);
            if (cmd.byteToasc(huTongResult2) == Str2)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"232测试：{Str2}成功！");
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"232测试：{Str2}失败！");
                failIndex++;
            }
            if (failIndex == 0)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"232测试：成功！");

            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, $"232测试：失败！");
            }
        }
        #endregion
         private void btnADTest_Click(object sender, RoutedEventArgs e)
        {
            // One-shot read of all AD channels, sent over the shared links, with the reply handled
            // by HandleReadAD.
            byte[] Cmdcode = cmd.GetReadADCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, (uint)ADEnum.Sample_All);
            SendData(Cmdcode);
        }

        /// <summary>
        /// 发送数据并接受返回结果
        /// </summary>
        /// <param name="PortName">串口号</param>
        /// <param name="data">发送数据</param>
        /// <param name="delayTime">接受时间</param>
        /// <returns></returns>
        public byte[] SendTestData(string PortName,byte[] data,int delayTime= 300)
        {
            // Writes the frame, then reads whatever arrived within delayTime milliseconds.
            // ReceiveSport2 closes sp afterwards, so the next call reopens it under the given
            // name.
            SendSport2(PortName, data);
            return ReceiveSport2(PortName1, delayTime);
        }
        /// <summary>
        /// 发送自定义串口数据
        /// </summary>
        /// <param name="PortName">串口号</param>
        /// <param name="data">数据</param>
        public void SendSport2(string PortName,byte[] data)
        {
            // Reuses sp and opens it under PortName when it is closed. A failure to open or write
            // is logged and swallowed, so the caller goes on to the read.
            try
            {
                if (sp == null)
                {
                    sp = new SerialPort();
                }
                if(!sp.IsOpen)
                {
                    sp.PortName = PortName;
                    sp.Open();
                }
                sp.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "SendSport2 错误:" + ex.Message);
            }

        }
        /// <summary>
        /// 接收自定义串口数据
        /// </summary>
        /// <param name="PortName">串口号</param>
        /// <param name="delayTime">接受时间</param>
        /// <returns></returns>
        public byte[] ReceiveSport2( string PortName,int delayTime=300)
        {
            // Waits delayTime and then takes every byte buffered by that moment. Bytes arriving
            // after the wait are not part of the result. The port is closed after each read, and
            // any exception returns null.
            try
            {
                if (sp == null)
                {
                    sp = new SerialPort();
                }
                if (!sp.IsOpen)
                {
                    sp.PortName = PortName;
                    sp.Open();
                }

                Thread.Sleep(delayTime);
                byte[] Bytes = new byte[sp.BytesToRead];
                sp.Read(Bytes, 0, Bytes.Length);
                sp.Close();
                return Bytes;
            }
            catch (Exception ex)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "ReceiveSport2 错误:" + ex.Message);
                return null;
            }

        }

        /// <summary>
        ///串口相互通讯测试
        /// </summary>
        /// <param name="str">发送数据</param>
        /// <param name="port1ToPort2">false是PortName2向PortName1发送数据 true是PortName1向PortName2发送数据</param>
        /// <param name="delayTime">接受时间</param>
        /// <returns></returns>
        public byte[] HuTong(string str,bool port1ToPort2,int delayTime= 300)
        {
            // Each call keeps both ports open for only one transfer. PortName1 and PortName2 are
            // applied only when a port object is created, and both ports are closed and set to
            // null on success or failure. The sender writes the ASCII bytes of str, and after
            // delayTime the receiver's buffered bytes are returned. null signals an exception.
            try
            {
                if (sp == null)
                {
                    sp = new SerialPort();
                    sp.PortName = PortName1;
                }
                if (!sp.IsOpen)
                {
                    sp.Open();
                }
                if (sp2 == null)
                {
                    sp2 = new SerialPort();
                    sp2.PortName = PortName2;
                }
                if (!sp2.IsOpen)
                {
                    sp2.Open();
                }
                // The text is encoded with ascTobyte, and callers decode the result with byteToasc
                // to compare it with what was sent.
                byte[] data = cmd.ascTobyte(str);
                byte[] Bytes = null;
                if (port1ToPort2)
                {
                    sp.Write(data, 0, data.Length);
                    Thread.Sleep(delayTime);
                    Bytes = new byte[sp2.BytesToRead];
                    sp2.Read(Bytes, 0, Bytes.Length);
                }
                else
                {
                    sp2.Write(data, 0, data.Length);
                    Thread.Sleep(delayTime);
                    Bytes = new byte[sp.BytesToRead];
                    sp.Read(Bytes, 0, Bytes.Length);
                }
                sp.Close();
                sp2.Close();
                sp = null;
                sp2 = null;
                return Bytes;
            }
            catch (Exception ex)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "HuTong 错误:" + ex.Message);
                sp?.Close();
                sp2?.Close();
                sp = null;
                sp2 = null;
                return null;
            }
        }
        #endregion

    }
}
