/*
 * Drives a test page for a device with eight analog channels, AD1 to AD8. Buttons build command
 * frames through one shared SPAD8TRS485Cmd and send them on every open transport. Frames arriving
 * from the serial port, TCP client or TCP server all pass through one validation and dispatch
 * routine. Replies are routed by the function code at byte 6 and, for analog reads, by the
 * selector at byte 9. Reading a channel takes two requests: first its range code, which picks the
 * matching InRanges entry in that channel's combo box, then its raw value, which is divided by
 * that entry's Rate and shown with its Unint suffix.
 */
using CommandHelper;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SP_AD8TRS485
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : TestToolMain.BasePage
    {
        public MainPage()
        {
            InitializeComponent();
            // Setting the page as its own DataContext lets bindings in the XAML resolve against
            // this page's public properties.
            this.DataContext = this;
        }
        /// <summary>
        /// A single instance both builds outgoing frames and validates and parses incoming ones.
        /// </summary>
        SPAD8TRS485Cmd cmd = new SPAD8TRS485Cmd();
        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }
        /// <summary>
        /// All three receive overrides ignore where the frame came from, so replies are handled the
        /// same way on every transport.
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

        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            var redata = cmd.GetWriteDeviceResetCmd(TestToolMain.App.DeviceLocalAddress, 1);
            SendData(redata);
        }
        private void LinkBtn_Click(object sender, RoutedEventArgs e)
        {
            var redata = cmd.GetWriteDeviceOnlineCmd(TestToolMain.App.DeviceLocalAddress, 1);
            SendData(redata);
        }
        private void DeviceInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            var redata = cmd.GetReadDeviceInfoCmd(TestToolMain.App.DeviceLocalAddress, 1, 1);
            SendData(redata);
        }

        private void SendData(byte[] redata)
        {
            // The null-conditional calls skip a transport whose helper is absent. The TCP server
            // send is called unconditionally, so one click can put the same frame on several links
            // at once.
            TestToolMain.App.SerialPortHelper?.SendData(redata);
            TestToolMain.App.TcpHelper?.SendDataSync(redata);
            TestToolMain.App.TcpServerSendData(redata);
        }
        private void ReceiveByte(byte[] bytes)
        {
            // Only a frame that this check marks correct is dispatched. Its fields are then read
            // at fixed offsets, so a correct frame must be at least 10 bytes long for indexes 6
            // and 9 to exist.
            var checkResult = cmd.CheckReceiceData(bytes);

            if (checkResult["DataCorrect"] == "true")
            {
                byte funcCode = bytes[6];
                byte number = bytes[9];

                switch (funcCode)
                {
                    case SPAD8TRS485Cmd.ACTION_WRITE_DEVICE_RESET:
                        TestToolMain.App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Main, "写设备复位成功");
                        break;
                    // This is a literal function code rather than a named constant. Its reply is
                    // logged as the online write succeeding.
                    case 0x21:
                        TestToolMain.App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Main, "写设备联机成功");
                        break;
                    case SPAD8TRS485Cmd.ACTION_READ_DEVICE_INFO:
                        HandleReadDeviceInfoResponse(bytes);
                        break;
                    case SPAD8TRS485Cmd.ACTION_READ_ADValue:
                        HandleReadADValueResponse(bytes, number);
                        break;
                    // Function codes not listed here are ignored without any log entry.
                    default:

                        break;
                }
            }
            else
            {
                // Besides the rejection reason, the raw bytes are decoded as GB2312 text, so a
                // device that answers in plain text still shows readable output in the system log.
                TestToolMain.App.AddSerialPortLog(TestToolMain.LogEntity.LogLevelEnum.Main, checkResult["DataNotCorrectReason"]);
                TestToolMain.App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Main, Encoding.GetEncoding("gb2312").GetString(bytes));
            }

        }
        private void HandleReadDeviceInfoResponse(byte[] bytes)
        {
            string DeviceInfoKey = "DeviceInfo";
            // The same key is passed to the parser and then used to index its result. A null
            // result leaves the version text unchanged.
            var result = cmd.HandleReadDeviceInfoResponse(bytes, DeviceInfoKey);
            if (result != null)
            {
                // Receive callbacks can arrive off the UI thread, so control updates are
                // marshalled through the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DeviceInfoTb.Text = $"版本号：{result[DeviceInfoKey].ToString()}";
                });
            }
        }

        private void HandleReadADValueResponse(byte[] bytes, byte number)
        {
            string ADValueKey = "ADValue";
            var result = cmd.HandleReadADValueResponse(bytes, ADValueKey);
            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Selectors 1 to 8 carry a channel's value. Selectors 0x0a to 0x11 carry that
                    // channel's range code and are the channel number plus 9, matching the pair of
                    // requests that ReadADBtn_Click sends.
                    switch (number)
                    {
                        case 1:
                            var inRange1 = (InRange)AD1Cb.SelectedItem;
                            // The raw value is divided by the selected range's Rate. For example,
                            // 1234 with ±20mA (Rate 100) shows "12.34mA". If nothing is selected,
                            // the null-conditional makes both the quotient and the suffix null, so
                            // the box goes blank.
                            AD1Tb.Text = $"{((result[ADValueKey][0]) / (inRange1?.Rate))}{inRange1?.Unint}";
                            break;
                        case 2:
                            var inRange2 = (InRange)AD2Cb.SelectedItem;
                            AD2Tb.Text = $"{((result[ADValueKey][0]) / (inRange2?.Rate))}{inRange2?.Unint}";
                            break;
                        case 3:
                            var inRange3 = (InRange)AD3Cb.SelectedItem;
                            AD3Tb.Text = $"{((result[ADValueKey][0]) / (inRange3?.Rate))}{inRange3?.Unint}";
                            break;
                        case 4:
                            var inRange4 = (InRange)AD4Cb.SelectedItem;
                            AD4Tb.Text = $"{((result[ADValueKey][0]) / (inRange4?.Rate))}{inRange4?.Unint}";
                            break;
                        case 5:
                            var inRange5 = (InRange)AD5Cb.SelectedItem;
                            AD5Tb.Text = $"{((result[ADValueKey][0]) / (inRange5?.Rate))}{inRange5?.Unint}";
                            break;
                        case 6:
                            var inRange6 = (InRange)AD6Cb.SelectedItem;
                            AD6Tb.Text = $"{((result[ADValueKey][0]) / (inRange6?.Rate))}{inRange6?.Unint}";
                            break;
                        case 7:
                            var inRange7 = (InRange)AD7Cb.SelectedItem;
                            AD7Tb.Text = $"{((result[ADValueKey][0]) / (inRange7?.Rate))}{inRange7?.Unint}";
                            break;
                        case 8:
                            var inRange8 = (InRange)AD8Cb.SelectedItem;
                            AD8Tb.Text = $"{((result[ADValueKey][0]) / (inRange8?.Rate))}{inRange8?.Unint}";
                            break;
                        case 0x0a:
                            // The first entry whose RangeValue equals the reported code becomes
                            // the selection. If no entry matches, FirstOrDefault returns null and
                            // the combo box is cleared, which makes the following value reading
                            // display blank.
                            AD1Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        case 0x0b:
                            AD2Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        case 0x0c:
                            AD3Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        case 0x0d:
                            AD4Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        case 0x0e:
                            AD5Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        case 0x0f:
                            AD6Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        case 0x10:
                            AD7Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        case 0x11:
                            AD8Cb.SelectedItem = InRanges.Where(item => item.RangeValue == result[ADValueKey][0]).FirstOrDefault();
                            break;
                        default:
                            break;
                    }
                });
            }
        }
        /// <summary>
        /// Each of these six entries pairs a RangeValue, which is written to and matched against
        /// the device, with the Rate and Unint used to display readings taken under that range.
        /// </summary>
        public InRange[] InRanges { get; } = new InRange[]
        {
            new InRange(){ RangeName="±10V",PGA=1,RangeValue=1,Rate=1000,Unint="V",Desc="读出值/1000"},
            new InRange(){ RangeName="±5V",PGA=2,RangeValue=2,Rate=1000,Unint="V",Desc="读出值/1000"},
            new InRange(){ RangeName="±1V",PGA=8,RangeValue=4,Rate=1000,Unint="V",Desc="读出值/1000"},
            new InRange(){ RangeName="±0.5V",PGA=32,RangeValue=6,Rate=1000,Unint="V",Desc="读出值/1000"},
            new InRange(){ RangeName="±0.15V",PGA=64,RangeValue=0x71,Rate=1000,Unint="V",Desc="读出值/1000"},
            new InRange(){ RangeName="±20mA",PGA=4,RangeValue=3,Rate=100,Unint="mA",Desc="读出值/100000"},
        };

        private void WriteADBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The button's Tag carries the channel number 1 to 8. A Tag that is not numeric makes
            // uint.Parse throw. A number outside 1 to 8 leaves inRange null and falls through to
            // the selection warning.
            uint number = uint.Parse(btn.Tag.ToString());
            InRange inRange = null;
            switch (number)
            {
                case 1:
                    inRange = AD1Cb.SelectedItem as InRange;
                    break;
                case 2:
                    inRange = AD2Cb.SelectedItem as InRange;
                    break;
                case 3:
                    inRange = AD3Cb.SelectedItem as InRange;
                    break;
                case 4:
                    inRange = AD4Cb.SelectedItem as InRange;
                    break;
                case 5:
                    inRange = AD5Cb.SelectedItem as InRange;
                    break;
                case 6:
                    inRange = AD6Cb.SelectedItem as InRange;
                    break;
                case 7:
                    inRange = AD7Cb.SelectedItem as InRange;
                    break;
                case 8:
                    inRange = AD8Cb.SelectedItem as InRange;
                    break;
                default:
                    break;
            }

            if (inRange != null)
            {
                // Only the selected range's RangeValue is sent. Its Rate and Unint stay local and
                // are used only when displaying readings.
                var redata = cmd.GetWriteADCmd(TestToolMain.App.DeviceLocalAddress, 0x10, number, inRange.RangeValue);
                SendData(redata);
            }
            else
            {
                TestToolMain.App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Main, "请选择输入类型！");
            }


        }

        private void ReadADBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var number = uint.Parse(btn.Tag.ToString());
            // The requests run on a background task so that the sleep between them does not freeze
            // the UI.
            Task.Factory.StartNew(() =>
            {
                // Channel plus 9 asks for the range code first, so that the combo box already
                // holds the device's current range when the value reply arrives. For example, Tag
                // 3 sends selector 12 (0x0c), then 3.
                var redata = cmd.GetReadADValueCmd(TestToolMain.App.DeviceLocalAddress, 0x10, number + 9);
                SendData(redata);
                // The 500 ms pause gives the range reply time to arrive and update the selection
                // before the value request goes out. If the range reply comes later, the value is
                // scaled with whatever range was selected before.
                System.Threading.Thread.Sleep(500);
                var redata2 = cmd.GetReadADValueCmd(TestToolMain.App.DeviceLocalAddress, 0x10, number);
                SendData(redata2);
            });
        }
    }
}
