/*
 * Runs a device test page: button handlers build command frames through a WG200BCmd object and
 * send each frame to every open serial port, TCP client and TCP server session. Replies from any
 * of the three transports reach ReceiveByte, which routes them by the action byte at index 6 to
 * handlers. The handlers write results into the bound MoData model or directly into controls.
 * Input-state, count-value and AD polling run as background loops controlled by bool flags;
 * CommValidate refuses other commands while a loop runs, and hiding or unloading the page clears
 * the flags so each loop exits on its next check. A separate loop recolors the output indicators
 * every 200 ms from each output's State, so handlers only set State. Slot 0 of OutputStateArray
 * holds the combined "all outputs" state, and slots from 1 hold the individual outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using TestToolMain;
using CommandHelper;
using CYNOREL200A;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;

namespace WG200B
{
    /// <summary>
    /// Page1.xaml 的交互逻辑
    /// </summary>
    public partial class Page1 : BasePage
    {
        /// <summary>
        /// Builds every outgoing frame and parses every reply on this page; GetProductCode also
        /// reports its PRODUCT_CODE.
        /// </summary>
        private WG200BCmd cmd = new WG200BCmd(); //命令操作对象

        /// <summary>
        /// True while ReadInputStateThread keeps polling; the loop checks it on each pass, and
        /// CommValidate blocks other commands while it is set.
        /// </summary>
        bool IsReadInputState = false; //是否停止读取输入状态
        /// <summary>
        /// Checked by ReadOutputStateThread's loop and by CommValidate; it is cleared on page hide
        /// and unload like the other flags.
        /// </summary>
        bool IsReadOutputState = false; //是否停止读取输出状态
        /// <summary>
        /// True while ReadCountThread polls counters each second; btnReadCount_Click toggles it.
        /// </summary>
        bool IsReadCountValues = false; //是否停止读取计数值

        /// <summary>
        /// Keeps OutputStateThread looping; OnPageHide and Page_Unloaded clear it, and OnPageShow
        /// sets it again and starts a fresh loop.
        /// </summary>
        bool OutputState = true; //输出状态开关
        /// <summary>
        /// Keeps the ReadAD loop running; btn_ReadAd_Click toggles it, and OnPageShow restores it
        /// when the button's DataContext is still true.
        /// </summary>
        bool IsReadAD = false; //是否读取AD
        /// <summary>
        /// Card type sent by btnReadCard_Click; RadioButton_Checked sets it to 1, 2 or 3, and it
        /// starts at 1.
        /// </summary>
        uint Cardxh = 1;
        System.Timers.Timer t = new System.Timers.Timer();
        DispatcherTimer timer = null; //读输入状态定时器
        DispatcherTimer timer2 = null; //读输入状态定时器
        /// <summary>
        /// Page model bound as DataContext; reply handlers and background loops write into it from
        /// non-UI threads.
        /// </summary>
        private MoData mo = new MoData(); //页面数据集
        /// <summary>
        /// Three frequency bands, each with eight channels, built in the constructor and used as
        /// the source of both RF combo boxes.
        /// </summary>
        private List<WuxianVersion> WuxianVersionList = new List<WuxianVersion>(); //无线频段列表
        /// <summary>
        /// The value last sent to all outputs at once (1 or 0); HandleWriteOutputStateParam copies
        /// it to every slot when the device acknowledges a write for index 9, and -1 means no
        /// all-output write has been sent yet.
        /// </summary>
        private int AllOutputState = -1; //全部输出状态
        /// <summary>
        /// Step counter for btnWriteOutputState2_Click that cycles 1, 2, 3 and back to 1 on
        /// successive clicks.
        /// </summary>
        private int nums = 1; //全部输出切换步骤
        /// <summary>
        /// RF switch value for the next RF write, 1 or 0; only RadioButtonRF_Checked changes it.
        /// </summary>
        private uint RFSwitchValues = 0; //射频开关

        public Page1()
        {
            InitializeComponent();
            // Binding happens before the arrays are filled, so the controls bound to them see the
            // new models as the slots are replaced.
            this.DataContext = mo; //为窗体对象绑定数据集

            // The null-conditional Count() yields null for a missing array, and i < null is false,
            // so a null array skips the loop instead of throwing.
            for (int i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                StateModel state = new StateModel();
                // State -1 is none of the values 0, 1 or 2 that the handlers report, so the slot
                // reads as unknown until a reply arrives.
                state.State = -1;
                mo.InputStateArray[i] = state;
            }

            for (int i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                StateModel state = new StateModel();
                state.State = -1;
                // The 0.1 twinkle times match the values ReductThread writes during a reset, so a
                // fresh page and a reset device show the same parameters.
                state.TwinkOFF = 0.1;
                state.TwinkON = 0.1;
                mo.OutputStateArray[i] = state;
            }

            for (int i = 0; i < mo.CountArray?.Count(); i++)
            {
                // Counter defaults (value 0, step 1, delay 0.01, close 0.01) are the same values
                // ReductThread sends during a reset.
                CountModel count = new CountModel();
                count.Values = 0;
                count.ParamStepValues = 1;
                count.ParamDelayValues = 0.01;
                count.ParamCloseValues = 0.01;
                mo.CountArray[i] = count;
            }

            //无线频段及信道
            double baseFrequency = 427.5;
            for (int i = 0; i < 3; i++)
            {
                WuxianVersion version = new WuxianVersion();
                version.xh = i + 1;
                // Band i starts at 427.5 + 4i and ends at 427.5 + 3.5(i+1) + 0.5i; for i = 1 this
                // gives "431.5M-435M", and for i = 0 it gives "427.5M-431M".
                double startFrequency = baseFrequency + (i * 3.5 + i * 0.5);
                version.xhName = startFrequency + "M-" + (baseFrequency + ((i + 1) * 3.5 + i * 0.5)) + "M";
                version.WuxianXinList = new List<WuxianXin>();
                // Eight channels per band, 0.5 MHz apart from the band start; for band i = 1,
                // channel 7 is 431.5 + 3.5 = 435 MHz, which is the band's upper edge.
                for (int j = 0; j <= 7; j++)
                {
                    WuxianXin xin = new WuxianXin();
                    xin.xh = j;
                    xin.xhName = "(" + j + ")" + (startFrequency + j * 0.5) + "MHz";
                    version.WuxianXinList.Add(xin);
                }
                WuxianVersionList.Add(version);
            }
            cbRFVersion.ItemsSource = WuxianVersionList;
            // Picks a default band; the channel list depends on the chosen band through
            // cbRFVersion_SelectionChanged.
            cbRFVersion.SelectedValue = 2;

            // Power levels are strings, so HandleReadRFParam can select one only when the reply
            // field is exactly one of these texts.
            string[] powers = { "0", "1", "2", "3", "4", "5", "6", "7" };
            cbRFPower.ItemsSource = powers;
            cbRFPower.SelectedItem = "0";

            // Each test port starts off (false); Ellipse_MouseLeftButtonDown_1 clears a port when
            // its test is sent, and HandleReadTest turns it on when the device confirms.
            for (int i = 0; i < mo.PortArray.Count(); i++)
            {
                PortModel port = new PortModel();
                port.State = false;
                mo.PortArray[i] = port;
            }

            // Background threads do not keep the process alive when the window closes; the color
            // loop runs until OutputState is cleared.
            Thread outputThread = new Thread(OutputStateThread);
            outputThread.IsBackground = true;
            outputThread.Start();

            Thread portThread = new Thread(PortThread);
            portThread.IsBackground = true;
            portThread.Start();
        }

        private void PortThread()
        {
        }

        /// <summary>
        /// 根据输出状态刷新指示灯颜色
        /// </summary>
        private void OutputStateThread()
        {
            // The loop reads State only and writes Color, so any code that changes State gets its
            // indicator updated within one 200 ms pass.
            while (OutputState)
            {
                for (int i = 0; i < mo.OutputStateArray.Count(); i++)
                {
                    int state = mo.OutputStateArray[i].State;
                    // Mapping: 1 is green, 0 is black, 2 blinks, and anything else (such as the
                    // initial -1) is gray.
                    if (state == 1)
                    {
                        mo.OutputStateArray[i].Color = "green";
                    }
                    else if (state == 0)
                    {
                        mo.OutputStateArray[i].Color = "black";
                    }
                    else if (state == 2)
                    {
                        // For state 2 the color alternates between green and Transparent on each
                        // pass, giving a blink period of about 400 ms.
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
                // This interval sets both the indicator refresh rate and the blink speed.
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// All three transports use the same handler; the TCP server variant ignores the sender's
        /// endpoint.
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
        /// 处理接收到的数据
        /// </summary>
        /// <param name="bytes"></param>
        private void ReceiveByte(byte[] bytes)
        {
            // The check result is read through the "DataCorrect" and "DataNotCorrectReason" keys,
            // so CheckReceiceData has to supply those keys.
            Dictionary<string, string> checkResult = cmd.CheckReceiceData(bytes, null);
            if (checkResult["DataCorrect"] == "true")
            {
                // Byte 6 of a valid frame selects the handler; case labels must be distinct
                // compile-time constants, so the codes taken from CYNOREL200ACmd, WG200BCmd and
                // BaseCmd cannot overlap here.
                switch (bytes[6])
                {
                    case CYNOREL200ACmd.ACTION_READ_CARD:
                        HandleReadCard(bytes);
                        break;
                    case CYNOREL200ACmd.ACTION_READ_CountParam:
                        HandleReadCountParam(bytes);
                        break;
                    case CYNOREL200ACmd.ACTION_WRITE_COUNTParam:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写计数值/参数成功");
                        break;
                    case WG200BCmd.ACTION_READ_INPUTSTATE10:
                        HandleReadInputState(bytes);
                        break;
                    case CYNOREL200ACmd.ACTION_READ_OUTPUTSTATE:
                        HandleReadOutputStateParam(bytes);
                        break;
                    case CYNOREL200ACmd.ACTION_WRITE_OUTPUTSTATE:
                        HandleWriteOutputStateParam(bytes);
                        break;
                    case CYNOREL200ACmd.ACTION_READ_RFPARAM:
                        HandleReadRFParam(bytes);
                        break;
                    case CYNOREL200ACmd.ACTION_WRITE_RFPARAM:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写RF参数成功");
                        break;
                    case BaseCmd.ACTION_READ_ADDRESS:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "读地址成功");
                        break;
                    case BaseCmd.ACTION_WRITE_ADDRESS:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写地址成功");
                        break;
                    case CYNOREL200ACmd.ACTION_READ_TEST:
                        HandleReadTest(bytes);
                        break;
                    case WG200BCmd.ACTION_WRITE_ADParam:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写AD参数成功");
                        break;
                    case WG200BCmd.ACTION_READ_ADParam:
                        // Both AD replies share one action code and differ in the sub-code at byte
                        // 9: 0x11 carries live readings and 0x23 carries the sampling index. Any
                        // other sub-code is dropped without a log entry.
                        if (bytes[9] == 0x11)
                        {
                            HandleAd(bytes);
                        }
                        else if (bytes[9] == 0x23)
                        {
                            HandleReadADValues(bytes);
                        }
                        break;
                    case WG200BCmd.ACTION_READ_Temperature:
                        HandleReadTemp(bytes);
                        break;
                    // An action code that matches no case is logged and otherwise ignored.
                    default:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未找到相关产品");
                        break;
                }
            }
            else
            {
                // For a frame that fails validation, the reason goes to the serial log and the raw
                // bytes are decoded as GB2312 text for the system log.
                App.AddSerialPortLog(LogEntity.LogLevelEnum.Error, checkResult["DataNotCorrectReason"]);
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, Encoding.GetEncoding("gb2312").GetString(bytes));
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="redata"></param>
        public void SendData(byte[] redata)
        {
            // The same frame goes to every transport; the null-conditional calls skip a missing
            // serial or TCP client helper, and the server send is called in every case.
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        /// <summary>
        /// Returns false when no transport is open. Otherwise it returns false while any polling
        /// flag is set, unless key names that same flag, so a loop's own button can still stop it.
        /// The first running loop in the order input, output, count, AD gets the log entry and the
        /// focus. For example, clicking "read count" while input polling runs focuses
        /// btnReadInputState.
        /// </summary>
        public bool CommValidate(string key = "")
        {
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            else if (IsReadInputState && key != "IsReadInputState")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "正在读输入状态，请先关闭!");
                btnReadInputState.Focus();
                return false;
            }
            else if (IsReadOutputState && key != "IsReadOutputState")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "正在读输出状态，请先关闭!");
                btnReadOutputState.Focus();
                return false;
            }
            else if (IsReadCountValues && key != "IsReadCountValues")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "正在读计数值，请先关闭!");
                btnReadCount.Focus();
                return false;
            }
            else if (IsReadAD && key != "IsReadAD")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "正在读AD值，请先关闭!");
                btn_ReadAd.Focus();
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 取产品对象的协议识别码
        /// </summary>
        /// <returns></returns>
        public override byte GetProductCode()
        {
            return this.cmd.PRODUCT_CODE;
        }

        //页面隐藏
        public override void OnPageHide()
        {
            // Clearing the flags makes each loop exit after its current sleep. The button
            // DataContexts are left unchanged, which lets OnPageShow see that AD polling had been
            // on.
            IsReadInputState = false;
            IsReadOutputState = false;
            IsReadCountValues = false;
            OutputState = false;
            IsReadAD = false;
        }
        //页面显示
        public override void OnPageShow()
        {
            // A new color loop starts only when the flag had been cleared; restarting while the
            // flag is still true would run two loops against the same colors.
            if (!OutputState) { OutputState = true; new Thread(OutputStateThread) { IsBackground = true }.Start(); }
            // true.Equals returns false for a null or non-bool DataContext, so AD polling resumes
            // only when the button was last set to true.
            if (!IsReadAD && true.Equals(btn_ReadAd.DataContext)) { IsReadAD = true; new Thread(ReadAD) { IsBackground = true }.Start(); }
        }
        #region 复位

        /// <summary>
        /// 复位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReduct_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }

            // The reset sends several frames with 500 ms pauses between them, so it runs on a
            // background thread to keep the UI responsive.
            System.Threading.Thread thr = new System.Threading.Thread(ReductThread);
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// 写计数值、参数
        /// </summary>
        private void ReductThread()
        {
            //写计数值
            uint[] Countsvalues = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Countsvalues[i] = 0;
            }

            // First step: zero every counter, sent with index 9, the same index
            // btnWriteCount_Click uses.
            byte[] writeCount = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 1, 9,Countsvalues);
            SendData(writeCount);
            // Each pause keeps consecutive frames from being sent back to back.
            System.Threading.Thread.Sleep(500);

            //写脉冲状态
            uint[] Paramstepvalues = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Paramstepvalues[i] = 1;
            }

            double[] Delayvalues = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Delayvalues[i] = 0.01;
            }
            double[] Closevalues = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Closevalues[i] = 0.01;
            }
            byte[] Writeparam = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 1, 19, Paramstepvalues, Delayvalues, Closevalues);
            SendData(Writeparam);
            System.Threading.Thread.Sleep(500);

            //写输出状态
            uint[] OutputStatesvalues = new uint[8];

            // Set before sending so the index-9 acknowledgement in HandleWriteOutputStateParam
            // turns every output indicator, including slot 0, to state 1.
            AllOutputState = 1;
            for (int i = 0; i < OutputStatesvalues.Count(); i++)
            {
                OutputStatesvalues[i] = 1;
            }
            byte[] WriteOutputstate = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, OutputStatesvalues);
            SendData(WriteOutputstate);
            System.Threading.Thread.Sleep(500);

            //写输出参数
            uint[] WriteSavefaglvalues = new uint[mo.OutputStateArray.Count()-1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i+1 >= mo.OutputStateArray.Count())
                {
                    break;
                }
                WriteSavefaglvalues[i] = 0;
            }

            double[] WriteTwinkOFFvalues = new double[mo.OutputStateArray.Count()-1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count())
                {
                    break;
                }
                WriteTwinkOFFvalues[i] = 0.1;
            }
            double[] TwinkONvalues = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count())
                {
                    break;
                }
                TwinkONvalues[i] = 0.1;
            }
            // Argument order is save flags, twinkle-on times, twinkle-off times, the same order
            // btnWriteOutputParam_Click uses.
            byte[] Writeparam1 = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 1, 19, WriteSavefaglvalues,TwinkONvalues , WriteTwinkOFFvalues);
            SendData(Writeparam1);



        }
        #endregion

        #region 开始读AD

        /// <summary>
        /// Toggles AD polling. The validation key lets this button stop its own loop while the loop
        /// is running.
        /// </summary>
        private void btn_ReadAd_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadAD"))
            {
                return;
            }
            if (IsReadAD)
            {
                // Clearing the flag stops ReadAD after its current one-second sleep; the
                // DataContext change lets OnPageShow know polling was turned off.
                IsReadAD = false;
                timer2 = null;
                btn_ReadAd.DataContext = false;
                return;
            }
            else
            {
                if (timer2 == null)
                {
                    IsReadAD = true;
                    System.Threading.Thread thr = new System.Threading.Thread(ReadAD);
                    thr.IsBackground = true;
                    thr.Start();
                    btn_ReadAd.DataContext = true;
                }
            }
        }

        private void ReadAD()
        {
            while (IsReadAD)
            {
                // The frame template is rebuilt on every pass, so the address bytes written below
                // come from the current App addresses each time.
                byte[] cmds = cmd.HexStringToByte("3A 00 01 00 02 03 55 00 01 11 A7");
                string mdm = App.DeviceTargetAddress.ToString();
                string add = App.DeviceLocalAddress.ToString();
                // On a missing or out-of-range address, a message box is shown and the loop
                // returns, ending this polling thread.
                if (mdm == "" || add == "")
                {
                    MessageBox.Show("设备目的地址或设备地址不能为空");
                    return;
                }

                if ((Convert.ToInt32(mdm) > 65535 || Convert.ToInt32(mdm) < 0))
                {
                    MessageBox.Show("设备目的地址值范围1-65535之间");
                    return;
                }
                if ((Convert.ToInt32(add) > 65535 || Convert.ToInt32(add) < 0))
                {
                    MessageBox.Show("设备地址值范围1-65535之间");
                    return;
                }
                // Addresses are written big-endian: the local address goes into bytes 1–2 and the
                // target address into bytes 3–4. For a local address of 300, byte 1 = 300 / 256 =
                // 1 and byte 2 = 300 % 256 = 44.
                cmds[1] = (byte)((255 & (Convert.ToInt32(add) / 256)));
                cmds[2] = (byte)((255 & (Convert.ToInt32(add) % 256)));
                cmds[3] = (byte)((255 & (Convert.ToInt32(mdm) / 256)));
                cmds[4] = (byte)((255 & (Convert.ToInt32(mdm) % 256)));
                // The last byte is recomputed over all the bytes before it, because the address
                // bytes have just changed.
                cmds[cmds.Length - 1] = cmd.CalcSum(cmds.Take(cmds.Length - 1).ToArray());
                SendData(cmds);
                // One AD request per second while the flag stays set.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Decodes a 0x11 AD reply: eight two-byte readings at bytes 10–25, shown only when the sum
        /// of all bytes except the last matches byte 26.
        /// </summary>
        public void HandleAd(byte[] data)
        {
            byte[] Sumdata = data.Take(data.Length - 1).ToArray();
            int checkSum = cmd.CalcSum(Sumdata);
            if (checkSum == data[26])
            {
                // Labels belong to the page's UI thread, and replies arrive on the transport's
                // thread, so the update is marshalled through the Dispatcher.
                this.Dispatcher.Invoke(new Action(() => 
                {
                    // The first four channels are scaled by 6.144 and the last four by 2.048.
                    lb_one.Content = SumAd(data[10], data[11],6.144);
                    lb_two.Content = SumAd(data[12], data[13], 6.144);
                    lb_three.Content = SumAd(data[14], data[15], 6.144);
                    lb_four.Content = SumAd(data[16], data[17], 6.144);
                    lb_five.Content = SumAd(data[18], data[19], 2.048);
                    lb_six.Content = SumAd(data[20], data[21], 2.048);
                    lb_seven.Content = SumAd(data[22], data[23], 2.048);
                    // The eighth reading is rounded again to one decimal; for example, SumAd
                    // returning 1.23 shows as 1.2.
                    lb_eight.Content = Math.Round(Convert.ToDouble(SumAd(data[24], data[25], 2.048)), 1, MidpointRounding.AwayFromZero);
                }));
            }
        }

        /// <summary>
        /// Computes a two-decimal reading from one unsigned 16-bit value.
        /// </summary>
        public double SumAd(byte high ,byte low ,double dw)
        {
            // The raw value high * 256 + low is divided by 32767 and rounded to two decimals
            // before scaling, so results move in steps of 0.01 * dw. With high 0x40 and low 0x00,
            // the raw value is 16384, the ratio rounds to 0.50, and 0.50 * 6.144 = 3.072 returns
            // 3.07. Bytes are unsigned, so a raw value of 65535 gives a ratio of 2.00 rather than
            // a negative value.
            var ratio = Math.Round(Convert.ToDouble(double.Parse((high * 256 + low).ToString()) / 32767), 2, MidpointRounding.AwayFromZero);
            return Math.Round(Convert.ToDouble(ratio * dw), 2, MidpointRounding.AwayFromZero);
        }
        #endregion

        #region AD采样参数
        /// <summary>
        /// 读取AD采样次数索引
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadADParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] redata = cmd.GetReadADParamCmd(App.DeviceLocalAddress, 1);
            SendData(redata);
        }

        /// <summary>
        /// Stores byte 10 of a 0x23 reply as the selected sampling index; btnWriteADParam_Click
        /// sends that index back.
        /// </summary>
        private void HandleReadADValues(byte[] redata)
        {
            if(redata[9]== 0x23)
            {
                mo.cbADCollectionModelIndex = redata.Skip(10).Take(1).ToArray()[0];
            }
        }
        /// <summary>
        /// 设置方案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteADParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Sends the model's current sampling index, converted to uint, as the new setting.
            byte[] redata = cmd.GetWriteADParamCmd(App.DeviceLocalAddress, 1, Convert.ToUInt32(mo.cbADCollectionModelIndex));
            SendData(redata);
        }
        #endregion

        #region 射频参数
        /// <summary>
        /// 读取射频参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadRF_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] redata = cmd.GetReadRFParamCmd(App.DeviceLocalAddress, 1);
            SendData(redata);
        }

        /// <summary>
        /// 写射频参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteRF_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // The channel comes from SelectedValue and the power from SelectedItem; both are
            // converted from their string forms with strTouints.
            uint channel = cmd.strTouints(cbRFChannel.SelectedValue?.ToString());
            uint power = cmd.strTouints(cbRFPower.SelectedItem?.ToString());
            // RFSwitchValues reflects the last radio button handled by RadioButtonRF_Checked, not
            // the controls' state at this moment.
            byte[] redata = cmd.GetWriteRFParamCmd(App.DeviceLocalAddress, 1, RFSwitchValues, channel, power);
            SendData(redata);
        }

        private void HandleReadRFParam(byte[] redata)
        {
            string RFParamKey = "RFParamKey";
            // The reply is expected as a comma list "switch,channel,power"; a null dictionary or
            // fewer than three fields leaves the controls unchanged.
            Dictionary<string, string> RFParamValues = cmd.HandleReadRFParamCmdResponse(redata, RFParamKey);
            if (RFParamValues != null)
            {
                string strRFParamValues = RFParamValues[RFParamKey];
                string[] RFParamValuesArray = strRFParamValues.Split(',');
                if (RFParamValuesArray?.Count() >= 3)
                {
                    base.Dispatcher.Invoke(new Action(() =>
                    {
                        // Only "1" checks the open button; any other text checks the closed
                        // button.
                        if (RFParamValuesArray[0] == "1")
                        {
                            RFSwitchOpen.IsChecked = true;
                        }
                        else
                        {
                            RFSwitchClose.IsChecked = true;
                        }
                        // The channel is set by value and the power by item; both are strings, so
                        // they select an entry only when the reply text matches one exactly.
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
            // Only the button named RFSwitchOpen gives 1; any other radio button routed here gives
            // 0.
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
        /// 切换频段时刷新信道列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbRFVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbRFVersion.SelectedItem == null)
            {
                return;
            }
            WuxianVersion version = cbRFVersion.SelectedItem as WuxianVersion;
            int xh = version.xh;
            // Looks up the band with the selected number and shows its eight channels, then
            // selects channel value 7.
            cbRFChannel.ItemsSource = WuxianVersionList.Find(item => item.xh == xh).WuxianXinList;
            cbRFChannel.SelectedValue = 7;
        }
        #endregion

        #region 输入状态
        /// <summary>
        /// Toggles input polling; the validation key lets this button stop its own loop.
        /// </summary>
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
                Thread thr = new Thread(ReadInputStateThread);
                thr.IsBackground = true;
                thr.Start();
            }

        }

        private void ReadInputStateThread()
        {
            while (IsReadInputState)
            {
                // Sends a read with index 17 every second; HandleReadInputState applies the
                // replies.
                byte[] redata = cmd.GetReadInputStateCmd10(App.DeviceLocalAddress, 1, 17);               
                SendData(redata);
                System.Threading.Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// 处理读取输入状态返回的响应
        /// </summary>
        /// <param name="redata"></param>
        private void HandleReadInputState(byte[] redata)
        {            
            // Up to ten state bytes starting at byte 10; a shorter reply gives fewer bytes.
            var InputState = redata.Skip(10).Take(10).ToArray();

            for (int i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                // If the model has more inputs than the reply has bytes, the method returns on the
                // first pass and no input is updated, so a short reply is ignored as a whole.
                if (mo.InputStateArray.Count() > InputState.Count())
                    return;
                // Each raw byte is stored as that input's State value.
                mo.InputStateArray[i].State = InputState[i];
            }           
        }

        #endregion

        #region 输出值
        private void btnReadOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadOutputState"))
            {
                return;
            }
            // A single read of output states with index 9; the reply is handled in
            // HandleReadOutputStateParam.
            byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 9);
            SendData(redata);
        }
        /// <summary>
        /// Loops reading output states each second while IsReadOutputState is set.
        /// </summary>
        private void ReadOutputStateThread()
        {
            while (IsReadOutputState)
            {
                byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 9);
                SendData(redata);
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void btnReadOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Index 19 asks for output parameters; the reply falls in the 11–19 branch of
            // HandleReadOutputStateParam.
            byte[] redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 19);
            SendData(redata);
        }

        /// <summary>
        /// 写输出参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // The arrays are filled from slots 1 onward, so array element i holds output i + 1 and
            // the combined slot 0 is not sent.
            uint[] Savefaglvalues = new uint[mo.OutputStateArray.Count()-1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count())
                {
                    break;
                }
                Savefaglvalues[i] = mo.OutputStateArray[i+1].SaveFlag;
            }
            double[] TwinkOFFvalues = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count())
                {
                    break;
                }
                TwinkOFFvalues[i] = mo.OutputStateArray[i + 1].TwinkOFF;
            }
            double[] Twinkvalues = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if(i+1 >= mo.OutputStateArray.Count())
                {
                    break;
                }
                Twinkvalues[i] = mo.OutputStateArray[i + 1].TwinkON;
            }
            byte[] redata = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 1, 19, Savefaglvalues, Twinkvalues, TwinkOFFvalues); ;
            SendData(redata);
        }


        #region 输出控制

        /// <summary>
        /// Each click moves one step: step 1 sends 1 to all outputs, step 2 sends 0 to all, and
        /// step 3 starts the WriteOutputStateThread sweep and resets the counter to 1.
        /// </summary>
        private void btnWriteOutputState2_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] Outputstatevalues = new uint[8];
            byte[] redata = null;
            switch (nums)
            {
                //将全部输出状态设置为低
                case 1:
                    // AllOutputState is set before sending so the acknowledgement can apply the
                    // same value to every indicator.
                    AllOutputState = 1;
                    for (int i = 0; i < Outputstatevalues.Count(); i++)
                    {
                        Outputstatevalues[i] = 1;
                    }
                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, Outputstatevalues);
                    SendData(redata);
                    nums += 1;
                    break;
                //将全部输出状态设置为高
                case 2:
                    AllOutputState = 0;
                    for (int i = 0; i < Outputstatevalues.Count(); i++)
                    {
                        Outputstatevalues[i] = 0;
                    }
                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, Outputstatevalues);
                    SendData(redata);
                    nums += 1;
                    break;
                case 3:
                    nums = 1;
                    Thread thr = new Thread(WriteOutputStateThread);
                    thr.IsBackground = true;
                    thr.Start();
                    break;
            }

        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Clicking indicator N sends the opposite of slot N's current state to output N. The
        /// indicator itself changes only when HandleWriteOutputStateParam handles the device's
        /// acknowledgement.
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
            // If the name matches no case, the defaults stand and the frame sends 0 to output 1.
            uint[] Outputstatevalues = new uint[1];
            uint xh = 1;
            switch (el.Name)
            {
                case "elOutState1":
                    // ChangeOutputState2 maps 1 to 0 and every other state (0, 2, -1) to 1.
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[1].State );
                    xh = 1;
                    break;
                case "elOutState2":
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[2].State );
                    xh = 2;
                    break;
                case "elOutState3":
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[3].State );
                    xh = 3;
                    break;
                case "elOutState4":
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[4].State );
                    xh = 4;
                    break;
                case "elOutState5":
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[5].State );
                    xh = 5;
                    break;
                case "elOutState6":
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[6].State );
                    xh = 6;
                    break;
                case "elOutState7":
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[7].State );
                    xh = 7;
                    break;
                case "elOutState8":
                    Outputstatevalues[0] = (uint)ChangeOutputState2(mo.OutputStateArray[8].State );
                    xh = 8;
                    break;
            }
            byte[] redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, xh, Outputstatevalues);
            SendData(redata);
        }

        private void btnWriteOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            Thread thr = new Thread(WriteOutputStateThread);
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Sweeps outputs 1–6 three times, switching each one to 1 and then to 0. After every write
        /// it waits 100 ms, requests the input states and waits 500 ms, giving 3 × 6 × 2 = 36
        /// writes over about 21.6 s.
        /// </summary>
        private void WriteOutputStateThread()
        {
            // The button text is changed through the application Dispatcher because this method
            // runs on a background thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "写入中...";
            }));
            for (int ik = 0; ik < 3; ik++)
            {
                for (int i = 1; i <= 6; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        uint[] Outputstatevalues = new uint[1];
                        if (j == 0)
                        {
                            Outputstatevalues[0] = 1;
                        }
                        else
                        {
                            Outputstatevalues[0] = 0;
                        }
                        // The output number is passed through its string form to strTouints to get
                        // the uint index the command builder takes.
                        byte[] redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, cmd.strTouints(i.ToString()), Outputstatevalues);
                        SendData(redata);
                        System.Threading.Thread.Sleep(100);

                        // The input-state read after each write lets the input indicators show how
                        // the inputs react to that output change.
                        byte[] readCredata = cmd.GetReadInputStateCmd10(App.DeviceLocalAddress, 1, 17);
                        SendData(readCredata);
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "轮询写输出状态";
            }));

        }


        /// <summary>
        /// Returns 0 for state 1 and 1 for any other state; used both to choose the value to send
        /// and to flip a slot after an acknowledgement.
        /// </summary>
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
            else
            {
                return 1;
            }

        }
        /// <summary>
        /// 处理写输出状态响应
        /// </summary>
        /// <param name="redata"></param>
        private void HandleWriteOutputStateParam(byte[] redata)
        {
            // Acknowledgement index 9 applies AllOutputState to every slot. Indexes 1–8 flip only
            // that slot, because the reply does not carry the new state; any other index is logged
            // as a parameter write.
            if (redata[9] >= 1 && redata[9] <= 9)
            {
                switch (redata[9])
                {
                    case 9:
                        OutputStateChange(AllOutputState);
                        break;
                    case 1:
                        // Flipping also turns an unknown -1 into 1, the same value
                        // Ellipse_MouseLeftButtonDown1 sends for that state.
                        mo.OutputStateArray[1].State = ChangeOutputState2(mo.OutputStateArray[1].State);
                        break;
                    case 2:
                        mo.OutputStateArray[2].State = ChangeOutputState2(mo.OutputStateArray[2].State );
                        break;
                    case 3:
                        mo.OutputStateArray[3].State = ChangeOutputState2(mo.OutputStateArray[3].State );
                        break;
                    case 4:
                        mo.OutputStateArray[4].State = ChangeOutputState2(mo.OutputStateArray[4].State );
                        break;
                    case 5:
                        mo.OutputStateArray[5].State = ChangeOutputState2(mo.OutputStateArray[5].State );
                        break;
                    case 6:
                        mo.OutputStateArray[6].State = ChangeOutputState2(mo.OutputStateArray[6].State );
                        break;
                    case 7:
                        mo.OutputStateArray[7].State = ChangeOutputState2(mo.OutputStateArray[7].State );
                        break;
                    case 8:
                        mo.OutputStateArray[8].State = ChangeOutputState2(mo.OutputStateArray[8].State );
                        break;
                }
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写输出参数成功!");
            }
        }



        /// <summary>
        /// 设置全部输出状态
        /// </summary>
        /// <param name="state"></param>
        private void OutputStateChange(int state)
        {
            // Slot 0 is included, so the combined indicator matches the value sent to all outputs.
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                mo.OutputStateArray[i].State = state;
            }
        }
        /// <summary>
        /// 处理读输出状态响应
        /// </summary>
        /// <param name="redata"></param>
        private void HandleReadOutputStateParam(byte[] redata)
        {
            // Reply indexes 1–9 carry output states; 11–19 carry save flags and twinkle times. Any
            // other index changes nothing.
            if (redata[9] >= 1 && redata[9] <= 9)
            {
                string OutputStateKey = "OutputStateKey";
                Dictionary<string, string> OutputStateValues = cmd.HandleReadOutputStateCmdResponse(redata, OutputStateKey);
                if (OutputStateValues != null)
                {
                    // Field i of the comma list goes to slot i + 1, because slot 0 is the combined
                    // indicator.
                    int[] OutputStateValuesArray = Array.ConvertAll(OutputStateValues[OutputStateKey].Split(','), int.Parse);

                    for (int i = 0; i < mo.OutputStateArray?.Count(); i++)
                    {
                        if (i < OutputStateValuesArray.Count())
                        {
                            mo.OutputStateArray[i + 1].State = OutputStateValuesArray[i];
                        }
                    }

                   // Slot 0 becomes 1, 0 or 2 only when every individual output has that same
                   // state, and -1 otherwise. For example, states 1, 1, 0, ... give -1, which
                   // OutputStateThread paints gray.
                   var sameStateCount = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 1).Count();
                    if(sameStateCount == mo.OutputStateArray.Count() - 1)
                    {
                        mo.OutputStateArray[0].State = 1;
                    }
                    else
                    {
                        sameStateCount = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 0).Count();
                        if (sameStateCount == mo.OutputStateArray.Count()-1)
                        {
                            mo.OutputStateArray[0].State = 0;
                        }
                        else
                        {
                            sameStateCount = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 2).Count();
                            if (sameStateCount == mo.OutputStateArray.Count() - 1)
                            {
                                mo.OutputStateArray[0].State = 2;
                            }
                            else
                            {
                                mo.OutputStateArray[0].State =-1;
                            }
                        }
                    }

                }
            }
            else if (redata[9] >= 11 && redata[9] <= 19)
            {
                string SaveFlagKey = "SaveFlagKey";
                string TwinkONKey = "TwinkONKey";
                string TwinkOFFKey = "TwinkOFFKey";
                Dictionary<string, string> OutputParamValues = cmd.HandleReadOutputParamCmdResponse(redata, SaveFlagKey, TwinkONKey,TwinkOFFKey);
                if (OutputParamValues != null)
                {
                    // Each parameter list starts at slot 1, the same layout
                    // btnWriteOutputParam_Click reads back when writing.
                    string[] SaveFlagArray = OutputParamValues[SaveFlagKey].Split(',');
                    for (int i = 0; i < SaveFlagArray.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].SaveFlag = cmd.strTouints(SaveFlagArray[i]);
                    }
                    string[] TwinkONArray = OutputParamValues[TwinkONKey].Split(',');
                    for (int i = 0; i < TwinkONArray.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].TwinkON = cmd.strTodouble(TwinkONArray[i]);
                    }
                    string[] TwinkOFFArray = OutputParamValues[TwinkOFFKey].Split(',');
                    for (int i = 0; i < TwinkOFFArray.Count(); i++)
                    {
                        mo.OutputStateArray[i+1].TwinkOFF = cmd.strTodouble(TwinkOFFArray[i]);
                    }
                }
            }
        }
        #endregion
        #endregion

        #region 计数值

        /// <summary>
        /// 自动轮询计数计数器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadCount_Click(object sender, RoutedEventArgs e)
        {
            // Toggles counter polling; the validation key lets this button stop its own loop.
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
                Thread thr = new Thread(ReadCountThread);
                thr.IsBackground = true;
                thr.Start();

            }
        }

        private void ReadCountThread()
        {
            while (IsReadCountValues)
            {
                // Sends a counter read with index 9 each second; replies go to the 1–9 branch of
                // HandleReadCountParam.
                byte[] redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 1, 9);
                SendData(redata);
                System.Threading.Thread.Sleep(1000);
            }
        }


        /// <summary>
        /// 写计数值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Sends every counter's current model value in a single frame with index 9.
            uint[] Countsvalues = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Countsvalues[i] = mo.CountArray[i].Values;
            }

            byte[] redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 1, 9, Countsvalues);
            SendData(redata);
        }
        private void btnReadCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 1, 19);
            SendData(redata);
        }

        /// <summary>
        /// 写计数值、参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Step, delay and close values are collected per counter in model order and sent
            // together with index 19.
            uint[] Paramstepvalues = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Paramstepvalues[i] = mo.CountArray[i].ParamStepValues;
            }
            double[] Delayvalues = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Delayvalues[i] = mo.CountArray[i].ParamDelayValues;
            }
            double[] Closevalues = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                Closevalues[i] = mo.CountArray[i].ParamCloseValues;
            }
            byte[] redata = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 1, 19, Paramstepvalues, Delayvalues, Closevalues);
            SendData(redata);
        }

        private void HandleReadCountParam(byte[] redata)
        {
            // Indexes 1–9 return counter values and 11–19 return parameters; 0, 10 and values
            // above 19 are logged with the frame in hex.
            if (redata[9] > 0 && redata[9] <= 9)
            {
                string countKey = "CountKey";
                Dictionary<string, string> countValues = cmd.HandleReadCountResponse(redata, countKey);
                if (countValues != null)
                {
                    string[] CountValuesArray = countValues[countKey].Split(',');
                    for (int i = 0; i < CountValuesArray.Count(); i++)
                    {
                        // Field i of the comma list goes to counter i, starting at counter 0,
                        // unlike the output lists, which start at slot 1.
                        mo.CountArray[i].Values = cmd.strTouints(CountValuesArray[i]);
                    }
                }
            }
            else if (redata[9] > 10 && redata[9] <= 19)
            {
                string ParamStepKey = "StepKey";
                string ParamDelayKey = "DelayKey";
                string ParamCloseKey = "CloseKey";
                Dictionary<string, string> countValues = cmd.HandleReadCountParamResponse(redata, ParamStepKey, ParamDelayKey, ParamCloseKey);
                if (countValues != null)
                {
                    string[] ParamStepValuesArray = countValues[ParamStepKey].Split(',');
                    for (int i = 0; i < ParamStepValuesArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamStepValues = cmd.strTouints(ParamStepValuesArray[i]);
                    }

                    string[] ParamDelayValuesArray = countValues[ParamDelayKey].Split(',');
                    // The delay and close loops are bounded by the step list's length, so the
                    // three lists are expected to have the same number of fields.
                    for (int i = 0; i < ParamStepValuesArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamDelayValues = cmd.strTodouble(ParamDelayValuesArray[i]);
                    }

                    string[] ParamCloseValuesArray = countValues[ParamCloseKey].Split(',');
                    for (int i = 0; i < ParamStepValuesArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamCloseValues = cmd.strTodouble(ParamCloseValuesArray[i]);
                    }
                }
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "读计数值/参数序号不正确，返回指令:" + BaseCmd.ByteToHexString(redata));
                return;
            }
        }
        #endregion

        private void BtnReadTemp_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] redata = cmd.GetReadTemperatureCmd(App.DeviceLocalAddress, 1);
            SendData(redata);
        }

        private void HandleReadTemp(byte[] redata)
        {
            string TemperatureKey = "CardIdKey";
            // The temperature comes back as text; a null result leaves the display unchanged, and
            // otherwise it is shown with a degree suffix.
            string strTemperatureValues = cmd.ReadTemperatureResponse(redata, TemperatureKey);
            if (strTemperatureValues != null)
            {
                base.Dispatcher.Invoke(new Action(() =>
                {
                    tbTemp.Text = strTemperatureValues +"℃";
                }));
            }
        }


        /// <summary>
        /// 读卡类型选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null)
            {
                return;
            }
            // Radio buttons with other names leave the previous card type in place.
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
        #region 读卡
        private void btnReadCard_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            byte[] redata = cmd.GetReadCardCmd(App.DeviceLocalAddress, 1, Cardxh);
            SendData(redata);
        }

        private void HandleReadCard(byte[] redata)
        {
            string CardIdKey = "CardIdKey";
            // The card id is read from the dictionary and shown on the UI thread; a null
            // dictionary leaves the text box unchanged.
            Dictionary<string, string> cardValues = cmd.HandleReadCardCmdResponse(redata, CardIdKey);
            if (cardValues != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    tbCard.Text = cardValues[CardIdKey].ToString();
                }));
            }
        }
        #endregion

        private void Ellipse_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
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
            // Port1–Port3 map to test numbers 1–3 and to PortArray slots 0–2. Each click clears
            // that port's indicator before sending, and an unmatched name sends test number 0 with
            // no indicator change.
            uint xh = 0;
            switch (el.Name)
            {
                case "Port1":
                    mo.PortArray[0].State = false;
                    xh = 1;
                    break;
                case "Port2":
                    mo.PortArray[1].State = false;
                    xh = 2;
                    break;
                case "Port3":
                    mo.PortArray[2].State = false;
                    xh = 3;
                    break;
            }
            byte[] redata = cmd.GetReadTestCmd(App.DeviceLocalAddress, 1, xh);
            SendData(redata);
        }
        public void HandleReadTest(byte[] data)
        {
            string StateKey = "StateKey";
            Dictionary<string, bool> testResult = cmd.HandleReadTestCmdResponse(data, StateKey);
            if (testResult != null)
            {
                // Only a successful result changes the page; a failed result or a null dictionary
                // changes nothing.
                if (testResult[StateKey])
                {
                    // Byte 9 is the 1-based port number; values outside 1 to PortArray.Count are
                    // ignored, so PortArray[data[9] - 1] stays in range.
                    if (data[9] < 1 || mo.PortArray.Count() < data[9])
                        return;
                    mo.PortArray[data[9] - 1].State = true;
                    TestXh = data[9] - 1;
                    // The index is copied into a local before the lambda captures it, so the reset
                    // thread clears this port even if TestXh changes before it runs.
                    int xh = TestXh;
                    Thread thr = new Thread(() => ReadTestThread(xh));
                    thr.IsBackground = true;
                    thr.Start();
                }
            }
        }

        int TestXh = 0;
        /// <summary>
        /// Turns the port indicator back off 5 seconds after a successful test reply.
        /// </summary>
        private void ReadTestThread(int xh)
        {
            Thread.Sleep(5000);
            mo.PortArray[xh].State = false;
        }


        /// <summary>
        /// 页面关闭时关闭定时器读状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Does the same as OnPageHide: every loop flag is cleared, so each background loop
            // ends after its current sleep.
            IsReadInputState = false;
            IsReadOutputState = false;
            IsReadCountValues = false;
            OutputState = false;
            IsReadAD = false;
        }
    }
}
