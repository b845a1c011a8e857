/***********************************
 * 交流监控模块JD01(编码：SPJD01A)
 * 通信速率：9600
 * 数据位：8
 * 停止位：1
 * 奇偶校验：无
************************************/

using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// Builds command frames for the module and parses its replies. Every frame starts with 3A,
    /// then a two-byte target address, a two-byte local address and the product code 0A.
    /// </summary>
    public class SPJD01ACmd : BaseCmd
    {

        /// <summary>
        /// Passed to the base reply check as the product code. The command templates below
        /// hard-code the same 0A rather than reading this field.
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x0A;


        public const int ACTION_READ_DEVICE_PARAM = 80; //0x50 读配置参数命令
        public const int ACTION_WRITE_DEVICE_PARAM = 112; //0x70 配置参数命令

        public const int ACTION_READ_DEVICE_STATUS = 82;//0x52 读取各支路实测状态命令


        /// <summary>
        /// The int action constants bind to the byte? parameter only because they are constants
        /// within 0..255. A non-constant int would need a cast.
        /// </summary>
        public Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }


        #region 配置参数
        /// <summary>
        /// 生成读取配置参数命令数据
        /// 3A            BB BB VV 50 00 01 01 CS
        ///第4字节：00
        ///第5字节：读命令功能码0x50
        ///第6字节：01
        /// </summary>
        /// <param name="TargetAddress">监控模块地址</param>
        /// <param name="LocalAddress">默认地址01</param>
        /// <returns></returns>
        public byte[] GetReadDeviceParamCmd(uint TargetAddress, uint LocalAddress)
        {
            string CmdData = "3A             0A 50 00 01 01    ";
            // The inserts below assume the template parses to the six bytes 3A 0A 50 00 01 01.
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            // Must follow the target insert. Index 3 falls after the two target bytes, giving 3A T
            // T L L 0A 50 00 01 01.
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            // The sum covers every byte, header included, so it is computed last. Any byte
            // inserted after it would not be covered.
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        /// <summary>
        /// 处理读配置参数的返回数据
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="MasterOrSlaveModelKey"></param>
        /// <param name="AgreementTypeKey"></param>
        /// <param name="ModbusStationNumberKey"></param>
        /// <param name="ModbusRegisterAddrKey"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDeviceParamResponse(byte[] Data
            , string MasterOrSlaveModelKey, string AgreementTypeKey, string ModbusStationNumberKey, string ModbusRegisterAddrKey)
        {
            var result = new Dictionary<string, uint>();

            // A reply that fails the check yields null, not an empty dictionary. The reads at
            // offsets 10 to 14 need a reply of at least 15 bytes.
            if (this.CheckReceiceData(Data, ACTION_READ_DEVICE_PARAM)[KEY_DATA_IS_CORRECT] == "true")
            {
                //10(0x0A)  11（0x0B）
                //0xAA      0x00  主机模式参数1
                //0xAA      0x201 从机模式参数02010000
                uint MasterOrSlaveModel = Data[10];
                //M协议E2（0x02）    modbusRTU/ASCII混合（0x03）
                //0x02              0x03  
                uint AgreementType = Data[11];
                //modbus只支持0、1、2、3、4共5个站号
                uint ModbusStationNumber = Data[12];

                /*寄存器地址高字节D15~D0  寄存器地址低字节D15~D0  寄存器设计值（0~10000）压力值*/
                /*10000代表0.1Mpa放大1000倍 */
                uint ModbusRegisterAddr = this.BytesToUInt(0, 0, Data[13], Data[14]);

                // Add throws if any key argument is null or two of them are equal.
                result.Add(MasterOrSlaveModelKey, MasterOrSlaveModel);
                result.Add(AgreementTypeKey, AgreementType);
                result.Add(ModbusStationNumberKey, ModbusStationNumber);
                result.Add(ModbusRegisterAddrKey, ModbusRegisterAddr);

                return result;
            }

            return null;
        }


        /// <summary>
        /// 生成写入配置参数命令数据
        /// 3A             BB BB VV 70 00 XXXX  CS
        /// 第4字节：00
        /// 第5字节：写命令功能码0x70
        /// 第6字节：06
        /// 第11字节：
        /// Bit[1:0]  2’b00 --485主机参数1
        ///            2’b01 --485主机参数02010000
        /// 第12字节：Bit[7:0] MODBUS协议类型：
        ///       8’h02 --与N协议MODBUS RTU兼容（仅通过RS485从机）
        ///      8’h03 --与N协议混合，上行口与N协议MODBUS RTU兼容，下行口检测器通讯与M协议E2兼容。
        /// 第13字节：Bit[7:0]采集模块站号0-4     
        /// 第14、15字节：寄存器设定值
        /// </summary>
        /// <param name="TargetAddress">监控模块地址</param>
        /// <param name="LocalAddress">默认地址01</param>
        /// <param name="MasterOrSlaveModel">设备工作模式</param>
        /// <param name="AgreementType">通信协议类型</param>
        /// <param name="ModbusStationNumber">Modbus站号</param>
        /// <param name="ModbusRegisterAddr">Modbus寄存器地址</param>
        /// <returns></returns>
        public byte[] GetWriteDeviceParamCmd(uint TargetAddress, uint LocalAddress
            , uint MasterOrSlaveModel, uint AgreementType, uint ModbusStationNumber, uint ModbusRegisterAddr)
        {
            string CmdData = "3A             0A 70 00 06 01                   ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            // The cast keeps only the low 8 bits, so 0x105 is sent as 0x05. Data bytes land at
            // offsets 10 to 14, the same offsets the read reply is parsed from.
            result.Insert(10, (byte)MasterOrSlaveModel);
            result.Insert(11, (byte)AgreementType);
            result.Insert(12, (byte)ModbusStationNumber);
            result.InsertRange(13, this.ULongToByte(ModbusRegisterAddr, 2));
            // The checksum at index 15 ends a 16-byte frame.
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }
        #endregion

        #region 各支路实测状态
        /// <summary>
        /// 生成读取各支路实测状态命令数据
        /// 3A            BB BB VV 52 00 01 CS
        ///第4字节：00
        ///第5字节：读命令功能码0x52
        ///第6字节：01
        /// </summary>
        /// <param name="TargetAddress">监控模块地址</param>
        /// <param name="LocalAddress">默认地址01</param>
        /// <returns></returns>
        public byte[] GetReadDeviceStatusCmd(uint TargetAddress, uint LocalAddress)
        {
            string CmdData = "3A             0A 52 00 01 01    ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        public Dictionary<string, int> HandleReadDeviceStatusResponse(byte[] Data, string DeviceStatusKey)
        {
            var result = new Dictionary<string, int>();

            // Null on a failed check. Only the single status byte at offset 10 is read.
            if (this.CheckReceiceData(Data, ACTION_READ_DEVICE_STATUS)[KEY_DATA_IS_CORRECT] == "true")
            {
                //db[10]=支路有电、未告警 55
                //db[10]=支路有电、告警 AA
                //db[10]=支路无电、未告警 00
                //db[10]=支路无电、告警 FF
                int DeviceStatus = Data[10];

                result.Add(DeviceStatusKey, DeviceStatus);

                return result;
            }

            return null;
        }
        #endregion
    }
}
