/*
 * Drives one device model from a WPF page: buttons build request frames and send them over every
 * open transport (serial port, TCP client, TCP server), and replies come back through the matching
 * receive override. All three receive paths feed OnDataReceive, which validates the frame and
 * dispatches on its action byte to a handler that parses the payload, updates controls through the
 * dispatcher and logs the outcome. Each button first calls CommValidate. The single cmd instance
 * both builds the outgoing frames and parses the replies, and it also supplies the product code
 * the base page asks for.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using TestToolMain;

namespace SP_JD02B
{
    public partial class MainPage : BasePage
    {
        /// <summary>
        /// Shared by every send and receive path, so framing and parsing rules stay consistent for
        /// this device.
        /// </summary>
        private CommandHelper.SPJD02BCmd cmd = new CommandHelper.SPJD02BCmd();

        public MainPage()
        {
            InitializeComponent();
            // Applied only if the serial helper already exists when the page is constructed; a
            // helper created later does not get this value from this page.
            if (App.SerialPortHelper != null)
                App.SerialPortHelper.BreakTime = 30;
        }

        public override byte GetProductCode()
        {
            return cmd.PRODUCT_CODE;
        }

        public override void OnSerialPortDataReceive(byte[] bytes)
        {
            OnDataReceive(bytes);
        }

        public override void OnTcpClientDataReceive(byte[] bytes)
        {
            OnDataReceive(bytes);
        }

        public override void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] bytes)
        {
            // The endpoint is ignored, so a reply from any server session is handled the same way
            // as serial or TCP client data.
            OnDataReceive(bytes);
        }

        private void OnDataReceive(byte[] bytes)
        {
            // The helper reports validity as the string "true" under "DataCorrect"; any other
            // value means the frame is rejected and the reason is logged.
            Dictionary<string, string> check = cmd.CheckReceiceData(bytes, null);
            if (check["DataCorrect"] == "true")
            {
                // Reading index 6 relies on the frame having passed the check above. Action codes
                // not listed here are ignored without a log entry.
                switch (bytes[6])
                {
                    case CommandHelper.SPJD02BCmd.ACTION_READ_CONFIGURATION_PARAM:
                        HandleReadConfigurationParam(bytes);
                        break;
                    case CommandHelper.SPJD02BCmd.ACTION_WRITE_CONFIGURATION_PARAM:
                        // A write reply carries nothing the page parses; reaching this branch is
                        // treated as success.
                        App.AddSystemLog(LogEntity.LogLevelEnum.Info, "写配置参数成功");
                        break;
                    case CommandHelper.SPJD02BCmd.ACTION_READ_ELECTROSTATIC_MONITOR:
                        HandleReadElectrostaticMonitor(bytes);
                        break;
                }
            }
            else
            {
                // The rejection reason goes to the serial port log even when the bytes arrived
                // over TCP.
                App.AddSerialPortLog(LogEntity.LogLevelEnum.Info, check["DataNotCorrectReason"]);
            }
        }

        #region 读静电监控仪
        private void ReadStatusBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;

            // The same frame is built once per transport and sent on each that is open, so with
            // both serial and TCP open the device is queried twice.
            App.SerialPortHelper?.SendData(cmd.GetReadElectrostaticMonitorCmd(App.DeviceLocalAddress, 1u));
            App.TcpHelper?.SendDataSync(cmd.GetReadElectrostaticMonitorCmd(App.DeviceLocalAddress, 1u));
            App.TcpServerSendData(cmd.GetReadElectrostaticMonitorCmd(App.DeviceLocalAddress, 1u));
        }

        private void HandleReadElectrostaticMonitor(byte[] bytes)
        {
            // The helper returns its parsed fields in a dictionary keyed by whatever names the
            // caller passes, so these strings only need to match between the call and the lookups
            // below.
            string channelOneStatusKey = "ChannelOneStatusKey";
            string channelOneResistanceKey = "ChannelOneResistanceKey";
            string channelTwoStatusKey = "ChannelTwoStatusKey";
            string channelTwoResistanceKey = "ChannelTwoResistanceKey";

            var result = cmd.HandleReadElectrostaticMonitorCmdResponse(bytes, channelOneStatusKey, channelOneResistanceKey, channelTwoStatusKey, channelTwoResistanceKey);
            if (result != null)
            {
                // BeginInvoke queues the control updates on the page's dispatcher and returns at
                // once, so the success log below can be written before the text boxes change.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    TxtChannelOneStatus.Text = result[channelOneStatusKey];
                    TxtChannelOneResistance.Text = result[channelOneResistanceKey];
                    TxtChannelTwoStatus.Text = result[channelTwoStatusKey];
                    TxtChannelTwoResistance.Text = result[channelTwoResistanceKey];
                }));
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "读静电监控仪成功");
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "读静电监控仪失败");
            }
        }
        #endregion

        #region 配置参数
        private void ReadConfigurationParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;

            App.SerialPortHelper?.SendData(cmd.GetReadConfigurationParamCmd(App.DeviceLocalAddress, 1u));
            App.TcpHelper?.SendDataSync(cmd.GetReadConfigurationParamCmd(App.DeviceLocalAddress, 1u));
            App.TcpServerSendData(cmd.GetReadConfigurationParamCmd(App.DeviceLocalAddress, 1u));
        }

        private void HandleReadConfigurationParam(byte[] bytes)
        {
            string wirelessSwitchKey = "WirelessSwitchKey";
            string wirelessChannelKey = "WirelessChannelKey";
            string wirelessPowerKey = "WirelessPowerKey";
            string resistanceAlarmUpperLimitKey = "ResistanceAlarmUpperLimitKey";
            string resistanceAlarmLowerLimitKey = "ResistanceAlarmLowerLimitKey";

            // The wireless power value is requested under its key but is not shown anywhere on the
            // page.
            var result = cmd.HandleReadConfigurationParamCmdResponse(bytes, wirelessSwitchKey, wirelessChannelKey, wirelessPowerKey, resistanceAlarmUpperLimitKey, resistanceAlarmLowerLimitKey);
            if (result != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    int wirelessSwitch = 0;
                    // The device value is used directly as the combo box position: "1" selects the
                    // second item, while a string that fails to parse leaves 0 and selects the
                    // first.
                    int.TryParse(result[wirelessSwitchKey], out wirelessSwitch);
                    cbWirelessSwitch.SelectedIndex = wirelessSwitch;

                    int wirelessChannel = 0;
                    int.TryParse(result[wirelessChannelKey], out wirelessChannel);
                    cbWirelessChannel.SelectedIndex = wirelessChannel;

                    TxtResistanceAlarmUpperLimit.Text = result[resistanceAlarmUpperLimitKey];
                    TxtResistanceAlarmLowerLimit.Text = result[resistanceAlarmLowerLimitKey];
                }));
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "读配置参数成功");
            }
            else
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "读配置参数失败");
            }
        }

        private void WriteConfigurationParam_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;

            // Checks run in order (switch, channel, upper limit, lower limit, then number
            // parsing); the first failure logs a message, focuses that control and returns before
            // anything is sent.
            if (cbWirelessSwitch.SelectedIndex == -1)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "请选择无线开关状态");
                cbWirelessSwitch.Focus();
                return;
            }
            if (cbWirelessChannel.SelectedIndex == -1)
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "请选择无线信道");
                cbWirelessChannel.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtResistanceAlarmUpperLimit.Text))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "请填写电阻报警上限值");
                TxtResistanceAlarmUpperLimit.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtResistanceAlarmLowerLimit.Text))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "请填写电阻报警下限值");
                TxtResistanceAlarmLowerLimit.Focus();
                return;
            }

            // Mirrors the read path: the selected position becomes the value sent, so selecting
            // the third item sends 2.
            uint wirelessSwitch = (uint)cbWirelessSwitch.SelectedIndex;
            uint wirelessChannel = (uint)cbWirelessChannel.SelectedIndex;
            // Wireless power is sent as 0 regardless of what the device reported.
            uint wirelessPower = 0u;
            decimal resistanceAlarmUpperLimit;
            // Parsing follows the current culture, so whether "1.5" or "1,5" is accepted depends
            // on the machine's settings; a rejected entry stops the send.
            if (!decimal.TryParse(TxtResistanceAlarmUpperLimit.Text, out resistanceAlarmUpperLimit))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "电阻报警上限值格式错误");
                TxtResistanceAlarmUpperLimit.Focus();
                return;
            }
            decimal resistanceAlarmLowerLimit;
            if (!decimal.TryParse(TxtResistanceAlarmLowerLimit.Text, out resistanceAlarmLowerLimit))
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "电阻报警下限值格式错误");
                TxtResistanceAlarmLowerLimit.Focus();
                return;
            }

            App.SerialPortHelper?.SendData(cmd.GetWriteConfigurationParamCmd(App.DeviceLocalAddress, 1u, wirelessSwitch, wirelessChannel, wirelessPower, resistanceAlarmUpperLimit, resistanceAlarmLowerLimit));
            App.TcpHelper?.SendDataSync(cmd.GetWriteConfigurationParamCmd(App.DeviceLocalAddress, 1u, wirelessSwitch, wirelessChannel, wirelessPower, resistanceAlarmUpperLimit, resistanceAlarmLowerLimit));
            App.TcpServerSendData(cmd.GetWriteConfigurationParamCmd(App.DeviceLocalAddress, 1u, wirelessSwitch, wirelessChannel, wirelessPower, resistanceAlarmUpperLimit, resistanceAlarmLowerLimit));
        }
        #endregion

        /// <summary>
        /// Passes when at least one transport is available: a serial helper, a TCP client helper,
        /// or a TCP server with a session. The key argument does not affect the result.
        /// </summary>
        public bool CommValidate(string key = "")
        {
            if (App.SerialPortHelper == null && App.TcpHelper == null && !App.IsTcpServerHasSession())
            {
                App.AddSystemLog(LogEntity.LogLevelEnum.Info, "未打开串口或TCP或未选择TCP连接!");
                return false;
            }
            return true;
        }

        #region 测试
        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            if (!CommValidate())
                return;

            App.SerialPortHelper?.SendData(cmd.GetTestCmd(App.DeviceLocalAddress, 1u));
            App.TcpHelper?.SendDataSync(cmd.GetTestCmd(App.DeviceLocalAddress, 1u));
            App.TcpServerSendData(cmd.GetTestCmd(App.DeviceLocalAddress, 1u));
            // Success is logged as soon as the frames are handed to the transports, without
            // waiting for any reply.
            App.AddSystemLog(LogEntity.LogLevelEnum.Info, "测试指令已发送");
        }
        #endregion
    }
}
