/*
 * Builds byte frames to send to devices and checks the frames they send back. The shared command
 * classes derive from this class. A command starts from a hex template, gets its fields patched
 * in, and ends with CalcSum, which is the low 8 bits of the byte sum. A reply goes through the
 * virtual CheckReceiceData, so a derived override also applies to the handlers here. A handler
 * tests the "true" flag before it reads fields at fixed indexes. Multi-byte fields are big-endian
 * on a little-endian machine, because the helpers reverse BitConverter's output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommandHelper
{
    public class BaseCmd
    {
        private byte PRODUCT_CODE = 0xFF;
        /// <summary>
        /// 读地址
        /// </summary>
        public const int ACTION_READ_ADDRESS = 0x41;
        /// <summary>
        /// 写地址
        /// </summary>
        public const int ACTION_WRITE_ADDRESS = 0x61;
        /// <summary>
        /// 该关键字用于指示命令返回的数据是否正确
        /// </summary>
        public const string KEY_DATA_IS_CORRECT = "DataCorrect";
        /// <summary>
        /// 该关键字用于指示当返回的数据不正确时，原因是什么
        /// </summary>
        public const string KEY_DATA_NOT_CORRECT_REASON = "DataNotCorrectReason";
        /// <summary>
        /// KEY_DATA_IS_CORRECT 对应的数据正确值
        /// </summary>
        public const string CORRECT_FLAGE = "true";

        #region Command方法
        /// <summary>
        /// 获取发往设备的读地址命令
        /// </summary>
        /// <param name="ProductCode">产品标识符</param>
        /// <returns></returns>
        public byte[] GetReadAddressCmd(byte ProductCode = 0xFF)
        {
            // The template is laid out by index as follows. Byte 0 is the start byte 0x3A, bytes 1
            // to 4 are 0xFF, byte 5 is the product code and byte 6 is the function code
            // ACTION_READ_ADDRESS. Bytes 7 to 8 hold 00 01, which equals the number of bytes from
            // index 9 up to the checksum, as it does in each template of this layout.
            string HexData = "3A FF FF FF FF FF 41 00 01 00";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes[5] = ProductCode;
            // The checksum covers every byte before it, including the start byte. With ProductCode
            // 0x05 the sum is 58 + 1020 + 5 + 65 + 1 = 1149, and 1149 % 256 = 125, so 0x7D is
            // appended and the frame is 11 bytes long.
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }

        /// <summary>
        /// 解析读地址设备返回的数据（返回字典结构）
        /// </summary>
        /// <param name="data">设备返回的数据</param>
        /// <param name="targetAddressKey">解析出的目的地址呢存入字典的Key</param>
        /// <param name="localAddressKey">解析出的本机地址存入字典的Key</param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadAddressResponse(byte[] data, string targetAddressKey, string localAddressKey)
        {
            Dictionary<string, uint> RET = new Dictionary<string, uint>();

            // Only the function code is checked, not the product code. CheckReceiceData accepts
            // frames of 7 bytes, but bytes 10 to 13 are read below, so any frame shorter than 14
            // bytes returns null.
            if (CheckReceiceData(data, ACTION_READ_ADDRESS)[KEY_DATA_IS_CORRECT] == "true" && data.Length > 13)
            {
                // Each address is two bytes, high byte first. For example, data[10] = 0x12 and
                // data[11] = 0x34 give 0x1234 (4660).
                uint targetAddress = BytesToUInt(0, 0, data[10], data[11]);
                uint localAddress = BytesToUInt(0, 0, data[12], data[13]);

                // Passing the same string for both keys makes the second Add throw
                // ArgumentException.
                RET.Add(localAddressKey, localAddress);
                RET.Add(targetAddressKey, targetAddress);
                return RET;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取发往设备的写地址命令
        /// </summary>
        /// <param name="TargetAddress">目设备地址</param>
        /// <param name="LocalAddress">本机地址</param>
        /// <returns></returns>
        public byte[] GetWriteAddressCmd(uint TargetAddress, uint LocalAddress, byte ProductCode = 0xFF)
        {
            string HexData = "3A FF FF FF FF 0A 61 00 05 00                ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes[5] = ProductCode;
            // ULongToByte keeps only the low two bytes, high byte first, so 0x1234 adds 12 34 and
            // a value above 0xFFFF loses its upper bytes. The target fills indexes 10 to 11 and
            // the local address fills 11 to 13's remaining slots, and with the checksum the frame
            // is 15 bytes.
            cmd_bytes.AddRange(ULongToByte(TargetAddress, 2));
            cmd_bytes.AddRange(ULongToByte(LocalAddress, 2));
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }


        /// <summary>
        /// 命令返回数据检查
        /// 包括：数据完整性，功能码比较，产品标识符比较，校验和比较
        /// </summary>
        /// <param name="data">设备返回的数据部分的字节数组表达形式</param>
        /// <param name="expectFuntionCode">是否进行功能码比较，为null则不比较</param>
        /// <param name="expectProductCode">是否进行产品标识符比较，为null则为不校验</param>
        /// <returns></returns>
        public virtual Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null, byte? expectProductCode = null)
        {
            // The checks run in order and the method returns at the first failure. Every path
            // fills both keys. KEY_DATA_IS_CORRECT gets the lowercased Boolean string "true" or
            // "false", so it matches CORRECT_FLAGE. KEY_DATA_NOT_CORRECT_REASON is empty on
            // success.
            Dictionary<string, string> ret = new Dictionary<string, string>();
            //#0 Data is Null
            if (data == null || data.Length == 0)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, "数据为空");
                return ret;
            }

            //#1 Check Start Byte
            if (data.First() != 0x2A)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, "数据首字节不为0x2A");
                return ret;
            }
            //#2 Check Length
            if (data.Length < 7)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, "数据长度不匹配，数据长度不小于7");
                return ret;
            }
            //#3 Check Function Code
            if (expectFuntionCode != null && data[6] != expectFuntionCode)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("功能码不匹配，预期功能码 - {0}，实际功能码 - {1}", expectFuntionCode, data[6]));
                return ret;
            }
            //#4 Check Product Code
            if (expectProductCode != null && data[5] != expectProductCode && data[5] != 0xFF)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("产品标识符不匹配，预期产品标识符 - {0}，实际产品标识符 - {1}", expectProductCode, data[5]));
                return ret;
            }
            //#5 Check Sum
            var CalCheckSum = CalcSum(data.Take(data.Length - 1).ToArray());
            // The last byte must equal CalcSum of all the bytes before it, which is the same rule
            // used to build commands.
            if (data.Last() != CalCheckSum)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("校验和不匹配，预期校验和 - {0}，实际校验和 - {1}", CalCheckSum, data.Last()));
                return ret;
            }

            ret.Add(KEY_DATA_IS_CORRECT, Boolean.TrueString.ToLower());
            ret.Add(KEY_DATA_NOT_CORRECT_REASON, "");
            return ret;
        }

        /// <summary>
        /// 累加和校验，取低8位
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte CalcSum(byte[] data)
        {
            // Because % binds tighter than &, the sum is reduced mod 256 first and the mask then
            // changes nothing. For example, bytes 3A FF sum to 313, and 313 % 256 = 57 (0x39). An
            // empty array gives 0.
            return (byte)(0x000000FF & data.Select(x => (int)x).Sum() % 256);
        }
        #endregion

        public byte[] HexStringToByte(string data)
        {
            // Only spaces are stripped, so templates can be padded with any number of them. Any
            // other whitespace, or a pair that is not hex, makes Convert.ToInt32 throw
            // FormatException.
            data = data.Replace(" ", "");
            if (data.Count() % 2 != 0) return null;

            byte[] ret = new byte[data.Count() / 2];
            for (int i = 0, j = 0; i < data.Count(); i += 2, j++)
            {
                ret[j] = (byte)(Convert.ToInt32(data.Substring(i, 2), 16));
            }
            return ret;
        }

        public static string ByteToHexString(byte[] data)
        {
            if (data == null) return "";
            string ret = "";
            foreach (var item in data)
            {
                ret += item.ToString("X2");
            }
            return ret;
        }

        /// <summary>
        /// CRC16校验
        /// </summary>
        /// <param name="data">要校被校验的的数据</param>
        /// <returns></returns>
        public byte[] Crc16(byte[] data)
        {
            if (data.Length == 0)
            {
                throw new Exception("调用CRC16校验算法,（低字节在前，高字节在后）时发生异常，异常信息：被校验的数组长度为0。");
            }
            byte[] returnData = new byte[data.Length + 2];
            int xda, xdapoly, i, j, xdabit;
            xda = 0xFFFF;//16bit CRC寄存器预置值
            xdapoly = 0xA001;//多项式码0x8005与0xA001左右颠倒
            for (i = 0; i < data.Length; i++)
            {
                xda = xda ^ data[i];//报文的第一个八位字节与CRC寄存器中的低八位相异或，结果存于CRC寄存器
                for (j = 0; j < 8; j++)
                {
                    xdabit = (byte)(xda & 0x01);//判断右移出的是不是1，如果是1则与多项式码进行异或。
                    xda >>= 1;
                    if (xdabit == 1)
                        xda ^= xdapoly;
                }
            }

            // The result is returned high byte first, and callers write crc[1] before crc[0] so
            // the low byte goes out first. For 01 03 00 00 00 01 the register ends at 0x0A84,
            // which is returned as {0x0A, 0x84} and sent as 84 0A.
            returnData = new byte[2] { (byte)(xda >> 8), (byte)(xda & 0xFF) };

            return returnData;
        }

        public byte Get_CheckXor(byte[] data)
        {
            byte CheckSum = 0;
            int data_len = data.Length;

            for (int i = 0; i < data_len; i++)
            {
                CheckSum ^= data[i];
            }
            return CheckSum;
        }

        #region Bytes Translate
        /// <summary>
        /// 4字节转32整数
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="b3"></param>
        /// <param name="b4"></param>
        /// <returns></returns>
        public uint BytesToUInt(byte b1, byte b2, byte b3, byte b4)
        {
            // Reversing the bytes before calling BitConverter makes b1 the most significant byte,
            // so (0, 0, 0x12, 0x34) gives 0x1234.
            return BitConverter.ToUInt32(new byte[4] { b1, b2, b3, b4 }.Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Only b3 and b4 count. After reversal, BitConverter reads b4 as the low byte and b3 as
        /// the high byte of a signed value, so (0, 0, 0xFF, 0xFE) gives -2.
        /// </summary>
        public short BytesToShort(byte b1, byte b2, byte b3, byte b4)
        {
            return BitConverter.ToInt16(new byte[4] { b1, b2, b3, b4 }.Reverse().ToArray(), 0);
        }
        /// <summary>
        /// 字节组转ulong
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public ulong BytesToULong(byte[] bytes)
        {
            return BitConverter.ToUInt64(bytes.Reverse().ToArray(), 0);
        }
        /// <summary>
        /// unlong转字节组高字节前
        /// </summary>
        /// <param name="num"></param>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        public byte[] ULongToByte(ulong num, int byteCount)
        {
            // The method takes the byteCount lowest bytes and reverses them to high byte first, so
            // num 0x1234 with byteCount 2 gives {0x12, 0x34}. A byteCount above 8 still yields at
            // most 8 bytes.
            return BitConverter.GetBytes(num).Take(byteCount).Reverse().ToArray();
        }
        #endregion
    }
}
