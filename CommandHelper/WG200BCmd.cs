/*
 * Builds request frames for a device bound to product code 0x03 and parses its replies, using the
 * framing helpers inherited from CYNOREL200ACmd. Each Get...Cmd method starts from a spaced hex
 * template and splices in the two-byte target and local addresses. It then inserts an action byte
 * where the template leaves a gap, appends any payload, and ends with a CalcSum checksum over
 * every earlier byte. The response methods first validate the reply, either through the
 * product-code-bound CheckReceiceData or, for temperature, by a length test alone. They then read
 * fixed offsets from index 10 on and return strings, or null when the reply is rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// 读取温度
    /// 读取模拟量输入状态
    /// 读取模拟量输出参数
    /// 设置模拟量输出参数
    /// </summary>
    public class WG200BCmd : CYNOREL200ACmd
    {
        /// <summary>
        /// 读取采样模式
        /// </summary>
        public const int ACTION_READ_ADParam = 85;
        /// <summary>
        /// 写入采样模式
        /// </summary>
        public const int ACTION_WRITE_ADParam = 117;
        /// <summary>
        /// 读取温度
        /// </summary>
        public const int ACTION_READ_Temperature = 72;
        public const int ACTION_READ_INPUTSTATE10 = 73;

        /// <summary>
        /// 遥控器的产品代码
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x03;//WG200B

        /// <summary>
        /// Hides the base overload rather than overriding it, so calls made through a
        /// CYNOREL200ACmd-typed reference still reach the base version; here the product code 0x03
        /// is always supplied.
        /// </summary>
        public new Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }

        #region 读取温度

        public byte[] GetReadTemperatureCmd(uint TargetAddress, uint LocalAddress)
        {
            // The byte 0x48 equals ACTION_READ_Temperature (72) and is already in the template, so
            // unlike the other builders this one inserts no action byte.
            string tempCmd = @"3A             03 48 00 01 01   ";//示例命令
            // 初始化命令列表
            List<byte> cmdList = HexStringToByte(tempCmd).ToList();
            // 替换控制器地址
            cmdList.InsertRange(1, ULongToByte(TargetAddress, 2));
            // 替换遥控器地址
            cmdList.InsertRange(3, ULongToByte(LocalAddress, 2));
            // The checksum covers every byte added so far, so it has to be appended after all
            // insertions.
            cmdList.Add(CalcSum(cmdList.ToArray()));
            return cmdList.ToArray();
        }

        public string ReadTemperatureResponse(byte[] data, string CountKey)
        {
            try
            {
                double value = 0;
                // Only a 13-byte reply is accepted, and no frame or checksum check is made here;
                // the raw value from bytes 10 and 11 is scaled by 1/10, so a raw 253 yields
                // "25.3".
                if (data.Length == 13)
                {
                    value = (BytesToUInt(0, 0, data[10], data[11])) / 10.0;
                }
                return data.Length == 13 ? value.ToString() : null;
            }
            catch (Exception)
            {
                // Any exception, such as one from null data, is reported as null, the same result
                // as a wrong length.
                return null;
            }
        }

        #endregion

        #region 读取数字量输入状态

        public byte[] GetReadInputStateCmd10(uint TargetAddress, uint LocalAddress, uint xh)
        {
            string tempCmd = @"3A             03    00 01   ";//示例命令
            // 初始化命令列表
            List<byte> cmdList = HexStringToByte(tempCmd).ToList();
            // 替换控制器地址
            cmdList.InsertRange(1, ULongToByte(TargetAddress, 2));
            // 替换遥控器地址
            cmdList.InsertRange(3, ULongToByte(LocalAddress, 2));
            // With the four address bytes in place, index 6 falls just after the 03 byte, so
            // action 73 sits between 03 and the 00 01 pair; index 9 is then the end of the list,
            // so xh follows 01 as one byte.
            cmdList.InsertRange(6, ULongToByte(ACTION_READ_INPUTSTATE10, 1));
            cmdList.InsertRange(9, ULongToByte(xh, 1));
            cmdList.Add(CalcSum(cmdList.ToArray()));
            return cmdList.ToArray();
        }

        #endregion

        #region 读取数字量输出参数

        public Dictionary<string, string> HandleReadOutputParamCmdResponse(byte[] data, string SaveFlagKey, string TwinkONKey, string TwinkOFFKey)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (CheckReceiceData(data, (byte)ACTION_READ_OUTPUTSTATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                //数组切除报头
                byte[] giveOutStateData = null;
                // A byte 9 of 0x13 selects the long form of six three-byte groups (18 bytes); any
                // other value reads a single group.
                if (data[9] == 0x13)
                {
                    giveOutStateData = data.Skip(10).Take(18).ToArray();
                }
                else
                {
                    giveOutStateData = data.Skip(10).Take(3).ToArray();
                }
                
                string SaveFlag = "";
                string TwinkON = "";
                string TwinkOFF = "";
                // Each group holds a save flag, an on time and an off time, the last two in
                // tenths; groups are comma-joined with no trailing comma, so bytes 01 05 0A give
                // "1", "0.5" and "1". A partial trailing group, which Take leaves when data is
                // short, rejects the whole reply with null.
                for (uint i = 0; i < giveOutStateData?.Count(); i += 3)
                {
                    if (i + 2 >= giveOutStateData?.Count())
                    {
                        return null;
                    }
                    SaveFlag += this.BytesToUInt(0x00, 0x00, 0x00, giveOutStateData[i]);
                    TwinkON += (this.BytesToUInt(0x00, 0x00, 0x00, giveOutStateData[i + 1]) / 10.0);
                    TwinkOFF += (this.BytesToUInt(0x00, 0x00, 0x00, giveOutStateData[i + 2]) / 10.0);
                    if (i + 3 >= giveOutStateData?.Count())
                    {
                        continue;
                    }
                    SaveFlag += ",";
                    TwinkON += ",";
                    TwinkOFF += ",";
                }

                // Add throws if any two of the three key arguments are equal.
                dict.Add(SaveFlagKey, SaveFlag);
                dict.Add(TwinkONKey, TwinkON);
                dict.Add(TwinkOFFKey, TwinkOFF);

                return dict;
            }

            return null;

        }

        #endregion

        #region 读取模拟量输出参数和采样模式

        /// <summary>
        /// 0x23	读模拟量输出参数   读AD转换参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <returns></returns>
        public byte[] GetReadADParamCmd(uint TargetAddress, uint LocalAddress)
        {
            string tempCmd = @"3A             03    00 01 23   ";//示例命令
            // 初始化命令列表
            List<byte> cmdList = HexStringToByte(tempCmd).ToList();
            // 替换控制器地址
            cmdList.InsertRange(1, ULongToByte(TargetAddress, 2));
            // 替换遥控器地址
            cmdList.InsertRange(3, ULongToByte(LocalAddress, 2));
            // Action 85 lands between 03 and the 00 01 pair, so the frame ends with 23 and then
            // the checksum.
            cmdList.InsertRange(6, ULongToByte(ACTION_READ_ADParam, 1));
            cmdList.Add(CalcSum(cmdList.ToArray()));
            return cmdList.ToArray();
        }

        /// <summary>
        /// 生成写入采样模型的命令
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="ADCollectionModel">采样模型</param>
        /// <returns></returns>
        public byte[] GetWriteADParamCmd(uint TargetAddress, uint LocalAddress, uint ADCollectionModel)
        {
            // Same layout as the read frame but with 00 02 before 23, action 117 inserted at index
            // 6, and the model byte added after 23.
            string tempCmd = @"3A             03    00 02 23      ";//示例命令
            // 初始化命令列表
            List<byte> cmdList = HexStringToByte(tempCmd).ToList();
            // 替换控制器地址
            cmdList.InsertRange(1, ULongToByte(TargetAddress, 2));
            // 替换遥控器地址
            cmdList.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmdList.InsertRange(6, ULongToByte(ACTION_WRITE_ADParam, 1));
            // The cast keeps only the low byte, so a model of 258 is sent as 2.
            cmdList.Add((byte)ADCollectionModel);
            cmdList.Add(CalcSum(cmdList.ToArray()));
            return cmdList.ToArray();
        }




        #endregion
    }
}
