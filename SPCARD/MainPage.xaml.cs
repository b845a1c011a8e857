/*
 * Drives a card-reading device that also stores a target and a local address, over a serial port,
 * a TCP client or a TCP server session. Button handlers check that a link is open and that the
 * inputs parse, build a frame with the shared SPCARDCmd, and send it on every open channel through
 * SendData. Replies from all three channels go into ReceiveByte, which validates the frame,
 * branches on its action byte, and posts the parsed values to text boxes through the page's
 * Dispatcher. The selected card type is kept in Cardxh, set by the radio buttons and read when a
 * read-card frame is built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CommandHelper;
using TestToolMain;
using System.Net;

namespace SPCARD
{
    public partial class MainPage : TestToolMain.BasePage
    {
        /// <summary>
        /// One SPCARDCmd instance both builds outgoing frames and checks and parses incoming ones.
        /// </summary>
        private SPCARDCmd cmd = new SPCARDCmd();
        /// <summary>
        /// Card type code sent with the read-card command: 1 for rbIDCard, 2 for rbICCard, 3 for
        /// rbSCCard; the initial 1 matches the ID card option.
        /// </summary>
        private uint Cardxh = 1;
        /// <summary>
        /// Counts Checked events so that the first one is ignored and leaves Cardxh at its initial
        /// value of 1.
        /// </summary>
        private int checkedCount = 0;
        public MainPage()
            : base() //调用BasePage无参数构造函数
        {
            InitializeComponent();
            if (App.SerialPortHelper != null)
            {
                App.SerialPortHelper.BreakTime = 30;//设置读取下位机数据的延长时间
            }
        }
        /// <summary>
        /// 获取本产品代码
        /// </summary>
        /// <returns></returns>
        public override byte GetProductCode()
        {
            return 0xFF;
        }
        /// <summary>
        /// 发送下位机读数据命令
        /// </summary>
        /// <param name="redata"></param>
        public void SendData(byte[] redata)
        {
            // The same frame goes to every available channel: the null-conditional calls skip a
            // serial or TCP client helper that is not open, while the TCP server send is always
            // called.
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        /// <summary>
        /// //在发送指令前验证通讯方式是否选择！
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool CommValidate(string key = "")
        {
            // Passes when at least one of the three channels is available and fails only when none
            // is.
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 串口收到数据
        /// </summary>
        /// <param name="bytes"></param>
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
            // The returned dictionary is read for "DataCorrect", and for "DataNotCorrectReason"
            // when the frame fails the check.
            Dictionary<string, string> reDic = cmd.CheckReceiceData(bytes);
            if (reDic["DataCorrect"] == "true")//数据正确
            {
                // Byte index 6 of a validated frame holds the action code, which picks the
                // handler.
                switch (bytes[6])
                {
                    case SPCARDCmd.ACTION_READ_ADRESS_DATA:
                        HandleReadAdress(bytes);//处理读地址
                        break;
                    case SPCARDCmd.ACTION_READ_CARD_DATA:
                        HandleReadIDIC(bytes);//处理读身份证和IC卡参数信息
                        break;
                    case SPCARDCmd.ACTION_WRITE_ADRESS_DATA:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写地址成功");
                        break;
                    default:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未找到相关产品");
                        break;
                }
            }
            else
            {
                //有错误
                App.AddSerialPortLog(LogEntity.LogLevelEnum.Error, reDic["DataNotCorrectReason"]);
                // Shows the raw reply as GB2312 text in the system log along with the checker's
                // reason.
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));
            }
        }
        /// <summary>
        /// 处理读地址
        /// </summary>
        /// <param name="bytes">收到的数据</param>
        private void HandleReadAdress(byte[] bytes)
        {
            var AimAdressKey = "AimAdressKey";
            var LocalAdressKey = "LocalAdressKey";
            // The two key names are passed in, and the parsed addresses come back in the result
            // under those same keys; a null result leaves the text boxes unchanged.
            var result = cmd.HandleReadAdressResponse(bytes, AimAdressKey, LocalAdressKey);
            if (result != null)
            {
                //更新UI
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Runs later on the dispatcher thread as a queued delegate, so it does not
                    // block the receive callback.
                    txtAimAdress.Text = result[AimAdressKey].ToString();
                    txtLocalAdress.Text = result[LocalAdressKey].ToString();

                }));
            }
        }
        private void HandleReadIDIC(byte[] bytes)
        {
            var CardNumberKey = "CardNumberKey";
            // A null result means no card number is shown.
            var result = cmd.HandleReadCardParaResponse(bytes, CardNumberKey);
            if (result != null)
            {
                //更新UI
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    tbCard.Text = result[CardNumberKey].ToString();
                }));
            }
        }

        /// <summary>
        /// 读地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadLocalAdressBtn_Click(object sender, RoutedEventArgs e)
        {
            //验证通讯
            if (!CommValidate())
            {
                return;
            }
            byte[] rData = cmd.GetReadAdressCmd();
            SendData(rData);
        }

        /// <summary>
        /// 写地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WriteLocalAdressBtn_Click(object sender, RoutedEventArgs e)
        {
            //验证通讯
            if (!CommValidate())
            {
                return;
            }
            int aimAdress = 0;
            int localAdress = 0;
            //目标地址检查
            bool aimAdressValid = int.TryParse(txtAimAdress.Text, out aimAdress);
            //本机地址检查
            bool localAdressValid = int.TryParse(txtLocalAdress.Text, out localAdress);

            // Parse failures are reported before range failures, target address first. For
            // example, "abc" fails parsing, while "0" or "300" parse but fail the 1 to 255 range
            // check.
            if (!aimAdressValid)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写有效的目标地址");
                txtAimAdress.Focus();
                return;
            }
            else if (!localAdressValid)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写有效的本机地址");
                txtLocalAdress.Focus();
                return;
            }
            else if (aimAdress < 1 || aimAdress > 255)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写有效的目标地址");
                txtAimAdress.Focus();
                return;
            }
            else if (localAdress < 1 || localAdress > 255)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写有效的本机地址");
                txtLocalAdress.Focus();
                return;
            }
            // Both texts have already been confirmed as integers from 1 to 255, so uint.Parse
            // succeeds on them here.
            byte[] rData = cmd.GetWriteAdressCmd(uint.Parse(txtAimAdress.Text), uint.Parse(txtLocalAdress.Text));
            SendData(rData);
        }

        /// <summary>
        /// 读取身份证-IC卡-社保卡号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbIDCard_Checked(object sender, RoutedEventArgs e)
        {
            // The first event that reaches here only sets the counter. Every later one maps the
            // sender's name to a card type.
            if (checkedCount == 0)
            {
                checkedCount = 1;
            }
            else
            {
                RadioButton rad = sender as RadioButton;
                // Senders that are not RadioButtons, or whose names are not listed, leave Cardxh
                // unchanged.
                if (rad == null) return;
                if (rad.Name == "rbIDCard")
                {
                    Cardxh = 1;
                }
                else if (rad.Name == "rbICCard")
                {
                    Cardxh = 2;
                }
                else if (rad.Name == "rbSCCard")
                {
                    Cardxh = 3;
                }
            }
        }

        private void BtnReadCard_Click(object sender, RoutedEventArgs e)
        {
            //验证通讯
            if (!CommValidate())
            {
                return;
            }
            uint aimAdress;
            uint localAdress;
            // This path only requires the addresses to parse as uint, so "0" or "300" is accepted.
            // There is no 1 to 255 check like the one in the write handler.
            if (!uint.TryParse(txtAimAdress.Text, out aimAdress))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写有效的目标地址");
                txtAimAdress.Focus();
                return;
            }
            if (!uint.TryParse(txtLocalAdress.Text, out localAdress))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "请填写有效的本机地址");
                txtLocalAdress.Focus();
                return;
            }
            // Cardxh carries the card type most recently chosen with the radio buttons.
            byte[] rData = cmd.GetReadCardParaCmd(aimAdress, localAdress, Cardxh);
            SendData(rData);

        }
    }
}
