/*
 * Builds and parses the byte frames exchanged with a CYNOREL200A device. Each Get...Cmd method
 * assembles a frame in this order: start byte 0x3A, a 2-byte target address, a 2-byte local
 * address, product code 0x03, a one-byte function code, a 2-byte length, the xh byte at index 9,
 * the payload from index 10, and a trailing CalcSum byte. Each Handle...Response method first
 * validates the reply through CheckReceiceData, which forwards to BaseCmd with the expected
 * function code and PRODUCT_CODE, and returns null if that fails. It then reads data[9] to choose
 * between a one-channel and an all-channel payload layout, and turns the payload into
 * comma-separated decimal strings (or a MountClass or bool) stored under caller-supplied keys.
 * Several reads share one function code and differ only in xh, so a caller must pair each handler
 * with the xh it actually sent. The class keeps no mutable state, and the string helpers at the
 * end return 0 when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommandHelper
{

    /// <summary>
    /// CYNOREL200A指令帮助类
    /// </summary>
    public class CYNOREL200ACmd:BaseCmd
    {
        /// <summary>
        /// Only CheckReceiceData reads this field to check replies; the command builders hard-code
        /// the same "03" in their hex strings, so the two must be changed together.
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x03;

        #region 读取射频卡功能代码
        //读取射频卡功能代码(Ox44=68)
        public const int ACTION_READ_CARD = 0x44;
        //读取射频卡计数用功能代码(Ox51=81)
        public const int ACTION_READ_CountParam = 0x51;
        //设置射频卡计数用功能代码(Ox71=113)
        public const int ACTION_WRITE_COUNTParam = 0x71;
        //读取IO口输入状态功能代码(Ox49=73)
        public const int ACTION_READ_INPUTSTATE = 0x49;
        //读取IO口输出状态功能代码(Ox4F=79)
        public const int ACTION_READ_OUTPUTSTATE = 0x4F;
        //写入IO口输出状态功能代码(Ox6F=111)
        public const int ACTION_WRITE_OUTPUTSTATE = 0x6F;
        //读取射频参数功能代码(Ox50=80)
        public const int ACTION_READ_RFPARAM = 0x50;
        //设置射频参数功能代码(Ox70=112)
        public const int ACTION_WRITE_RFPARAM = 0x70;
        //读取光电开关动作次数用时间功能代码(Ox21=33)
        public const int ACTION_READ_TEST = 0x21;
        #endregion

        #region 指令相关方法

        /// <summary>
        /// 校验返回数据
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="expectFuntionCode">期待的命令代码</param>
        /// <returns></returns>
        public new Dictionary<string,string> CheckReceiceData(byte[] data,byte? expectFuntionCode = null)
        {
            // Hides the base method so that every handler in this class checks the reply's product
            // code against 0x03 as well as the function code. Callers test the KEY_DATA_IS_CORRECT
            // entry of the returned dictionary against CORRECT_FLAGE.
            return base.CheckReceiceData(data, expectFuntionCode: expectFuntionCode, expectProductCode: PRODUCT_CODE);
        }

        #region 射频卡读取功能
        /// <summary>
        /// 读卡功能
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <returns></returns>
        public byte[] GetReadCardCmd(uint TargetAddress,uint LocalAddress,uint xh)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                     //信息长度
                + "01";                   //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            // The inserts must run in this order because each index counts the bytes added before
            // it. [3A,03,00,01] becomes [3A,T,T,03,00,01], then [3A,T,T,L,L,03,00,01], and the
            // function code at 6 makes 9 bytes. Index 9 is then the end, so xh lands after the 00
            // 01 length field.
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_READ_CARD, 1));
            temp.InsertRange(9, ULongToByte(xh, 1));
            // The check byte covers every earlier byte, including the 0x3A start byte, so it must
            // be appended after all other bytes are in place.
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 处理读卡返回指令
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="CardIdKey">射频1返回键值</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadCardCmdResponse(byte[] data, string CardIdKey)
        {
            Dictionary<string, string> responeData = new Dictionary<string, string>();

            // When the check fails the method returns null rather than an empty dictionary, so
            // callers must test for null before reading the key.
            if(CheckReceiceData(data, expectFuntionCode: ACTION_READ_CARD)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                string result = "";
                // Any xh other than 0x3 is decoded as a single 4-byte value from indexes 10 to 13.
                // Only 0x3 reads the wider 8-byte value.
                if (data[9] == 0x3) //返回的射频数据为8个字节长
                {
                    result = BytesToULong(data.Skip(10).Take(8).ToArray()).ToString();
                    responeData.Add(CardIdKey, result);
                }
                else
                {
                    result = BytesToUInt(data[10], data[11], data[12], data[13]).ToString();
                    responeData.Add(CardIdKey, result);
                }
                
                return responeData;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 计数功能设置与读取
        /// <summary>
        /// 读取计数功能
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <returns></returns>
        public byte[] GetReadCountParamCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            // Here the function code is part of the hex string, not inserted separately. After the
            // two address inserts it still ends up at index 6, so the frame layout matches
            // GetReadCardCmd.
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + ACTION_READ_CountParam.ToString("X2")     //命令代码(读计数值功能)
                + "00"                                      //信息长度
                + "01";                   //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            // The list is 9 bytes long at this point, so inserting at 9 appends xh directly after
            // the 00 01 length.
            temp.InsertRange(9, ULongToByte(xh, 1));
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 处理读取计数（计算结果）返回指令
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="CountKey">射频1返回键值</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadCountResponse(byte[] data, string CountKey)
        {
            Dictionary<string, string> responeData = new Dictionary<string, string>();

            // HandleReadCountParamResponse expects the same function code. This handler treats
            // data[9] == 0x9 as the all-channel reply, while the parameter handler uses 0x13.
            if (CheckReceiceData(data, expectFuntionCode: ACTION_READ_CountParam)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                string result = "";
                byte[] countData = null;
                if (data[9] == 0x9) //返回的数据为32个字节长（4组）
                {
                    countData = data.Skip(10).Take(32).ToArray();
                    // The loop walks the payload in 4-byte steps and joins the decoded values with
                    // commas, so 32 bytes give 8 values. If Take returns a length that is not a
                    // multiple of 4 because the reply was short, the guard hits the partial group
                    // and returns null instead of a truncated list.
                    for (uint i = 0; i < countData.Count(); i = i + 4)
                    {
                        if (i + 3 >= countData.Count())
                        {
                            return null;
                        }
                        result += BytesToUInt(countData[i], countData[i + 1], countData[i + 2], countData[i + 3]).ToString();
                        if ((i + 4) < countData.Count())
                        {
                            result += ",";
                        }

                    }
                    responeData.Add(CountKey, result);
                }
                else
                {
                    // For any other xh a single 4-byte value is read. The loop runs once and adds
                    // no comma.
                    countData = data.Skip(10).Take(4).ToArray();
                    for (uint i = 0; i < countData.Count(); i = i + 4)
                    {
                        if (i + 3 >= countData.Count())
                        {
                            return null;
                        }
                        result += BytesToUInt(countData[i], countData[i + 1], countData[i + 2], countData[i + 3]).ToString();
                        if ((i + 4) < countData.Count())
                        {
                            result += ",";
                        }
                    }

                    responeData.Add(CountKey, result);
                }

                return responeData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 处理读取计数参数值的返回指令
        /// </summary>
        /// <param name="data">返回指令</param>
        /// <param name="StepKey">计数设置值键值</param>
        /// <param name="DelayKey">延迟时间键值</param>
        /// <param name="CloseKey">关闭时间键值</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadCountParamResponse(byte[] data, string StepKey, string DelayKey, string CloseKey)
        {
            Dictionary<string, string> responeData = new Dictionary<string, string>();

            // The count parameters share the count read's function code. The data[9] test below
            // selects 8 groups for 0x13 and a single group for anything else.
            if (CheckReceiceData(data, expectFuntionCode: ACTION_READ_CountParam)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                string stepResult = "";
                string delayResult = "";
                string closeResult = "";
                byte[] countData = null;
                // The 48 bytes are 8 groups of 6: 2 bytes of step value, 2 of delay, then 2 of
                // close time.
                if (data[9] == 0x13) //返回的数据为48个字节长（8组）
                {
                    countData = data.Skip(10).Take(48).ToArray();
                    for (uint i = 0; i < countData.Count(); i = i + 6)
                    {
                        if (i + 5 >= countData.Count())
                        {
                            return null;
                        }
                        // Each field is 2 bytes, preceded by two zero bytes when passed to
                        // BytesToUInt, which limits it to an unsigned 16-bit range of 0 to 65535.
                        // The step value is not scaled.
                        stepResult += BytesToUInt(0x00, 0x00, countData[i], countData[i + 1]).ToString();
                        // Delay and close are carried in hundredths, so a raw 29 is shown as 0.29.
                        // GetWriteCountParamCmd multiplies by 100 to produce the same encoding.
                        delayResult += (BytesToUInt(0x00, 0x00, countData[i + 2], countData[i + 3])/100.0).ToString();
                        closeResult += (BytesToUInt(0x00, 0x00, countData[i + 4], countData[i + 5])/100.0).ToString();
                        if ((i + 6) < countData.Count())
                        {
                            stepResult += ",";
                            delayResult += ",";
                            closeResult += ",";
                        }

                    }
                }
                else
                {
                    // Any xh other than 0x13 reads a single 6-byte group, which gives one value
                    // per key.
                    countData = data.Skip(10).Take(6).ToArray();
                    for (uint i = 0; i < countData.Count(); i = i + 6)
                    {
                        if (i + 5 >= countData.Count())
                        {
                            return null;
                        }
                        stepResult += BytesToUInt(0x00, 0x00, countData[i], countData[i + 1]).ToString();
                        delayResult += (BytesToUInt(0x00, 0x00, countData[i + 2], countData[i + 3]) / 100.0).ToString();
                        closeResult += (BytesToUInt(0x00, 0x00, countData[i + 4], countData[i + 5]) / 100.0).ToString();
                        if ((i + 6) < countData.Count())
                        {
                            stepResult += ",";
                            delayResult += ",";
                            closeResult += ",";
                        }

                    }
                }

                // The three keys must differ, since Dictionary.Add throws ArgumentException when a
                // key repeats.
                responeData.Add(StepKey, stepResult);
                responeData.Add(DelayKey, delayResult);
                responeData.Add(CloseKey, closeResult);

                return responeData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 设置计数功能
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <param name="CountValues">计数功能设置值数组</param>
        /// <returns></returns>
        public byte[] GetWriteCountCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] CountValues)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00";                    //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_WRITE_COUNTParam, 1));
            // The length byte counts xh plus the payload: 0x21 = 33 = 1 + 8×4 for all eight
            // counts, and 0x05 = 1 + 4 for one count.
            int writelength = (xh == 0x09) ? 0x21 : 0x05;
            temp.InsertRange(8, ULongToByte((uint)writelength, 1));
            temp.InsertRange(9, ULongToByte(xh, 1));
            uint[] countValuesArray = null;
            // With xh 0x09 exactly 8 values are sent. Fewer inputs leave the remaining slots at 0,
            // and inputs beyond the eighth are dropped.
            if (xh == 0x09) //一次性设置8组计数参数
            {
                countValuesArray = new uint[8];
                CountValues.Take(8).ToArray().CopyTo(countValuesArray, 0);
            }
            else
            {
                countValuesArray = new uint[1];
                // In the single-value case, a null or empty array sends 0.
                countValuesArray[0] = CountValues == null || CountValues.Count() < 1 ? 0 : CountValues[0];
            }

            int pos = 0;
            // Each count takes 4 bytes. Because 10 + pos always equals the list's current length,
            // every insert appends, and the values stay in array order.
            for(uint i = 0 ; i < countValuesArray.Count(); i++)
            {
                temp.InsertRange(10 + pos,ULongToByte(countValuesArray[i],4));
                pos += 4;
            }

            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 设置计数功能
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <param name="StepValues">计数设置值数组</param>
        /// <param name="DelayValues">延迟时间</param>
        /// <param name="CloseValues">关闭时间</param>
        /// <returns></returns>
        public byte[] GetWriteCountParamCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] StepValues, double[] DelayValues,double[] CloseValues)
        {
            DelayValues = DelayValues?.ToArray(); //换算在副本上进行，不改动调用方的数组
            CloseValues = CloseValues?.ToArray();
            // Scales to the hundredths the device field holds, matching the /100.0 in
            // HandleReadCountParamResponse; for example 1.5 becomes 150.
            for (int i = 0; DelayValues != null && i < DelayValues.Count(); i++)
            {
                DelayValues[i] = Math.Round(DelayValues[i]*100); //四舍五入，否则0.29*100转uint为28
            }

            for (int i = 0; CloseValues != null && i < CloseValues.Count(); i++)
            {
                CloseValues[i] = Math.Round(CloseValues[i]*100);
            }
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00";                    //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_WRITE_COUNTParam, 1));
            // 0x31 = 49 = 1 + 8×6 for eight step/delay/close groups, and 0x07 = 1 + 6 for one
            // group.
            int writelength = (xh == 0x13) ? 0x31 : 0x07;
            temp.InsertRange(8, ULongToByte((uint)writelength, 1));
            temp.InsertRange(9, ULongToByte(xh, 1));
            uint[] countValuesArray = null;
            double[] delayValuesArray = null;
            double[] closeValuesArray = null;
            // xh 0x13 sends 8 groups, padded with zeros or cut to 8, using the already-scaled
            // delay and close copies.
            if (xh == 0x13) //一次性设置8组计数参数
            {
                countValuesArray = new uint[8];
                delayValuesArray = new double[8];
                closeValuesArray = new double[8];
                StepValues.Take(8).ToArray().CopyTo(countValuesArray, 0);
                DelayValues.Take(8).ToArray().CopyTo(delayValuesArray, 0);
                CloseValues.Take(8).ToArray().CopyTo(closeValuesArray, 0);
            }
            else
            {
                countValuesArray = new uint[1];
                delayValuesArray = new double[1];
                closeValuesArray = new double[1];
                countValuesArray[0] = StepValues == null || StepValues.Count() < 1 ? 0 : StepValues[0];
                // The delay and close values were rounded above, so the uint cast keeps the whole
                // number unchanged; for example 29.0 becomes 29.
                delayValuesArray[0] = DelayValues == null || DelayValues.Count() < 1 ? 0 : (uint)DelayValues[0];
                closeValuesArray[0] = CloseValues == null || CloseValues.Count() < 1 ? 0 : (uint)CloseValues[0];
            }

            int pos = 0;
            for (uint i = 0; i < countValuesArray.Count(); i++)
            {
                // Each group is written as step, delay, close, 2 bytes each, which is the order
                // HandleReadCountParamResponse decodes. Every insert lands at the list's end.
                temp.InsertRange(10 + pos, ULongToByte(countValuesArray[i], 2));
                pos += 2;
                temp.InsertRange(10 + pos, ULongToByte((uint)delayValuesArray[i], 2));
                pos += 2;
                temp.InsertRange(10 + pos, ULongToByte((uint)closeValuesArray[i], 2));
                pos += 2;
            }

            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }
        #endregion

        #region IO输出功能设置与读取
        /// <summary>
        /// 读取输入信号状态
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <returns></returns>
        public byte[] GetReadInputStateCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                     //信息长度
                + "01";                   //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_READ_INPUTSTATE, 1));
            temp.InsertRange(9, ULongToByte(xh, 1));
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 处理读取输入信号状态返回指令
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="InputStateKey">输入信号状态返回键值</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadInputStateCmdResponse(byte[] data,string InputStateKey)
        {
            Dictionary<string, string> responeData = new Dictionary<string, string>();

            if (CheckReceiceData(data, expectFuntionCode: (byte)ACTION_READ_INPUTSTATE)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                byte[] stateData = null;
                // xh 0x17 returns 16 port bytes, one per port. Any other xh is read as a single
                // port byte.
                if (data[9] == 0x17)    //返回16个端口状态
                {
                    stateData = data.Skip(10).Take(16).ToArray();
                }
                else   //返回1个端口状态
                {
                    stateData = data.Skip(10).Take(1).ToArray();
                }

                string result = "";
                for (uint i = 0; i < stateData.Count(); i++)
                {
                    // Each port byte is shown as its decimal value (0 to 255) followed by a comma,
                    // except after the last; for example bytes 01 00 give "1,0".
                    result += BytesToUInt(0x00, 0x00, 0x00, stateData[i]).ToString();
                    if (i < stateData.Count() - 1)
                        {
                            result += ",";
                        }

                }
                responeData.Add(InputStateKey, result);

                return responeData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 读取输出状态
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <returns></returns>
        public byte[] GetReadOutputStateParamCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                     //信息长度
                + "01";                   //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_READ_OUTPUTSTATE, 1));
            temp.InsertRange(9, ULongToByte(xh, 1));
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 处理读取输出状态返回指令
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="OutputStateKey">输出信号状态返回键值</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadOutputStateCmdResponse(byte[] data, string OutputStateKey)
        {
            Dictionary<string, string> responeData = new Dictionary<string, string>();

            if (CheckReceiceData(data, expectFuntionCode: (byte)ACTION_READ_OUTPUTSTATE)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                byte[] stateData = null;
                // xh 0x9 means 8 output ports. HandleReadOutputParamCmdResponse uses the same
                // function code with xh 0x13 for the parameter block.
                if (data[9] == 0x9)    //返回8个端口状态
                {
                    stateData = data.Skip(10).Take(8).ToArray();
                }
                else   //返回1个端口状态
                {
                    stateData = data.Skip(10).Take(1).ToArray();
                }
                
                string result = "";
                for (uint i = 0; i < stateData.Count(); i++)
                {
                    result += BytesToUInt(0x00, 0x00, 0x00, stateData[i]).ToString();

                    if (i < stateData.Count() - 1)
                    {
                        result += ",";
                    }

                }
                responeData.Add(OutputStateKey, result);

                return responeData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 处理读取出力状态参数的返回指令
        /// </summary>
        /// <param name="data">返回指令</param>
        /// <param name="SaveFlagKey">保存标示键值</param>
        /// <param name="TwinkONKey">亮ON时间键值</param>
        /// <param name="TwinkOFFKey">灭OFF时间键值</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadOutputParamCmdResponse(byte[] data,string SaveFlagKey,string TwinkONKey,string TwinkOFFKey)
        {
            Dictionary<string, string> responeData = new Dictionary<string, string>();

            if (CheckReceiceData(data, expectFuntionCode: (byte)ACTION_READ_OUTPUTSTATE)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                byte[] paramData = null;
                // xh 0x13 returns 8 groups of 3 bytes: save flag, ON time, OFF time. Any other xh
                // returns one group.
                if (data[9] == 0x13)    //返回8个端口状态
                {
                    paramData = data.Skip(10).Take(8*3).ToArray();  //8个端口，其中每个端口数据长度为3
                }
                else   //返回1个端口状态
                {
                    paramData = data.Skip(10).Take(3).ToArray();
                }

                string saveResult = "";
                string twinkONResult = "";
                string twinkOFFResult = "";
                // The loop steps 3 bytes at a time. A short reply leaves a partial group, which
                // returns null. The ON and OFF bytes are in tenths, so a raw 5 is shown as 0.5.
                for (uint i = 0; i < paramData.Count(); i = i+3)
                {
                    if (i + 2 >= paramData.Count())
                    {
                        return null;
                    }
                    saveResult += BytesToUInt(0x00, 0x00, 0x00, paramData[i]).ToString();
                    twinkONResult += (BytesToUInt(0x00, 0x00, 0x00, paramData[i+1]) / 10.0).ToString();
                    twinkOFFResult += (BytesToUInt(0x00, 0x00, 0x00, paramData[i+2]) / 10.0).ToString();

                    if (i+3 < paramData.Count())
                    {
                        saveResult += ",";
                        twinkONResult += ",";
                        twinkOFFResult += ",";
                    }
                }
                responeData.Add(SaveFlagKey, saveResult);
                responeData.Add(TwinkONKey, twinkONResult);
                responeData.Add(TwinkOFFKey, twinkOFFResult);

                return responeData;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// 设置输出状态
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <param name="CountValues">输出状态设置值数组</param>
        /// <returns></returns>
        public byte[] GetWriteOutputStateCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] CountValues)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00";                    //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_WRITE_OUTPUTSTATE, 1));
            // The length byte counts xh plus one byte per port: 0x09 = 1 + 8, and 0x02 = 1 + 1.
            int writelength = (xh == 0x09) ? 0x09 : 0x02;
            temp.InsertRange(8, ULongToByte((uint)writelength, 1));
            temp.InsertRange(9, ULongToByte(xh, 1));
            uint[] countValuesArray = null;
            if (xh == 0x09) //一次性设置8组输出状态
            {
                countValuesArray = new uint[8];
                CountValues.Take(8).ToArray().CopyTo(countValuesArray, 0);
            }
            else
            {
                countValuesArray = new uint[1];
                countValuesArray[0] = CountValues == null || CountValues.Count() < 1 ? 0 : CountValues[0];
            }

            // Each state goes out as a single byte. The insert index 10 + i is always the list's
            // end, so the bytes follow array order.
            for (int i = 0; i < countValuesArray.Count(); i++)
            {
                temp.InsertRange(10 + i, ULongToByte(countValuesArray[i], 1));
            }

            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 设置输出参数
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <param name="SaveFlagValues">保存标示数组</param>
        /// <param name="TwinkONValues">亮ON时间</param>
        /// <param name="TwinkOFFValues">灭OFF时间</param>
        /// <returns></returns>
        public byte[] GetWriteOutputParamCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] SaveFlagValues, double[] TwinkONValues, double[] TwinkOFFValues)
        {
            TwinkONValues = TwinkONValues?.ToArray(); //换算在副本上进行，不改动调用方的数组
            TwinkOFFValues = TwinkOFFValues?.ToArray();
            // Scales to the tenths the device stores, matching the /10.0 in
            // HandleReadOutputParamCmdResponse; for example 1.2 becomes 12.
            for (int i = 0; TwinkONValues != null && i < TwinkONValues.Count(); i++)
            {
                TwinkONValues[i] = Math.Round(TwinkONValues[i] * 10); //四舍五入，否则0.29*10转uint为2
            }

            for (int i = 0; TwinkOFFValues != null && i < TwinkOFFValues.Count(); i++)
            {
                TwinkOFFValues[i] = Math.Round(TwinkOFFValues[i] * 10);
            }
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00";                    //信息长度
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_WRITE_OUTPUTSTATE, 1));
            // 0x19 = 25 = 1 + 8×3 for eight flag/ON/OFF groups, and 0x04 = 1 + 3 for one group.
            int writelength = (xh == 0x13) ? 0x19 : 0x04;
            temp.InsertRange(8, ULongToByte((uint)writelength, 1));
            temp.InsertRange(9, ULongToByte(xh, 1));
            uint[] saveFlagArray = null;
            double[] twinkONValuesArray = null;
            double[] twinkOFFvaluesArray = null;
            // xh 0x13 sends 8 groups, padded with zeros or cut to 8. Any other xh sends the first
            // element of each array, with 0 standing in for a null or empty array.
            if (xh == 0x13) //一次性设置8组输出参数
            {
                saveFlagArray = new uint[8];
                twinkONValuesArray = new double[8];
                twinkOFFvaluesArray = new double[8];
                SaveFlagValues.Take(8).ToArray().CopyTo(saveFlagArray, 0);
                TwinkONValues.Take(8).ToArray().CopyTo(twinkONValuesArray, 0);
                TwinkOFFValues.Take(8).ToArray().CopyTo(twinkOFFvaluesArray, 0);
            }
            else
            {
                saveFlagArray = new uint[1];
                twinkONValuesArray = new double[1];
                twinkOFFvaluesArray = new double[1];
                saveFlagArray[0] = SaveFlagValues == null || SaveFlagValues.Count() < 1 ? 0 : SaveFlagValues[0];
                twinkONValuesArray[0] = TwinkONValues == null || TwinkONValues.Count() < 1 ? 0 : TwinkONValues[0];
                twinkOFFvaluesArray[0] = TwinkOFFValues == null || TwinkOFFValues.Count() < 1 ? 0 : TwinkOFFValues[0];
            }

            int pos = 0;
            for (uint i = 0; i < saveFlagArray.Count(); i++)
            {
                // Each group is flag, ON, OFF, one byte each, which matches the 3-byte groups
                // HandleReadOutputParamCmdResponse reads.
                temp.InsertRange(10 + pos, ULongToByte(saveFlagArray[i], 1));
                pos += 1;
                temp.InsertRange(10 + pos, ULongToByte((uint)twinkONValuesArray[i], 1));
                pos += 1;
                temp.InsertRange(10 + pos, ULongToByte((uint)twinkOFFvaluesArray[i], 1));
                pos += 1;
            }

            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }
        
        #endregion

        #region 射频参数设置与读取
        /// <summary>
        /// 读取射频参数
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <returns></returns>
        public byte[] GetReadRFParamCmd(uint TargetAddress, uint LocalAddress)
        {
            // The RF read takes no xh argument. The fixed 07 at the end of the string ends up at
            // index 9 after the three inserts.
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                  //信息长度
                + "01"                     //信息长度
                + "07";                    //序号
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            // Inserting at 6 places the function code ahead of the 00 01 07 tail. The mount read
            // uses the same layout with 08 in place of 07.
            temp.InsertRange(6, ULongToByte(ACTION_READ_RFPARAM, 1));
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 处理读取射频参数返回指令
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="RFParamKey">射频参数返回键值</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadRFParamCmdResponse(byte[] data, string RFParamKey)
        {
            Dictionary<string, string> responeData = new Dictionary<string, string>();

            if (CheckReceiceData(data, expectFuntionCode: (byte)ACTION_READ_RFPARAM)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                byte[] RFParam = data.Skip(10).Take(3).ToArray();
                // A payload of fewer than three bytes gives null. Otherwise the three bytes are
                // joined as decimal values in the byte order GetWriteRFParamCmd sends switch,
                // channel and power.
                if (RFParam != null && RFParam.Count() < 3)
                {
                    return null;
                }

                string result = RFParam[0].ToString() + "," + RFParam[1].ToString() + "," + RFParam[2].ToString();

                responeData.Add(RFParamKey, result);

                return responeData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 设置射频参数
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="RFSwitch">射频开关</param>
        /// <param name="RFChannel">射频信道</param>
        /// <param name="RFPower">射频功率</param>
        /// <returns></returns>
        public byte[] GetWriteRFParamCmd(uint TargetAddress, uint LocalAddress, uint RFSwitch, uint RFChannel, uint RFPower)
        {
            // The length 04 covers xh plus the three payload bytes.
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                  //信息长度
                + "04"                     //信息长度
                + "07";                   //序号
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_WRITE_RFPARAM, 1));

            // After the function code insert the list is exactly 10 bytes, so indexes 10, 11 and
            // 12 append the three values in order.
            temp.InsertRange(10, ULongToByte(RFSwitch, 1));
            temp.InsertRange(11, ULongToByte(RFChannel, 1));
            temp.InsertRange(12, ULongToByte(RFPower, 1));
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }
        #endregion

        #region 安装参数设置功能
        /// <summary>
        /// 读取安装参数
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <returns></returns>
        public byte[] GetReadMountCmd(uint TargetAddress, uint LocalAddress)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                  //信息长度
                + "01"                     //信息长度
                + "08";                    //序号
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            // The mount parameters share function code 0x50 with the RF parameters. Only the 08 at
            // index 9 tells the device which block to return.
            temp.InsertRange(6, ULongToByte(ACTION_READ_RFPARAM, 1));
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 处理读取安装参数返回指令
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="MountParamKey">安装参数返回键值</param>
        /// <returns></returns>
        public Dictionary<string, MountClass> HandleReadMountCmdResponse(byte[] data, string MountParamKey)
        {
            Dictionary<string, MountClass> responeData = new Dictionary<string, MountClass>();

            // The reply is checked against the RF read code, consistent with how GetReadMountCmd
            // sends it.
            if (CheckReceiceData(data, expectFuntionCode: (byte)ACTION_READ_RFPARAM)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                // The block is 13 bytes, one per field, in the order the fields are assigned
                // below; a shorter payload gives null.
                byte[] MountParamArray = data.Skip(10).Take(13).ToArray();

                if (MountParamArray != null && MountParamArray.Count() < 13)
                {
                    return null;
                }

                MountClass model = new MountClass();
                model.Protocol = MountParamArray[0];
                // CycleTime, PollDelay and PollReceive arrive in tenths, so a raw 25 becomes 2.5.
                // All other fields are copied as raw byte values.
                model.CycleTime = MountParamArray[1] / 10.0f;
                model.EqupmentFlag = MountParamArray[2];
                model.EqupmentVersion = MountParamArray[3];
                model.EqupmentNums = MountParamArray[4];
                model.CommInterface = MountParamArray[5];
                model.CommMothed = MountParamArray[6];
                model.PollDelay = MountParamArray[7] / 10.0f;
                model.PollReceive = MountParamArray[8] / 10.0f;
                model.BaudRate = MountParamArray[9];
                model.CheckDigit = MountParamArray[10];
                model.DataBits = MountParamArray[11];
                model.StopBits = MountParamArray[12];

                responeData.Add(MountParamKey, model);

                return responeData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 设置安装参数
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="MountParamvalues">安装参数</param>
        /// <returns></returns>
        public byte[] GetWriteMountCmd(uint TargetAddress, uint LocalAddress,MountClass MountParamvalues)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                  //信息长度
                + "0E"                     //信息长度
                + "08";                   //序号
            // The length 0x0E = 14 covers xh plus the 13 field bytes. The field inserts from index
            // 10 onward each append in the same order HandleReadMountCmdResponse reads them.
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_WRITE_RFPARAM, 1));

            temp.InsertRange(10, ULongToByte(MountParamvalues.Protocol, 1));
            // The tenths fields are converted with a plain cast, which drops any fraction: a value
            // of 2.56 gives 25.6 and is sent as 25.
            temp.InsertRange(11, ULongToByte((uint)(MountParamvalues.CycleTime * 10), 1));
            temp.InsertRange(12, ULongToByte(MountParamvalues.EqupmentFlag, 1));
            temp.InsertRange(13, ULongToByte(MountParamvalues.EqupmentVersion, 1));
            temp.InsertRange(14, ULongToByte(MountParamvalues.EqupmentNums, 1));
            temp.InsertRange(15, ULongToByte(MountParamvalues.CommInterface, 1));
            temp.InsertRange(16, ULongToByte(MountParamvalues.CommMothed, 1));
            temp.InsertRange(17, ULongToByte((uint)(MountParamvalues.PollDelay * 10), 1));
            temp.InsertRange(18, ULongToByte((uint)(MountParamvalues.PollReceive * 10), 1));
            temp.InsertRange(19, ULongToByte(MountParamvalues.BaudRate, 1));
            temp.InsertRange(20, ULongToByte(MountParamvalues.CheckDigit, 1));
            temp.InsertRange(21, ULongToByte(MountParamvalues.DataBits, 1));
            temp.InsertRange(22, ULongToByte(MountParamvalues.StopBits, 1));
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }
        #endregion

        #region 动作次数读取
        /// <summary>
        /// 读取光电开关动作次数用时间功能
        /// </summary>
        /// <param name="TargetAddress">目标地址</param>
        /// <param name="LocalAddress">本地地址</param>
        /// <param name="xh">序号</param>
        /// <returns></returns>
        public byte[] GetReadTestCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            string handleOrderCmd = "3A"             //起始字"3A"
                + "03"                 //产品代码
                + "00"                  //信息长度
                + "01";                    //信息长度
                 //序号
            List<byte> temp = HexStringToByte(handleOrderCmd).ToList();
            temp.InsertRange(1, ULongToByte(TargetAddress, 2));
            temp.InsertRange(3, ULongToByte(LocalAddress, 2));
            temp.InsertRange(6, ULongToByte(ACTION_READ_TEST, 1));
            // The list holds 9 bytes here, so Add puts xh at index 9, the same position the other
            // builders reach with InsertRange(9, ...).
            temp.Add(ULongToByte(xh, 1)[0]);
            temp.Add(CalcSum(temp.ToArray()));   //计算异或校验值
            return temp.ToArray();
        }

        /// <summary>
        /// 处理读取动作次数返回指令
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="StateKey">状态返回键值</param>
        /// <returns></returns>
        public Dictionary<string, bool> HandleReadTestCmdResponse(byte[] data, string StateKey)
        {
            Dictionary<string, bool> responeData = new Dictionary<string, bool>();

            if (CheckReceiceData(data, expectFuntionCode: (byte)ACTION_READ_TEST)[KEY_DATA_IS_CORRECT] == CORRECT_FLAGE)
            {
                // Only the first payload byte is used; an empty payload gives null.
                byte[] MountParamArray = data.Skip(10).Take(1).ToArray();
                bool result = false;
                if (MountParamArray != null && MountParamArray.Count() < 1)
                {
                    return null;
                }
                // A payload byte of 0 maps to true, and any other value maps to false.
                if (MountParamArray[0] == 0)
                {
                    result = true;
                }
                responeData.Add(StateKey, result);

                return responeData;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #endregion
        #region 工具方法

        /// <summary>
        /// TryParse sets result to 0 on failure, so a null, empty or non-numeric string, or a
        /// negative value such as "-1", gives 0.
        /// </summary>
        public UInt32 strTouints(string str)
        {
            UInt32 result = 0;
            UInt32.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range input, so a real 0 cannot be told
        /// apart from a failed parse.
        /// </summary>
        public Int32 strToints(string str)
        {
            int result = 0;
            int.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// Only reports whether the text parses as an int; the parsed value is thrown away.
        /// </summary>
        public bool strIsInt(string str)
        {
            int result = 0;
            return int.TryParse(str, out result);
        }

        /// <summary>
        /// A failed parse gives 0.0. The text is parsed with the current culture's number format.
        /// </summary>
        public double strTodouble(string str)
        {
            double result = 0;
            double.TryParse(str, out result);
            return result;
        }

        public float strToFloat(string str)
        {
            float result = 0;
            float.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// Only reports whether the text parses as a float; the parsed value is thrown away.
        /// </summary>
        public bool strIsFloat(string str)
        {
            float result = 0;
            return float.TryParse(str, out result);
        }

        //字节转字符 
        public string byteToasc(byte[] data)
        {
            // A null array gives null. Otherwise the bytes are decoded as GB2312 text.
            return data == null ? null : Encoding.GetEncoding("gb2312").GetString(data);
        }

        //字符转字节
        public byte[] ascTobyte(string asc)
        {
            // Encodes with Encoding.Default rather than the gb2312 encoding that byteToasc decodes
            // with. A null string throws ArgumentNullException.
            return System.Text.Encoding.Default.GetBytes(asc);
        }

        #endregion
    }
}
