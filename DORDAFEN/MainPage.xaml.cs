/*
 * Drives a controller test page. It builds request frames through cmd, sends each one on the open
 * transports, and routes replies that pass validation by their command byte to handlers that
 * update the mo model bound to the page. Button handlers start background threads and share
 * boolean flags with them: a polling loop runs while its flag is true, and CommValidate refuses a
 * new action while another mode's flag is set. A separate thread recolours the output indicators
 * every 200 ms from their State. The one-key test bypasses the shared transports and opens the
 * local serial ports in sp and sp2 directly for each exchange.
 */
using CommandHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TestToolMain;
using TestToolMain.Action_Code;
using static CommandHelper.BaseCmd;


namespace DORDAFEN
{
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// Created on first use by SendSport2, ReceiveSport2 or HuTong. ReceiveSport2 and HuTong
        /// close it after each read, so every exchange reopens it. Its PortName is assigned only
        /// while it is closed.
        /// </summary>
        private SerialPort sp;
        /// <summary>
        /// Used only by HuTong as the second end of the two-port loopback check, and closed again
        /// after each call.
        /// </summary>
        private SerialPort sp2;
        /// <summary>
        /// The one frame builder and parser for this page. It validates every received frame and
        /// supplies the product code returned by GetProductCode.
        /// </summary>
        private SPYJZDW100BCmd cmd = new SPYJZDW100BCmd();
        /// <summary>
        /// Each flag is read by a loop on its own thread, and clearing it ends that loop at its
        /// next check. CommValidate blocks other actions while IsReadInputState, IsReadOutputState
        /// or IsReadCountValues is true.
        /// </summary>
        private bool IsReadInputState = false;
        private bool IsReadOutputState = false;
        private bool IsReadCountValues = false;
        private bool IsReadFxCountValues = false;
        private bool IsReadADValues = false;
        /// <summary>
        /// Set and cleared by btnOneTest_Click and checked in the loop conditions of
        /// OneTestThread2. While it is true, HandleWriteOutputStateParam also logs each write
        /// acknowledgement and counts it in TestSuccess.
        /// </summary>
        private bool IsOneTest = false;
        /// <summary>
        /// Keeps OutputStateThread running. OnPageHide clears it, and OnPageShow sets it again and
        /// starts a new colour thread.
        /// </summary>
        private bool IsOutputState = true;
        private List<ADPatternModel> ADPatternList = new List<ADPatternModel>();
        private List<WuxianVersion> WuxianVersionList = new List<WuxianVersion>();
        /// <summary>
        /// The page's DataContext. Its arrays are filled in the constructor and then written from
        /// background threads and reply handlers.
        /// </summary>
        private MoData mo = new MoData();
        /// <summary>
        /// The state that an all-outputs write is expected to produce. When an acknowledgement with
        /// index 9 arrives, HandleWriteOutputStateParam copies this value into every output entry.
        /// It starts at -1, which is the unknown state.
        /// </summary>
        private int AllOutputState = -1;
        /// <summary>
        /// Step counter for btnWriteOutputState2_Click. Value 1 sends all outputs on, 2 sends all
        /// outputs off, and 3 starts the polling write thread and resets the counter to 1.
        /// </summary>
        private int nums = 1;
        /// <summary>
        /// Raised by write acknowledgements during a one-key test and by the loopback check in
        /// OneTestThread, which stops when the count reaches 12.
        /// </summary>
        private int TestSuccess = 0;
        /// <summary>
        /// Counts failed steps of OneTestThread2. It is reset on every press of the one-key test
        /// button, and only a final value of 0 clears the test flag automatically.
        /// </summary>
        private int failIndex = 0;
        /// <summary>
        /// Default names for the two local serial ports used by the one-key test, the RS-232 check
        /// and HuTong.
        /// </summary>
        private string PortName1 = "COM1";
        private string PortName2 = "COM2";

        public MainPage()
        {
            // The model's array slots are replaced with fresh entries before the colour thread
            // starts, so that thread never reads an unset slot.
            InitializeComponent();
            this.DataContext = mo;
            // If an array is null, `i < null` evaluates to false in C#, so the loop is skipped
            // instead of throwing.
            for (int i = 0; i < mo.CountArray?.Count(); i++)
            {
                CountModel counts = new CountModel();
                counts.Values = 0;
                counts.ParamStepValues = 1;
                // These counter parameter defaults (step 1, delay 0.01, close 0.01) are the same
                // values that ReductThread writes back to the device.
                counts.ParamDelayValues = 0.01;
                counts.ParamCloseValues = 0.01;
                mo.CountArray[i] = counts;
            }
            for (int i = 0; i < mo.CountFxArray?.Count(); i++)
            {
                // Entries in CountFxArray use jinValues and chuValues instead of Values, and their
                // delay and close defaults are 0.05.
                CountModel counts = new CountModel();
                counts.jinValues = 0;
                counts.chuValues = 0;
                counts.ParamStepValues = 1;
                counts.ParamDelayValues = 0.05;
                counts.ParamCloseValues = 0.05;
                mo.CountFxArray[i] = counts;
            }
            for (int i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                StateModel inputState = new StateModel();
                // State -1 means not yet known. OutputStateThread paints such an entry grey with
                // "#cccccc".
                inputState.State = -1;
              
                mo.InputStateArray[i] = inputState;
            }
            for (int i = 0; i < mo.OutputStateArray?.Count(); i++)
            {
                StateModel outputState = new StateModel();
                outputState.State = -1;
                // The blink on/off defaults of 0.1 are the same values that ReductThread writes as
                // output parameters.
                outputState.TwinkOFF = 0.1;
                outputState.TwinkON = 0.1;
                mo.OutputStateArray[i] = outputState;
            }
            // Started as a background thread so it does not keep the process alive after the
            // window closes.
            new Thread(OutputStateThread)
            {
                IsBackground = true,
            }.Start();

        }
      
        /// <summary>
        /// Maps each output's State to a Color string: 1 gives green, 0 gives black, 2 blinks, and
        /// any other value gives grey. Each pass covers the whole array and then sleeps, so changes
        /// made by reply handlers appear within about 200 ms. The loop ends only when IsOutputState
        /// is cleared.
        /// </summary>
        private void OutputStateThread()
        {
            while (IsOutputState)
            {
                for (int i = 0; i < mo.OutputStateArray.Count(); i++)
                {
                    var state = mo.OutputStateArray[i].State;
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
                        // A blinking entry alternates between green and Transparent on successive
                        // passes. With the 200 ms sleep, one blink cycle takes 400 ms.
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
                // This pause sets both the refresh delay and the blink rate.
                Thread.Sleep(200);
            }
        }

        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            // The serial, TCP-client and TCP-server callbacks all pass their bytes to ReceiveByte,
            // so a reply is handled the same way whichever transport delivered it.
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
        /// Validates the frame with cmd.CheckReceiceData, which returns a dictionary whose
        /// "DataCorrect" entry is the string "true" on success. A valid frame is dispatched by its
        /// byte at index 6. An invalid frame logs the "DataNotCorrectReason" entry to the serial
        /// log.
        /// </summary>
        private void ReceiveByte(byte[] bytes)
        {
            var checkCorrectResult = cmd.CheckReceiceData(bytes);
            if (checkCorrectResult["DataCorrect"] == "true")
            {
                // The byte at index 6 is compared with NetToControllerCommand values. A read and a
                // write of the same area use different codes, so each case knows which request the
                // frame answers.
                switch (bytes[6])
                {
                    case (byte)NetToControllerCommand.ReadHardwareInfo://读硬件信息
                        break;
                    // Counter values and counter parameters share one command code.
                    // HandleReadCountParam tells them apart by the byte at index 9.
                    case (byte)NetToControllerCommand.ReadCountParam://读计数和计数参数
                        HandleReadCountParam(bytes);
                        break;
                    case (byte)NetToControllerCommand.WriteCountParam://写计数和计数参数
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "写计数值/参数成功");
                        break;
                    case (byte)NetToControllerCommand.ReadInputState://读取输入状态
                        HandleReadInputState(bytes);
                        break;
                    case (byte)NetToControllerCommand.ReadOutputStateAndParam://读输出状态和输出参数
                        HandleReadOutputStateParam(bytes);
                        break;
                    case (byte)NetToControllerCommand.WriteOutputStateAndParam:// 写输出状态和输出参数
                        HandleWriteOutputStateParam(bytes);
                        break;
                    case (byte)NetToControllerCommand.ReadCardAddress:
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "读地址成功");
                        break;
                    case (byte)NetToControllerCommand.WriteCardAddress:
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "写地址成功");
                        break;
                    case (byte)NetToControllerCommand.SendData:
                        break;
                    // Any command byte not listed here is only logged as an unmatched product.
                    default:
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "未找到相关产品");
                        break;
                }
            }
            else
            {
                App.AddSerialPortLog(LogEntity.LogLevelEnum.DEBUG, checkCorrectResult["DataNotCorrectReason"]);
                // Invalid frames that start with neither 0x2A nor 0x3A are also logged as GB2312
                // text. Plain text that arrives on a transport therefore appears readable in the
                // system log.
                if (bytes[0]!=0x2A && bytes[0] != 0x3A)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
                }
            }
        }



        /// <summary>
        /// 发送 串口，TCP
        /// </summary>
        public void SendData(byte[] redata)// 发送 串口，TCP
        {
            // The same frame goes out on every transport that exists: the null-conditional calls
            // skip an absent serial or TCP-client helper, and TcpServerSendData is called every
            // time.
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }


        public override byte GetProductCode()
        {
            // Reports this page's product code from cmd to the base page.
            return cmd.PRODUCT_CODE;
        }



        /// <summary>
        /// 页面切换时，关闭相关事件
        /// </summary>
        public override void OnPageHide()
        {
            // Clearing the polling flags lets each running loop exit at its next check, and
            // clearing IsOutputState stops the colour thread. IsOneTest is left unchanged here, so
            // a one-key test already running continues.
            IsReadInputState = false;
            IsReadOutputState = false;
            IsReadCountValues = false;
            IsOutputState = false;

            IsReadFxCountValues = false;
            IsReadADValues = false;

            
        }

        public override void OnPageShow()
        {
            // Starts a colour thread only when the flag shows none is running, so repeated show
            // events do not stack threads.
            if (!IsOutputState) { IsOutputState = true; new Thread(OutputStateThread) { IsBackground = true }.Start(); }
        }



        #region 功能测试

        /// <summary>
        /// Toggles one-second polling of counter values. It passes its own flag name to
        /// CommValidate so that a poll already running does not block the click that stops it. The
        /// button's DataContext carries the on/off state.
        /// </summary>
        private void btnReadCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(nameof(IsReadCountValues)))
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
                new Thread(ReadCountThread)
                {
                    IsBackground = true
                }.Start();
            }
        }
        /// <summary>
        /// Sends a counter read with index 9 once per second until IsReadCountValues is cleared.
        /// Replies arrive through ReceiveByte and are handled by the 1..9 branch of
        /// HandleReadCountParam.
        /// </summary>
        private void ReadCountThread()
        {
            while (IsReadCountValues)
            {
                var redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, Cardxh, 9);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Passed as the second argument to every frame builder that the page's buttons use. The
        /// one-key tests pass a literal 1 in some of their reads instead.
        /// </summary>
        private uint Cardxh = 1;

        /// <summary>
        /// Copies each counter's Values into an array in model order and sends it with index 9. The
        /// acknowledgement is only logged, so the model is not changed by the reply.
        /// </summary>
        private void btnWriteCount_Click(object sender, RoutedEventArgs e)
        {

            if (!CommValidate())
            {
                return;
            }
            uint[] valuesArray = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                valuesArray[i] = mo.CountArray[i].Values;
            }
            var redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, Cardxh, 9, valuesArray);
            SendData(redata);
        }
        /// <summary>
        /// Requests counter parameters with index 19, which HandleReadCountParam handles in its
        /// 11..19 branch.
        /// </summary>
        private void btnReadCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            var redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, Cardxh, 19);
            SendData(redata);
        }
        /// <summary>
        /// Builds three parallel arrays with one slot per counter: step, delay and close. Slot i of
        /// each array comes from CountArray[i], and all three are sent together with index 19.
        /// </summary>
        private void btnWriteCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] StepValuesArray = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                StepValuesArray[i] = mo.CountArray[i].ParamStepValues;
            }
            double[] DelayValuesArray = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                DelayValuesArray[i] = mo.CountArray[i].ParamDelayValues;
            }
            double[] CloseValuesArray = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                CloseValuesArray[i] = mo.CountArray[i].ParamCloseValues;
            }
            var redata = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, Cardxh, 19, StepValuesArray, DelayValuesArray, CloseValuesArray);
            SendData(redata);
        }

        /// <summary>
        /// The byte at index 9 chooses the branch: 1 to 9 holds counter values and 11 to 19 holds
        /// counter parameters. The page sends 9 and 19, so a polled read lands in the first branch
        /// and a parameter read in the second. Each list arrives as a comma-separated string under
        /// the key passed to cmd. The loops index the split result once per model entry, so each
        /// list must hold at least as many items as CountArray.
        /// </summary>
        private void HandleReadCountParam(byte[] redata)
        {
            if (redata[9] > 0 && redata[9] <= 9)
            {
                string countKey = "CountKey";
                var responseData = cmd.HandleReadCountResponse(redata, countKey);
                if (responseData != null)
                {
                    string[] valuesArray = responseData[countKey].Split(',');
                    for (int i = 0; i < mo.CountArray.Count(); i++)
                    {
                        // Each item is converted with cmd.strTouints and stored in the counter at
                        // the same position. For example, the third item goes into CountArray[2].
                        mo.CountArray[i].Values = cmd.strTouints(valuesArray[i]);
                    }
                }
            }
            else if (redata[9] > 10 && redata[9] <= 19)
            {
                string StepKey = "StepKey";
                string DelayKey = "DelayKey";
                string CloseKey = "CloseKey";
                var responseData = cmd.HandleReadCountParamResponse(redata, StepKey, DelayKey, CloseKey);
                if (responseData != null)
                {
                    string[] StepValuesArray = responseData[StepKey].Split(',');
                    for (int i = 0; i < mo.CountArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamStepValues = cmd.strTouints(StepValuesArray[i]);
                    }
                    // Delay and close values are parsed as doubles with cmd.strTodouble, because
                    // the page edits them as fractions such as 0.01.
                    string[] DelayValuesArray = responseData[DelayKey].Split(',');
                    for (int i = 0; i < mo.CountArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamDelayValues = cmd.strTodouble(DelayValuesArray[i]);
                    }
                    string[] CloseValuesArray = responseData[CloseKey].Split(',');
                    for (int i = 0; i < mo.CountArray.Count(); i++)
                    {
                        mo.CountArray[i].ParamCloseValues = cmd.strTodouble(CloseValuesArray[i]);
                    }
                }
            }
            else
            {
                // An index outside both ranges, including 10, is logged together with the whole
                // frame in hex.
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "读计数值/参数序号不正确，返回指令:" + ByteToHexString(redata));
            }
        }

        /// <summary>
        /// Same toggle pattern as btnReadCount_Click, here for one-second polling of input states
        /// with index 17.
        /// </summary>
        private void btnReadInputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(nameof(IsReadInputState)))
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
                new Thread(ReadInputStateThread)
                {
                    IsBackground = true
                }.Start();
            }
        }
        /// <summary>
        /// Sends an input-state read with index 17 every second while IsReadInputState is true.
        /// Replies are handled by HandleReadInputState.
        /// </summary>
        private void ReadInputStateThread()
        {
            while (IsReadInputState)
            {
                var redata = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, Cardxh, 17);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Takes up to 16 bytes starting at offset 10 as one state byte per input and copies them
        /// in order. The size check runs before the first assignment, so if the model has more
        /// inputs than bytes received, nothing is updated. For example, 16 model inputs and a frame
        /// with only 12 bytes after offset 10 leave every input unchanged.
        /// </summary>
        private void HandleReadInputState(byte[] redata)
        {
            byte[] states = redata.Skip(10).Take(16).ToArray();
            for (int i = 0; i < mo.InputStateArray?.Count(); i++)
            {
                if (mo.InputStateArray.Count() > states.Count()) return;
                mo.InputStateArray[i].State = states[i];
            }
        }

        #region
        /// <summary>
        /// Sends one read of output states with index 9, and HandleReadOutputStateParam's 1..9
        /// branch applies the reply. The flag name is passed to CommValidate in the same way as the
        /// other polling buttons.
        /// </summary>
        private void btnReadOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(nameof(IsReadOutputState)))
            {
                return;
            }
            var redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, Cardxh, 9);
            SendData(redata);
        }
        private void ReadOutputStateThread()
        {
            while (IsReadOutputState)
            {
                var redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, Cardxh, 9);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Requests output parameters with index 19, which HandleReadOutputStateParam handles in
        /// its 11..19 branch.
        /// </summary>
        private void btnReadOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            var redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, Cardxh, 19);
            SendData(redata);
        }

        /// <summary>
        /// Entry 0 of OutputStateArray is the all-outputs entry, so each array has one slot fewer
        /// and slot i comes from output i+1. With nine model entries, the arrays have eight slots
        /// and saveFlagArray[0] is taken from OutputStateArray[1].
        /// </summary>
        private void btnWriteOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] saveFlagArray = new uint[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                // This guard stops the last loop pass from reading past the end of the array.
                if (i + 1 < mo.OutputStateArray.Count())
                    saveFlagArray[i] = mo.OutputStateArray[i + 1].SaveFlag;
            }
            double[] twinkOFFArray = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 < mo.OutputStateArray.Count())
                    twinkOFFArray[i] = mo.OutputStateArray[i + 1].TwinkOFF;
            }
            double[] twinkONArray = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 < mo.OutputStateArray.Count())
                    twinkONArray[i] = mo.OutputStateArray[i + 1].TwinkON;
            }
            // The blink-on array is passed before the blink-off array, which is the reverse of the
            // order in which they are built.
            var redata = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, Cardxh, 19, saveFlagArray, twinkONArray, twinkOFFArray);
            SendData(redata);
        }

        /// <summary>
        /// Each click performs the next step of a three-step cycle. All eight outputs are written
        /// on with index 9, then all eight off, then the polling write thread is started. The
        /// states array always has eight slots, whatever the model size.
        /// </summary>
        private void btnWriteOutputState2_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] states = new uint[8];
            byte[] redata = null;
            switch (nums)
            {
                case 1:
                    // AllOutputState is set before sending. When the index-9 acknowledgement comes
                    // back, HandleWriteOutputStateParam copies this value into every entry.
                    AllOutputState = 1;
                    for (int i = 0; i < states.Count(); i++)
                    {
                        states[i] = 1;
                    }
                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, Cardxh, 9, states);
                    SendData(redata);
                    nums++;

                    break;
                case 2:
                    AllOutputState = 0;
                    for (int i = 0; i < states.Count(); i++)
                    {
                        states[i] = 0;
                    }
                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, Cardxh, 9, states);
                    SendData(redata);
                    nums++;
                    break;
                case 3:
                    nums = 1;
                    new Thread(WriteOutputStateThread)
                    {
                        IsBackground = true
                    }.Start();
                    break;
                default:
                    break;
            }
        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Each ellipse named elOutStateN maps to OutputStateArray[N] and channel id N. The
        /// requested state is the opposite of the displayed one. The model is not changed here: it
        /// flips only when the device acknowledges that channel in HandleWriteOutputStateParam.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            var ele = sender as Ellipse;
            if (ele == null) return;
            uint[] states = new uint[1];
            uint id = 1;
            switch (ele.Name)
            {
                case "elOutState1":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[1].State);
                    id = 1;
                    break;
                case "elOutState2":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[2].State);
                    id = 2;
                    break;
                case "elOutState3":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[3].State);
                    id = 3;
                    break;
                case "elOutState4":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[4].State);
                    id = 4;
                    break;
                case "elOutState5":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[5].State);
                    id = 5;
                    break;
                case "elOutState6":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[6].State);
                    id = 6;
                    break;
                case "elOutState7":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[7].State);
                    id = 7;
                    break;
                case "elOutState8":
                    states[0] = (uint)ChangeOutputState2(mo.OutputStateArray[8].State);
                    id = 8;
                    break;
                default:
                    break;
            }
            var redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, Cardxh, id, states);
            SendData(redata);
        }

        /// <summary>
        /// Runs the output sweep on a background thread because it sleeps for many seconds between
        /// frames.
        /// </summary>
        private void btnWriteOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            new Thread(WriteOutputStateThread)//轮询写输出状态
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Does three rounds. In each round, every output from 1 to Count-1 is switched on and then
        /// off. After each write it waits 100 ms, sends an input-state read, and waits 500 ms.
        /// Replies are handled by the usual receive path. With nine model entries, one round takes
        /// about 8 × 2 × 600 ms = 9.6 s, so the whole sweep takes about 29 s.
        /// </summary>
        private void WriteOutputStateThread()
        {
            // The button belongs to the UI thread, so its caption is changed through the
            // dispatcher. Invoke blocks until the change has been applied.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "写入中...";
            }));

            for (int j = 0; j < 3; j++)
            {
                for (int i = 1; i < mo.OutputStateArray.Count(); i++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        uint[] states = new uint[1];
                        if (k == 0)
                        {
                            states[0] = 1;
                        }
                        else
                        {
                            states[0] = 0;
                        }
                        // The channel id is built by passing i.ToString() through cmd.strTouints,
                        // so output i is addressed as channel i.
                        var redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, Cardxh, cmd.strTouints(i.ToString()), states);
                        SendData(redata);
                        Thread.Sleep(100);
                        // This read uses a literal 1 and index 17 instead of Cardxh, and its reply
                        // updates all inputs through HandleReadInputState.
                        var redata2 = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 1, 17);
                        SendData(redata2);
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
        /// Two-way toggle: 1 becomes 0, and every other value, including -1 (unknown) and 2
        /// (blinking), becomes 1.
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

        /// <summary>
        /// Three-way cycle: 1 goes to 2, 2 goes to 0, 0 goes to 1, and any other value goes to 1.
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
            else
            {
                return 1; ;
            }
        }

        /// <summary>
        /// An index byte from 1 to 9 marks a state-write acknowledgement. Index 9 applies
        /// AllOutputState to every entry. Index 1 to 8 flips that output's displayed state with
        /// ChangeOutputState2 instead of reading the state from the reply, so the display depends
        /// on each acknowledgement following a toggle request. For example, output 3 showing 0
        /// shows 1 after its acknowledgement. Any other index is treated as an output-parameter
        /// write acknowledgement.
        /// </summary>
        private void HandleWriteOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 1 && redata[9] <= 9)
            {
                switch (redata[9])
                {
                    case 9:
                        OutputStateChange(AllOutputState);
                        break;
                    case 1:
                        mo.OutputStateArray[1].State = ChangeOutputState2(mo.OutputStateArray[1].State);
                        break;
                    case 2:
                        mo.OutputStateArray[2].State = ChangeOutputState2(mo.OutputStateArray[2].State);
                        break;
                    case 3:
                        mo.OutputStateArray[3].State = ChangeOutputState2(mo.OutputStateArray[3].State);
                        break;
                    case 4:
                        mo.OutputStateArray[4].State = ChangeOutputState2(mo.OutputStateArray[4].State);
                        break;
                    case 5:
                        mo.OutputStateArray[5].State = ChangeOutputState2(mo.OutputStateArray[5].State);
                        break;
                    case 6:
                        mo.OutputStateArray[6].State = ChangeOutputState2(mo.OutputStateArray[6].State);
                        break;
                    case 7:
                        mo.OutputStateArray[7].State = ChangeOutputState2(mo.OutputStateArray[7].State);
                        break;
                    case 8:
                        mo.OutputStateArray[8].State = ChangeOutputState2(mo.OutputStateArray[8].State);
                        break;
                    default:

                        break;
                }
                // During a one-key test, each state acknowledgement is logged with the resulting
                // displayed state and counted in TestSuccess.
                if (IsOneTest)
                {
                    var log = string.Format("一键测试：写第【{0}】路输出状态【{1}】成功!", redata[9], mo.OutputStateArray[redata[9]].State);
                    App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, log);
                    TestSuccess++;
                }
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "写输出参数成功!");
            }
        }

        /// <summary>
        /// Every entry is set, including entry 0, so the all-outputs indicator matches the
        /// individual outputs.
        /// </summary>
        private void OutputStateChange(int state)
        {
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                mo.OutputStateArray[i].State = state;
            }
        }

        /// <summary>
        /// An index byte from 1 to 9 carries output states as a comma-separated list, and element i
        /// goes to entry i+1. Entry 0 is then derived from the others: 1 if all are 1, otherwise 0
        /// if all are 0, otherwise 2 if all are 2, otherwise -1. For example, the list
        /// 1,1,0,1,1,1,1,1 gives -1, so the all-outputs indicator turns grey. An index byte from 11
        /// to 19 carries save flags and blink times.
        /// </summary>
        private void HandleReadOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 1 && redata[9] <= 9)
            {
                string keyStates = "OutputStateKey";
                var responseData = cmd.HandleReadOutputStateCmdResponse(redata, keyStates);
                if (responseData != null)
                {
                    // Array.ConvertAll with int.Parse turns each list item into an int in one
                    // step.
                    int[] OutputStatesArray = Array.ConvertAll(responseData[keyStates].Split(','), int.Parse);
                    for (int i = 0; i < mo.OutputStateArray?.Count(); i++)
                    {
                        if (i < mo.OutputStateArray.Count() - 1)
                            mo.OutputStateArray[i + 1].State = OutputStatesArray[i];
                    }

                    // Skip(1) leaves entry 0 out of the count, so the count is compared with
                    // Count-1.
                    int sCount = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 1).Count();
                    if (sCount == mo.OutputStateArray.Count() - 1)
                    {
                        mo.OutputStateArray[0].State = 1;
                    }
                    else
                    {
                        sCount = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 0).Count();
                        if (sCount == mo.OutputStateArray.Count() - 1)
                        {
                            mo.OutputStateArray[0].State = 0;
                        }
                        else
                        {
                            sCount = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 2).Count();
                            if (sCount == mo.OutputStateArray.Count() - 1)
                            {
                                mo.OutputStateArray[0].State = 2;
                            }
                            else
                            {
                                mo.OutputStateArray[0].State = -1;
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
                var responseData = cmd.HandleReadOutputParamCmdResponse(redata, SaveFlagKey, TwinkONKey, TwinkOFFKey);
                if (responseData != null)
                {
                    // Output parameters go to entries 1..Count-1 in the same shifted order used by
                    // btnWriteOutputParam, so a read followed by a write sends back the same
                    // values.
                    string[] SaveFlagArray = responseData[SaveFlagKey].Split(',');
                    for (int i = 0; i < mo.OutputStateArray.Count(); i++)
                    {
                        if (i < mo.OutputStateArray.Count() - 1)
                            mo.OutputStateArray[i + 1].SaveFlag = cmd.strTouints(SaveFlagArray[i]);
                    }
                    string[] TwinkONArray = responseData[TwinkONKey].Split(',');
                    for (int i = 0; i < mo.OutputStateArray.Count(); i++)
                    {
                        if (i < mo.OutputStateArray.Count() - 1)
                            mo.OutputStateArray[i + 1].TwinkON = cmd.strTodouble(TwinkONArray[i]);
                    }
                    string[] TwinkOFFArray = responseData[TwinkOFFKey].Split(',');
                    for (int i = 0; i < mo.OutputStateArray.Count(); i++)
                    {
                        if (i < mo.OutputStateArray.Count() - 1)
                            mo.OutputStateArray[i + 1].TwinkOFF = cmd.strTodouble(TwinkOFFArray[i]);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the restore sequence on a background thread because it pauses 500 ms between its
        /// four writes.
        /// </summary>
        private void btnReduct_Click(object sender, RoutedEventArgs e)//还原默认 解决由于测试导致的硬件问题，如方向输出在错误状态等
        {
            if (!CommValidate())
            {
                return;
            }
            new Thread(ReductThread)
            {
                IsBackground = true
            }.Start();//还原默认
        }

        /// <summary>
        /// Sends four writes in order: all counters set to 0; counter parameters set to step 1,
        /// delay 0.01 and close 0.01; all eight outputs on; and every output parameter set to save
        /// flag 0 with blink on and off of 0.1. The 500 ms pauses keep the frames apart, so the
        /// sequence takes at least 1.5 s.
        /// </summary>
        private void ReductThread()
        {
            uint[] valuesArray = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                valuesArray[i] = 0;
            }
            byte[] redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, Cardxh, 9, valuesArray);
            SendData(redata);
            Thread.Sleep(500);

            uint[] StepValuesArray = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                StepValuesArray[i] = 1;
            }
            double[] DelayValuesArray = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                DelayValuesArray[i] = 0.01;
            }
            double[] CloseValuesArray = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                CloseValuesArray[i] = 0.01;
            }
            var redata2 = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, Cardxh, 19, StepValuesArray, DelayValuesArray, CloseValuesArray);
            SendData(redata2);
            Thread.Sleep(500);

            uint[] states = new uint[8];
            // AllOutputState is set to 1 before the all-on frame, so its index-9 acknowledgement
            // marks every indicator as on.
            AllOutputState = 1;
            for (int i = 0; i < states.Count(); i++)
            {
                states[i] = 1;
            }
            var redata3 = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, Cardxh, 9, states);
            SendData(redata3);
            Thread.Sleep(500);


            uint[] saveFlagArray = new uint[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 < mo.OutputStateArray.Count())
                    saveFlagArray[i] = 0;
            }
            double[] twinkOFFArray = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 < mo.OutputStateArray.Count())
                    twinkOFFArray[i] = 0.1;
            }
            double[] twinkONArray = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 < mo.OutputStateArray.Count())
                    twinkONArray[i] = 0.1;
            }
            var redata4 = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, Cardxh, 19, saveFlagArray, twinkONArray, twinkOFFArray);
            SendData(redata4);
        }

        /// <summary>
        /// Calls CommValidate with "IsOneTests" and false. That call refuses to start while the
        /// shared serial helper is open, because the test opens the COM ports itself. It also lets
        /// a running test be stopped. Stopping only clears the flag, and the test thread exits at
        /// its next loop check.
        /// </summary>
        private void btnOneTest_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsOneTests", false))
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
                new Thread(OneTestThread2)
                {
                    IsBackground = true
                }.Start();
            }
        }

        /// <summary>
        /// For each output i from 1 to Count-1, the output is written on and then off through
        /// PortName1. After each write, the matching input and its counter are read back, and every
        /// mismatch or missing reply increments failIndex. The two loopback checks follow. Only a
        /// run with no failures clears IsOneTest and the button; otherwise the button stays in its
        /// running state.
        /// </summary>
        private void OneTestThread2()
        {
            uint localAddress = App.DeviceLocalAddress;
            // IsOneTest is part of both loop conditions, so clearing the flag stops the test after
            // the step in progress.
            for (uint i = 1; i < mo.OutputStateArray.Count() && IsOneTest; i++)
            {
                for (int j = 0; j < 2 && IsOneTest; j++)
                {
                    uint[] states = new uint[1];
                    if (j == 0)
                    {
                        states[0] = 1;
                    }
                    else
                    {
                        states[0] = 0;
                    }
                    var redata = cmd.GetWriteOutputStateCmd(localAddress, Cardxh, i, states);
                    // SendTestData writes the frame and then returns whatever bytes arrived within
                    // 300 ms, which is empty if nothing came back.
                    var recdata = SendTestData(PortName1, redata, 300);

                    var log = string.Format("一键测试：写第【{0}】路状态【{1}】", i, states[0]);
                    Dictionary<string, string> checkCorrectResult = cmd.CheckReceiceData(recdata);
                    if (checkCorrectResult["DataCorrect"] == "true")
                    {
                        // The indicator is updated only when a valid reply confirms the write. The
                        // written state is converted through strToints on its string form.
                        mo.OutputStateArray[(int)i].State = cmd.strToints(states[0].ToString());
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("{0}成功！", log));
                    }
                    else
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("{0}失败！", log));
                        failIndex++;
                    }
                    Thread.Sleep(100);

                    uint channel = i;
                    // Output 5 is checked against input 1 and counter 1. Every other output i is
                    // checked against channel i.
                    if (i == 5)
                    {
                        channel = 1;
                    }
                    var redata2 = cmd.GetReadInputStateCmd(localAddress, 1, channel);
                    var recdata2 = SendTestData(PortName1, redata2, 300);

                    var log2 = string.Format("一键测试：第【{0}】路", channel);
                    Dictionary<string, string> checkCorrectResult2 = cmd.CheckReceiceData(recdata2);
                    if (checkCorrectResult2["DataCorrect"] == "true")
                    {
                        // The expected input byte at offset 10 equals j, which is the inverse of
                        // the written state. Writing 1 (j = 0) expects input 0, and writing 0 (j =
                        // 1) expects input 1.
                        if (recdata2[10] == j)
                        {
                            // Inputs and counters are zero-based in the model while channels start
                            // at 1, hence channel - 1.
                            mo.InputStateArray[(int)channel - 1].State = recdata2[10];
                            App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("{0}输入状态与输出状态相符合，成功！", log2));
                        }
                        else
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("{0}输入状态与输出状态不符合，失败！", log2));
                            failIndex++;
                        }
                    }
                    else
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("{0}输入状态无返回，失败！", log2));
                        failIndex++;
                    }
                    Thread.Sleep(100);

                    var redata3 = cmd.GetReadCountParamCmd(localAddress, 1, channel);
                    var recdata3 = SendTestData(PortName1, redata3, 300);

                    var log3 = string.Format("一键测试：第【{0}】路", channel);
                    Dictionary<string, string> checkCorrectResult3 = cmd.CheckReceiceData(recdata3);
                    if (checkCorrectResult3["DataCorrect"] == "true")
                    {
                        // The count is formed from the four bytes at offsets 10 to 13.
                        // cmd.BytesToUInt decides the byte order.
                        uint counts = cmd.BytesToUInt(recdata3[10], recdata3[11], recdata3[12], recdata3[13]);
                        mo.CountArray[(int)channel - 1].Values = counts;
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("{0}计数【{1}】，成功！", log3, counts));
                    }
                    else
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("{0}计数无返回，失败！", log3));
                        failIndex++;
                    }
                    Thread.Sleep(500);
                }
            }
            // A test stopped during the sweep skips the loopback checks and the final verdict.
            if (!IsOneTest)
            {
                return;
            }

            var log4 = "COM1==>COM2互通测试";
            // HuTong writes the text on COM1 and reads it back on COM2 after 300 ms. The check
            // passes only if the decoded bytes equal the text sent.
            var data = HuTong(log4, true, 300);
            if (cmd.byteToasc(data) == log4)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("一键测试：{0}成功！", log4));
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("一键测试：{0}失败！", log4));
                failIndex++;
            }
            Thread.Sleep(100);

            var log5 = "COM2==>COM1互通测试";
            // The same check in the other direction: the text is written on COM2 and read back on
            // COM1.
            var data2 = HuTong(log5, false, 300);
            if (cmd.byteToasc(data2) == log5)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("一键测试：{0}成功！", log5));
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("一键测试：{0}失败！", log5));
                failIndex++;
            }
            if (failIndex == 0)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "一键测试成功!");
                // The button is reset through the dispatcher because this method runs on a
                // background thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    btnOneTest.DataContext = false;
                }));
                IsOneTest = false;
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "一键测试失败!");
            }
        }

        /// <summary>
        /// Uses the shared transports. It switches output 5 off and reads input 1, then switches
        /// outputs 1 to 4 on, reading each matching input 300 ms after each write. Next it sends
        /// text from the shared serial helper and reads it on COM2 through sp, then writes text on
        /// COM2. It then checks every 2.5 s, until IsOneTest is cleared, whether TestSuccess has
        /// reached 12.
        /// </summary>
        private void OneTestThread()
        {
            TestSuccess = 0;
            IsOneTest = true;
            uint[] states = new uint[1];
            states[0] = 0;
            var redata0 = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, Cardxh, 5, states);
            SendData(redata0);
            Thread.Sleep(300);
            var redata0_1 = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, Cardxh, 1);
            SendData(redata0_1);
            Thread.Sleep(300);

            for (uint i = 1; i <= 4; i++)
            {
                uint[] states1 = new uint[1];
                states1[0] = 1;
                var redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, Cardxh, i, states1);
                SendData(redata);
                Thread.Sleep(300);

                var redata1 = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, Cardxh, i);
                SendData(redata1);
                Thread.Sleep(300);
            }

            string data1 = "COM1==>COM2互通测试";
            byte[] redata11 = Encoding.Default.GetBytes(data1);
            App.SerialPortHelper?.SendData(redata11);
            // ReceiveSport2 opens PortName2 only if sp is closed, waits 300 ms, and returns
            // whatever arrived.
            var data = cmd.byteToasc(ReceiveSport2(PortName2));
            if (data == data1)
            {
                TestSuccess++;
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("一键测试：{0}成功！", data1));
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, string.Format("一键测试：{0}失败！", data1));
            }
            Thread.Sleep(200);

            var log2 = "COM2==>COM1互通测试";
            SendSport2(PortName2, cmd.ascTobyte(log2));
            while (IsOneTest)
            {
                if (TestSuccess == 12)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "一键测试成功!");
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        btnOneTest.DataContext = false;
                    }));
                    IsOneTest = false;
                }
                Thread.Sleep(2500);
            }
        }


        #endregion
        /// <summary>
        /// With isYzCK true, at least one transport must be available. With isYzCK false, the
        /// shared serial helper must be closed. After that, the first active mode whose name
        /// differs from key blocks the call, and focus moves to that mode's button. For example,
        /// with input polling on, a click on the counter-read button passes "IsReadCountValues" and
        /// is refused with the input-state message. The default empty key is refused whenever any
        /// mode is active.
        /// </summary>
        public bool CommValidate(string key = "", bool isYzCK = true)
        {
            if (isYzCK)
            {
                if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "未打开串口或TCP!");
                    return false;
                }
            }
            else
            {
                if (App.SerialPortHelper != null)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "一键测试请关闭上方串口，否则会影响一键测试的功能!");
                    return false;
                }
            }
            if (IsReadInputState && key != nameof(IsReadInputState))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "正在读输入状态，请先关闭!");
                btnReadInputState.Focus();
                return false;
            }
            else if (IsReadOutputState && key != nameof(IsReadOutputState))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "正在读输出状态，请先关闭!");
                btnReadOutputState.Focus();
                return false;
            }
            else if (IsReadCountValues && key != nameof(IsReadCountValues))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "正在读计数值，请先关闭!");
                btnReadCount.Focus();
                return false;
            }
            else if (IsOneTest && key != "IsOneTests")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "正在一键测试，请先关闭!");
                btnOneTest.Focus();
                return false;
            }
            return true;
        }

        private void btn232Test_Click(object sender, RoutedEventArgs e)
        {
            // The fixed ASCII text is written on PortName2 through sp. ReceiveSport2 then reads
            // from the same open sp, so the check passes only when the text is echoed back on that
            // port within 300 ms.
            SendSport2(PortName2, cmd.ascTobyte("TORMEBEX"));
            string data = cmd.byteToasc(ReceiveSport2(PortName2));
            if (!string.IsNullOrWhiteSpace(data))
            {
                if (data == "TORMEBEX")
                {
                    data = $"232测试成功，收到数据:{data}";
                    // The button's DataContext is false after a pass and true after a failure or
                    // an empty read.
                    btn232Test.DataContext = false;
                }
                else
                {
                    data = "232测试失败";
                    btn232Test.DataContext = true;
                }
            }
            else
            {
                data = "232测试失败";
                btn232Test.DataContext = true;
            }
            App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, data);
        }

        /// <summary>
        /// The write goes to PortName. SendSport2 leaves sp open, so the read happens on that same
        /// port. The PortName1 argument matters only if sp was closed, for example after a failed
        /// write.
        /// </summary>
        public byte[] SendTestData(string PortName, byte[] data, int delayTime = 300)
        {
            SendSport2(PortName, data);
            return ReceiveSport2(PortName1, delayTime);
        }

        /// <summary>
        /// Creates sp on first use and leaves every setting other than PortName at its SerialPort
        /// default. A port name is assigned only while the port is closed, because SerialPort does
        /// not allow renaming an open port. Errors are logged and not rethrown, and the port stays
        /// open for the read that follows.
        /// </summary>
        public void SendSport2(string PortName, byte[] data)
        {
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
                sp.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "SendSport2 错误:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens sp on PortName if it is closed, waits delayTime, then reads only the bytes already
        /// buffered and closes the port. The result may be an empty array. On any exception the
        /// method logs the error and returns null.
        /// </summary>
        public byte[] ReceiveSport2(string PortName, int delayTime = 300)
        {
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
                // The buffer is sized from BytesToRead, so Read takes exactly what had arrived and
                // does not block waiting for more.
                byte[] temp = new byte[sp.BytesToRead];
                sp.Read(temp, 0, temp.Length);
                sp.Close();
                return temp;
            }
            catch (Exception ex)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "ReceiveSport2 错误:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Opens sp and sp2 if needed and writes the ASCII bytes of str from one port. After
        /// delayTime it reads whatever the other port has buffered. Both ports are closed on
        /// success and on error. Port names are set only when each object is first created, so an
        /// sp created earlier by SendSport2 keeps the name it was given there.
        /// </summary>
        public byte[] HuTong(string str, bool port1ToPort2, int delayTime = 300)
        {
            try
            {
                if (sp == null)
                {
                    sp = new SerialPort();
                    sp.PortName = PortName1;//com1
                }
                if (!sp.IsOpen)
                {
                    sp.Open();
                }
                if (sp2 == null)
                {
                    sp2 = new SerialPort();
                    sp2.PortName = PortName2;//com2
                }
                if (!sp2.IsOpen)
                {
                    sp2.Open();
                }
                var redata = cmd.ascTobyte(str);
                byte[] temp = null;
                if (port1ToPort2)
                {
                    sp.Write(redata, 0, redata.Length);
                    Thread.Sleep(delayTime);
                    temp = new byte[sp2.BytesToRead];
                    sp2.Read(temp, 0, temp.Length);

                }
                else
                {
                    sp2.Write(redata, 0, redata.Length);
                    Thread.Sleep(delayTime);
                    temp = new byte[sp.BytesToRead];
                    sp.Read(temp, 0, temp.Length);
                }
                // Both ports are closed after every exchange, so the shared-serial check in
                // CommValidate and later tests can open them again.
                sp.Close();
                sp2.Close();
                return temp;
            }
            catch (Exception ex)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.DEBUG, "HuTong 错误:" + ex.Message);
                sp?.Close();
                sp2?.Close();
                return null;
            }
        }
    }
}
