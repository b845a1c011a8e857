/***********************************
* 交流监控模块E2(编码：SPJD02B)
* 通信速率：9600
* 数据位：8
* 停止位：1
* 奇偶校验：无
************************************/

using System;
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// Builds request frames for this module's configuration and electrostatic-monitoring commands
    /// and parses their replies into strings. Resistances are converted from the device's
    /// hundredths of a megaohm.
    /// </summary>
    public class SPJD02BCmd : BaseCmd
    {
        public readonly byte PRODUCT_CODE = 0x0A;

        /// <summary>
        /// 0x50 reads the seven configuration bytes. The write code 0x70 is not in the write
        /// template; it is inserted into the frame when the frame is built.
        /// </summary>
        public const int ACTION_READ_CONFIGURATION_PARAM = 80; //0x50 读配置参数命令
        public const int ACTION_WRITE_CONFIGURATION_PARAM = 112; //0x70 配置参数命令

        /// <summary>
        /// 0x52 reads each channel's status and resistance.
        /// </summary>
        public const int ACTION_READ_ELECTROSTATIC_MONITOR = 82;//0x52 读静电监测命令


        /// <summary>
        /// Supplies PRODUCT_CODE to the base check, so each handler only has to name the function
        /// code it expects.
        /// </summary>
        public Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }

        #region 配置参数
        /// <summary>
        /// 生成读取配置参数命令数据
        /// 3A            BB BB VV 50 00 01 07 CS
        ///第4字节：00
        ///第5字节：读命令功能码0x50
        ///第6字节：01
        /// </summary>
        /// <param name="TargetAddress">监控模块地址</param>
        /// <param name="LocalAddress">默认地址01</param>
        /// <returns></returns>
        public byte[] GetReadConfigurationParamCmd(uint TargetAddress, uint LocalAddress)
        {
            string CmdData = "3A             0A 50 00 01 07    ";
            var result = this.HexStringToByte(CmdData).ToList();
            // The target address goes in first at index 1. The local address is then inserted at
            // index 3, directly behind it.
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        /// <summary>
        ///    处理读取配置参数命令返回数据
        ///无线开关：1字节   代表8个通道，每个bit位1、0，代表每个通道开关
        ///无线通道：1字节0~3选择通道 
        ///无线功率：1字节设置范围0~3
        ///报警上限：2字节设置范围0.01~20.00，单位Mohms，使用时前面会乘以100
        ///报警下限：2字节设置范围0.01~20.00，单位Mohms，使用时前面会乘以100
        /// </summary>
        /// <param name="data"></param>
        /// <param name="WirelessSwitchKey"></param>
        /// <param name="WirelessChannelKey"></param>
        /// <param name="WirelessPowerKey"></param>
        /// <param name="ResistanceAlarmUpperLimitKey"></param>
        /// <param name="ResistanceAlarmLowerLimitKey"></param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadConfigurationParamCmdResponse(byte[] data
            , string WirelessSwitchKey, string WirelessChannelKey, string WirelessPowerKey
            , string ResistanceAlarmUpperLimitKey, string ResistanceAlarmLowerLimitKey)
        {
            var result = new Dictionary<string, string>();

            // Only a check result of exactly "true" counts as valid. Any other outcome skips
            // parsing and leads to the null return below.
            if (this.CheckReceiceData(data, ACTION_READ_CONFIGURATION_PARAM)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The payload starts at byte 10, after ten header bytes laid out like the
                // request's. If the reply is short, Take(7) returns fewer bytes and the indexes
                // below throw.
                var DataSource = data.Skip(10).Take(7).ToArray();
                string WirelessSwitch = "";
                string WirelessChannel = "";
                string WirelessPower = "";
                string ResistanceAlarmUpperLimit = "";
                string ResistanceAlarmLowerLimit = "";

                WirelessSwitch += this.BytesToUInt(0, 0, 0, DataSource[0]).ToString();
                WirelessChannel += this.BytesToUInt(0, 0, 0, DataSource[1]).ToString();
                WirelessPower += this.BytesToUInt(0, 0, 0, DataSource[2]).ToString();
                // Dividing by 100.0 undoes the device's ×100 scaling. Double formatting drops
                // trailing zeros, so a raw 2000 reads "20" and a raw 150 reads "1.5".
                ResistanceAlarmUpperLimit += (this.BytesToUInt(0, 0, DataSource[3], DataSource[4]) / 100.0).ToString();
                ResistanceAlarmLowerLimit += (this.BytesToUInt(0, 0, DataSource[5], DataSource[6]) / 100.0).ToString();

                result.Add(WirelessSwitchKey, WirelessSwitch);
                result.Add(WirelessChannelKey, WirelessChannel);
                result.Add(WirelessPowerKey, WirelessPower);
                result.Add(ResistanceAlarmUpperLimitKey, ResistanceAlarmUpperLimit);
                result.Add(ResistanceAlarmLowerLimitKey, ResistanceAlarmLowerLimit);

                return result;
            }

            // A rejected reply gives null, not an empty dictionary, so callers must test for null
            // before reading any key.
            return null;
        }


        /// <summary>
        /// 生成写入配置参数命令数据
        /// 3A             BB BB VV 00 08 07 CS
        /// 第4字节：00
        /// 第5字节：写命令功能码0x70
        /// 第6字节：08
        /// 第11字节：
        ///     无线开关：1字节   代表8个通道，每个bit位1、0，代表每个通道开关
        /// 第12字节：
        ///     无线通道：1字节0~3选择通道 
        /// 第13字节：
        ///     无线功率：1字节设置范围0~3
        /// 第14、15字节：
        ///     报警上限：2字节设置范围0.01~20.00，单位Mohms，使用时前面会乘以100
        /// 第16、17字节
        ///     报警下限：2字节设置范围0.01~20.00，单位Mohms，使用时前面会乘以100
        /// </summary>
        /// <param name="TargetAddress">监控模块地址</param>
        /// <param name="LocalAddress">默认地址01</param>
        /// <param name="WirelessSwitch">无线开关</param>
        /// <param name="WirelessChannel">无线通道</param>
        /// <param name="WirelessPower">无线功率</param>
        /// <param name="ResistanceAlarmUpperLimit">报警上限</param>
        /// <param name="ResistanceAlarmLowerLimit">报警下限</param>
        /// <returns></returns>
        public byte[] GetWriteConfigurationParamCmd(uint TargetAddress, uint LocalAddress
            , uint WirelessSwitch, uint WirelessChannel, uint WirelessPower
            , decimal ResistanceAlarmUpperLimit, decimal ResistanceAlarmLowerLimit)
        {
            // The decimal limits are scaled to whole hundredths. Convert.ToUInt32 rounds halfway
            // values to even, so 0.015 and 0.025 both become 2. A negative limit throws
            // OverflowException.
            uint ResistanceAlarmUpperLimit_Int = Convert.ToUInt32(ResistanceAlarmUpperLimit * 100);
            uint ResistanceAlarmLowerLimit_Int = Convert.ToUInt32(ResistanceAlarmLowerLimit * 100);

            // The function byte is not part of this template. It is inserted at index 6, between
            // the product code and the 00 byte.
            string CmdData = "3A             0A    00 08 07                        ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));

            // After both addresses are in place, index 6 is just past the 0x0A product code, so
            // 0x70 lands between it and the 00 byte. This insert must come after the address
            // inserts, or index 6 would point elsewhere.
            result.InsertRange(6, this.ULongToByte((uint)ACTION_WRITE_CONFIGURATION_PARAM, 1));
            // Index 10 onward is each time the current end of the list. The payload must therefore
            // go in exactly this order: switch, channel, power, then two bytes for the upper limit
            // and two for the lower. That gives 17 bytes before the checksum.
            result.InsertRange(10, this.ULongToByte(WirelessSwitch, 1));
            result.InsertRange(11, this.ULongToByte(WirelessChannel, 1));
            result.InsertRange(12, this.ULongToByte(WirelessPower, 1));
            result.InsertRange(13, this.ULongToByte(ResistanceAlarmUpperLimit_Int, 2));
            result.InsertRange(15, this.ULongToByte(ResistanceAlarmLowerLimit_Int, 2));

            // The checksum is computed from all 17 preceding bytes and makes the frame 18 bytes
            // long.
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }
        #endregion

        #region 静电监测
        /// <summary>
        /// 生成读取静电监测命令数据
        /// 3A            02 01 VV 52 00 01 01 CS
        ///第4字节：00
        ///第5字节：读命令功能码0x52
        ///第6字节：01
        /// </summary>
        /// <param name="TargetAddress">监控模块地址</param>
        /// <param name="LocalAddress">默认地址01</param>
        /// <returns></returns>
        public byte[] GetReadElectrostaticMonitorCmd(uint TargetAddress, uint LocalAddress)
        {
            // Same bytes as the configuration read, except the function code is 0x52 and the last
            // template byte is 01 instead of 07.
            string CmdData = "3A             0A 52 00 01 01    ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }
        /// <summary>
        /// 处理读取静电监测命令返回数据
        /// 通道一状态：1字节0x00：正常  0x01：告警
        /// 通道一电阻：2字节范围0.01~20.00，单位Mohms，返回时前面会乘以100
        /// 通道二状态：1字节0x00：正常  0x01：告警
        /// 通道二电阻：2字节范围0.01~20.00，单位Mohms，返回时前面会乘以100
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ChannelOneStatusKey"></param>
        /// <param name="ChannelOneResistanceKey"></param>
        /// <param name="ChannelTwoStatusKey"></param>
        /// <param name="ChannelTwoResistanceKey"></param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadElectrostaticMonitorCmdResponse(byte[] data
            , string ChannelOneStatusKey, string ChannelOneResistanceKey
            , string ChannelTwoStatusKey, string ChannelTwoResistanceKey)
        {
            var result = new Dictionary<string, string>();

            if (this.CheckReceiceData(data, ACTION_READ_ELECTROSTATIC_MONITOR)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Six payload bytes from index 10: channel one's status byte and its two
                // resistance bytes, then the same three for channel two.
                var DataSource = data.Skip(10).Take(6).ToArray();
                string ChannelOneStatus = "";
                string ChannelOneResistance = "";
                string ChannelTwoStatus = "";
                string ChannelTwoResistance = "";

                ChannelOneStatus += this.BytesToUInt(0, 0, 0, DataSource[0]).ToString();
                // Resistance is reported ×100, so a raw 1234 yields "12.34".
                ChannelOneResistance += (this.BytesToUInt(0, 0, DataSource[1], DataSource[2]) / 100.0).ToString();
                ChannelTwoStatus += this.BytesToUInt(0, 0, 0, DataSource[3]).ToString();
                ChannelTwoResistance += (this.BytesToUInt(0, 0, DataSource[4], DataSource[5]) / 100.0).ToString();

                result.Add(ChannelOneStatusKey, ChannelOneStatus);
                result.Add(ChannelOneResistanceKey, ChannelOneResistance);
                result.Add(ChannelTwoStatusKey, ChannelTwoStatus);
                result.Add(ChannelTwoResistanceKey, ChannelTwoResistance);

                return result;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// 内部测试命令 
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <returns></returns>
        public byte[] GetTestCmd(uint TargetAddress, uint LocalAddress)
        {
            // Function code 0x21 has no constant or reply handler in this class. The frame is
            // otherwise built like the other requests: addresses inserted, then the checksum
            // appended.
            string CmdData = "3A             0A 21 00 01 03 ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }
    }
}
