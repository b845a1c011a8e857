/*
 * Drives a device test page over three links: serial port, TCP client and TCP server. Button
 * handlers check the link with CommValidate, build a request frame with the shared cmd object, and
 * pass it to SendData, which writes it to every open link. Replies from all three links go into
 * OnDataReceive. It validates the frame and uses byte 6 to pick a handler, and each handler parses
 * through cmd and writes text boxes on the UI thread. IsReadCountValues and readThread control a
 * one-second polling loop, and while it runs CommValidate blocks every other request.
 */
using System;
using CommandHelper;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;

namespace SP_CountButtonBox
{
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// One builder and parser shared by the UI thread, the receive callbacks and both worker
        /// threads; every request frame is made here and every reply is parsed here.
        /// </summary>
        SPCountButtonBoxCmd cmd = new SPCountButtonBoxCmd();
        /// <summary>
        /// True while the polling loop should keep running. It is set on the UI thread by the
        /// toggle button and by OnPageHide, and the polling thread reads it before each cycle.
        /// CommValidate also reads it to refuse other requests while polling is on.
        /// </summary>
        bool IsReadCountValues = false;
        /// <summary>
        /// The polling thread started most recently. ReadCountThread compares itself to this field,
        /// so a thread left over from a quick stop and start ends its loop instead of polling
        /// twice.
        /// </summary>
        System.Threading.Thread readThread;
        public MainPage()
        {
            // Must run first, because the combo boxes and text boxes used below are only created
            // by the XAML load.
            InitializeComponent();

            // Each entry's index is the channel number: index 0 is the "all" entry and index n is
            // channel n. The click handlers cast SelectedIndex straight to the channel number, so
            // reordering this array would send requests to the wrong channel. Choosing "序号7", for
            // example, gives SelectedIndex 7 and sends channel 7.
            string[] allSource = { "全部", "序号1", "序号2", "序号3", "序号4", "序号5", "序号6", "序号7", "序号8", "序号9", "序号10",
                "序号11", "序号12", "序号13", "序号14", "序号15", "序号16", "序号17", "序号18", "序号19", "序号20"};

            // Both combo boxes share one array and start on the "all" entry. Value reads and
            // writes use cboRoad1; parameter reads and writes use cboRoad2.
            cboRoad1.ItemsSource = allSource;
            cboRoad1.SelectedItem = "全部";

            cboRoad2.ItemsSource = allSource;
            cboRoad2.SelectedItem = "全部";

            // Only a serial helper that already exists when the page is built is configured here.
            // A port opened after construction does not get this BreakTime.
            if (App.SerialPortHelper != null)
                App.SerialPortHelper.BreakTime = 30;
        }

        #region BasePage

        /// <summary>
        /// TCP客户端接收到的数据
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            // All three receive overrides pass bytes to the same handler, so a reply is handled
            // the same way whichever link it came on.
            OnDataReceive(bytes);
        }


        /// <summary>
        /// 串口接收到的数据
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            OnDataReceive(bytes);
        }


        /// <summary>
        /// Tcp服务端接收到的数据
        /// </summary>
        /// <param name="bytes"></param>
        public override void OnTcpServerDataReceive(System.Net.IPEndPoint endPoint, byte[] bytes)
        {
            // The sender's endpoint is dropped; replies from any server session are treated alike.
            OnDataReceive(bytes);
        }

        /// <summary>
        /// 产品编码
        /// </summary>
        /// <returns></returns>
        public override byte GetProductCode()
        {
            // Returns the fixed product code 0xFF to the base page.
            return 0xFF;
        }

        /// <summary>
        /// 切换页面
        /// </summary>
        public override void OnPageHide()
        {
            // Leaving the page stops polling: the loop sees the cleared flag at its next check and
            // exits. Resetting DataContext puts the toggle button back to its off state to match.
            IsReadCountValues = false;
            btnRead.DataContext = false;
        }

        /// <summary>
        /// 显示页面
        /// </summary>
        public override void OnPageShow()
        {
        }

        #endregion

        #region common
        /// <summary>
        /// Sends one frame on every available link. The serial and TCP client helpers are skipped
        /// when null. The server send is always called, which leaves any check for sessions to
        /// App.TcpServerSendData.
        /// </summary>
        public void SendData(byte[] redata)
        {
            //串口发送数据
            App.SerialPortHelper?.SendData(redata);
            //Tcp客户端发送数据
            App.TcpHelper?.SendDataSync(redata);
            //Tcp服务端发送数据
            App.TcpServerSendData(redata);
        }
        /// <summary>
        /// Returns false if no link is available, or if polling is running and the caller is not
        /// the polling toggle. Passing key "IsReadCountValues" skips only the busy check, so the
        /// toggle can switch polling off. isYzCK false skips the link check. Every button handler
        /// calls this first and returns at once on false.
        /// </summary>
        public bool CommValidate(string key = "", bool isYzCK = true)
        {
            if (isYzCK)
            {
                // All three links must be absent for this to fail; one open link is enough to go
                // on.
                if (App.SerialPortHelper == null
               && App.TcpHelper == null
               && !App.IsTcpServerHasSession())
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Warning, "未打开串口或TCP或未选择TCP连接!");
                    return false;
                }
            }
            // While polling runs, pressing Read Address, for example, logs this warning, moves
            // focus to the polling button and sends nothing.
            if (IsReadCountValues && key != "IsReadCountValues")
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Warning, "正在读计数值，请先关闭!");
                btnRead.Focus();
                return false;
            }
            return true;
        }
        #endregion

        #region 处理逻辑
        /// <summary>
        /// 处理接收的数据
        /// </summary>
        /// <param name="bytes"></param>
        private void OnDataReceive(byte[] bytes)
        {
            // The result is a dictionary of strings: "DataCorrect" holds the text "true" for a
            // valid frame, and "DataNotCorrectReason" gives the reason when it is not.
            var checkDic = cmd.CheckReceiceData(bytes);
            if (checkDic["DataCorrect"] == "true")//数据正确
            {
                // Byte 6 of a validated frame is the action code that picks the handler below.
                switch (bytes[6])
                {
                    case SPCountButtonBoxCmd.ACTION_READ_DEVICE_ADRESS://读地址
                        HandleReadAddress(bytes);
                        break;
                    case SPCountButtonBoxCmd.ACTION_READ_DEVICE_VALUE://读光电
                        HandleReadValue(bytes);
                        break;
                    case SPCountButtonBoxCmd.ACTION_READ_DEVICE_PARA://查询光电参数
                        HandleReadPara(bytes);
                        break;
                    case SPCountButtonBoxCmd.ACTION_WRITE_DEVICE_ADRESS://写地址
                        // Write replies carry no fields that are shown; each one is only logged as
                        // success.
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "写地址成功");
                        break;
                    case SPCountButtonBoxCmd.ACTION_WRITE_DEVICE_VALUE:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "写光电成功");
                        break;
                    case SPCountButtonBoxCmd.ACTION_WRITE_DEVICE_PARA:
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "写光电参数成功");
                        break;
                    default:
                        // Any action code not listed above ends here and is only logged.
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "未找到相关产品");
                        break;
                }
            }//数据验证不正确
            else
            {
                // For an invalid frame the reason always goes to the serial log.
                App.AddSerialPortLog(TestToolMain.LogEntity.LogLevelEnum.Info, checkDic["DataNotCorrectReason"]);
                // Buffers starting with 0x2A or 0x3A stop at the serial log entry above. Any other
                // buffer is also decoded as GB2312 text and written to the system log whole.
                if (bytes[0] == 0x2A || bytes[0] == 0x3A)
                {
                }
                else
                {
                    //系统打印
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
                }
            }
        }
        /// <summary>
        /// 解析查询光电参数
        /// </summary>
        /// <param name="bytes"></param>
        private void HandleReadPara(byte[] bytes)
        {
            // These strings are only lookup keys: cmd stores the parsed fields under whatever keys
            // are passed in, and the same strings read them back below.
            string xuHaoKey = "xuHaoKey";
            string valKey1 = "valKey1";  //步长
            string valKey2 = "valKey2";  //间隔时间
            string valKey3 = "valKey3";  //延迟时间
            // A null result means the reply could not be parsed, and then nothing is shown and
            // nothing is logged.
            var result = cmd.HandleReadDevicePara(bytes, xuHaoKey, valKey1, valKey2, valKey3);
            if (result != null)
            {
                // Invoke runs the update on the UI thread and blocks the receiving thread until it
                // finishes, because the text boxes can only be touched from the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Only channels 1 to 4 have parameter boxes. Any other channel number updates
                    // nothing, but the success message below is still logged.
                    var xuHao = result[xuHaoKey].ToString();
                    if (xuHao == "1")
                    {
                        txtStep1.Text = result[valKey1].ToString();
                        // The interval and delay arrive as integers in hundredths and are shown
                        // with two decimals. A raw 150, for example, shows as "1.50".
                        // Button_Click_5 multiplies by 100 to turn them back. int.Parse throws if
                        // the stored value is not integer text.
                        txtJg1.Text = (int.Parse(result[valKey2].ToString()) * 0.01).ToString("f2");
                        txtYc1.Text = (int.Parse(result[valKey3].ToString()) * 0.01).ToString("f2");
                    }
                    else if (xuHao == "2")
                    {
                        txtStep2.Text = result[valKey1].ToString();
                        txtJg2.Text = (int.Parse(result[valKey2].ToString()) * 0.01).ToString("f2");
                        txtYc2.Text = (int.Parse(result[valKey3].ToString()) * 0.01).ToString("f2");
                    }
                    else if (xuHao == "3")
                    {
                        txtStep3.Text = result[valKey1].ToString();
                        txtJg3.Text = (int.Parse(result[valKey2].ToString()) * 0.01).ToString("f2");
                        txtYc3.Text = (int.Parse(result[valKey3].ToString()) * 0.01).ToString("f2");
                    }
                    else if (xuHao == "4")
                    {
                        txtStep4.Text = result[valKey1].ToString();
                        txtJg4.Text = (int.Parse(result[valKey2].ToString()) * 0.01).ToString("f2");
                        txtYc4.Text = (int.Parse(result[valKey3].ToString()) * 0.01).ToString("f2");
                    }
                });
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电参数成功");
            }
        }
        /// <summary>
        /// 处理读光电
        /// </summary>
        /// <param name="bytes"></param>
        private void HandleReadValue(byte[] bytes)
        {
            // Byte 9 equal to 0xFF selects the all-channel parse. Any other value is parsed as a
            // reply for one channel, whose number comes back under xuHaoKey.
            if (bytes[9] == 0xFF)
            {
                string xuHaoKey = "xuHaoKey";
                string valKey1 = "valKey1";
                string valKey2 = "valKey2";
                string valKey3 = "valKey3";
                string valKey4 = "valKey4";
                string valKey5 = "valKey5";
                string valKey6 = "valKey6";
                string valKey7 = "valKey7";
                string valKey8 = "valKey8";
                string valKey9 = "valKey9";
                string valKey10 = "valKey10";
                string valKey11 = "valKey11";
                string valKey12 = "valKey12";
                string valKey13 = "valKey13";
                string valKey14 = "valKey14";
                string valKey15 = "valKey15";
                string valKey16 = "valKey16";
                string valKey17 = "valKey17";
                string valKey18 = "valKey18";
                string valKey19 = "valKey19";
                string valKey20 = "valKey20";
                // Twenty value keys are passed, one per channel, but only channels 1 to 4 are
                // displayed below. The polling loop's replies take this path, so these four boxes
                // refresh on each poll.
                var result = cmd.HandleReadDeviceValueAll(bytes, xuHaoKey, valKey1, valKey2, valKey3, valKey4, valKey5,
                    valKey6, valKey7, valKey8, valKey9, valKey10, valKey11, valKey12, valKey13, valKey14,
                    valKey15, valKey16, valKey17, valKey18, valKey19, valKey20);
                if (result != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        txtVal1.Text = result[valKey1].ToString();
                        txtVal2.Text = result[valKey2].ToString();
                        txtVal3.Text = result[valKey3].ToString();
                        txtVal4.Text = result[valKey4].ToString();
                    });
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                }
            }
            else
            {
                string xuHaoKey = "xuHaoKey";
                string valKey = "valKey";
                var result = cmd.HandleReadDeviceValue(bytes, xuHaoKey, valKey);
                if (result != null)
                {
                    // Channel numbers "1" to "20" each map to their own txtValN box, and success
                    // is logged only when one of them matches. Any other number logs "无效的指令" and
                    // updates nothing.
                    var xuHao = result[xuHaoKey].ToString();
                    if (xuHao == "1")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal1.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "2")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal2.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "3")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal3.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "4")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal4.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "5")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal5.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "6")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal6.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "7")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal7.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "8")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal8.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "9")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal9.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "10")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal10.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "11")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal11.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "12")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal12.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "13")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal13.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "14")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal14.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "15")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal15.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "16")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal16.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "17")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal17.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "18")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal18.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "19")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal19.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else if (xuHao == "20")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            txtVal20.Text = result[valKey].ToString();
                        });
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读光电成功");
                    }
                    else
                    {
                        App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "无效的指令");
                    }
                }
            }
        }
        /// <summary>
        /// 解析读地址
        /// </summary>
        /// <param name="bytes"></param>
        private void HandleReadAddress(byte[] bytes)
        {
            string targetAddressKey = "targetAddressKey";//目的地址
            string localAddressKey = "localAddressKey";//本地地址
            // A null result, meaning a failed parse, leaves both boxes unchanged and logs nothing.
            var result = cmd.HandleReadAddressResponse(bytes, targetAddressKey, localAddressKey);
            if (result != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // These boxes are the same ones Button_Click_1 reads back, so reading the
                    // address and then writing it resends the values the device reported.
                    txtLocal.Text = result[localAddressKey].ToString();
                    txtTarget.Text = result[targetAddressKey].ToString();
                });
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "读地址成功");
            }
        }
        #endregion

        #region 读地址
        /// <summary>
        /// Reads the device address. The request takes no parameters; the reply is shown by
        /// HandleReadAddress.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;
            var readAddressdata = cmd.GetReadDeviceAdressCmd();
            SendData(readAddressdata);
        }
        #endregion
        #region 写地址
        /// <summary>
        /// Writes the device address. The local address is checked first, then the target, and the
        /// first failure stops the send. Each must parse as an unsigned integer between 1 and 255,
        /// so "0", "256", "-3" and "abc" are all rejected.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;
            if (string.IsNullOrWhiteSpace(txtLocal.Text))
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写本地地址");
                return;
            }
            // The starting value of 1 never reaches the command: TryParse always assigns the out
            // value, setting it to 0 when it fails.
            uint localAddress = 1;
            uint tagetAddress = 1;
            var hasParseLocal = uint.TryParse(txtLocal.Text, out localAddress);
            if (!hasParseLocal)
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的本地地址");
                return;
            }
            if (localAddress < 1 || localAddress > 255)
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的本地地址");
                return;
            }
            if (string.IsNullOrWhiteSpace(txtTarget.Text))
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写目的地址");
                return;
            }
            var hasParseTarget = uint.TryParse(txtTarget.Text, out tagetAddress);
            if (!hasParseTarget)
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的目的地址");
                return;
            }
            if (tagetAddress < 1 || tagetAddress > 255)
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的目的地址");
                return;
            }
            // The argument order is target first, then local.
            var writeAddressdata = cmd.GetWriteDeviceAdressCmd(tagetAddress, localAddress);
            SendData(writeAddressdata);
        }
        #endregion

        #region 读光电
        /// <summary>
        /// Reads values for the channel picked in cboRoad1. "全部" sends channel 0xFF, which asks for
        /// all channels; any other entry sends its index as the channel number. The addresses come
        /// from App.DeviceLocalAddress and App.DeviceTargetAddress, not from the address boxes on
        /// this page.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;
            // The empty branch means a selection exists. Only the else branch acts, logging a
            // prompt and stopping.
            if (cboRoad1.ItemsSource != null && cboRoad1.SelectedItem != null && cboRoad1.SelectedIndex != -1)
            {
            }
            else
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请选择序号");
                return;
            }
            uint xuHao = 0xFF;
            if (cboRoad1.SelectedItem.ToString() == "全部")
            {
                xuHao = 0xFF;
            }
            else
            {
                xuHao = (uint)cboRoad1.SelectedIndex;
            }
            var data = cmd.GetReadDeviceValueCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao);
            SendData(data);
        }
        #endregion

        #region 写光电
        /// <summary>
        /// Writes values for the channel picked in cboRoad1. Only "all" and channels 1 to 4 are
        /// handled; channels 5 to 20 fall through to "无效的操作" and nothing is sent.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;
            if (cboRoad1.ItemsSource != null && cboRoad1.SelectedItem != null && cboRoad1.SelectedIndex != -1)
            {
            }
            else
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请选择序号");
                return;
            }
            uint xuHao = 0xFF;
            if (cboRoad1.SelectedItem.ToString() == "全部")
            {
                xuHao = 0xFF;
            }
            else
            {
                xuHao = (uint)cboRoad1.SelectedIndex;
            }
            uint val1 = 0;
            uint val2 = 0;
            uint val3 = 0;
            uint val4 = 0;
            // With "all" picked, all four boxes txtVal1 to txtVal4 must be valid unsigned integers
            // before anything is sent. The first failure logs which channel is wrong and stops.
            if (xuHao == 0xFF)
            {
                if (string.IsNullOrWhiteSpace(txtVal1.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号1光电值");
                    return;
                }
                var hasParse1 = uint.TryParse(txtVal1.Text, out val1);
                if (!hasParse1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号1光电值");
                    return;
                }
                if (val1 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号1光电值");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtVal2.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号2光电值");
                    return;
                }
                var hasParse2 = uint.TryParse(txtVal2.Text, out val2);
                if (!hasParse2)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号2光电值");
                    return;
                }
                if (val2 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号2光电值");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtVal3.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号3光电值");
                    return;
                }
                var hasParse3 = uint.TryParse(txtVal3.Text, out val3);
                if (!hasParse3)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号3光电值");
                    return;
                }
                if (val3 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号3光电值");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtVal4.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号4光电值");
                    return;
                }
                var hasParse4 = uint.TryParse(txtVal4.Text, out val4);
                if (!hasParse4)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号4光电值");
                    return;
                }
                if (val4 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号4光电值");
                    return;
                }
                // The all-channel write carries four values, with 0xFF as the channel number.
                var data = cmd.GetWriteDeviceValueAllCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, val1, val2, val3, val4);
                SendData(data);
            }
            else if (xuHao == 1)
            {
                if (string.IsNullOrWhiteSpace(txtVal1.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号1光电值");
                    return;
                }
                var hasParse1 = uint.TryParse(txtVal1.Text, out val1);
                if (!hasParse1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号1光电值");
                    return;
                }
                if (val1 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号1光电值");
                    return;
                }
                var data = cmd.GetWriteDeviceValueCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, val1);
                SendData(data);
            }
            else if (xuHao == 2)
            {
                if (string.IsNullOrWhiteSpace(txtVal2.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号2光电值");
                    return;
                }
                var hasParse2 = uint.TryParse(txtVal2.Text, out val2);
                if (!hasParse2)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号2光电值");
                    return;
                }
                if (val2 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号2光电值");
                    return;
                }
                var data = cmd.GetWriteDeviceValueCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, val2);
                SendData(data);
            }
            else if (xuHao == 3)
            {
                if (string.IsNullOrWhiteSpace(txtVal3.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号3光电值");
                    return;
                }
                var hasParse3 = uint.TryParse(txtVal3.Text, out val3);
                if (!hasParse3)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号3光电值");
                    return;
                }
                if (val3 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号3光电值");
                    return;
                }
                var data = cmd.GetWriteDeviceValueCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, val3);
                SendData(data);
            }
            else if (xuHao == 4)
            {
                if (string.IsNullOrWhiteSpace(txtVal4.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写序号4光电值");
                    return;
                }
                var hasParse4 = uint.TryParse(txtVal4.Text, out val4);
                if (!hasParse4)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号4光电值");
                    return;
                }
                if (val4 < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的序号4光电值");
                    return;
                }
                var data = cmd.GetWriteDeviceValueCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, val4);
                SendData(data);
            }
            else
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "无效的操作");
            }
        }
        #endregion

        #region 查询光电参数
        /// <summary>
        /// Reads parameters for the channel picked in cboRoad2. "全部" starts a worker thread that
        /// asks each channel in turn. Any other entry sends one request for that index.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;
            if (cboRoad2.ItemsSource != null && cboRoad2.SelectedItem != null && cboRoad2.SelectedIndex != -1)
            {
            }
            else
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请选择序号");
                return;
            }
            uint xuHao = 0xFF;
            if (cboRoad2.SelectedItem.ToString() == "全部")
            {
                xuHao = 0xFF;
                // The sweep runs on its own thread so its 150 ms pauses do not freeze the UI.
                System.Threading.Thread thread = new System.Threading.Thread(ReadAllParaThread);
                thread.Start();
            }
            else
            {
                xuHao = (uint)cboRoad2.SelectedIndex;
                var data = cmd.GetReadDeviceParaCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao);
                SendData(data);
            }
        }
        /// <summary>
        /// Sends one parameter request for each channel 1 to 20, pausing 150 ms after each, so a
        /// full sweep takes about 3 seconds. Replies arrive through OnDataReceive, and only
        /// channels 1 to 4 show on screen. btnRead is disabled for the sweep so polling cannot
        /// start in the middle of it. It is enabled again both when the sweep ends and when an
        /// exception stops it.
        /// </summary>
        private void ReadAllParaThread(object obj)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() => { btnRead.IsEnabled = false; });
                // The loop counter starts at 0 and channel numbers start at 1, hence i + 1.
                for (int i = 0; i < 20; i++)
                {
                    var data = cmd.GetReadDeviceParaCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, (uint)(i + 1));
                    SendData(data);
                    System.Threading.Thread.Sleep(150);
                }
                Application.Current.Dispatcher.Invoke(() => { btnRead.IsEnabled = true; });
            }
            catch (Exception ex)
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Warning, "查询光电参数出错:" + ex.Message);
                // BeginInvoke only queues the re-enable and does not wait for it, so the worker
                // thread can finish at once after logging.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { btnRead.IsEnabled = true; }));
            }
        }
        #endregion

        #region 配置光电参数
        /// <summary>
        /// Writes parameters for one of channels 1 to 4 from cboRoad2. "全部" is rejected, and
        /// channels 5 to 20 log "无效的操作". The step must parse as a number of at least 1 and is
        /// truncated to an integer when cast, so "2.7" sends 2. The interval and delay are typed
        /// with decimals and sent in hundredths after rounding.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;
            if (cboRoad2.ItemsSource != null && cboRoad2.SelectedItem != null && cboRoad2.SelectedIndex != -1)
            {
            }
            else
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请选择序号");
                return;
            }
            if (cboRoad2.SelectedItem.ToString() == "全部")
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请选择序号");
                return;
            }
            // Here SelectedIndex is at least 1, because index 0 ("全部") was rejected just above.
            uint xuHao = (uint)cboRoad2.SelectedIndex;
            if (xuHao == 1)
            {
                double buchang = 1;
                double jiange = 0;
                double yanchi = 0;
                if (string.IsNullOrWhiteSpace(txtStep1.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写步长");
                    return;
                }
                var hasParse1 = double.TryParse(txtStep1.Text, out buchang);
                if (!hasParse1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                // Values below 1 are rejected before the cast to uint.
                if (buchang < 1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtJg1.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写间隔时间");
                    return;
                }
                var hasParse2 = double.TryParse(txtJg1.Text, out jiange);
                if (!hasParse2)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                // Converts to hundredths, the unit HandleReadPara divides back out. "1.25", for
                // example, becomes 125. Math.Round rounds a value exactly halfway to the nearest
                // even integer.
                jiange = Math.Round(jiange * 100);
                // The check runs after rounding, so a small negative input such as "-0.004" rounds
                // to zero and is accepted as 0.
                if (jiange < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtYc1.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写延迟时间");
                    return;
                }
                var hasParse3 = double.TryParse(txtYc1.Text, out yanchi);
                if (!hasParse3)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                yanchi = Math.Round(yanchi * 100);
                if (yanchi < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                // Sends channel 1 with the step, interval and delay as unsigned integers. The
                // branches for channels 2 to 4 below repeat these steps with their own boxes.
                var data = cmd.GetWriteDeviceParaCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, (uint)buchang, (uint)jiange, (uint)yanchi);
                SendData(data);
            }
            else if (xuHao == 2)
            {
                double buchang = 1;
                double jiange = 0;
                double yanchi = 0;
                if (string.IsNullOrWhiteSpace(txtStep2.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写步长");
                    return;
                }
                var hasParse1 = double.TryParse(txtStep2.Text, out buchang);
                if (!hasParse1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                if (buchang < 1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtJg2.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写间隔时间");
                    return;
                }
                var hasParse2 = double.TryParse(txtJg2.Text, out jiange);
                if (!hasParse2)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                jiange = Math.Round(jiange * 100);
                if (jiange < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtYc2.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写延迟时间");
                    return;
                }
                var hasParse3 = double.TryParse(txtYc2.Text, out yanchi);
                if (!hasParse3)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                yanchi = Math.Round(yanchi * 100);
                if (yanchi < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                var data = cmd.GetWriteDeviceParaCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, (uint)buchang, (uint)jiange, (uint)yanchi);
                SendData(data);
            }
            else if (xuHao == 3)
            {
                double buchang = 1;
                double jiange = 0;
                double yanchi = 0;
                if (string.IsNullOrWhiteSpace(txtStep3.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写步长");
                    return;
                }
                var hasParse1 = double.TryParse(txtStep3.Text, out buchang);
                if (!hasParse1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                if (buchang < 1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtJg3.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写间隔时间");
                    return;
                }
                var hasParse2 = double.TryParse(txtJg3.Text, out jiange);
                if (!hasParse2)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                jiange = Math.Round(jiange * 100);
                if (jiange < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtYc3.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写延迟时间");
                    return;
                }
                var hasParse3 = double.TryParse(txtYc3.Text, out yanchi);
                if (!hasParse3)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                yanchi = Math.Round(yanchi * 100);
                if (yanchi < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                var data = cmd.GetWriteDeviceParaCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, (uint)buchang, (uint)jiange, (uint)yanchi);
                SendData(data);
            }
            else if (xuHao == 4)
            {
                double buchang = 1;
                double jiange = 0;
                double yanchi = 0;
                if (string.IsNullOrWhiteSpace(txtStep4.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写步长");
                    return;
                }
                var hasParse1 = double.TryParse(txtStep4.Text, out buchang);
                if (!hasParse1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                if (buchang < 1)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的步长");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtJg4.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写间隔时间");
                    return;
                }
                var hasParse2 = double.TryParse(txtJg4.Text, out jiange);
                if (!hasParse2)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                jiange = Math.Round(jiange * 100);
                if (jiange < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的间隔时间");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtYc4.Text))
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写延迟时间");
                    return;
                }
                var hasParse3 = double.TryParse(txtYc4.Text, out yanchi);
                if (!hasParse3)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                yanchi = Math.Round(yanchi * 100);
                if (yanchi < 0)
                {
                    App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "请填写有效的延迟时间");
                    return;
                }
                var data = cmd.GetWriteDeviceParaCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao, (uint)buchang, (uint)jiange, (uint)yanchi);
                SendData(data);
            }
            else
            {
                App.AddSystemLog(TestToolMain.LogEntity.LogLevelEnum.Info, "无效的操作");
            }
        }
        #endregion

        #region 读计数值
        /// <summary>
        /// Switches polling on or off. The key lets this button pass CommValidate's busy check so
        /// it can stop a running loop, but a link must still be open for the click to do anything.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            if (!CommValidate("IsReadCountValues"))
                return;
            //开启读取
            if (IsReadCountValues)
            {
                // Turning off only clears the flag. The running thread sees it at its next check,
                // after up to one second of sleep, and ends.
                IsReadCountValues = false;
                btnRead.DataContext = false;
            }
            else
            {
                IsReadCountValues = true;
                btnRead.DataContext = true;
                System.Threading.Thread thread = new System.Threading.Thread(ReadCountThread);
                // A background thread does not keep the process alive, so closing the app does not
                // wait for the loop.
                thread.IsBackground = true;
                // Stored before Start, so the loop's identity check passes on its first pass. A
                // later start replaces this field, which makes any older thread still sleeping
                // exit instead of polling alongside the new one.
                readThread = thread;
                thread.Start();
            }
        }
        /// <summary>
        /// Each cycle sends one all-channel value request and then sleeps one second. The replies
        /// are handled by HandleReadValue's all-channel path, which refreshes txtVal1 to txtVal4.
        /// </summary>
        private void ReadCountThread()
        {
            while (IsReadCountValues && readThread == System.Threading.Thread.CurrentThread)
            {
                uint xuHao = 0xFF;
                var data = cmd.GetReadDeviceValueCmd(App.DeviceLocalAddress, App.DeviceTargetAddress, xuHao);
                SendData(data);
                System.Threading.Thread.Sleep(1000);
            }
        }
        #endregion

    }
}
