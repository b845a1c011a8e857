/*
 * Drives the test page for one device, talking to it over whatever serial, TCP client or TCP
 * server link is open and mirroring its counters, inputs, outputs and analogue readings in the
 * bound MoData model. Button handlers build request frames with TALNEBEXCmd and broadcast them
 * through SendData, while every reply, whichever transport brings it, goes through ReceiveByte,
 * which validates it and routes on the command byte to a handler that writes into the model.
 * Repeated reads run as background loops gated by bool flags, and CommValidate keeps any other
 * command from being sent while one of those loops is active. A separate loop recolours the output
 * indicators every 200 ms from their numeric states, so handlers only set State and never touch
 * Color.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CommandHelper;
using System.Net;
using TestToolMain;
namespace TALNEBEX
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage
    {

        /// <summary>
        /// Builds every outgoing frame and parses every reply; all handlers below share this one
        /// instance.
        /// </summary>
        TALNEBEXCmd cmd = new TALNEBEXCmd();
        /// <summary>
        /// Each of these flags both keeps its polling thread looping and, through CommValidate,
        /// blocks every other command while it is true.
        /// </summary>
        private bool IsReadInputState = false;
        private bool IsReadOutputState = false;
        private bool IsReadCountValues = false;
        private bool IsReadADValues = false;
        /// <summary>
        /// Keeps OutputStateThread running; cleared on hide or unload and set again by OnPageShow.
        /// </summary>
        private bool OutputState = true;
        MoData mo = new MoData();
        /// <summary>
        /// Remembers the value sent by the last write-all-outputs command so that, when the device
        /// acknowledges it, HandleWriteOutputStateParam can apply that same value to every output
        /// slot.
        /// </summary>
        int AllOutputState = -1;
        /// <summary>
        /// Position in the three-click cycle of btnWriteOutputState2_Click: 1 writes all on, 2
        /// writes all off, 3 starts the per-output sweep and wraps back to 1.
        /// </summary>
        int writeOutputStep = 1;
        /// <summary>
        /// Replaces every slot of the model arrays with a fresh object holding defaults, then
        /// starts the indicator colour loop. Input and output states start at -1, which the colour
        /// loop paints grey until a read reply arrives.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            DataContext = mo;
            int i = 0;
            // The null-conditional Count makes the comparison false when the array is null, so the
            // loop simply does nothing in that case.
            while (i < mo.InputStateArray?.Count())
            {
                StateModel state = new StateModel();
                state.State = -1;
                mo.InputStateArray[i] = state;
                i++;
            }
            int j = 0;
            while (j < mo.OutputStateArray?.Count())
            {
                StateModel state = new StateModel();
                state.State = -1;
                // These blink timings, and the count parameters below, are the same defaults
                // ReductThread writes to the device.
                state.TwinkOFF = 0.1;
                state.TwinkON = 0.1;
                mo.OutputStateArray[j] = state;
                j++;
            }
            int a = 0;
            while (a < mo.CountArray?.Count())
            {
                CountModel model = new CountModel();
                model.Values = 0;
                model.ParamStepValues = 1;
                model.ParamDelayValues = 0.01;
                model.ParamCloseValues = 0.01;
                mo.CountArray[a] = model;
                a++;
            }
            int b = 0;
            while (b < mo.ADValuesArray?.Count())
            {
                ADValuesModel adValue = new ADValuesModel();
                adValue.Values = 0;
                mo.ADValuesArray[b] = adValue;
                b++;
            }
            // Selects the first entry of the AD collection mode list until a reply with index 35
            // sets it from the device.
            mo.cbADCollectionModelIndex = 0;
            for (int count = 0; count < mo.PortArray.Count(); count++)
            {
                PortModel portModel = new PortModel()
                {
                    State = false
                };
                mo.PortArray[count] = portModel;
            }
            // Both loops are background threads, so they never keep the process alive after the
            // window closes.
            new Thread(OutputStateThread) { IsBackground = true }.Start();
            new Thread(PortThread) { IsBackground = true }.Start();

        }
        private void PortThread()
        {


        }
        /// <summary>
        /// Maps each output slot's State to a colour: 1 green, 0 black, 2 blinking, anything else
        /// (including the initial -1) grey. Runs until OutputState is cleared and is restarted by
        /// OnPageShow.
        /// </summary>
        private void OutputStateThread()
        {
            while (OutputState)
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
                        // Blinking works by flipping between green and transparent on each pass,
                        // so with the 200 ms sleep one full on/off cycle takes 400 ms.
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
                // The sleep sets both the refresh rate of all indicators and the blink period.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// All three transports hand their raw bytes to the same parser; the TCP server endpoint is
        /// not used to tell devices apart.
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
        /// Checks the frame with CheckReceiceData, which returns string flags in a dictionary; only
        /// when "DataCorrect" is "true" is the byte at offset 6 taken as the command code and used
        /// to pick a handler. Write acknowledgements that need no model change are just logged;
        /// unknown codes are logged as no matching product.
        /// </summary>
        private void ReceiveByte(byte[] bytes)
        {
            var checkResult = cmd.CheckReceiceData(bytes);
            if (checkResult["DataCorrect"] == "true")
            {
                var cmdKey = bytes[6];
                switch (cmdKey)
                {
                    case TALNEBEXCmd.ACTION_READ_CountParam:
                        HandleReadCountParam(bytes);
                        break;
                    case TALNEBEXCmd.ACTION_WRITE_COUNTParam:
                        App.AddSystemLog(LogEntity.LogLevelEnum.信息, "写计数值/参数成功");
                        break;
                    case TALNEBEXCmd.ACTION_READ_INPUTSTATE:
                        HandleReadInputState(bytes);
                        break;
                    case TALNEBEXCmd.ACTION_READ_OUTPUTSTATE:
                        HandleReadOutputStateParam(bytes);
                        break;
                    case TALNEBEXCmd.ACTION_WRITE_OUTPUTSTATE:
                        HandleWriteOutputStateParam(bytes);
                        break;
                    case TALNEBEXCmd.ACTION_READ_ADVALUES:
                        HandleReadADValues(bytes);
                        break;
                    case TALNEBEXCmd.ACTION_WRITE_ADParam:
                        App.AddSystemLog(LogEntity.LogLevelEnum.信息, "写AD参数成功");
                        break;
                    case BaseCmd.ACTION_READ_ADDRESS:
                        App.AddSystemLog(LogEntity.LogLevelEnum.信息, "读地址成功");
                        break;
                    case BaseCmd.ACTION_WRITE_ADDRESS:
                        App.AddSystemLog(LogEntity.LogLevelEnum.信息, "写地址成功");
                        break;
                    default:
                        App.AddSystemLog(LogEntity.LogLevelEnum.信息, "未找到相关产品");
                        break;
                }
            }
            else
            {
                // A rejected frame goes to the serial port log with the reason supplied by the
                // checker, and nothing in the model changes.
                App.AddSerialPortLog(LogEntity.LogLevelEnum.信息, checkResult["DataNotCorrectReason"]);
                return;
            }
        }
        /// <summary>
        /// Sends the same frame on every transport that exists: serial port and TCP client only
        /// when their helper is non-null, and the TCP server call is made every time.
        /// </summary>
        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }
        /// <summary>
        /// Works as an on/off toggle for the count polling loop. The key passed to CommValidate
        /// lets this button through while its own loop runs, so the same click can stop it; the
        /// button's DataContext carries the on/off flag for its appearance.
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
                new Thread(ReadCountThread) { IsBackground = true }.Start();
            }
        }
        /// <summary>
        /// Requests the count values once a second while the flag is set; clearing the flag ends
        /// the loop after the current sleep, so at most one more request goes out.
        /// </summary>
        private void ReadCountThread()
        {
            while (IsReadCountValues)
            {
                var redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 1, 9);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }
        private void btnWriteCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Copies the edited count values from the model into an array in slot order; the
            // device replies with ACTION_WRITE_COUNTParam, which only logs success.
            uint[] uintsArray = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                uintsArray[i] = mo.CountArray[i].Values;
            }
            var redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 1, 9, uintsArray);
            SendData(redata);
        }

        private void btnReadCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            var redata = cmd.GetReadCountParamCmd(App.DeviceLocalAddress, 1, 19);
            SendData(redata);
        }
        /// <summary>
        /// Gathers step, delay and close parameters for every count slot into three parallel arrays
        /// of equal length and sends them in one frame.
        /// </summary>
        private void btnWriteCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] paramSteps = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                paramSteps[i] = mo.CountArray[i].ParamStepValues;
            }
            double[] paramDelays = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                paramDelays[i] = mo.CountArray[i].ParamDelayValues;
            }
            double[] paramCloses = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                paramCloses[i] = mo.CountArray[i].ParamCloseValues;
            }
            var redata = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 1, 19, paramSteps, paramDelays, paramCloses);
            SendData(redata);
        }
        /// <summary>
        /// The byte at offset 9 selects what the reply holds: 1 to 9 means count values, 11 to 19
        /// means count parameters, and anything else, including 0 and 10, is logged with the full
        /// frame in hex.
        /// </summary>
        private void HandleReadCountParam(byte[] redata)
        {
            if (redata[9] > 0 && redata[9] <= 9)
            {
                var key = "CountKey";
                // The parser returns null when it cannot decode the reply, and the model is then
                // left as it was; otherwise the values come back as one comma-separated string
                // under the given key, applied to slots from index 0 upward.
                var state = cmd.HandleReadCountResponse(redata, key);
                if (state != null)
                {
                    string[] intsArray = state[key].Split(',');
                    for (int i = 0; i < intsArray.Count(); i++)
                    {
                        mo.CountArray[i].Values = cmd.strTouints(intsArray[i]);
                    }
                }
            }
            else if (redata[9] > 10 && redata[9] <= 19)
            {
                // The three keys only name the entries in the dictionary the parser fills; each
                // entry is a comma-separated list, one item per count slot in order.
                var Stepkey = "StepKey";
                var Delaykey = "DelayKey";
                var Closekey = "CloseKey";

                var param = cmd.HandleReadCountParamResponse(redata, Stepkey, Delaykey, Closekey);
                if (param != null)
                {
                    string[] paramSteps = param[Stepkey].Split(',');
                    for (int i = 0; i < paramSteps.Count(); i++)
                    {
                        mo.CountArray[i].ParamStepValues = cmd.strTouints(paramSteps[i]);
                    }
                    string[] paramDelays = param[Delaykey].Split(',');
                    for (int i = 0; i < paramSteps.Count(); i++)
                    {
                        mo.CountArray[i].ParamDelayValues = cmd.strTodouble(paramDelays[i]);
                    }
                    string[] paramCloses = param[Closekey].Split(',');
                    for (int i = 0; i < paramSteps.Count(); i++)
                    {
                        mo.CountArray[i].ParamCloseValues = cmd.strTodouble(paramCloses[i]);
                    }
                }
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.信息, "读计数值/参数序号不正确，返回指令:" + BaseCmd.ByteToHexString(redata));
            }
        }
        /// <summary>
        /// Same toggle pattern as btnReadCount_Click, driving ReadInputStateThread.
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
                new Thread(ReadInputStateThread) { IsBackground = true }.Start();
            }
        }
        private void ReadInputStateThread()
        {
            while (IsReadInputState)
            {
                var redata = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 1, 17);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Takes up to 16 bytes starting at offset 10 and stores each one as the State of the input
        /// slot with the same index.
        /// </summary>
        private void HandleReadInputState(byte[] redata)
        {
            byte[] intsArray = redata.Skip(10).Take(16).ToArray();
            int i = 0;
            while (i < mo.InputStateArray?.Count())
            {
                // If the model has more input slots than bytes were taken, for example a short
                // reply yielding 10 bytes, the loop stops before copying anything, so all inputs
                // keep their previous state.
                if (mo.InputStateArray.Count() > intsArray.Count()) break;
                mo.InputStateArray[i].State = intsArray[i];
                i++;
            }
        }
        /// <summary>
        /// Sends a single output-state read; its reply is handled by HandleReadOutputStateParam,
        /// which also recomputes the summary slot 0.
        /// </summary>
        private void btnReadOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadOutputState"))
            {
                return;
            }
            var redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 9);
            SendData(redata);
        }

        private void btnReadOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            var redata = cmd.GetReadOutputStateParamCmd(App.DeviceLocalAddress, 1, 19);
            SendData(redata);
        }
        /// <summary>
        /// Output slot 0 is the summary indicator, so only slots 1 and up are sent: with 9 slots
        /// the three arrays each hold 8 entries, entry i taken from slot i + 1.
        /// </summary>
        private void btnWriteOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] saveFlags = new uint[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                // Skipping the last index keeps i + 1 inside the slot array and i inside the
                // shorter parameter arrays.
                if (i + 1 >= mo.OutputStateArray.Count()) continue;
                saveFlags[i] = mo.OutputStateArray[i + 1].SaveFlag;
            }
            double[] twinkOFFs = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count()) continue;
                twinkOFFs[i] = mo.OutputStateArray[i + 1].TwinkOFF;
            }
            double[] twinkONs = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count()) continue;
                twinkONs[i] = mo.OutputStateArray[i + 1].TwinkON;
            }
            var redata = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 1, 19, saveFlags, twinkONs, twinkOFFs);
            SendData(redata);
        }

        /// <summary>
        /// Cycles through three actions on successive clicks. Steps 1 and 2 send all eight outputs
        /// on or off in one frame and record that value in AllOutputState, so the acknowledgement
        /// updates every slot; step 3 starts the one-at-a-time sweep.
        /// </summary>
        private void btnWriteOutputState2_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            uint[] bit = new uint[8];
            byte[] redata = null;
            switch (writeOutputStep)
            {
                case 1:
                    AllOutputState = 1;
                    for (int i = 0; i < bit.Count(); i++)
                    {
                        bit[i] = 1;
                    }
                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, bit);
                    SendData(redata);
                    writeOutputStep++;
                    break;
                case 2:
                    AllOutputState = 0;
                    for (int i = 0; i < bit.Count(); i++)
                    {
                        bit[i] = 0;
                    }
                    redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, bit);
                    SendData(redata);
                    writeOutputStep++;
                    break;
                // Resetting the step before starting the sweep makes the fourth click write all
                // outputs on again.
                case 3:
                    writeOutputStep = 1;
                    new Thread(WriteOutputStateThread) { IsBackground = true }.Start();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the opposite of an output's currently shown state to that single output. The
        /// ellipse name picks both the model slot and the address sent, so elOutState3 reads slot 3
        /// and writes address 3.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            var el = sender as Ellipse;
            if (el == null)
            {
                return;
            }
            uint[] bit = new uint[1];
            uint address = 1;
            switch (el.Name)
            {
                case "elOutState1":
                    // ToggleOutputState turns 1 into 0 and every other state, including 2 and -1,
                    // into 1.
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[1].State);
                    address = 1;
                    break;
                case "elOutState2":
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[2].State);
                    address = 2;
                    break;
                case "elOutState3":
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[3].State);
                    address = 3;
                    break;
                case "elOutState4":
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[4].State);
                    address = 4;
                    break;
                case "elOutState5":
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[5].State);
                    address = 5;
                    break;
                case "elOutState6":
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[6].State);
                    address = 6;
                    break;
                case "elOutState7":
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[7].State);
                    address = 7;
                    break;
                case "elOutState8":
                    bit[0] = (uint)ToggleOutputState(mo.OutputStateArray[8].State);
                    address = 8;
                    break;
                default:
                    break;
            }
            // The model is not changed here; the slot is toggled only when the device acknowledges
            // the write in HandleWriteOutputStateParam.
            var redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, address, bit);
            SendData(redata);
        }

        /// <summary>
        /// Runs the sweep on its own thread so the UI stays responsive during its several seconds
        /// of writes and sleeps.
        /// </summary>
        private void btnWriteOutputState_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            new Thread(WriteOutputStateThread) { IsBackground = true }.Start();
        }
        /// <summary>
        /// For outputs 1 to 6 in turn, switches the output on, waits 100 ms, requests the inputs,
        /// waits 500 ms, then repeats with the output off. That is 12 steps of about 600 ms,
        /// roughly 7.2 seconds, and the input replies arriving in between show how each input
        /// follows its output.
        /// </summary>
        private void WriteOutputStateThread()
        {
            // The button belongs to the UI thread, so its text must be changed through the
            // dispatcher from this background thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "写入中...";
            }));
            for (int i = 1; i <= 6; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    uint[] bit = new uint[1];
                    if (j == 0)
                    {
                        bit[0] = 1;
                    }
                    else
                    {
                        bit[0] = 0;
                    }
                    // The loop counter is turned into the output address through strTouints on its
                    // string form.
                    var redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, cmd.strTouints(i.ToString()), bit);
                    SendData(redata);
                    Thread.Sleep(100);
                    var redata2 = cmd.GetReadInputStateCmd(App.DeviceLocalAddress, 1, 17);
                    SendData(redata2);
                    Thread.Sleep(500);
                }
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                btnWriteOutputState.Content = "轮询写输出状态";
            }));
        }
        /// <summary>
        /// Returns 0 for state 1 and 1 for anything else, so a blinking or unknown output is
        /// treated as off and switched on.
        /// </summary>
        public int ToggleOutputState(int State)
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
        /// Applies a write acknowledgement to the model using the index byte at offset 9. Index 9
        /// sets every slot, summary included, to the value remembered in AllOutputState; 1 to 8
        /// toggle only that slot, mirroring what Ellipse_MouseLeftButtonDown1 sent; any other value
        /// is logged as a successful output parameter write.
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
                        // Toggling locally assumes the slot still shows the state the write was
                        // based on; a read between the write and its reply can change that.
                        mo.OutputStateArray[1].State = ToggleOutputState(mo.OutputStateArray[1].State);
                        break;
                    case 2:
                        mo.OutputStateArray[2].State = ToggleOutputState(mo.OutputStateArray[2].State);
                        break;
                    case 3:
                        mo.OutputStateArray[3].State = ToggleOutputState(mo.OutputStateArray[3].State);
                        break;
                    case 4:
                        mo.OutputStateArray[4].State = ToggleOutputState(mo.OutputStateArray[4].State);
                        break;
                    case 5:
                        mo.OutputStateArray[5].State = ToggleOutputState(mo.OutputStateArray[5].State);
                        break;
                    case 6:
                        mo.OutputStateArray[6].State = ToggleOutputState(mo.OutputStateArray[6].State);
                        break;
                    case 7:
                        mo.OutputStateArray[7].State = ToggleOutputState(mo.OutputStateArray[7].State);
                        break;
                    case 8:
                        mo.OutputStateArray[8].State = ToggleOutputState(mo.OutputStateArray[8].State);
                        break;

                }
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.信息, "写输出参数成功!");
                return;
            }
        }

        /// <summary>
        /// Sets every output slot, index 0 included, to the same state, so the summary indicator
        /// matches at once without a fresh read.
        /// </summary>
        private void OutputStateChange(int state)
        {
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                mo.OutputStateArray[i].State = state;
            }
        }
        /// <summary>
        /// Index byte 1 to 9 means output states, 11 to 19 means output parameters, and other
        /// values are ignored without a log entry. Decoded lists fill slots from index 1 upward,
        /// leaving slot 0 for the summary.
        /// </summary>
        private void HandleReadOutputStateParam(byte[] redata)
        {
            if (redata[9] >= 1 && redata[9] <= 9)
            {
                var key = "OutputStateKey";
                var state = cmd.HandleReadOutputStateCmdResponse(redata, key);
                if (state != null)
                {
                    // int.Parse throws on any item that is not a whole number, and that exception
                    // is not caught here.
                    int[] intsArray = Array.ConvertAll<string, int>(state[key].Split(','), int.Parse);
                    for (var i = 0; i < intsArray.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].State = intsArray[i];
                    }
                    // The summary slot 0 takes a state only if every other slot shares it: with 8
                    // outputs all at 1 it becomes 1, all at 0 gives 0, all blinking gives 2, and
                    // any mix gives -1, which the colour loop paints grey.
                    int count = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 1).Count();
                    if (count == mo.OutputStateArray.Count() - 1)
                    {
                        mo.OutputStateArray[0].State = 1;
                    }
                    else
                    {
                        count = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 0).Count();
                        if (count == mo.OutputStateArray.Count() - 1)
                        {
                            mo.OutputStateArray[0].State = 0;
                        }
                        else
                        {
                            count = mo.OutputStateArray.ToArray().Skip(1).Where(item => item.State == 2).Count();
                            if (count == mo.OutputStateArray.Count() - 1)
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
                var Savekey = "SaveFlagKey";
                var TwinkONkey = "TwinkONKey";
                var TwinkOFFkey = "TwinkOFFKey";
                // As with count parameters, each key names a comma-separated list with one item
                // per output, written into slots 1 and up.
                var param = cmd.HandleReadOutputParamCmdResponse(redata, Savekey, TwinkONkey, TwinkOFFkey);
                if (param != null)
                {
                    string[] paramSaveFlags = param[Savekey].Split(',');
                    for (int i = 0; i < paramSaveFlags.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].SaveFlag = cmd.strTouints(paramSaveFlags[i]);
                    }
                    string[] paramTwinkONs = param[TwinkONkey].Split(',');
                    for (int i = 0; i < paramTwinkONs.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].TwinkON = cmd.strTodouble(paramTwinkONs[i]);
                    }
                    string[] paramTwinkOFFs = param[TwinkOFFkey].Split(',');
                    for (int i = 0; i < paramTwinkOFFs.Count(); i++)
                    {
                        mo.OutputStateArray[i + 1].TwinkOFF = cmd.strTodouble(paramTwinkOFFs[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Same toggle pattern as btnReadCount_Click, driving ReadADValuesThread.
        /// </summary>
        private void btnReadADValues_Click(object sender, RoutedEventArgs e)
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
                new Thread(ReadADValuesThread) { IsBackground = true }.Start();
            }
        }
        private void ReadADValuesThread()
        {
            while (IsReadADValues)
            {
                var redata = cmd.GetReadADValuesCmd(App.DeviceLocalAddress, 1, 17);
                SendData(redata);
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// The reply comes back under ACTION_READ_ADVALUES and is told apart from a values reply by
        /// its index byte in HandleReadADValues.
        /// </summary>
        private void btnReadADParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            var redata = cmd.GetReadADParamCmd(App.DeviceLocalAddress, 1);
            SendData(redata);
        }
        /// <summary>
        /// The two checks on the index byte are independent: 17 carries the analogue values as a
        /// comma-separated list for slots 0 upward, and 35 carries the collection mode as a single
        /// byte at offset 10.
        /// </summary>
        private void HandleReadADValues(byte[] redata)
        {
            if (redata[9] == 17)
            {
                var key = "ADValues";
                var state = cmd.HandleReadADValuesResponse(redata, key);
                if (state != null)
                {
                    string[] intsArray = state[key].Split(',');
                    for (int i = 0; i < intsArray.Count(); i++)
                    {
                        mo.ADValuesArray[i].Values = cmd.strTouints(intsArray[i]);
                    }
                }
            }
            if (redata[9] == 35)
            {
                // The raw byte becomes the combo box selection index, so the device's mode number
                // must match the list position.
                mo.cbADCollectionModelIndex = redata.Skip(10).Take(1).ToArray()[0];
            }
        }

        private void btnWriteADParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            // Sends the combo box's current index as the collection mode value, the reverse of how
            // a 35 reply is applied.
            var redata = cmd.GetWriteADParamCmd(App.DeviceLocalAddress, 1, Convert.ToUInt32(mo.cbADCollectionModelIndex));
            SendData(redata);
        }

        /// <summary>
        /// Clears the input and output polling flags and stops the colour loop; the count and AD
        /// polling flags are left as they are.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IsReadInputState = false;
            IsReadOutputState = false;
            OutputState = false;
        }

        /// <summary>
        /// Returns false, logs why and focuses the blocking button when no link is open or when any
        /// polling loop other than the one named by key is running. Links are checked first, then
        /// input, output, count and AD polling in that order, so only the first blocking reason is
        /// reported. The default empty key matches no loop, so plain commands are refused while any
        /// loop runs.
        /// </summary>
        public bool CommValidate(string key = "")
        {
            // All three must be missing to refuse: any one of serial port, TCP client or a live
            // TCP server session is enough to send.
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.信息, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            else if (IsReadInputState == true && key != "IsReadInputState")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.信息, "正在读输入状态，请先关闭!");
                btnReadInputState.Focus();
                return false;
            }
            else if (IsReadOutputState == true && key != "IsReadOutputState")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.信息, "正在读输出状态，请先关闭!");
                btnReadOutputState.Focus();
                return false;
            }
            else if (IsReadCountValues == true && key != "IsReadCountValues")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.信息, "正在读计数值，请先关闭!");
                btnReadCount.Focus();
                return false;
            }
            else if (IsReadADValues == true && key != "IsReadADValues")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.信息, "正在读AD值，请先关闭!");
                btnReadAD.Focus();
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the product code defined by the command helper.
        /// </summary>
        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }

        /// <summary>
        /// Stopping every loop here means no requests keep going out while another page is shown.
        /// </summary>
        public override void OnPageHide()
        {
            IsReadInputState = false;
            IsReadOutputState = false;
            IsReadCountValues = false;
            IsReadADValues = false;
            OutputState = false;
        }

        /// <summary>
        /// The guard keeps a second colour thread from starting when the page is shown again while
        /// the first still runs.
        /// </summary>
        public override void OnPageShow()
        {
            if (!OutputState) { OutputState = true; new Thread(OutputStateThread) { IsBackground = true }.Start(); }
        }

        /// <summary>
        /// Resets the device to the defaults the constructor puts in the model, on a background
        /// thread because of the pauses between frames.
        /// </summary>
        private void btnReduct_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
            {
                return;
            }
            new Thread(ReductThread) { IsBackground = true }.Start();
        }
        /// <summary>
        /// Sends four frames in order: all counts to 0, count parameters to step 1 with delay and
        /// close 0.01, all outputs on, then output parameters with save flag 0 and both blink times
        /// 0.1. The 500 ms pauses give the device time to handle each write before the next one;
        /// the model changes only through the acknowledgements and later reads.
        /// </summary>
        private void ReductThread()
        {
            uint[] uintsArray = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                uintsArray[i] = 0;
            }
            var redata = cmd.GetWriteCountCmd(App.DeviceLocalAddress, 1, 9, uintsArray);
            SendData(redata);
            System.Threading.Thread.Sleep(500);
            //----计数设置------
            uint[] paramSteps = new uint[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                paramSteps[i] = 1;
            }
            double[] paramDelays = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                paramDelays[i] = 0.01;
            }
            double[] paramCloses = new double[mo.CountArray.Count()];
            for (int i = 0; i < mo.CountArray.Count(); i++)
            {
                paramCloses[i] = 0.01;
            }
            redata = cmd.GetWriteCountParamCmd(App.DeviceLocalAddress, 1, 19, paramSteps, paramDelays, paramCloses);
            SendData(redata);
            System.Threading.Thread.Sleep(500);
            //-----输出设置------
            uint[] bit = new uint[8];
            // Setting AllOutputState before sending lets the index 9 acknowledgement switch every
            // output slot in the model to on.
            AllOutputState = 1;
            for (int i = 0; i < bit.Count(); i++)
            {
                bit[i] = 1;
            }
            redata = cmd.GetWriteOutputStateCmd(App.DeviceLocalAddress, 1, 9, bit);
            SendData(redata);
            System.Threading.Thread.Sleep(500);
            //-------输出参数---------
            uint[] saveFlags = new uint[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count()) continue;
                saveFlags[i] = 0;
            }
            double[] twinkOFFs = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count()) continue;
                twinkOFFs[i] = 0.1;
            }
            double[] twinkONs = new double[mo.OutputStateArray.Count() - 1];
            for (int i = 0; i < mo.OutputStateArray.Count(); i++)
            {
                if (i + 1 >= mo.OutputStateArray.Count()) continue;
                twinkONs[i] = 0.1;
            }
            redata = cmd.GetWriteOutputParamCmd(App.DeviceLocalAddress, 1, 19, saveFlags, twinkONs, twinkOFFs);
            SendData(redata);
        }
    }
}
