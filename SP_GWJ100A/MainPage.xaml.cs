/*
 * Drives a test page for one serial or TCP device model: button handlers validate the form, build
 * command frames through the SPGWJ100ACmd helper and send them, and ReceiveByte routes each reply
 * by its function byte to handlers that write into the shared ChangeText.dataListModel bound to
 * the page. Frames for a batch are sent one at a time with 250 ms pauses, on the UI thread or, for
 * long sequences, on background threads. Output-state write acknowledgements carry no state of
 * their own here, so senders first record the requested value in scstate or scstate2 and set
 * CaoZuo to say which array the acknowledgement should copy into StateWcTwo. Count polling runs on
 * a background loop guarded by IsReadCountValues, which CommValidate also checks to block other
 * commands while it runs.
 */
using CommandHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TestToolMain;

namespace SP_GWJ100A
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage
    {
        /// <summary>
        /// Builds every outgoing frame and parses every incoming one; the page keeps no protocol
        /// logic of its own beyond byte offsets 1 to 9.
        /// </summary>
        private SPGWJ100ACmd cmd = new SPGWJ100ACmd();

        /// <summary>
        /// Card type code sent with card read and write frames; set only by RbIDCard_Checked to 1,
        /// 3, 4 or 5, and defaults to 1 to match the first radio button.
        /// </summary>
        private uint Cardxh = 1;


        /// <summary>
        /// Only used by RbIDCard_Checked to ignore the first Checked event, which fires while the
        /// page is still loading.
        /// </summary>
        private int index = 0;
        private bool IsReadInputState = false;
        /// <summary>
        /// True while ReadCountThread is polling; CommValidate rejects every command except a
        /// matching key while it is set.
        /// </summary>
        private bool IsReadCountValues = false;
        /// <summary>
        /// Holds the current polling thread so an older ReadCountThread can see it has been
        /// replaced and leave its loop.
        /// </summary>
        private Thread readThread;
        private bool OutputState = true;

        /// <summary>
        /// One blinking storyboard per output ellipse, indexed by ellipse number minus one; only
        /// the first four are driven, because StateWcTwo has four entries.
        /// </summary>
        List<Storyboard> sbs = new List<Storyboard>();

        int huanyuan = 0;
        /// <summary>
        /// Position in the three-click cycle of BtnWriteOutputState2_Click: 1 turns all outputs on,
        /// 2 turns them off, 3 starts the blink test and resets to 1.
        /// </summary>
        int writeOutputStep = 1;

        /// <summary>
        /// Requested states from the bulk output writes, read back when an output-state
        /// acknowledgement arrives while CaoZuo is 0.
        /// </summary>
        uint[] scstate = new uint[4];
        /// <summary>
        /// Requested states from single ellipse clicks, read back when an acknowledgement arrives
        /// while CaoZuo is 1.
        /// </summary>
        uint[] scstate2=new uint[4];
        /// <summary>
        /// Chooses which of the two state arrays an output-state acknowledgement copies from: 1
        /// after an ellipse click, 0 after any bulk write or read.
        /// </summary>
        uint CaoZuo = 0;

        public MainPage()
        {
            // The collections created below fix the sizes the reply handlers index into: 2 count
            // values, 2 count parameter sets, 4 output states, 4 output parameter sets and 5 call
            // states.
            InitializeComponent();
            if (App.SerialPortHelper != null)
                App.SerialPortHelper.BreakTime = 30;
            this.DataContext = ChangeText.dataListModel;
            ChangeText.dataListModel.StateWcOne = new System.Collections.ObjectModel.ObservableCollection<int>() { 0, 0 };
            ChangeText.dataListModel.JsParams = new System.Collections.ObjectModel.ObservableCollection<JiShuParam>();
            for (int i = 0; i < 2; i++)
            {
                JiShuParam jishu = new JiShuParam()
                {
                    BiHesValue = "0.00",
                    JianGesValue = "0.00",
                    StepsValue = 0
                };
                ChangeText.dataListModel.JsParams.Add(jishu);
            }
            btnWriteCard.Visibility = System.Windows.Visibility.Collapsed;
            // Output states start at -1 so no ellipse shows on or off until the device has
            // reported or acknowledged a state.
            ChangeText.dataListModel.StateWcTwo = new System.Collections.ObjectModel.ObservableCollection<int>() { -1,-1,-1,-1};
            // Looks up elOutState1 through elOutState64 by name and builds a storyboard for each,
            // so sbs[i] always targets ellipse i + 1.
            for (int i = 0; i < 64; i++)
            {
                Ellipse ell = new Ellipse();             
                    ell = (Ellipse)FindName("elOutState" + (i + 1).ToString());
                    sbs.Add(DesvanecerImagen(ell));
            }

            ChangeText.dataListModel.ScParams = new System.Collections.ObjectModel.ObservableCollection<ShuChuParam>();
            for (int i = 0; i < 4; i++)
            {
                ShuChuParam scparam = new ShuChuParam()
                {
                    BreakTime = "0.0",
                    OpenTime = "0.0",
                    SaveIdent = false
                };
                ChangeText.dataListModel.ScParams.Add(scparam);
            }

            ChangeText.dataListModel.HjStates = new System.Collections.ObjectModel.ObservableCollection<CallStatus>();
            for (int i = 0; i < 5; i++)
            {
                CallStatus hjzt = new CallStatus()
                {
                    CallIndent = false,
                    CallState = -1
                };
                ChangeText.dataListModel.HjStates.Add(hjzt);
            }
        }

        /// <summary>
        /// Returns false and logs when no serial port, TCP client or TCP server session is open, or
        /// when count polling is running. Passing "IsReadCountValues" skips the polling check so
        /// the polling toggle can switch itself off and call-state replies still go out; any other
        /// key, such as "IsReadOutputState", behaves like an empty key.
        /// </summary>
        public bool CommValidate(string key = "")
        {
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }

            if (IsReadCountValues && key != "IsReadCountValues")
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "正在读计数值，请先关闭!");
                btnReadCount.Focus();
                return false;
            }

           

            return true;
        }

        /// <summary>
        /// Returns a storyboard that fades the given ellipse from fully opaque to transparent over
        /// one second and repeats forever; it is not started here.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard DesvanecerImagen(System.Windows.Shapes.Ellipse imagen)
        {
            //Creamos un nuevo StoryBoar
            System.Windows.Media.Animation.Storyboard Story = new System.Windows.Media.Animation.Storyboard();
            //Creamos una nueva animación
            System.Windows.Media.Animation.DoubleAnimation myDoubleAnimation = new System.Windows.Media.Animation.DoubleAnimation();
            //Inicializamos la animación
            myDoubleAnimation.From = 1;
            myDoubleAnimation.To = 0;
            //La duración de nuestra animación
            myDoubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1000));

            //Definimos una repetición infinita
            Story.RepeatBehavior = RepeatBehavior.Forever;

            //Agregamos la animación a nuestro StoryBoard
            Story.Children.Add(myDoubleAnimation);

            //Seleccionamos el elemento objetivo de nuestra animación
            System.Windows.Media.Animation.Storyboard.SetTarget(myDoubleAnimation, imagen);

            //Y finalmente la propiedad que modificara nuestra animación
            // En este caso, la propiedad Opacity
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath("Opacity", 0));

            return Story;
        }

        /// <summary>
        /// Starts blinking for one output and restarts every other output already in state 2 at the
        /// same moment, so all blinking ellipses fade in step. Runs through the dispatcher because
        /// it is reached from reply handling.
        /// </summary>
        private void startAnimateForIndex(int index)
        {
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < ChangeText.dataListModel.StateWcTwo.Count; i++)
                {
                    if (ChangeText.dataListModel.StateWcTwo[i]==2 && i!=index)
                    {
                        sbs[i].Stop();
                        sbs[i].Begin();
                    }
                }

                sbs[index].Begin();
            }));
        }

        /// <summary>
        /// Stops the blink and forces the ellipse back to full opacity so it does not stay at
        /// whatever level the fade had reached.
        /// </summary>
        private void endAnimateForIndex(int index)
        {
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                sbs[index].Stop();

                Ellipse ell = new Ellipse();
                ell = (Ellipse)FindName("elOutState" + (index + 1).ToString());
                ell.Opacity = 1;
            }));
        }

        /// <summary>
        /// Lets the host pick this page for the device by its product code, taken from the command
        /// helper.
        /// </summary>
        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }

        /// <summary>
        /// Serial, TCP client and TCP server replies all take the same path; the server endpoint is
        /// ignored.
        /// </summary>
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
            // The helper validates the frame and reports the outcome as strings: "DataCorrect"
            // equal to "true" on success, otherwise a reason under "DataNotCorrectReason".
            Dictionary<string, string> result = cmd.CheckReceiceData(bytes);
            if (result["DataCorrect"] == "true")
            {
                //功能字（第7字节）
                byte funcIndex = bytes[6];
                // Byte 10 selects the channel or sub-function within a function code, for example
                // 0x01 and 0x02 for the two count channels and 0x0B and 0x0C for their parameters.
                byte erji = bytes[9];
                switch (funcIndex)
                {
                    case SPGWJ100ACmd.ACTION_READ_CARD_NUMBER://读id/ic
                        HandleReadCardContent(bytes);
                        break;
                    case SPGWJ100ACmd.ACTION_WRITE_CARD_COUNT://写id/ic/扫描枪
                        // Only sub-functions 0x04 and 0x05 produce a log entry; any other value is
                        // acknowledged silently.
                        if (erji == 0x04)//用于读写ID/IC卡计数值
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写ID/IC卡计数值成功");
                        }                        
                        if (erji == 0x05)//用于读写扫描枪计数值
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写扫描枪计数值成功");
                        }                        
                        break;
                    case SPGWJ100ACmd.ACTION_READ_COUNT_VALUE://读计数区的
                        // Sub-functions 0x01 and 0x02 carry count values, 0x0B and 0x0C carry
                        // count parameters; others are ignored.
                        if (erji == 0x01 || erji == 0x02)
                        {
                            HandleReadCountContent(bytes);//获取两路计数值
                        }
                        else if (erji == 0x0B || erji == 0x0C)
                        {
                            HandleReadJiShuParams(bytes);
                        }
                        break;
                    case SPGWJ100ACmd.ACTION_WRITE_COUNT_VALUE:
                        if (bytes[9] == 0x01)
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第一路计数值成功");
                        }
                        else if (bytes[9] == 0x02)
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第二路计数值成功");
                        }
                        else if (bytes[9] == 0x0B)
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第一路计数参数成功");
                        }
                        else if (bytes[9] == 0x0C)
                        {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第二路计数参数成功");
                        }
                        break;
                    case SPGWJ100ACmd.ACTION_READ_OUTPUT_STATE://读6路输出区
                        // Sub-functions 0x01 to 0x04 are output states for channels 1 to 4; any
                        // other value is treated as an output parameter reply.
                        if (erji == 0x01 || erji == 0x02 || erji == 0x03 || erji == 0x04)
                        {
                            HandleReadShuChuState(bytes);
                        }
                        else
                        {
                            HandleReadShuChuParams(bytes);
                        }
                        break;
                    case SPGWJ100ACmd.ACTION_WRITE_OUTPUT_STATE://写6路输出区
                        // A state acknowledgement is applied by copying the value this page
                        // requested, not a value from the frame. Example: after Reset, CaoZuo is 0
                        // and scstate[2] is 1, so an acknowledgement with byte 10 equal to 0x03
                        // sets StateWcTwo[2] from "1".
                        if (erji == 0x01 || erji == 0x02 || erji == 0x03 || erji == 0x04)
                        {
                            if (CaoZuo==1)
                            {
                                ChangeText.dataListModel.StateWcTwo[erji - 1] = cmd.strToints(scstate2[erji - 1].ToString());                           
                            }
                            else
                                ChangeText.dataListModel.StateWcTwo[erji - 1] = cmd.strToints(scstate[erji-1].ToString());

                        }
                        else
                        {
                            // Every parameter acknowledgement other than 0x0B, 0x0C and 0x0D is
                            // logged as the fourth channel.
                            if (bytes[9] == 0x0B)
                            {
                                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第一路输出参数成功");

                            }
                            else if (bytes[9] == 0x0C)
                            {
                                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第二路输出参数成功");
                            }
                            else if (bytes[9] == 0x0D)
                            {
                                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第三路输出参数成功");
                            }
                            else
                            {
                                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第四路输出参数成功");
                            }
                        }
                        break;
                    case SPGWJ100ACmd.ACTION_READ_CALL_STATE://读呼叫
                        HandleReadHuJiaoState(bytes);
                        break;
                    case SPGWJ100ACmd.ACTION_WRITE_CALL_PROJECT://写呼叫名称
                        // The call item number in byte 10 is logged as a decimal number.
                        int key = bytes[9];                     
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写第" + key + "路呼叫项目名称成功");
                        break;
                    case SPGWJ100ACmd.ACTION_WRITE_EDIT_SWITCH://参数编辑
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写编辑参数总开光成功");
                        break;
                    case SPGWJ100ACmd.ACTION_WRITE_CALL_STATE:
                        // Call-state frames from the device are answered rather than just logged.
                        HandleWriteCallState(bytes);
                            break;
                    default:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未找到相关产品");
                        break;
                }
            }
            else
            {
                App.AddSerialPortLog(LogEntity.LogLevelEnum.Error, result["DataNotCorrectReason"]);
                // Also dumps the rejected frame decoded as GB2312 text to the system log.
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
            }
        }

        private void HandleReadHuJiaoState(byte[] bytes)
        {
            string TongDao = "TongDao";
            string SaveIdent = "SaveIdent";
            string CallState = "CallState";

            Dictionary<string, string> res = cmd.HandleReadHuJiaoStateResponse(bytes, TongDao, SaveIdent, CallState);

            // A null result from the helper means nothing is updated.
            if (res != null)
            {
                int tongdao = int.Parse(res[TongDao].ToString());
                // Call channels 1 to 5 map to HjStates 0 to 4; any save flag other than "0" counts
                // as set.
                ChangeText.dataListModel.HjStates[tongdao-1].CallIndent = (res[SaveIdent].ToString() != "0");
                ChangeText.dataListModel.HjStates[tongdao-1].CallState = int.Parse(res[CallState].ToString());
            }
        }

        private void HandleReadShuChuParams(byte[] bytes)
        {
            string TongDao = "TongDao";
            string SaveIdent = "SaveIdent";
            string OpenTime = "OpenTime";
            string BreakTime = "BreakTime";

            Dictionary<string, string> res = cmd.HandleReadShuChuParamsResponse(bytes, TongDao, SaveIdent,OpenTime,BreakTime);

            if (res != null)
            {
                // Output parameter channels arrive as 11 to 14, the decimal values of
                // sub-functions 0x0B to 0x0E, so 11 is subtracted: channel 11 fills ScParams[0].
                int tongdao = int.Parse(res[TongDao].ToString());
                ChangeText.dataListModel.ScParams[tongdao-11].SaveIdent = (res[SaveIdent].ToString() != "0");
                ChangeText.dataListModel.ScParams[tongdao-11].OpenTime = res[OpenTime].ToString();
                ChangeText.dataListModel.ScParams[tongdao-11].BreakTime = res[BreakTime].ToString();
            }
        }

        private void HandleReadJiShuParams(byte[] bytes)
        {
            string TongDao = "TongDao";
            string BuChang = "BuChang";
            string JianGe = "JianGe";
            string BiHe = "BiHe";

            Dictionary<string, string> res = cmd.HandleReadJiShuParamsResponse(bytes, TongDao,BuChang,JianGe,BiHe);
            if (res != null)
            {
                // Count parameter channels arrive as 11 and 12 (0x0B and 0x0C), so channel 12
                // fills JsParams[1].
                int tongdao = int.Parse(res[TongDao].ToString());
                ChangeText.dataListModel.JsParams[tongdao-11].StepsValue = int.Parse(res[BuChang].ToString());
                ChangeText.dataListModel.JsParams[tongdao-11].JianGesValue = res[JianGe].ToString();
                ChangeText.dataListModel.JsParams[tongdao-11].BiHesValue = res[BiHe].ToString();
            }
        }

        private void HandleReadShuChuState(byte[] bytes)
        {
           
            string TongDao = "TongDao";
            string Output = "Output";

            Dictionary<string, string> res = cmd.HandleReadShuChuStateResponse(bytes, TongDao,Output);
          

            if (res != null)
            {
                // Output channels 1 to 4 map to StateWcTwo 0 to 3; state 2 starts that ellipse
                // blinking, and any other state stops the blink and shows it fully opaque.
                int tongdao = int.Parse(res[TongDao].ToString());
               ChangeText.dataListModel.StateWcTwo[tongdao-1]= int.Parse(res[Output].ToString());
                if (ChangeText.dataListModel.StateWcTwo[tongdao-1]==2)
                {
                    startAnimateForIndex(tongdao-1);
                }
                else
                {
                    endAnimateForIndex(tongdao-1);
                }
            }
        }

        private void HandleReadCountContent(byte[] bytes)
        {
            string TongDao = "TongDao";
            string JiShuValue = "JiShuValue";
            Dictionary<string, string> res = cmd.HandleReadCountContentResponse(bytes, TongDao, JiShuValue);

            if (res != null)
            {
                // Channel "1" fills slot 0; every other channel value goes to slot 1.
                if (res[TongDao].ToString() == "1")
                {
                    ChangeText.dataListModel.StateWcOne[0] = int.Parse(res[JiShuValue].ToString());
                }
                else
                {
                    ChangeText.dataListModel.StateWcOne[1] = int.Parse(res[JiShuValue].ToString());
                }
            }
        }

        private void HandleReadCardContent(byte[] bytes)
        {
            string CardNumberKey = "CardNumber";
            Dictionary<string, string> result = cmd.HandleReadCardContentResponse(bytes, CardNumberKey);
            if (result != null)
            {
                // Marshalled to the UI thread because it writes a control directly rather than the
                // bound model.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {                    
                    tbCard.Text = result[CardNumberKey].ToString();
                }));
            }
        }

        /// <summary>
        /// Clearing IsReadCountValues ends the polling loop at its next check, so polling stops
        /// within roughly one cycle of leaving the page.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IsReadInputState = false;
            OutputState = false;
            IsReadCountValues = false;
        }

        private void RbIDCard_Checked(object sender, RoutedEventArgs e)
        {
            // The first Checked event only arms the handler, so the initial selection leaves
            // Cardxh at its default of 1.
            if (index == 0)
            {
                index = 1;
            }
            else
            {
                RadioButton rb = sender as RadioButton;
                if (rb == null)
                {
                    return;
                }
                // Card types 4 and 5 are the only ones that show the write button; 1 and 3 hide
                // it.
                if (rb.Name == "rbIDCard")
                {
                    Cardxh = 1;
                    btnWriteCard.Visibility = Visibility.Collapsed;
                }
                else if (rb.Name == "rbICCard")
                {
                    Cardxh = 4;
                    btnWriteCard.Visibility = Visibility.Visible;
                }
                else if (rb.Name == "rbSCCard")
                {
                    Cardxh = 3;
                    btnWriteCard.Visibility = Visibility.Collapsed;
                }
                else if (rb.Name == "rbJSCard")
                {
                    Cardxh = 5;
                    btnWriteCard.Visibility = Visibility.Visible;
                }

            }
            return;
        }

        /// <summary>
        /// Sends the same frame on every open transport; each helper call is skipped when that
        /// helper is null, and the server send is always attempted.
        /// </summary>
        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        /// <summary>
        /// 读卡号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReadCard_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }
          
            // Asks the device for the card number of the selected card type; the reply is shown in
            // tbCard by HandleReadCardContent.
            byte[] bts = cmd.GetReadCardContentCmd(App.DeviceLocalAddress,1,Cardxh);
            SendData(bts);
        }

        /// <summary>
        /// 写卡号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnWriteCard_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }

            uint CardNo = 0;
            if (string.IsNullOrWhiteSpace(tbCard.Text))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请输入ID/IC卡/扫描枪计数值");
                tbCard.Focus();
                return;
            }
         
            // Only a plain unsigned integer is accepted: "123" passes, while "-5", "12.5" or "12a"
            // are rejected before any frame is built.
            bool parseOk = uint.TryParse(tbCard.Text, out CardNo);
            if (!parseOk)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "ID/IC卡/扫描枪计数值请输入数字");
                tbCard.Focus();
                return;
            }
          
            // The value typed in tbCard is written using the card type currently selected.
            byte[] bts = cmd.GetWriteCardContentCmd(App.DeviceLocalAddress,1,CardNo,Cardxh);
            SendData(bts);
        }

        //两个路计数值清零
        private void BtnReduct_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }


            // Runs on a background thread because the reset sends many frames with 250 ms pauses
            // that would otherwise freeze the page.
            Thread thread = new Thread(new ThreadStart(ReductThread));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Restores defaults in four fixed batches: both count values to 0, both count parameter
        /// sets to step 1, all four outputs to state 1, then all four output parameter sets with
        /// the save flag cleared. Each frame is followed by a 250 ms pause so the device can answer
        /// before the next one.
        /// </summary>
        private void ReductThread()
        {
            huanyuan = 1;
            List<uint> xiangs = new List<uint>() { 0, 0 };
            List<byte[]> bys = cmd.GetWriteCountContentCmd(App.DeviceLocalAddress, 1, xiangs);
            for (int i = 0; i < bys.Count; i++)
            {
                SendData(bys[i]);
                Thread.Sleep(250);
            }

            List<uint> buc = new List<uint>() { 1, 1};
            // 1.0.ToString() gives "1", so the interval and close values sent here are
            // strTouints("1").
            List<uint> jiange = new List<uint>() { cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()) };
            List<uint> bihe = new List<uint>() { cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()) };
            List<byte[]> paramCmds = cmd.GetWriteJiShuParamsCmd(App.DeviceLocalAddress, 1, buc, jiange, bihe);
            for (int i = 0; i < paramCmds.Count; i++)
            {
                SendData(paramCmds[i]);
                Thread.Sleep(250);
            }

            List<uint> zstates = new List<uint>() { 1, 1, 1, 1 };
            List<byte[]> zs = cmd.GetWriteShuChuStateCmd(App.DeviceLocalAddress, 1, zstates);

            // Set to 0 before sending so the output-state acknowledgements copy from scstate,
            // which is filled frame by frame just before each send.
            CaoZuo = 0;
            for (int j = 0; j < zs.Count; j++)
            {
                // scstate has four slots, so this batch must not return more than four frames.
                scstate[j] = zstates[j];
                SendData(zs[j]);
                Thread.Sleep(250);
            }

            List<uint> saveIdents = new List<uint>() { 0, 0, 0, 0 };
            List<uint> duankais = new List<uint>() { cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()) };
            List<uint> daotongs = new List<uint>() { cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()), cmd.strTouints(1.0.ToString()) };
            // The times are passed in the same order as in BtnWriteOutputParam_Click: save flags,
            // conduction times, then break times.
            List<byte[]> scs = cmd.GetWriteShuChuParamsCmd(App.DeviceLocalAddress, 1, saveIdents, daotongs, duankais);

            for (int j = 0; j < scs.Count; j++)
            {
                SendData(scs[j]);
                Thread.Sleep(250);
            }
        }

        private void BtnReadCount_Click(object sender, RoutedEventArgs e)
        {
            // The special key lets this button pass validation while polling so the second click
            // can turn polling off.
            if (!CommValidate("IsReadCountValues"))
            {
                return;
            }

            // Each click flips polling; the flag is also stored in the button's DataContext.
            if (IsReadCountValues)
            {
                IsReadCountValues = false;
                btnReadCount.DataContext = false;
            }
            else
            {
                IsReadCountValues = true;
                btnReadCount.DataContext = true;

                Thread thread = new Thread(new ThreadStart(ReadCountThread));
                thread.IsBackground = true;
                // Recorded before starting so the new thread passes its own identity check on its
                // first loop.
                readThread = thread;
                thread.Start();
            }
        }

        private void ReadCountThread()
        {
            // Stops when the flag is cleared or when a newer polling thread has replaced this one,
            // so stopping and restarting quickly never leaves two loops sending.
            while (IsReadCountValues && readThread == Thread.CurrentThread)
            {
                List<byte[]> cmds = cmd.GetReadCountContentCmd(App.DeviceLocalAddress, 1);
                for (int i = 0; i < cmds.Count; i++)
                {
                    SendData(cmds[i]);
                    Thread.Sleep(250);
                }
                // One polling cycle is the read frames at 250 ms each plus a one-second pause.
                Thread.Sleep(1000);
            }
        }

        //两个计数值般写
        private void BtnWriteCount_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }


            List<uint> jishujzs = new List<uint>();
            // Both boxes txtjs1 and txtjs2 are validated before anything is sent, so a bad second
            // value sends no frame for the first.
            for (int i = 0; i < 2; i++)
            {
                TextBox tbJs = new TextBox();
                tbJs = (TextBox)FindName("txtjs" + (i + 1).ToString());

                if (string.IsNullOrWhiteSpace(tbJs.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写第" + (i + 1).ToString() + "路计数值");
                    tbJs.Focus();
                    return;
                }
                uint js = 0;
                bool parseOk = uint.TryParse(tbJs.Text, out js);
                if (!parseOk)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写有效的第" + (i + 1).ToString() + "路计数值");
                    tbJs.Focus();
                    return;
                }
                jishujzs.Add(js);
            }

            // Sent on the UI thread, so the page is blocked for 250 ms per frame.
            List<byte[]> cmds = cmd.GetWriteCountContentCmd(App.DeviceLocalAddress, 1, jishujzs);
            for (int i = 0; i < cmds.Count; i++)
            {
                SendData(cmds[i]);
                Thread.Sleep(250);
            }
        }

        private void BtnReadCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }


            List<byte[]> cmds = cmd.GetReadJiShuParamsCmd(App.DeviceLocalAddress, 1);
            // Sends exactly two frames, so the helper must return at least two; replies land in
            // JsParams through HandleReadJiShuParams.
            for (int i = 0; i < 2; i++)
            {
                SendData(cmds[i]);
                Thread.Sleep(250);
            }
        }

        private void BtnWriteCountParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }

            List<uint> bucs = new List<uint>();
            List<uint> jians = new List<uint>();
            List<uint> bihes = new List<uint>();
            for (int i = 0; i < 2; i++)
            {
                TextBox tbBuChang = new TextBox();
                tbBuChang = (TextBox)FindName("txtStep" + (i + 1).ToString());

                TextBox tbJianGe = new TextBox();
                tbJianGe = (TextBox)FindName("txtIntervalTime" + (i + 1).ToString());


                TextBox tbBiHe = new TextBox();
                tbBiHe = (TextBox)FindName("txtCloseTime" + (i + 1).ToString());

                if (string.IsNullOrWhiteSpace(tbBuChang.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写第" + (i + 1).ToString() + "路的步长");
                    tbBuChang.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(tbJianGe.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写第" + (i + 1).ToString() + "路的间隔时间");
                    tbJianGe.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(tbBiHe.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写第" + (i + 1).ToString() + "路的闭合时间");
                    tbBiHe.Focus();
                    return;
                }

                uint buc = 0;
                Double jianGe = 0d;
                Double biHe = 0.0d;
                bool parseOK = uint.TryParse(tbBuChang.Text, out buc);
                if (!parseOK)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "步长请输入数字");
                    tbBuChang.Focus();
                    return;
                }

                parseOK = Double.TryParse(tbJianGe.Text, out jianGe);
                if (!parseOK)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "间隔时间请输入数字");
                    tbJianGe.Focus();
                    return;
                }
                parseOK = Double.TryParse(tbBiHe.Text, out biHe);
                if (!parseOK)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "闭合时间请输入数字");
                    tbBiHe.Focus();
                    return;
                }

                // The decimal check works on the parsed double's string, not on the typed text:
                // "1.50" parses to 1.5 and passes, "0.333" gives three decimals and is rejected.
                int jianGeS = jianGe.ToString().IndexOf('.');
                int biHeS = biHe.ToString().IndexOf('.');
                if (jianGeS!=-1)
                {
                    string[] jianGeA= jianGe.ToString().Split(new char[] { '.' },StringSplitOptions.RemoveEmptyEntries);
                    if (jianGeA[1].Length>2)
                    {                        
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "间隔时间只能存在两位小数");
                        tbJianGe.Focus();
                        return;
                    }
                }
                if (biHeS != -1)
                {
                    string[] biHeA = biHe.ToString().Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (biHeA[1].Length > 2)
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "闭合时间只能存在两位小数");
                        tbBiHe.Focus();
                        return;
                    }
                }

                bucs.Add(buc);
                // Times are sent in hundredths: an interval of 1.25 is sent as 125 and a close
                // time of 0.5 as 50; the step is sent unchanged.
                jians.Add(Convert.ToUInt32(Math.Round(jianGe*100)));
                bihes.Add(Convert.ToUInt32(Math.Round(biHe*100)));               
            }

            List<byte[]> cmds = cmd.GetWriteJiShuParamsCmd(App.DeviceLocalAddress, 1, bucs, jians, bihes);
            for (int i = 0; i < cmds.Count; i++)
            {
                SendData(cmds[i]);
                Thread.Sleep(250);
            }
        }



        private void BtnReadOutputState_Click(object sender, RoutedEventArgs e)
        {
            // Reading output states clears CaoZuo so later acknowledgements copy from scstate.
            if (!CommValidate("IsReadOutputState"))
            {
                return;
            }



            CaoZuo = 0;
           

            List<byte[]> cmds = cmd.GetReadShuChuStateCmd(App.DeviceLocalAddress, 1);
            for (int i = 0; i < cmds.Count; i++)
            {
                SendData(cmds[i]);
                Thread.Sleep(250);
            }
           
        }

        private void BtnWriteOutputState2_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }

            CaoZuo = 0;



            List<uint> onestates = null;
            // Steps 1 and 2 run on the UI thread and record each requested state in scstate before
            // sending, so the acknowledgements update StateWcTwo with that state.
            switch (writeOutputStep)
            {
                case 1:
                    onestates = new List<uint>() { 1, 1, 1, 1 };
                    List<byte[]> cmds = cmd.GetWriteShuChuStateCmd(App.DeviceLocalAddress, 1, onestates);
                    for (int i = 0; i < cmds.Count; i++)
                    {
                        scstate[i] = 1;
                        SendData(cmds[i]);
                        Thread.Sleep(250);
                    }
                    writeOutputStep++;
                    break;
                case 2:
                    onestates = new List<uint>() { 0, 0, 0, 0 };
                    List<byte[]> cmdss = cmd.GetWriteShuChuStateCmd(App.DeviceLocalAddress, 1, onestates);
                    for (int i = 0; i < cmdss.Count; i++)
                    {
                        scstate[i] = 0;
                        SendData(cmdss[i]);
                        Thread.Sleep(250);
                    }
                    writeOutputStep++;
                    break;
                case 3:

                    // Reset before the thread starts, so the next click starts the cycle again
                    // with all outputs on.
                    writeOutputStep = 1;


                    Thread thread = new Thread(new ThreadStart(WriteOutputStateThread));
                    thread.IsBackground = true;
                    thread.Start();
                    break;
            }

        }

        /// <summary>
        /// Blink test: three rounds, each switching outputs 1 to 4 on and then off in turn, 24
        /// frames in all at 350 ms each, about 8.4 seconds. The requested state is stored in
        /// scstate before every send so each acknowledgement shows the matching state.
        /// </summary>
        private void WriteOutputStateThread()
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    for (int z = 0; z < 2; z++)
                    {
                        uint state = 0;
                        if (z == 0)
                        {
                            state = 1;
                        }
                        else
                        {
                            state = 0;
                        }
                       
                        scstate[j - 1] = state;
                        byte[] stateCmd = cmd.GetWriteShuChuStateOneCmd(App.DeviceLocalAddress, 1, cmd.strTouints(j.ToString()), state);
                        SendData(stateCmd);
                        Thread.Sleep(350);
                    }

                }
            }
        }

        private void BtnReadOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }


            // Replies come back as channels 11 to 14 and fill ScParams through
            // HandleReadShuChuParams.
            List<byte[]> cmds = cmd.GetReadShuChuParamsCmd(App.DeviceLocalAddress, 1);
            for (int i = 0; i < cmds.Count; i++)
            {
                SendData(cmds[i]);
                Thread.Sleep(250);
            }
        }

        private void BtnWriteOutputParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }


            List<uint> saveIdents = new List<uint>();
            List<uint> breakTimes = new List<uint>();
            List<uint> openTimes = new List<uint>();
            for (int i = 0; i < 4; i++)
            {
                Double breakTime = 0.0d;
                Double openTime = 0.0d;
                CheckBox ckDdTemp = new CheckBox();
                ckDdTemp = (CheckBox)FindName("ckDd" + (i + 1).ToString());

                TextBox tbDaoTong = new TextBox();
                tbDaoTong = (TextBox)FindName("txtDaoTong" + (i + 1).ToString());

                TextBox tbDuanKai = new TextBox();
                tbDuanKai = (TextBox)FindName("txtDuanKai" + (i + 1).ToString());

                if (string.IsNullOrWhiteSpace(tbDaoTong.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写第" + (i + 1).ToString() + "路导通时间");
                    tbDaoTong.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(tbDuanKai.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写第" + (i + 1).ToString() + "路断开时间");
                    tbDuanKai.Focus();
                    return;
                }

                bool parseOK = Double.TryParse(tbDaoTong.Text, out openTime);
                if (!parseOK)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "第"+ (i + 1).ToString() + "路导通时间请输入数字");
                    tbDaoTong.Focus();
                    return;
                }
                
                parseOK = Double.TryParse(tbDuanKai.Text, out breakTime);
                if (!parseOK)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "第"+ (i + 1).ToString() + "断开时间请输入数字");
                    tbDuanKai.Focus();
                    return;
                }

                // Unlike the count parameters, the decimal check here reads the raw text and
                // allows one decimal: "2.5" passes, "2.55" is rejected, "3." passes because the
                // empty part is dropped by the split.
                int opTime = tbDaoTong.Text.IndexOf('.');
                int bkTime= tbDuanKai.Text.IndexOf('.');
                if (opTime!=-1)
                {
                    string[] s = tbDaoTong.Text.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (s.Length > 1 && s[1].Length > 1)
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "第"+ (i + 1).ToString() + "导通时间只能存在一位小数");
                        tbDaoTong.Focus();
                        return;
                    }
                }
                if (bkTime!=-1)
                {
                    string[] s = tbDuanKai.Text.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (s.Length > 1 && s[1].Length > 1)
                    {
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "第" + (i + 1).ToString() + "断开时间只能存在一位小数");
                        tbDuanKai.Focus();
                        return;
                    }
                }
               
                // A checked box is sent as 1, and an unchecked or indeterminate box as 0.
                uint saveIdent = cmd.strTouints(ckDdTemp.IsChecked == true ? "1" : "0");
                saveIdents.Add(saveIdent);
                // Times are sent in tenths of the entered value: a break time of 2.5 is sent as
                // 25.
                breakTimes.Add(cmd.strTouints(Math.Round(breakTime*10).ToString()));
                openTimes.Add(cmd.strTouints(Math.Round(openTime * 10).ToString()));
            }

            // All four channels must pass validation before any frame is sent.
            List<byte[]> cmds = cmd.GetWriteShuChuParamsCmd(App.DeviceLocalAddress, 1, saveIdents, openTimes, breakTimes);
            for (int i = 0; i < cmds.Count; i++)
            {
                SendData(cmds[i]);
                Thread.Sleep(250);
            }
        }


        private void ElOutState_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }

            Ellipse el = sender as Ellipse;
            if (el == null)
            {
                return;
            }
            uint number = 1;
            uint state = 0;

            // Marks the next output-state acknowledgement to copy from scstate2, where the toggled
            // value is stored below.
            CaoZuo = 1;

           
            switch (el.Name)
            {
                case "elOutState1":
                    // Toggles from the last known state: 0 becomes 1, and any other value (1, 2
                    // for blinking, or -1 for unknown) becomes 0.
                    state =cmd.strTouints((ChangeText.dataListModel.StateWcTwo[0] == 0 ? 1 : 0).ToString());
                    scstate2[0]= state;
                    number = 1;
                    break;
                case "elOutState2":
                    state = cmd.strTouints((ChangeText.dataListModel.StateWcTwo[1] == 0 ? 1 : 0).ToString());
                    scstate2[1] = state;
                    number = 2;
                    break;
                case "elOutState3":
                    state = cmd.strTouints((ChangeText.dataListModel.StateWcTwo[2] == 0 ? 1 : 0).ToString());
                    scstate2[2] = state;
                    number = 3;
                    break;
                case "elOutState4":
                    state = cmd.strTouints((ChangeText.dataListModel.StateWcTwo[3] == 0 ? 1 : 0).ToString());
                    scstate2[3] = state;
                    number = 4;
                    break;

            }


            // Sends a single-output frame; StateWcTwo changes only when the device acknowledges
            // it.
            byte[] st = cmd.GetWriteShuChuStateOneCmd(App.DeviceLocalAddress, 1, number, state);
            SendData(st);
        }

        private void BtnReadCall_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }


            // Replies update HjStates through HandleReadHuJiaoState, channels 1 to 5.
            List<byte[]> cmds = cmd.GetReadHuJiaoStateCmd(App.DeviceLocalAddress, 1);
            for (int i = 0; i < cmds.Count; i++)
            {
                SendData(cmds[i]);
                Thread.Sleep(250);
            }
        }

        private void BtnWriteAllData_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }

            // One of the two options must be chosen; the first is sent as 0 and the second as 1.
            if (rbSwitchPara1.IsChecked == false && rbSwitchPara2.IsChecked == false)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请选择参数");
                rbSwitchPara1.Focus();
                return;
            }

            uint Para = cmd.strTouints(rbSwitchPara1.IsChecked == true ? "0" : "1");
            byte[] bts = cmd.GetWriteEditParasCmd(App.DeviceLocalAddress, 1, Para);
            SendData(bts);
        }

        private void BtnWriteCallName_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate(""))
            {
                return;
            }


            List<byte[]> XMNames = new List<byte[]>();
            // All five names are checked before any frame is built, so one bad entry sends
            // nothing.
            for (int i = 0; i < 5; i++)
            {
                TextBox tbXmName = new TextBox();
                tbXmName = (TextBox)FindName("txtCallContent" + (i + 1).ToString());
                if (string.IsNullOrWhiteSpace(tbXmName.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写第" + (i + 1).ToString() + "路的呼叫项目名称");
                    tbXmName.Focus();
                    return;
                }

                // The limit is in bytes of the system default encoding, not characters: under a
                // double-byte code page such as GB2312 a name of six Chinese characters fills the
                // 12 bytes exactly and a seventh is rejected.
                byte[] chang = System.Text.Encoding.Default.GetBytes(tbXmName.Text);
                if (chang.Length > 12)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, "第" + (i + 1).ToString() + "路的呼叫项目名称最大为12字节");
                    tbXmName.Focus();
                    return;
                }
                XMNames.Add(chang);
            }

            List<byte[]> bys = cmd.GetWriteXiangMuNameCmd(App.DeviceLocalAddress, 1, XMNames);
            for (int i = 0; i < bys.Count; i++)
            {
                SendData(bys[i]);
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Replies to a call-state frame from the device; the validation key lets the reply go out
        /// even while count polling is running.
        /// </summary>
        private void HandleWriteCallState(byte[] bytes)
        {
            if (!CommValidate("IsReadCountValues"))
            {
                return;
            }

            // Bytes 2 and 3 and bytes 4 and 5 hold the two addresses of the incoming frame; they
            // are passed to the command builder in swapped order, along with the received byte 10.
            byte[] localAddress = bytes.Skip(1).Take(2).ToArray();
            byte[] targetAddress = bytes.Skip(3).Take(2).ToArray();
            SendData(cmd.GetWriteCallStateCmd(targetAddress, localAddress, bytes[9]));

        }

    }
}
