/*
 * Builds and checks frames in two framings. Short frames start with 0x3A, carry the address at
 * byte 1 and the function code at byte 2, and end with a checksum followed by 0x0A. The overridden
 * CheckReceiceData validates replies of this shape that start with 0x2A. Modbus RTU frames use
 * functions 03 and 06 and carry Crc16 low byte first. Their replies are checked inside
 * HandleReadStateResponse itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    public class SPBP375YRWRPCmd : BaseCmd
    {
        /// <summary>
        /// 开合闸 读 状态
        /// </summary>
        public const int ACTION_READ_STATUS = 0x43;
        /// <summary>
        /// 开合闸 读 旧地址
        /// </summary>
        public const int ACTION_READ_OLD_ADDRESS = 0x5A;
        /// <summary>
        /// 开合闸 写 旧地址
        /// </summary>
        public const int ACTION_WRITE_OLD_ADDRESS = 0x7A;
        /// <summary>
        /// 开合闸 状态写
        /// </summary>
        public const int ACTION_WRITE_STATUS = 0x63;

        /// <summary>
        /// 断路器读取状态
        /// </summary>
        public const int ACTION_READ_STATE = 0x03;

        /// <summary>
        /// 断路器写状态
        /// </summary>
        public const int ACTION_WRITE_STATE = 0x06;

        #region
        /// <summary>
        /// This check differs from the base version in four ways. The function code is at data[2],
        /// the minimum length is 5 and there is no product-code test. The checksum is the byte
        /// before the last, equal to the sum of bytes 1 to Length-3. For a 7-byte reply, bytes 1 to
        /// 4 are summed and compared with byte 5, and the last byte is not checked.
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

            //#1 Check Start Byte
            if (data.First() != 0x2A)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, "数据首字节不为0x2A");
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
            if (expectFuntionCode != null && data[2] != expectFuntionCode)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("功能码不匹配，预期功能码 - {0}，实际功能码 - {1}", expectFuntionCode, data[2]));
                return ret;
            }

            //#5 Check Sum
            var CalCheckSum = CalcSum(data.Skip(1).Take(data.Length - 3).ToArray());
            if (data[data.Length - 2] != CalCheckSum)
            {
                ret.Add(KEY_DATA_IS_CORRECT, Boolean.FalseString.ToLower());
                ret.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("校验和不匹配，预期校验和 - {0}，实际校验和 - {1}", CalCheckSum, data[data.Length - 2]));
                return ret;
            }

            ret.Add(KEY_DATA_IS_CORRECT, Boolean.TrueString.ToLower());
            ret.Add(KEY_DATA_NOT_CORRECT_REASON, "");
            return ret;
        }
        #endregion
        #region 通断状态
        public byte[] GetReadStatusCmd(uint TargetAddress)
        {
            var RET = HexStringToByte("3A 01 43 44 0A");
            RET[1] = (byte)TargetAddress;
            RET[2] = (byte)ACTION_READ_STATUS;
            // The checksum covers bytes 1 and 2. For example, target 2 gives 0x02 + 0x43 = 0x45 at
            // index 3.
            RET[3] = CalcSum(RET.Skip(1).Take(2).ToArray());
            return RET;
        }

        /// <summary>
        /// 开合闸返回状态
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public uint HandleReadStatusResponse(byte[] data)
        {
            if (CheckReceiceData(data, ACTION_READ_STATUS)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Byte 4 ranges from 0 to 255, so the failure value 9999 cannot be mistaken for a
                // status.
                return BytesToUInt(0, 0, 0, data[4]);
            }
            else { return 9999; }
        }
        #endregion
        #region 旧地址
        public List<uint> HandleReadOldAddressResponse(byte[] data)
        {
            if (CheckReceiceData(data, ACTION_READ_OLD_ADDRESS)[KEY_DATA_IS_CORRECT] == "true")
            {
                var RET = new List<uint>();
                // Returns a two-item list holding byte 1 first and then byte 3.
                uint address = BytesToUInt(0, 0, 0, data[1]);
                uint length = BytesToUInt(0, 0, 0, data[3]);
                RET.Add(address);
                RET.Add(length);
                return RET;
            }
            else return null;
        }

        public byte[] GetWriteStatusCmd(uint TargetAddress, uint status)
        {
            var RET = HexStringToByte("3A 01 63 02 01 00 67 0A");
            RET[1] = (byte)TargetAddress;
            RET[2] = (byte)ACTION_WRITE_STATUS;
            RET[5] = (byte)status;
            // The checksum sums bytes 1 to 5. Target 1 with status 0 gives 0x01 + 0x63 + 0x02 +
            // 0x01 + 0x00 = 0x67, which matches the template.
            RET[6] = CalcSum(RET.Skip(1).Take(5).ToArray());
            return RET;

        }
        #endregion
        #region 断路器
        public byte[] GetReadStateCmd(uint TargetAddress)
        {
            var RET = HexStringToByte("01 03 00 00 00 01 84 0A");
            RET[0] = (byte)TargetAddress;
            RET[1] = ACTION_READ_STATE;
            // Crc16 always receives six bytes here, so it returns two. Target 1 gives the frame 01
            // 03 00 00 00 01 84 0A.
            var check = Crc16(RET.Take(6).ToArray());
            if (check.Count() >= 2)
            {
                RET[6] = check[1];
                RET[7] = check[0];
            }
            return RET;
        }
        /// <summary>
        /// 断路器返回状态
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public uint HandleReadStateResponse(byte[] data, uint TargetAddress)
        {
            // The CRC over the first five bytes is computed before any test, so an empty reply
            // makes Crc16 throw. Bytes 0 and 1 are read before the length test, so a one-byte
            // reply whose address matches throws IndexOutOfRangeException.
            var check = Crc16(data.Take(5).ToArray());
            if (data[0] != (byte)TargetAddress)
            {
                // The codes 99991, 99992 and 99993 mark address, function, and length-or-CRC
                // failures in that order. Success returns byte 4, which is at most 255, so these
                // codes never collide with a real value.
                return 99991;
            }
            else if (data[1] != ACTION_READ_STATE)
            {
                return 99992;
            }
            else if (data.Length < 7 || data[5] != check[1] || data[6] != check[0])
            {
                return 99993;
            }
            else
            {
                return BytesToUInt(0, 0, 0, data[4]);
            }

        }
        public byte[] GetWriteStateCmd(uint TargetAddress, uint status)
        {
            string HexData = "      00 00             ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            // The frame is built by inserting into 00 00. The target's low byte goes to 0, 0x06 to
            // 1, and the status, high byte first, to 4 to 5. The CRC is reversed so its low byte
            // comes first at 6 to 7, giving 8 bytes in all.
            cmd_bytes.InsertRange(0, ULongToByte(TargetAddress, 1));
            cmd_bytes.InsertRange(1, ULongToByte(ACTION_WRITE_STATE, 1));
            cmd_bytes.InsertRange(4, ULongToByte(status, 2));
            cmd_bytes.InsertRange(6, Crc16(cmd_bytes.ToArray()).Reverse());
            return cmd_bytes.ToArray();
        }
        #endregion
    }
}
