/*
 * Builds Modbus RTU read-register and write-register frames for a two-switch module and decodes
 * its replies. Every request goes through GetCmd, which appends the CRC16 with its byte order
 * flipped, and the overridden CheckReceiceData expects the same order on replies. Handlers
 * validate with it and return null on any failure. The local-address read goes to fixed device
 * address 1, while switch reads go to the address the caller passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// SPMK2RS485开关量模块，Modbus RTU：地址 + 功能码 + 数据 + CRC16（低字节在前）
    /// 寄存器（推断）：0x0000 本机地址（同CollectionBox24Cmd），0x0002 开关1，0x0003 开关2（按页面记录的命令类型取值）
    /// </summary>
    public class SPMK2RS485Cmd : BaseCmd
    {
        /// <summary>
        /// 读保持寄存器
        /// </summary>
        public const int ACTION_READ = 0x03;

        /// <summary>
        /// 写单个寄存器
        /// </summary>
        public const int ACTION_WRITE = 0x06;

        public const int REGISTER_LOCAL_ADRESS = 0x0000;
        public const int REGISTER_SWITCH_ONE = 0x0002;
        public const int REGISTER_SWITCH_TWO = 0x0003;

        #region Modbus返回数据检查
        /// <summary>
        /// Replaces the 3A/2A frame check and ignores expectProductCode. It checks, in order, for
        /// empty data, the minimum length, the function byte at [1] and the trailing CRC. The first
        /// failure is returned with its reason and the correctness key set to "false".
        /// </summary>
        public override Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null, byte? expectProductCode = null)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            //#0 Data is Null
            if (data == null || data.Length == 0)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, "数据为空");
                return ret;
            }
            //#2 Check Length
            if (data.Length < 5)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, "数据长度不匹配，数据长度不小于5");
                return ret;
            }
            //#3 Check Function Code
            if (expectFuntionCode != null && data[1] != expectFuntionCode)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("功能码不匹配，预期功能码 - {0}，实际功能码 - {1}", expectFuntionCode, data[1]));
                return ret;
            }
            //#5 Check CRC16（低字节在前）
            var crc = Crc16(data.Take(data.Length - 2).ToArray()).Reverse().ToArray();
            // The CRC covers everything except the last two bytes. Crc16's result is reversed, so
            // crc[0] is compared with the second-to-last byte.
            if (data[data.Length - 2] != crc[0] || data[data.Length - 1] != crc[1])
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("校验和不匹配，预期校验和 - {0}，实际校验和 - {1}", ByteToHexString(crc), ByteToHexString(data.Skip(data.Length - 2).ToArray())));
                return ret;
            }

            ret.Add(KEY_DATA_IS_CORRECT, Boolean.TrueString.ToLower());
            ret.Add(KEY_DATA_NOT_CORRECT_REASON, "");
            return ret;
        }
        #endregion

        /// <summary>
        /// 生成Modbus命令：地址 + 功能码 + 寄存器(2) + 数量/数值(2) + CRC16
        /// </summary>
        private byte[] GetCmd(uint Adress, int FunctionCode, int Register, uint Value)
        {
            var cmd_bytes = new List<byte>();
            cmd_bytes.AddRange(ULongToByte(Adress, 1));
            cmd_bytes.AddRange(ULongToByte((ulong)FunctionCode, 1));
            cmd_bytes.AddRange(ULongToByte((ulong)Register, 2));
            // For a read this is the register count, always 1 here; for a write it is the new
            // register value.
            cmd_bytes.AddRange(ULongToByte(Value, 2));
            // The CRC of the first six bytes is appended reversed, giving the 8-byte frame shown
            // for GetReadLocalAdress.
            cmd_bytes.AddRange(Crc16(cmd_bytes.ToArray()).Reverse());
            return cmd_bytes.ToArray();
        }

        #region 本机地址

        /// <summary>
        /// 读本机地址：01 03 00 00 00 01 84 0A（设备地址按出厂默认01推断，同CollectionBox24Cmd.ReaAddress_Modbus）
        /// </summary>
        public byte[] GetReadLocalAdress()
        {
            return GetCmd(0x01, ACTION_READ, REGISTER_LOCAL_ADRESS, 1);
        }

        /// <summary>
        /// 处理读本机地址返回数据：地址 + 03 + 02 + 数值(2) + CRC16
        /// </summary>
        /// <param name="AdressKey">应答的设备地址</param>
        /// <param name="LocalAdressKey">寄存器中的本机地址</param>
        public Dictionary<string, uint> HandleReadLocalAdressResponse(byte[] data, string AdressKey, string LocalAdressKey)
        {
            if (CheckReceiceData(data, ACTION_READ)[KEY_DATA_IS_CORRECT] == "true")
            {
                var RET = new Dictionary<string, uint>();
                // data[0] is the address of the device that answered. The byte count at [2] is
                // skipped, and [3][4] hold the register value.
                RET.Add(AdressKey, data[0]);
                RET.Add(LocalAdressKey, BytesToUInt(0, 0, data[3], data[4]));
                return RET;
            }
            return null;
        }

        /// <summary>
        /// 写本机地址：向地址为adress的设备写入新的本机地址localAdress
        /// </summary>
        public byte[] GetWriteLocalAdress(uint adress, uint localAdress)
        {
            // adress selects the device the frame goes to, and localAdress becomes the value
            // written to register 0x0000.
            return GetCmd(adress, ACTION_WRITE, REGISTER_LOCAL_ADRESS, localAdress);
        }

        #endregion

        #region 开关1、开关2

        public byte[] GetReadSwitchOneCmd(uint localAdress)
        {
            return GetCmd(localAdress, ACTION_READ, REGISTER_SWITCH_ONE, 1);
        }

        public byte[] GetReadSwitchTwoCmd(uint localAdress)
        {
            return GetCmd(localAdress, ACTION_READ, REGISTER_SWITCH_TWO, 1);
        }

        /// <summary>
        /// 处理读开关返回数据（开关1、开关2返回格式相同）
        /// </summary>
        public Dictionary<string, uint> HandleReadSwitchOneResponse(byte[] data, string SwitchKey)
        {
            // This handler does not know which register was read. Both switch commands share
            // function code 03, so the caller must pair each reply with the switch command it
            // sent.
            if (CheckReceiceData(data, ACTION_READ)[KEY_DATA_IS_CORRECT] == "true")
            {
                var RET = new Dictionary<string, uint>();
                RET.Add(SwitchKey, BytesToUInt(0, 0, data[3], data[4]));
                return RET;
            }
            return null;
        }

        #endregion
    }
}
