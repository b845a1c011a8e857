/*
 * Builds and reads frames for a device with product code 0x05, using the BaseCmd layout. That
 * layout is the start byte 0x3A, a two-byte target address, a two-byte local address, the product
 * code, the function code, two bytes giving the data length, the data and CalcSum. Each Get...Cmd
 * method starts from a template that holds only the start byte and the bytes from the function
 * code onward. It inserts the addresses and product code in front of the function code and then
 * appends the checksum. Each Handle...Response method checks the reply against one function code
 * with the overridden CheckReceiceData. On success it copies fixed bytes from index 10 into a
 * dictionary under keys the caller chooses, and on failure it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    public class FiveKeyButtonCmd : BaseCmd
    {
        /// <summary>
        /// This value is inserted at index 5 of every command built here. It is never passed to
        /// CheckReceiceData, so replies are not checked for it.
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x05;
        /// <summary>
        /// 读按键
        /// </summary>
        public const int ACTION_READ_BUTTON_KEY = 0x50;
        /// <summary>
        /// 写按键
        /// </summary>
        public const int ACTION_WRITE_BUTTON_KEY = 0x70;
        /// <summary>
        /// 读按键状态
        /// </summary>
        public const int ACTION_READ_BUTTON_STATE = 0x53;

        /// <summary>
        /// 按键控制的功能命令。
        /// </summary>
        public const int ACTION_ACTIVE_BUTTON_STATE = 0x73;

        /// <summary>
        /// 按键无线测试
        /// </summary>
        public const int ACTION_ACTIVE_BUTTON_WIRELESS_TEST = 0x44;

        /// <summary>
        /// 继电器检查
        /// </summary>
        public const int ACTION_ACTIVE_BUTTON_TEST_GATE = 0x3F;

       /// <summary>
        /// 继电器检查
        /// </summary>
        public const int ACTION_ACTIVE_BUTTON_TEST_GATE2 = 0x21;


        #region 方式中控数据返回方法重写
        /// <summary>
        /// Uses the same checks and messages as the base version, except that the 0x2A start-byte
        /// test is left out, so a reply may begin with any byte. Once the length is at least 7,
        /// data[5] and data[6] are in range.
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
        #endregion

        #region 读写按钮
        /// <summary>
        /// 获取发往设备的按键检查命令
        /// </summary>
        /// <param name="TargetAddress">目设备地址</param>
        /// <param name="LocalAddress">本机地址</param>
        /// <returns></returns>
        public byte[] GetReadButtonKeyCmd(uint TargetAddress, uint LocalAddress)
        {
            // With spaces dropped the template is 3A 50 00 01 01. Byte 9 (01 here) is what
            // separates this request from GetButtonRateCmd, which uses the same function code 0x50
            // but has 07 there.
            string HexData = "3A                 50 00 01 01   ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            // These inserts must run in this order, because each index assumes the earlier inserts
            // are done. The target goes to 1 to 2 and the local address to 3 to 4, then the
            // product code at 5 pushes the function code to 6. For example, target 1 and local 2
            // give 3A 00 01 00 02 05 50 00 01 01.
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            // For that example the checksum is 58 + 1 + 2 + 5 + 80 + 1 + 1 = 148, so 0x94 is
            // appended and the frame is 11 bytes.
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }
        public Dictionary<string, uint> HandleReadButtonKeyResponse(byte[] Data, string KeyValueKey, string EnableKey)
        {
            Dictionary<string, uint> RET = new Dictionary<string, uint>();

            // Only function code 0x50 is checked. A reply that passes the check but has fewer than
            // 12 bytes makes Data[10] or Data[11] throw IndexOutOfRangeException.
            if (CheckReceiceData(Data, ACTION_READ_BUTTON_KEY)[KEY_DATA_IS_CORRECT] == "true")
            {
                uint KeyValue = (uint)Data[10];
                uint Enable = (uint)Data[11];

                RET.Add(KeyValueKey, KeyValue);
                RET.Add(EnableKey, Enable);
                return RET;
            }
            else
            {
                // Null covers every failed check, and the reason text is not passed on.
                return null;
            }
        }

        /// <summary>
        /// 获取发往设备的写按键命令
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="KeyValue"></param>
        /// <param name="Enables"></param>
        /// <returns></returns>
        public byte[] GetWriteButtonKeyCmd(uint TargetAddress, uint LocalAddress, uint KeyValue, uint Enables)
        {
            string HexData = "3A                70 00 03 01         ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            // After the earlier inserts the list ends at index 9, so inserting at 10 and 11
            // appends. The byte casts keep only the low byte, so KeyValue 0x1FF is sent as 0xFF.
            // With the checksum the frame is 13 bytes.
            cmd_bytes.Insert(10, (byte)KeyValue);
            cmd_bytes.Insert(11, (byte)Enables);

            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }
        #endregion

        #region 读写按钮的功能倍率
        /// <summary>
        /// 获取读按钮倍率的命令
        /// </summary>
        /// <param name="TargetAddress">目设备地址</param>
        /// <param name="LocalAddress">本机地址</param>
        /// <returns></returns>
        public byte[] GetButtonRateCmd(uint TargetAddress, uint LocalAddress)
        {
            string HexData = "3A                50 00 01 07   ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }
        public Dictionary<string, uint> HandleButtonRateResponse(byte[] Data, string KGKey, string PLKey, string GLKey)
        {
            Dictionary<string, uint> RET = new Dictionary<string, uint>();

            // The reply is checked against 0x50, which is the same code as a key reply. Byte 9 is
            // not examined, so this check alone cannot tell a rate reply from a key reply.
            if (CheckReceiceData(Data, ACTION_READ_BUTTON_KEY)[KEY_DATA_IS_CORRECT] == "true")
            {
                uint KGValue = (uint)Data[10];
                uint PLValue = (uint)Data[11];
                uint GLValue = (uint)Data[12];

                RET.Add(KGKey, KGValue);
                RET.Add(PLKey, PLValue);
                RET.Add(GLKey, GLValue);

                return RET;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取发往设备的写按钮倍率命令
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="KGValue"></param>
        /// <param name="PLValue"></param>
        /// <param name="GLValue"></param>
        /// <returns></returns>
        public byte[] GetWriteButtonRateCmd(uint TargetAddress, uint LocalAddress, uint KGValue, uint PLValue, uint GLValue)
        {
            string HexData = "3A                70 00 04 07            ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            // Indexes 10, 11 and 12 append the three values in order after the 00 04 07 block, and
            // each value is cut to its low byte.
            cmd_bytes.Insert(10, (byte)KGValue);
            cmd_bytes.Insert(11, (byte)PLValue);
            cmd_bytes.Insert(12, (byte)GLValue);

            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }
        #endregion

        #region 读按键状态
        /// <summary>
        /// 获取发往设备的读按键状态命令
        /// </summary>
        /// <param name="TargetAddress">目设备地址</param>
        /// <param name="LocalAddress">本机地址</param>
        /// <returns></returns>
        public byte[] GetReadButtonStateCmd(uint TargetAddress, uint LocalAddress)
        {
            string HexData = "3A                53 00 01 FF   ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }
        public Dictionary<string, uint> HandleReadButtonStateResponse(byte[] Data, string OneRoadKey, string TwoRoadKey, string ThreeRoadKey, string FourRoadKey, string FiveRoadKey)
        {
            var RET = new Dictionary<string, uint>();

            // Five one-byte values are read from indexes 10 to 14, so a passing reply needs at
            // least 15 bytes. The five keys must be distinct, otherwise Add throws
            // ArgumentException.
            if (CheckReceiceData(Data, ACTION_READ_BUTTON_STATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                var one = (uint)Data[10];
                var two = (uint)Data[11];
                var three = (uint)Data[12];
                var four = (uint)Data[13];
                var five = (uint)Data[14];

                RET.Add(OneRoadKey, one);
                RET.Add(TwoRoadKey, two);
                RET.Add(ThreeRoadKey, three);
                RET.Add(FourRoadKey, four);
                RET.Add(FiveRoadKey, five);
                return RET;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 按键无线测试
        /// <summary>
        /// 获取发往设备的按键无线测试命令
        /// </summary>
        /// <param name="TargetAddress">目设备地址</param>
        /// <param name="LocalAddress">本机地址</param>
        /// <returns></returns>
        public byte[] GetReadButtonWirelesssTestCmd(uint TargetAddress, uint LocalAddress)
        {
            string HexData = "3A                44 00 01 01   ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }

        public Dictionary<string, uint> HandleButtonWirelesssTestResponse(byte[] Data, string ResultKey)
        {
            Dictionary<string, uint> RET = new Dictionary<string, uint>();

            // No payload is read. A reply that passes the check with function code 0x44 yields 1
            // under ResultKey, and any failure yields null.
            if (CheckReceiceData(Data, ACTION_ACTIVE_BUTTON_WIRELESS_TEST)[KEY_DATA_IS_CORRECT] == "true")
            {
                uint Result = 1;

                RET.Add(ResultKey, Result);
                return RET;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 继电器检查
        /// <summary>
        /// 获取发往设备的继电器检查命令
        /// </summary>
        /// <param name="TargetAddress">目设备地址</param>
        /// <param name="LocalAddress">本机地址</param>
        /// <returns></returns>
        public byte[] GetReadTestGateCmd(uint TargetAddress, uint LocalAddress)
        {
            // Built the same way as the other requests, with function code 0x3F
            // (ACTION_ACTIVE_BUTTON_TEST_GATE).
            string HexData = "3A                3F 00 01 01   ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }

        /// <summary>
        /// 获取发往设备的继电器检查命令
        /// </summary>
        /// <param name="TargetAddress">目设备地址</param>
        /// <param name="LocalAddress">本机地址</param>
        /// <returns></returns>
        public byte[] GetActiveTestGateCmd(uint TargetAddress, uint LocalAddress)
        {
            // Differs from GetReadTestGateCmd only in its function code, 0x21
            // (ACTION_ACTIVE_BUTTON_TEST_GATE2).
            string HexData = "3A                21 00 01 01   ";

            var cmd_bytes = HexStringToByte(HexData).ToList();
            cmd_bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            cmd_bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmd_bytes.Insert(5, PRODUCT_CODE);
            cmd_bytes.Add(CalcSum(cmd_bytes.ToArray()));
            return cmd_bytes.ToArray();
        }


        public Dictionary<string, uint> HandleTestGateResponse(byte[] Data, string ResultKey)
        {
            Dictionary<string, uint> RET = new Dictionary<string, uint>();

            // Only replies with function code 0x21, the code sent by GetActiveTestGateCmd, pass
            // this check. A reply carrying 0x3F fails and yields null. As in the wireless test,
            // success stores 1.
            if (CheckReceiceData(Data, ACTION_ACTIVE_BUTTON_TEST_GATE2)[KEY_DATA_IS_CORRECT] == "true")
            {
                uint Result = 1;

                RET.Add(ResultKey, Result);
                return RET;
            }
            else
            {
                return null;
            }
        }
        #endregion

    }
}
