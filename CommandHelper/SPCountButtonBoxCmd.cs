/*
 * Builds request frames for a counting button box and parses its replies. Requests share one
 * layout: 0x3A, a two-byte target address and a two-byte local address, then a product code at 5
 * and a function code at 6. These are followed by a two-byte data count at 7–8, data from index 9,
 * and a CalcSum byte over all preceding bytes. The two address commands fill the address bytes
 * with FF and use PRODUCT_CODE1, while all other requests take caller addresses and PRODUCT_CODE2.
 * Each Handle method runs CheckReceiceData with the function code it expects, reads fixed offsets
 * from the reply and returns null when the check fails.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
///  app_uart.c接收的命令类
/// </summary>
namespace CommandHelper
{
    public class SPCountButtonBoxCmd : BaseCmd
    {
        /// <summary>
        /// 读取设备地址参数
        /// </summary>
        public const int ACTION_READ_DEVICE_ADRESS = 0x41;
        /// <summary>
        /// 设置设备地址参数
        /// </summary>
        public const int ACTION_WRITE_DEVICE_ADRESS = 0x61;

        /// <summary>
        /// 读取定时设置参数
        /// </summary>
        public const int ACTION_READ_DEVICE_VALUE = 0x43;
        /// <summary>
        /// 设置定时设置参数
        /// </summary>
        public const int ACTION_WRITE_DEVICE_VALUE = 0x63;
        /// <summary>
        ///  设备参数(当前步骤)
        /// </summary>
        public const int ACTION_READ_DEVICE_PARA = 0x50;

        /// <summary>
        ///  设备参数(当前步骤)
        /// </summary>
        public const int ACTION_WRITE_DEVICE_PARA = 0x70;

        /// <summary>
        /// 本设备的产品代码
        /// </summary>
        public readonly byte PRODUCT_CODE1 = 0xFF;

        /// <summary>
        /// 本设备的产品代码
        /// </summary>
        public readonly byte PRODUCT_CODE2 = 0x02;


        /// <summary>
        /// 验证解析数据的方法（Dictionaty<string,string> Result -  
        /// 【IsCorrect,IsCorrectReason】） 
        /// </summary>
        /// <param name="data"></param>
        /// <returns> Dictionaty<string,string> Result -
        /// 【IsCorrect,IsCorrectReason】 </returns>
        public override Dictionary<string, string> CheckReceiceData(
            byte[] data,
            byte? expectFuntionCode = null,
            byte? expectProductCode = null)
        {
            // Every path adds both keys, so callers can always index KEY_DATA_IS_CORRECT on the
            // result.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (data == null || data.Length == 0)
            {
                dic.Add(KEY_DATA_IS_CORRECT, "false");
                dic.Add(KEY_DATA_NOT_CORRECT_REASON, "数据为空");
                return dic;
            }
            // Replies must begin with 0x2A, unlike the 0x3A that starts the frames this class
            // builds.
            if (data.First() != 0x2A)
            {
                dic.Add(KEY_DATA_IS_CORRECT, "false");
                dic.Add(KEY_DATA_NOT_CORRECT_REASON, "数据首字节不为0x2A");
                return dic;
            }
            // The length test comes before the function code test so that data[6] exists; 7 bytes
            // is the shortest reply that gets this far.
            if (data.Length < 0x07)
            {
                dic.Add(KEY_DATA_IS_CORRECT, "false");
                dic.Add(KEY_DATA_NOT_CORRECT_REASON, "数据长度不匹配，数据长度不小于7");
                return dic;
            }
            // When expectFuntionCode is null the function byte is not compared.
            if (expectFuntionCode != null
                && data[6] != ((int)expectFuntionCode))
            {
                dic.Add(KEY_DATA_IS_CORRECT, "false");
                dic.Add(KEY_DATA_NOT_CORRECT_REASON,
                    string.Format("功能码不匹配，预期功能码 - {0}，实际功能码 - {1}",
                    expectFuntionCode, data[6]));
                return dic;
            }
            // The sum covers every byte except the last, including the leading 0x2A, and must
            // equal that last byte.
            int sum = CalcSum(data.Take(data.Length - 1).ToArray());
            if (data.Last() != sum)
            {
                dic.Add(KEY_DATA_IS_CORRECT, "false");
                dic.Add(KEY_DATA_NOT_CORRECT_REASON,
                    string.Format("校验和不匹配，预期校验和 - {0}，实际校验和 - {1}",
                    sum, data.Last()));
                return dic;
            }

            dic.Add(KEY_DATA_IS_CORRECT, "true");
            dic.Add(KEY_DATA_NOT_CORRECT_REASON, "");
            return dic;
        }
        /// <summary>
        /// 设备读取设备地址的命令
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadDeviceAdressCmd()
        {
            // The template holds 3A FF FF FF FF 00 01 01. Inserting the product code at 5 and 0x41
            // at 6 gives 3A, four FF bytes, product, 0x41, count 00 01 and the data byte 01, ten
            // bytes in all, which are then summed.
            string HexData = "3A FF FF FF FF" + "       " + "00 01" + " 01   ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.Insert(5, PRODUCT_CODE1);
            dataList.Insert(6, ACTION_READ_DEVICE_ADRESS);
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析读取设备地址的响应
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDeviceAdress(
            byte[] data,
            string targetAddressKey,
            string localAddressKey)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            // The reply is checked against the same function code the request used; reading up to
            // index 13 assumes a reply longer than the 7 bytes the check requires.
            if (CheckReceiceData(data, ACTION_READ_DEVICE_ADRESS)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Target and local addresses come from 10–11 and 12–13, the positions
                // GetWriteDeviceAdressCmd writes. Zero fills the two leading BytesToUInt
                // arguments, and Dictionary.Add throws ArgumentException if both key strings are
                // equal.
                uint TargetAddress = BytesToUInt(0, 0, data[10], data[11]);
                uint LocalAddress = BytesToUInt(0, 0, data[12], data[13]);
                dic.Add(localAddressKey, LocalAddress);
                dic.Add(targetAddressKey, TargetAddress);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }
        /// <summary>
        /// 设备设置设备地址的命令
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteDeviceAdressCmd(uint TargetAddress, uint LocalAddress)
        {
            // Count 00 05 covers the data byte 01 at index 9 plus the two two-byte addresses. The
            // inserts run in index order so the local address at 12 lands after the target at 10.
            string HexData = "3A FF FF FF FF" + "       " + "00 05" + " 01     " + "          ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.Insert(5, PRODUCT_CODE1);
            dataList.Insert(6, ACTION_WRITE_DEVICE_ADRESS);
            dataList.InsertRange(10, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(12, ULongToByte(LocalAddress, 2));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 读取定时设置参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadDeviceValueCmd(uint TargetAddress, uint LocalAddress, uint XuHao)
        {
            // From 3A 00 01 the addresses go in at 1 and 3 and the codes at 5 and 6, which leaves
            // the count at 7–8. The serial byte inserted at 9 is therefore appended, and its cast
            // keeps only the low 8 bits.
            string HexData = "3A" + "                   " + "00 01" + "      ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Insert(5, PRODUCT_CODE2);
            dataList.Insert(6, ACTION_READ_DEVICE_VALUE);
            dataList.Insert(9, (byte)XuHao);
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析读取定时设置参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDeviceValue(
            byte[] data,
            string xuHaoKey,
            string valKey)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            if (CheckReceiceData(data, ACTION_READ_DEVICE_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                uint XuHao = (uint)data[9];
                // The value is the four-byte field at 10–13, the same field GetWriteDeviceValueCmd
                // fills.
                uint Val = BytesToUInt(data[10], data[11], data[12], data[13]);
                dic.Add(xuHaoKey, XuHao);
                dic.Add(valKey, Val);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }

        /// <summary>
        /// 解析读取计数步骤各步骤的定时设置参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDeviceValueAll(byte[] data, string xuHaoKey, string valKey1, string valKey2, string valKey3, string valKey4, string valKey5, string valKey6, string valKey7, string valKey8, string valKey9, string valKey10, string valKey11, string valKey12, string valKey13, string valKey14, string valKey15, string valKey16, string valKey17, string valKey18, string valKey19, string valKey20)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            // This uses the same function code as the single-value read. The four values are
            // consecutive four-byte fields at 10–13, 14–17, 18–21 and 22–25, so the reply needs
            // more than 26 bytes including its checksum.
            if (CheckReceiceData(data, ACTION_READ_DEVICE_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                uint XuHao = (uint)data[9];
                uint Val1 = BytesToUInt(data[10], data[11], data[12], data[13]);
                uint Val2 = BytesToUInt(data[14], data[15], data[16], data[17]);
                uint Val3 = BytesToUInt(data[18], data[19], data[20], data[21]);
                uint Val4 = BytesToUInt(data[22], data[23], data[24], data[25]);
                dic.Add(xuHaoKey, XuHao);
                dic.Add(valKey1, Val1);
                dic.Add(valKey2, Val2);
                dic.Add(valKey3, Val3);
                dic.Add(valKey4, Val4);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }

        /// <summary>
        /// 写入定时设置参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteDeviceValueCmd(uint TargetAddress, uint LocalAddress, uint XuHao, uint val1)
        {
            // Count 00 05 is the serial byte plus one four-byte value.
            string HexData = "3A" + "                   " + "00 05" + "               ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Insert(5, PRODUCT_CODE2);
            dataList.Insert(6, ACTION_WRITE_DEVICE_VALUE);
            dataList.Insert(9, (byte)XuHao);
            dataList.InsertRange(10, ULongToByte(val1, 4));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 写入定时设置参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteDeviceValueAllCmd(uint TargetAddress, uint LocalAddress, uint XuHao, uint val1, uint val2, uint val3, uint val4)
        {
            // Count 0x11 is 17: the serial byte plus four four-byte values placed at 10, 14, 18
            // and 22.
            string HexData = "3A" + "                   " + "00 11" + "                                          ";//是2的倍数
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Insert(5, PRODUCT_CODE2);
            dataList.Insert(6, ACTION_WRITE_DEVICE_VALUE);
            dataList.Insert(9, (byte)XuHao);
            dataList.InsertRange(10, ULongToByte(val1, 4));
            dataList.InsertRange(14, ULongToByte(val2, 4));
            dataList.InsertRange(18, ULongToByte(val3, 4));
            dataList.InsertRange(22, ULongToByte(val4, 4));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }
        /// <summary>
        /// 读取设备参数(当前步骤)
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadDeviceParaCmd(uint TargetAddress, uint LocalAddress, uint XuHao)
        {
            // The frame matches GetReadDeviceValueCmd except for the function code 0x50.
            string HexData = "3A" + "                   " + "00 01" + "      ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Insert(5, PRODUCT_CODE2);
            dataList.Insert(6, ACTION_READ_DEVICE_PARA);
            dataList.Insert(9, (byte)XuHao);
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析读取设备参数(当前步骤)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDevicePara(
            byte[] data,
            string xuHaoKey,
            string valKey1,
            string valKey2,
            string valKey3)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            if (CheckReceiceData(data, ACTION_READ_DEVICE_PARA)[KEY_DATA_IS_CORRECT] == "true")
            {
                uint XuHao = (uint)data[9];
                // Each of the three values is a two-byte field, at 10–11, 12–13 and 14–15, with
                // zero in the two leading BytesToUInt arguments.
                uint Val1 = BytesToUInt(0, 0, data[10], data[11]);
                uint Val2 = BytesToUInt(0, 0, data[12], data[13]);
                uint Val3 = BytesToUInt(0, 0, data[14], data[15]);
                dic.Add(xuHaoKey, XuHao);
                dic.Add(valKey1, Val1);
                dic.Add(valKey2, Val2);
                dic.Add(valKey3, Val3);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }
        /// <summary>
        /// 设备设置设备参数(当前步骤)
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteDeviceParaCmd(uint TargetAddress, uint LocalAddress, uint XuHao, uint val1, uint val2, uint val3)
        {
            // Count 00 07 is the serial byte plus three two-byte values, the layout
            // HandleReadDevicePara reads back.
            string HexData = "3A" + "                   " + "00 07" + "                        ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Insert(5, PRODUCT_CODE2);
            dataList.Insert(6, ACTION_WRITE_DEVICE_PARA);
            dataList.Insert(9, (byte)XuHao);
            dataList.InsertRange(10, ULongToByte(val1, 2));
            dataList.InsertRange(12, ULongToByte(val2, 2));
            dataList.InsertRange(14, ULongToByte(val3, 2));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }
    }
}
