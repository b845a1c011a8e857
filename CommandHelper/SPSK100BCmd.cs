/*
 * Builds the card reader's 3A request frames and the replies the host sends back after a card
 * number is pushed, and decodes parameter and card replies. The handlers here call this class's
 * own two-argument CheckReceiceData, which rewrites an unsolicited 3A frame into its 2A form
 * before the base check, so HandleReadCardCmdResponse accepts both kinds. Frames are assembled
 * from hex templates, with the two address fields inserted at 1 and 3 and a checksum appended.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// SK100B读卡器
    /// 自定义协议：3A + 目标地址(2) + 本机地址(2) + 产品代码 + 功能码 + 长度(2) + 序号 + 数据 + 累加和；应答以2A开头，
    /// 组网式IDIC主动上送的卡号帧以3A开头；Modbus协议时以FC03/FC16上送卡号
    /// </summary>
    public class SPSK100BCmd : BaseCmd
    {
        /// <summary>
        /// 产品代码：代码中无从得知，按BaseCmd约定推断为0xFF（任意产品）
        /// </summary>
        public readonly byte PRODUCT_CODE = 0xFF;

        public const int ACTION_READ_DEVICE_PARAM = 0x50; //读设备参数
        public const int ACTION_READ_CARD = 0x44; //读卡

        /// <summary>
        /// 校验收到的数据：应答帧以2A开头，组网式IDIC主动上送的帧以3A开头，两者按同样规则检查；
        /// 产品代码为推断值，不比较返回帧的产品代码（同SPAD8TRS485Cmd）
        /// </summary>
        public Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            if (data != null && data.Length > 0 && data[0] == 0x3A)
            {
                //首字节3A换成2A，累加和相应减0x10，再按应答帧检查
                data = data.ToArray();
                // The method works on the copy made just above, so the caller's array keeps its 3A
                // header. Lowering the header by 0x10 lowers a summed checksum by the same amount.
                // Byte arithmetic wraps, so a checksum of 0x05 becomes 0xF5.
                data[0] = 0x2A;
                data[data.Length - 1] -= 0x10;
            }
            // No product code is passed, so the product code is not compared.
            return base.CheckReceiceData(data, expectFuntionCode);
        }

        #region 设备参数 0x50 / 0x70（同SPJD01ACmd）

        public byte[] GetReadDeviceParamCmd(uint TargetAddress, uint LocalAddress)
        {
            // After the inserts the frame reads 3A, target(2), local(2), FF, 50, length 00 01,
            // sequence 01, then the checksum.
            string CmdData = "3A             FF 50 00 01 01    ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        /// <summary>
        /// 处理读设备参数返回数据：[10]主从机，[11]协议，[12]Modbus设备地址，[13][14]寄存器起始地址
        /// </summary>
        public Dictionary<string, uint> HandleReadDeviceParamCmdResponse(byte[] Data
            , string Master_Slave_MethodKey, string ProtocolTypeKey, string ModbusDeviceAddressKey, string RegisterStartAddressKey)
        {
            var result = new Dictionary<string, uint>();

            if (this.CheckReceiceData(Data, ACTION_READ_DEVICE_PARAM)[KEY_DATA_IS_CORRECT] == "true")
            {
                // [10]..[12] are single bytes taken as they are; only the register start address
                // spans two bytes.
                result.Add(Master_Slave_MethodKey, Data[10]);
                result.Add(ProtocolTypeKey, Data[11]);
                result.Add(ModbusDeviceAddressKey, Data[12]);
                result.Add(RegisterStartAddressKey, this.BytesToUInt(0, 0, Data[13], Data[14]));

                return result;
            }

            return null;
        }

        /// <summary>
        /// 生成写设备参数命令，设备地址超过1字节或寄存器起始地址超过2字节时返回null
        /// </summary>
        public byte[] GetWriteDeviceParamCmd(uint TargetAddress, uint LocalAddress
            , uint Master_Slave_Method, uint ProtocolType, uint ModbusDeviceAddress, uint RegisterStartAddress)
        {
            // Master/slave and protocol are not range-checked here, and their casts below keep
            // only the low byte.
            if (ModbusDeviceAddress > 0xFF || RegisterStartAddress > 0xFFFF) return null;

            // Length 00 06 counts the sequence byte plus the five parameter bytes inserted at
            // [10]..[14].
            string CmdData = "3A             FF 70 00 06 01                   ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            // Inserting from index 10 onwards places the parameters right after the sequence byte,
            // in the same order the read handler decodes them.
            result.Insert(10, (byte)Master_Slave_Method);
            result.Insert(11, (byte)ProtocolType);
            result.Insert(12, (byte)ModbusDeviceAddress);
            result.InsertRange(13, this.ULongToByte(RegisterStartAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        #endregion

        #region 读卡 0x44

        public byte[] GetReadCardCmd(uint TargetAddress, uint LocalAddress)
        {
            string CmdData = "3A             FF 44 00 01 01    ";
            var result = this.HexStringToByte(CmdData).ToList();
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        /// <summary>
        /// 处理读卡返回数据（2A应答或3A主动上送）：卡号4字节，在[10]~[13]（同页面Modbus分支的4字节卡号）
        /// </summary>
        public Dictionary<string, string> HandleReadCardCmdResponse(byte[] data, string CardIdKey)
        {
            var result = new Dictionary<string, string>();

            if (CheckReceiceData(data, ACTION_READ_CARD)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The four bytes become one unsigned number printed in decimal; 00 12 D6 87 gives
                // "1234567" when [10] is the high byte.
                result.Add(CardIdKey, BytesToUInt(data[10], data[11], data[12], data[13]).ToString());
                return result;
            }

            return null;
        }

        /// <summary>
        /// 组网式IDIC主动上送卡号后的应答：2A + 读卡器地址 + 本机地址 + 产品代码 + 44 + 00 01 + 01 + 累加和
        /// （应答内容代码中无从得知，按2A应答帧格式推断）
        /// </summary>
        public byte[] GetIDICResponseCmd(byte TargetAddress, byte LocalAddress)
        {
            string CmdData = "2A             FF 44 00 01 01    ";
            var result = this.HexStringToByte(CmdData).ToList();
            // The byte arguments are widened into the two-byte address fields.
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        /// <summary>
        /// Modbus FC16上送卡号后的应答：地址 + 10 + 起始寄存器 00 00 + 数量 00 02 + CRC16（低字节在前）
        /// （起始寄存器与数量推断：卡号4字节即2个寄存器）
        /// </summary>
        public byte[] GetIDICResponseCmd_Modbus(byte Address)
        {
            // The template provides function 10, the start register and the count. [0] is
            // overwritten with the caller's address before the CRC is computed, and the CRC is
            // appended reversed, giving 8 bytes in all.
            var RET = HexStringToByte("01 10 00 00 00 02").ToList();
            RET[0] = Address;
            RET.AddRange(Crc16(RET.ToArray()).Reverse());
            return RET.ToArray();
        }

        #endregion
    }
}
