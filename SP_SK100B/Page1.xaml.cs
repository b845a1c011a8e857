/*
 * Handles one card-reader device for a test tool page. Bytes received over serial, TCP client or
 * TCP server go through two parsers: one for frames that pass cmd.CheckReceiceData, and one for
 * Modbus frames that fail that check. Both parsers show card numbers and device parameters in the
 * page's controls on the UI thread. Button handlers build command frames with the shared cmd
 * instance and send them through SendData to every open channel. The DataInfo instance is the
 * page's DataContext and counts the cards received from the networked source.
 */
using CommandHelper;
using System;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TestToolMain;

namespace SP_SK100B
{
    /// <summary>
    /// Page1.xaml 的交互逻辑
    /// </summary>
    public partial class Page1 : BasePage
    {
        /// <summary>
        /// Holds the single command builder and parser used for every outgoing and incoming frame
        /// on this page.
        /// </summary>
        private SPSK100BCmd cmd = new SPSK100BCmd();
        /// <summary>
        /// Backs the SwitchCount binding, and its value persists for the life of the page.
        /// </summary>
        DataInfo dataInfo = new DataInfo();
        public Page1()
        {
            InitializeComponent();

            // Binding must be set before SwitchCount is assigned so the initial PropertyChanged
            // reaches the view.
            this.DataContext = dataInfo;
            dataInfo.SwitchCount = 0;
        }

        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            // Each buffer goes to both parsers, so each one must tell for itself whether the frame
            // belongs to it.
            this.ReceiveByte(bytes);

            this.ReceiveByte_Modbus(bytes);
        }

        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            this.ReceiveByte(bytes);


            this.ReceiveByte_Modbus(bytes);
        }


        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            this.ReceiveByte(bytes);


            this.ReceiveByte_Modbus(bytes);
        }


        private void ReceiveByte(byte[] bytes)
        {
            // The returned dictionary is read by the keys "DataCorrect" and
            // "DataNotCorrectReason", and a frame counts as valid only when "DataCorrect" equals
            // the string "true".
            var checkResult = cmd.CheckReceiceData(bytes);

            if (checkResult["DataCorrect"] == "true")
            {
                // In this protocol the function code sits at byte 6, so any frame that passes the
                // check must be at least 7 bytes long.
                byte funCode = bytes[6];
                switch (funCode)
                {
                    //设备参数查询应答
                    case SPSK100BCmd.ACTION_READ_DEVICE_PARAM:
                        this.HandleReadDeviceParam(bytes);
                        break;

                    //设置设备参数（保留）
                    case 0x70:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "写设备参数成功");
                        break;

                    //连续读卡应答
                    case SPSK100BCmd.ACTION_READ_CARD:
                        this.HandleReadCard(bytes);
                        break;

                    default:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未找到相关产品");
                        break;
                }
            }
            else
            {
                // A frame that fails the check is logged here and then also given to
                // ReceiveByte_Modbus, which may still parse it.
                App.AddSerialPortLog(LogEntity.LogLevelEnum.Error, checkResult["DataNotCorrectReason"]);

         
                //当不是这两个地址时，把接收的数据在系统日志进行输出
                if (bytes[0] != 0x2A && bytes[0] != 0x3A)
                {
                    App.AddSystemLog(LogEntity.LogLevelEnum.Error, System.Text.Encoding.GetEncoding("gb2312").GetString(bytes));

                }
            }
        }


        /// <summary>
        /// Sends the same bytes to the serial port and the TCP client when they exist, and to the
        /// TCP server's sessions, so a command reaches whichever channel is open.
        /// </summary>
        public void SendData(byte[] redata)
        {
            App.SerialPortHelper?.SendData(redata);
            App.TcpHelper?.SendDataSync(redata);
            App.TcpServerSendData(redata);
        }

        #region Modbus通信过程测试代码
        private void ReceiveByte_Modbus(byte[] bytes)
        {
            //地址码+功能码+几位数据长度+{数据体}+CRC[2]

            if (bytes.Length > 7 && cmd.CheckReceiceData(bytes)["DataCorrect"] != "true")//最小数据长度，且不是自定义协议的帧
            {
                byte addrCode = bytes[0];
                byte funCode = bytes[1];
                // The Modbus function code is byte 1, after the one-byte address code at byte 0.
                switch (funCode)
                {

                    //读取保持寄存器   01 03 00 00 00 02 C4+0B
                    case 3:
                        //进行测试 01 03 04 00 00 89+5F DE AD
                        //卡号长度4个字节
                        //从第4个字节，到第7个字节
                        if (bytes.Length == 9)
                        {

                            //解析数据
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Receive callbacks can run off the UI thread, so the TextBox is
                                // updated through Dispatcher.Invoke.
                                tbCard.Text = cmd.BytesToUInt(bytes[3], bytes[4], bytes[5], bytes[6]).ToString();
                            });
                        }

                        break;

                    case 16:

                        // For a 13-byte function-16 frame, the four card bytes are taken from
                        // indexes 7 to 10.
                        if (bytes.Length == 13)
                        {
                            

                            // Only logs when no channel is open; the reply below is built and sent
                            // whatever it returns.
                            CommValidate();

                            //解析数据
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                tbCard.Text = cmd.BytesToUInt(bytes[7], bytes[8], bytes[9], bytes[10]).ToString();
                            });

                            // The reply is addressed back to the address code of the received
                            // frame.
                            var redata = cmd.GetIDICResponseCmd_Modbus(addrCode);

                            SendData(redata);
                        }

                        break;

                    default:
                        App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未找到相关产品（Modbus）");
                        break;
                }
            }


        }

        #endregion

        #region 读设备参数
        private void BtnReadDeviceParam_Click(object sender, RoutedEventArgs e)
        {
            CommValidate();

            // The second argument is passed as 1 here and in the other command builders on this
            // page.
            byte[] redata = cmd.GetReadDeviceParamCmd(App.DeviceLocalAddress, 1);
            SendData(redata);
        }


        /// <summary>
        /// 接收读设备参数返回命令，并解析
        /// </summary>
        /// <param name="redata"></param>
        private void HandleReadDeviceParam(byte[] redata)
        {
            // These strings only name entries in the result dictionary, so the same variables must
            // be used for the request and for the lookups below.
            string Master_Slave_MethodKey = "Master_Slave_MethodKey";
            string ProtocolTypeKey = "ProtocolTypeKey";
            string ModbusDeviceAddressKey = "ModbusDeviceAddressKey";
            string RegisterStartAddressKey = "RegisterStartAddressKey";

            var result = cmd.HandleReadDeviceParamCmdResponse(redata,
                                  Master_Slave_MethodKey,
                                  ProtocolTypeKey,
                                  ModbusDeviceAddressKey,
                                  RegisterStartAddressKey);

            // A null result means the response was not parsed, and the controls are then left
            // unchanged.
            if (result != null)
            {
                //解析数据
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The returned values are used directly as combo box indexes, so their order
                    // must match the order of the items in the view.
                    cbMaster_Slave_Method.SelectedIndex = Convert.ToInt32(result[Master_Slave_MethodKey]);
                    cbProtocolType.SelectedIndex = Convert.ToInt32(result[ProtocolTypeKey]);
                    tbModbusDeviceAddress.Text = result[ModbusDeviceAddressKey].ToString();
                    tbRegisterStartAddress.Text = result[RegisterStartAddressKey].ToString();
                });
            }
        }
        #endregion

        #region 写设备参数
        private void BtnWriteDeviceParam_Click(object sender, RoutedEventArgs e)
        {
            CommValidate();

            // Blank fields are rejected before parsing so that each case gets its own message.
            if (string.IsNullOrWhiteSpace(tbModbusDeviceAddress.Text) || string.IsNullOrWhiteSpace(tbRegisterStartAddress.Text))
            {
                MessageBox.Show("设备地址和寄存器起始地址不可为空");
                return;
            }

            // With no item selected, SelectedIndex is -1 and Convert.ToUInt32 throws
            // OverflowException.
            uint master_slave_method = Convert.ToUInt32(cbMaster_Slave_Method.SelectedIndex);                       //主从机
            uint protocolType = Convert.ToUInt32(cbProtocolType.SelectedIndex);                                     //协议
            uint modbusDeviceAddress = 0;
            uint registerStartAddress = 0;

            // TryParse rejects negative numbers, text that is not a number, and values above
            // UInt32.MaxValue; if it fails, both output values are left as 0.
            if (!UInt32.TryParse(tbModbusDeviceAddress.Text, out modbusDeviceAddress)                               //设备地址
                || !UInt32.TryParse(tbRegisterStartAddress.Text, out registerStartAddress))                         //寄存器起始地址
            {
                MessageBox.Show("设备地址和寄存器起始地址格式错误");
                return;
            }


           
            var redata = cmd.GetWriteDeviceParamCmd(App.DeviceLocalAddress,1,
                                                    master_slave_method,
                                                    protocolType,
                                                    modbusDeviceAddress,
                                                    registerStartAddress);

            // A null command is reported to the user with the range message, so
            // GetWriteDeviceParamCmd signals values that are too large by returning null.
            if (redata != null)
                SendData(redata);
            else
                MessageBox.Show("设备地址不可大于255，寄存器起始地址不可大于65535");


        }
        #endregion

        #region 连续读卡
        private void btnReadCard_Click(object sender, RoutedEventArgs e)
        {
            CommValidate();

            byte[] redata = cmd.GetReadCardCmd(App.DeviceLocalAddress, 1);
            SendData(redata);
        }

        private void HandleReadCard(byte[] redata)
        {

            // Byte 0 tells which source the frame came from; frames with any other first byte are
            // ignored.
            switch (redata[0])
            {

                //目的地址为PC机送出的数据
                case 0x2A:
                    string CardIdKey = "CardIdKey";
                    var result = cmd.HandleReadCardCmdResponse(redata, CardIdKey);
                    if (result != null)
                    {
                        //解析数据
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            tbCard.Text = result[CardIdKey].ToString();
                        });
                    }
                    break;

                //目的地址为组网式idic产生的数据
                case 0x3A:
                    CommValidate();
                    // The acknowledgement is built from bytes 4 and 2 of the received frame and is
                    // sent before the card is parsed.
                    var redata2 = cmd.GetIDICResponseCmd(redata[4], redata[2]);
                    SendData(redata2);

                    string CardIdKey2 = "CardIdKey";
                    var result2 = cmd.HandleReadCardCmdResponse(redata, CardIdKey2);
                    if (result2 != null)
                    {
                        //解析数据
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            tbCard.Text = result2[CardIdKey2].ToString();

                            // The counter is incremented inside the dispatcher call, so it changes
                            // on the UI thread and its binding updates there.
                            dataInfo.SwitchCount++;
                        });
                    }

                    break;
            }
        }
        #endregion

        #region 可按设备型号重写的方法

        /// <summary>
        /// Returns false only when there is no serial port, no TCP client and no TCP server
        /// session; the key parameter is not read.
        /// </summary>
        public bool CommValidate(string key = "")
        {
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Error, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Exposes the product code from the command helper to the base page.
        /// </summary>
        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }




        #endregion
    }


    /// <summary>
    /// Notifies the view of changes to SwitchCount.
    /// </summary>
    public class DataInfo : INotifyPropertyChanged
    {
        #region 快速执行次数
        private int _SwitchCount;
        public event PropertyChangedEventHandler PropertyChanged;
        public int SwitchCount
        {
            get { return _SwitchCount; }
            // The event is raised on every set, even when the new value equals the old one.
            set
            {
                _SwitchCount = value;
                OnPropertyChanged("SwitchCount");
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            // Checking for null first avoids a NullReferenceException when nothing is subscribed
            // to the event.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

}
