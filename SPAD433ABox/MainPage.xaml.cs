/*
 * Provides a device configuration page that reads and writes settings on a button box and its
 * board over a serial port, a TCP client and a TCP server. Button clicks check the address fields,
 * build a command frame with SPAD433ABoxCmd and send it through SendData to every open channel.
 * Replies and unsolicited frames from all three channels go to ReceiveByte, which sorts them by
 * their fixed header, command byte, checksum and terminator. Read replies fill the form on the UI
 * thread, and key events update ChangeText.tmstatelist and start or stop one of five blinking
 * storyboards. The field jianzhi, set from the cancel-key setting, changes how key 4 is handled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using CommandHelper;
using System.Linq;
using TestToolMain;

namespace SPAD433ABox
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// Builds every outgoing frame and computes the checksums and CRCs that ReceiveByte uses to
        /// check incoming frames.
        /// </summary>
        SPAD433ABoxCmd cmd = new SPAD433ABoxCmd();

        /// <summary>
        /// Holds the last known cancel-key index (0 or 1) from cboIsCancel. When it is nonzero,
        /// HandleBox treats key 4 as a reset of all five indicators instead of a normal key.
        /// </summary>
        int jianzhi = 0;

        /// <summary>
        /// Five opacity animations filled in by the constructor: index i animates the element named
        /// "image" + (i + 1), so sbs[0] drives image1 and sbs[4] drives image5.
        /// </summary>
        List<Storyboard> sbs = new List<Storyboard>();

        public MainPage()
        {
            InitializeComponent();

            // There are three frequency bands and eight channels per band; cboXiDao starts with
            // the list for band index 1 so that it matches the band selected on the next line.
            cboPingLv.ItemsSource = new string[] { "427.5M-431M", "431.5M-435M", "435.5M-439M" };
            cboPingLv.SelectedIndex = 1;
            cboXiDao.ItemsSource = new string[] { "0(431.5M)","1(432M)","2(432.5M)","3(433M)",
                "4(433.5M)","5(434M)","6(434.5M)","7(435M)"};
            cboXiDao.SelectedIndex = 0;

            cboKeyState.ItemsSource = new string[] { "1", "2", "3" };
            cboIsCancel.ItemsSource = new string[] { "无", "有" };
            cboModIsOpen.ItemsSource = new string[] { "关闭", "开启" };

            // The bindings share the same ChangeText.tmstatelist object that HandleBox writes
            // FloorState1 to FloorState5 on, so key events show up in the bound controls.
            this.DataContext = ChangeText.tmstatelist;
            // Looks up image1 to image5 by name and builds one storyboard for each, in order, so
            // the list index lines up with HandleBox's sbs[0] to sbs[4].
            for (int i = 0; i < 5; i++)
            {
                Image MyImage = new Image();
                MyImage = (Image)this.FindName("image" + (i + 1).ToString());
                sbs.Add(DesvanecerImagen(MyImage));
            }
        }
        /// <summary>
        /// 获取产品编码
        /// </summary>
        /// <returns></returns>
        public override Byte GetProductCode()
        {
            // Returns the fixed product code 0xFF for this page.
            return 0xFF;
        }

        /// <summary>
        /// Sends the same frame on each channel that is open: the serial port if it exists, the TCP
        /// client with a synchronous send if it exists, and then always through
        /// App.TcpServerSendData. More than one channel can get the frame.
        /// </summary>
        public void SendData(byte[] redata)
        {
            if (App.SerialPortHelper != null)
            {
                App.SerialPortHelper.SendData(redata);
            }
            if (App.TcpHelper != null)
            {
                App.TcpHelper.SendDataSync(redata);
            }
            App.TcpServerSendData(redata);
        }

        /// <summary>
        /// Returns false and logs a failure only when the serial port, the TCP client and any TCP
        /// server session are all missing; one available channel is enough to pass. The key
        /// parameter is not used.
        /// </summary>
        public Boolean CommValidate(string key = "")
        {
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The serial, TCP client and TCP server receive handlers all pass their bytes to
        /// ReceiveByte, so a frame is treated the same way whatever channel it came in on; the
        /// server endpoint is ignored.
        /// </summary>
        public override void OnSerialPortDataReceive(Byte[] bytes)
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

        /// <summary>
        /// Sorts an incoming buffer into one frame type. The branches are tested in order and the
        /// first match wins. Each box frame starts with 0x2A and ends with 0x0A, has a command byte
        /// at index 2, and has a CalcSum of the bytes between the start byte and the checksum byte.
        /// For example, a 6-byte reply has its sum over bytes 1 to 3 at index 4. A null or empty
        /// buffer is ignored.
        /// </summary>
        private void ReceiveByte(byte[] bytes)
        {
            if (bytes != null && bytes.Length > 0)
            {
                // Command 0x5A is the reply to a read-address request: byte 1 goes to the board
                // address field and byte 3 to the box address field.
                if (bytes.Length >= 6 && bytes[0] == 0x2A && bytes[2] == 0x5A
                    && bytes[4] == cmd.CalcSum(bytes.Skip(1).Take(3).ToArray())
                    && bytes[5] == 0x0A)//读看板地址和按钮盒地址
                {
                    ReadAdressResponse(bytes[1], bytes[3]);
                }
                else if (bytes.Length >= 6 && bytes[0] == 0x2A && bytes[2] == 0x7A
                    && bytes[4] == cmd.CalcSum(bytes.Skip(1).Take(3).ToArray())
                    && bytes[5] == 0x0A)//写看板地址和按钮盒地址
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "写地址成功");
                }
                else if (bytes.Length >= 10 && bytes[0] == 0x2A && bytes[2] == 0x9A && bytes[3] == 0x04
                    && bytes[8] == cmd.CalcSum(bytes.Skip(1).Take(7).ToArray())
                    && bytes[9] == 0x0A)//读信道、键值数、有无取消
                {
                    // A 10-byte reply to a parameter read (command 0x9A with length byte 0x04),
                    // checked with a sum over bytes 1 to 7 at index 8. Bytes 5, 6 and 7 carry the
                    // channel index, the key count and the cancel flag.
                    ReadParaResponse(bytes[5], bytes[6], bytes[7]);
                }
                else if (bytes.Length >= 6 && bytes[0] == 0x2A && bytes[2] == 0x8A
                    && bytes[4] == cmd.CalcSum(bytes.Skip(1).Take(3).ToArray())
                    && bytes[5] == 0x0A)//写信道、键值数、有无取消
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "写参数成功");
                }
                else if (bytes.Length >= 11 && bytes[0] == 0x2A && bytes[2] == 0xBA && bytes[3] == 0x05
                    && bytes[9] == cmd.CalcSum(bytes.Skip(1).Take(8).ToArray())
                    && bytes[10] == 0x0A)//读MODBUS信息
                {
                    // An 11-byte reply to a MODBUS read (command 0xBA with length byte 0x05),
                    // checked with a sum over bytes 1 to 8. Bytes 5 to 8 carry the open flag, the
                    // device address and the two register-address bytes.
                    ReadMODBUSResponse(bytes[5], bytes[6], bytes[7], bytes[8]);
                }
                else if (bytes.Length >= 6 && bytes[0] == 0x2A && bytes[2] == 0xAA
                    && bytes[4] == cmd.CalcSum(bytes.Skip(1).Take(3).ToArray())
                    && bytes[5] == 0x0A)//写MODBUS信息
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "写MODBUS 设备、寄存器地址成功");
                }
                else if (bytes.Length >= 9 && bytes[0] == 0x2A && bytes[2] == 0x63 && bytes[3] == 0x03 && bytes[7] == cmd.CalcSum(bytes.Skip(1).Take(6).ToArray())
                    && bytes[8] == 0x0A) //响应指令
                {
                    // A 9-byte key event from the box (command 0x63 with length byte 0x03).
                    // BoxResponseSunpn changes it in place, sends it back, and then applies the
                    // key state.
                    BoxResponseSunpn(bytes);
                }
                else if (bytes.Length == 8 && bytes[1] == 0x06)
                {
                    var crc = cmd.GetModbusCrc16(bytes.Take(bytes.Count() - 2).ToArray());
                    if (bytes[6] == crc[0] && bytes[7] == crc[1])
                    {
                        // Sends the checked frame back unchanged, as MODBUS does for a reply to
                        // function 06. The register value's high byte (index 4) is then used as
                        // the key and its low byte (index 5) as the state.
                        SendData(bytes);
                        HandleBox(bytes[4], bytes[5]);
                    }
                }
                else
                {
                   // Any buffer that matches no branch, including a frame whose checksum fails, is
                   // decoded as GB2312 text and logged.
                   App.AddSystemLog(LogEntity.LogLevelEnum.Fail, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
                }
            }
        }

        /// <summary>
        /// Changes the received key-event frame in place before sending it back. The start byte
        /// becomes 0x3A and bytes 1 and 4 are swapped. For example, 2A 01 63 03 05 k s sum 0A
        /// becomes 3A 05 63 03 01 k s sum 0A. The checksum at index 7 and the terminator are left
        /// as received. The key and state bytes at indexes 5 and 6 are not moved, so they can still
        /// be read after the send.
        /// </summary>
        private void BoxResponseSunpn(byte[] bytes)
        {
            bytes[0] = 0x3A;
            byte temp = bytes[1];
            bytes[1] = bytes[4];
            bytes[4] = temp;
            SendData(bytes);
            HandleBox(bytes[5], bytes[6]);
        }

        /// <summary>
        /// Posts the update to the dispatcher because it is called from the receive paths. jianzhi
        /// is read when the posted action runs, not when the frame arrives. Key values not listed
        /// below, and state values other than 0, 1 and 2, do nothing.
        /// </summary>
        private void HandleBox(int ikey, int istate)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (ikey)
                {
                    case 1:
                        // The same three states apply to each key. 0 sets the floor state to 0 and
                        // stops the blink. 1 sets it to 1 with no blink. 2 sets it to 1 and starts
                        // the blink. For example, key 1 with state 2 gives FloorState1 = 1 and
                        // starts sbs[0].
                        switch (istate)
                        {
                            case 0:
                                ChangeText.tmstatelist.FloorState1 = 0;
                                sbs[0].Stop();
                                break;
                            case 1:
                                ChangeText.tmstatelist.FloorState1 = 1;
                                sbs[0].Stop();
                                break;
                            case 2:
                                ChangeText.tmstatelist.FloorState1 = 1;
                                sbs[0].Begin();
                                break;
                        }

                        break;
                    case 2:
                        switch (istate)
                        {
                            case 0:
                                ChangeText.tmstatelist.FloorState2 = 0;
                                sbs[1].Stop();
                                break;
                            case 1:
                                ChangeText.tmstatelist.FloorState2 = 1;
                                sbs[1].Stop();
                                break;
                            case 2:
                                ChangeText.tmstatelist.FloorState2 = 1;
                                sbs[1].Begin();
                                break;
                        }
                        break;
                    case 3:
                        switch (istate)
                        {
                            case 0:
                                ChangeText.tmstatelist.FloorState3 = 0;
                                sbs[2].Stop();
                                break;
                            case 1:
                                ChangeText.tmstatelist.FloorState3 = 1;
                                sbs[2].Stop();
                                break;
                            case 2:
                                ChangeText.tmstatelist.FloorState3 = 1;
                                sbs[2].Begin();
                                break;
                        }
                        break;
                    // Key 5 updates FloorState4 and sbs[3], and key 4 below updates FloorState5
                    // and sbs[4].
                    case 5:
                        switch (istate)
                        {
                            case 0:
                                ChangeText.tmstatelist.FloorState4 = 0;
                                sbs[3].Stop();
                                break;
                            case 1:
                                ChangeText.tmstatelist.FloorState4 = 1;
                                sbs[3].Stop();
                                break;
                            case 2:
                                ChangeText.tmstatelist.FloorState4 = 1;
                                sbs[3].Begin();
                                break;
                        }
                        break;
                    // When the cancel setting is 0, key 4 works like the other keys. When it is
                    // nonzero, key 4 ignores istate, stops all five blinks and sets every floor
                    // state to 0.
                    case 4:
                        if (jianzhi == 0)
                        {
                            switch (istate)
                            {
                                case 0:
                                    ChangeText.tmstatelist.FloorState5 = 0;
                                    sbs[4].Stop();
                                    break;
                                case 1:
                                    ChangeText.tmstatelist.FloorState5 = 1;
                                    sbs[4].Stop();
                                    break;
                                case 2:
                                    ChangeText.tmstatelist.FloorState5 = 1;
                                    sbs[4].Begin();
                                    break;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < 5; i++)
                            {
                                sbs[i].Stop();
                            }
                            ChangeText.tmstatelist.FloorState1 = 0;
                            ChangeText.tmstatelist.FloorState2 = 0;
                            ChangeText.tmstatelist.FloorState3 = 0;
                            ChangeText.tmstatelist.FloorState4 = 0;
                            ChangeText.tmstatelist.FloorState5 = 0;
                        }
                        break;
                }
            }
            ));
        }


        /// <summary>
        /// Runs on the UI thread. IsOpen is used directly as the index into the closed/open list (0
        /// or 1), and the device address is shown in decimal.
        /// </summary>
        private void ReadMODBUSResponse(int IsOpen, int DevAdre, byte ModOne, byte ModTwo)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.cboModIsOpen.SelectedIndex = IsOpen;
                this.txtModAdre.Text = DevAdre.ToString();
                // Passes two zero bytes ahead of the two register bytes from the frame, so that
                // only ModOne and ModTwo contribute to the register value shown.
                this.txtQiCunAdres.Text = cmd.BytesToUInt(0x00, 0x00, ModOne, ModTwo).ToString();
            }
            ));
        }

        /// <summary>
        /// Fills the parameter controls from a read reply. The channel index selects an entry in
        /// the list for the currently selected band. The key count is matched as text against the
        /// entries "1", "2" and "3".
        /// </summary>
        private void ReadParaResponse(int XinDao, int KeyCount, int IsCancel)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.cboXiDao.SelectedIndex = XinDao;
                this.cboKeyState.SelectedItem = KeyCount.ToString();
                this.cboIsCancel.SelectedIndex = IsCancel;
                // Keeps jianzhi in step with the cancel setting the device reported, so that later
                // key-4 events in HandleBox follow it.
                jianzhi = IsCancel;
            }
            ));
        }

        /// <summary>
        /// Shows both addresses from the reply in decimal. The write and read buttons that need
        /// addresses take them from these same text boxes.
        /// </summary>
        private void ReadAdressResponse(int BoardAdress, int BoxAdress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtBorderAdress.Text = BoardAdress.ToString();
                this.txtBoxAdress.Text = BoxAdress.ToString();
            }
            ));
        }

        /// <summary>
        /// Sends the read-address request without checking any fields, because the reply is what
        /// fills in the two address fields.
        /// </summary>
        private void ReadLocalAdressBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CommValidate())
            {
                byte[] cmdBytes = cmd.GetReadAdressCmd();
                SendData(cmdBytes);
            }
        }

        /// <summary>
        /// Checks the two address boxes in a fixed order: board empty, box empty, board not a
        /// number, box not a number, then each in the range 1 to 255. The first failure logs a
        /// message, moves focus to that box and stops. The same checks come first in every button
        /// handler below that uses addresses.
        /// </summary>
        private void WriteLocalAdressBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CommValidate())
            {
                uint borderAdress = 0x00;
                uint boxAdress = 0x00;

                if (string.IsNullOrWhiteSpace(txtBorderAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtBoxAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBorderAdress.Text, out borderAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBoxAdress.Text, out boxAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                // The range check keeps each address within one byte and rejects 0. A uint from
                // TryParse already rules out negative text.
                if (borderAdress < 1 || borderAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (boxAdress < 1 || boxAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                // The box address is passed before the board address.
                byte[] cmdBytes = cmd.GetWriteAdressCmd(boxAdress, borderAdress);
                SendData(cmdBytes);
            }
        }

        /// <summary>
        /// Needs valid addresses so that the request reaches the right box; the reply is handled by
        /// ReadParaResponse.
        /// </summary>
        private void ReadPara_Click(object sender, RoutedEventArgs e)
        {
            if (CommValidate())
            {
                uint borderAdress = 0x00;
                uint boxAdress = 0x00;

                if (string.IsNullOrWhiteSpace(txtBorderAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtBoxAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBorderAdress.Text, out borderAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBoxAdress.Text, out boxAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (borderAdress < 1 || borderAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (boxAdress < 1 || boxAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                byte[] cmdBytes = cmd.GetReadParaCmd(boxAdress, borderAdress);
                SendData(cmdBytes);
            }
        }

        /// <summary>
        /// Besides the address checks, it needs a selection in each of the channel, key-count and
        /// cancel lists. The channel and cancel values are sent as list indexes, and the key count
        /// as the number parsed from the selected text.
        /// </summary>
        private void WritePara_Click(object sender, RoutedEventArgs e)
        {
            if (CommValidate())
            {
                uint borderAdress = 0x00;
                uint boxAdress = 0x00;

                if (string.IsNullOrWhiteSpace(txtBorderAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtBoxAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBorderAdress.Text, out borderAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBoxAdress.Text, out boxAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (borderAdress < 1 || borderAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (boxAdress < 1 || boxAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                // Changing the band replaces the channel list, so the channel selection can be
                // empty here until the user picks one again.
                if (cboXiDao.ItemsSource == null || cboXiDao.SelectedItem == null || cboXiDao.SelectedIndex == -1)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请选择信道");
                    cboXiDao.Focus();
                    return;
                }

                if (cboKeyState.ItemsSource == null || cboKeyState.SelectedItem == null || cboKeyState.SelectedIndex == -1)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请选择键值状态数");
                    cboKeyState.Focus();
                    return;
                }

                if (cboIsCancel.ItemsSource == null || cboIsCancel.SelectedItem == null || cboIsCancel.SelectedIndex == -1)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请选择有无取消键");
                    cboIsCancel.Focus();
                    return;
                }

                byte[] cmdBytes = cmd.GetWriteParaCmd(boxAdress, borderAdress, cboXiDao.SelectedIndex, int.Parse(cboKeyState.SelectedItem.ToString()), cboIsCancel.SelectedIndex);
                SendData(cmdBytes);
                // Sets jianzhi as soon as the frame is sent, without waiting for the write reply,
                // so key-4 handling changes at once.
                jianzhi = cboIsCancel.SelectedIndex;
            }
        }

        /// <summary>
        /// Takes the same address checks as the other read requests; the reply is shown by
        /// ReadMODBUSResponse.
        /// </summary>
        private void ReadModusDev_Click(object sender, RoutedEventArgs e)
        {
            if (CommValidate())
            {
                uint borderAdress = 0x00;
                uint boxAdress = 0x00;

                if (string.IsNullOrWhiteSpace(txtBorderAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtBoxAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBorderAdress.Text, out borderAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBoxAdress.Text, out boxAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (borderAdress < 1 || borderAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (boxAdress < 1 || boxAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                byte[] cmdBytes = cmd.GetReadModnusAdressCmd(boxAdress, borderAdress);
                SendData(cmdBytes);
            }
        }

        /// <summary>
        /// After the address checks it needs the MODBUS open state, a device address and a register
        /// address. Both are checked for empty text first, then for valid numbers, and only then is
        /// the device address range-checked.
        /// </summary>
        private void WriteModusDev_Click(object sender, RoutedEventArgs e)
        {
            if (CommValidate())
            {
                uint borderAdress = 0x00;
                uint boxAdress = 0x00;

                if (string.IsNullOrWhiteSpace(txtBorderAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtBoxAdress.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBorderAdress.Text, out borderAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (!uint.TryParse(txtBoxAdress.Text, out boxAdress))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (borderAdress < 1 || borderAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的看板地址");
                    txtBorderAdress.Focus();
                    return;
                }

                if (boxAdress < 1 || boxAdress > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "填写有效的按钮盒地址");
                    txtBoxAdress.Focus();
                    return;
                }

                if (cboModIsOpen.ItemsSource == null || cboModIsOpen.SelectedItem == null || cboModIsOpen.SelectedIndex == -1)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请选择MODBUS开启状态");
                    cboModIsOpen.Focus();
                    return;
                }

                // Both values are parsed before either is reported, but the device address error
                // is logged first. Only the device address gets the 1 to 255 range check here.
                uint DevAdre = 0x00;
                uint QiCunAdres = 0x00;

                if (string.IsNullOrWhiteSpace(txtModAdre.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请填写MODBUS设备地址");
                    txtModAdre.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtQiCunAdres.Text))
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请填写MODBUS寄存器地址");
                    txtQiCunAdres.Focus();
                    return;
                }

                bool devAdreValid = uint.TryParse(txtModAdre.Text, out DevAdre);
                bool qiCunAdresValid = uint.TryParse(txtQiCunAdres.Text, out QiCunAdres);

                if (!devAdreValid)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请填写有效的MODBUS设备地址");
                    txtModAdre.Focus();
                    return;
                }

                if (!qiCunAdresValid)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请填写有效的MODBUS寄存器地址");
                    txtQiCunAdres.Focus();
                    return;
                }

                if (DevAdre < 1 || DevAdre > 255)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Fail, "请填写有效的MODBUS设备地址");
                    txtModAdre.Focus();
                    return;
                }

                // The open state is sent as its list index: 0 for the first entry and 1 for the
                // second.
                byte[] cmdBytes = cmd.GetWriteModnusAdressCmd(boxAdress, borderAdress, cboModIsOpen.SelectedIndex, DevAdre, QiCunAdres);
                SendData(cmdBytes);
            }
        }

        /// <summary>
        /// Builds a storyboard that fades the image's opacity from 1 to 0 over one second and
        /// repeats forever, which makes it blink. Begin in HandleBox restarts it. Stop removes the
        /// animation, so the opacity goes back to its normal value.
        /// </summary>
        private Storyboard DesvanecerImagen(Image imagen)
           {
               Storyboard story = new Storyboard();

               DoubleAnimation animacion = new DoubleAnimation();
               animacion.From = 1.00;
               animacion.To = 0.0;
               animacion.Duration = new Duration(TimeSpan.FromMilliseconds(1000));

               story.RepeatBehavior = RepeatBehavior.Forever;

               story.Children.Add(animacion);

               Storyboard.SetTarget(animacion, imagen);

               Storyboard.SetTargetProperty(animacion, new
                   PropertyPath(Image.OpacityProperty));
               return story;
        }


        /// <summary>
        /// Fills the channel list for the selected band with eight channels, 0.5M apart. Band 0
        /// covers 427.5M to 431M, band 1 covers 431.5M to 435M and band 2 covers 435.5M to 439M.
        /// The channel number at the front of each entry is the index that is sent.
        /// </summary>
        private void cboPingLv_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if(this.cboPingLv.SelectedIndex == -1)
            {
                return;
            }
            if (this.cboPingLv.SelectedIndex == 0)
            {
                
                this.cboXiDao.ItemsSource = new string[] { "0(427.5M)", "1(428M)", "2(428.5M)", "3(429M)",
                "4(429.5M)", "5(430M)", "6(430.5M)", "7(431M)" };
            }
            else if (this.cboPingLv.SelectedIndex == 1)
            {
                this.cboXiDao.ItemsSource = new string[] { "0(431.5M)", "1(432M)", "2(432.5M)", "3(433M)",
                "4(433.5M)", "5(434M)", "6(434.5M)", "7(435M)" };
            }
            else if(this.cboPingLv.SelectedIndex == 2)
            {
                this.cboXiDao.ItemsSource = new string[] { "0(435.5M)", "1(436M)", "2(436.5M)", "3(437M)",
                "4(437.5M)", "5(438M)", "6(438.5M)", "7(439M)" };
            }
            else
            {
                // Any other index gives an empty channel list. WritePara_Click then stops at its
                // channel check.
                this.cboXiDao.ItemsSource = new string[0];
            }
        }


    }

    /// <summary>
    /// Turns a bound floor-state value into an image path. The values 1 and 2 give one image, and
    /// anything else gives the other, including 0, null or a value that is not an int, because the
    /// int? cast then gives null.
    /// </summary>
    public class IntToColorConvert1 : IValueConverter
    {
        //后台绑定返回的数据
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if((value as int?) == 1 || (value as int?)==2)
            {
                return "Image/呼叫主管.png";
            }else{
                return "Image/取消-.png";
                }
        }


        /// <summary>
        /// The binding is one-way, so nothing is converted back and null is returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
