/*
 * Builds request frames for a device's count, input, output and AD commands, and parses the reply
 * frames into string dictionaries, on top of BaseCmd. Each Get…Cmd method turns a hex template
 * into a byte list with HexStringToByte. It inserts the target and local addresses, the command
 * code and, in most cases, a length byte, the channel selector xh and the values at fixed
 * positions. It then appends a CalcSum checksum over everything before it. Each Handle…Response
 * method first passes the reply to CheckReceiceData with the expected command code and
 * PRODUCT_CODE. Only when that reports the frame correct does it read the data from offset 10,
 * laid out according to the byte at offset 9; otherwise it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    public class TALNEBEXCmd : BaseCmd
    {

        #region 类成员
        /// <summary>
        /// Passed to the base CheckReceiceData on every reply check, so replies are validated
        /// against product code 3.
        /// </summary>
        public readonly byte PRODUCT_CODE = 3; //产品码
        //---------------------------命令码----------------------------
        //读取光源器驱动计数参数
        public const int ACTION_READ_CountParam = 0x51;
        //设置光源器驱动计数参数
        public const int ACTION_WRITE_COUNTParam = 0x71;
        //读取光源器驱动输入状态
        public const int ACTION_READ_INPUTSTATE = 0x49;
        //读取光源器驱动输出状态
        public const int ACTION_READ_OUTPUTSTATE = 0x4F;
        //设置光源器驱动输出状态
        public const int ACTION_WRITE_OUTPUTSTATE = 0x6F;
        //读取光源器驱动输入AD值
        public const int ACTION_READ_ADVALUES = 0x55;
        //设置光源器驱动输入AD值参数
        public const int ACTION_WRITE_ADParam = 0x75;
        #endregion
        #region 数据解析
        //验证返回数据是否符合和载计算的要求,并返回解析的键值对
        public Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            // Fixes the product code argument so the Handle methods only supply the reply and the
            // command code they expect back.
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }
        #region 读取计数参数
        //获得读取计数参数指令
        public byte[] GetReadCountParamCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            //读取计数参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "51" + "00" + "01" +
            "            ";
            // The template converts to a list because the fields below are spliced in with
            // InsertRange, which a plain array cannot do.
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            // Insert positions are counted in the list as it stands after earlier inserts. The
            // target address must therefore go in before the local address, and both before the xh
            // insert at 9, or every later field lands at the wrong offset.
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            // xh is the channel selector: the reply handlers choose between the eight-channel and
            // single-channel layouts from the byte at offset 9.
            bytes.InsertRange(9, ULongToByte(xh, 1));
            #endregion
            #region 计算结尾校验和
            // The checksum is appended last so that it covers every field inserted above; adding
            // any field after this call would leave it out of the sum.
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        public Dictionary<string, string> HandleReadCountResponse(byte[] data, string CountKey)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Only a reply that the base check marks "true" for the count-parameter command is
            // parsed; any other outcome returns null, not an empty dictionary.
            if (CheckReceiceData(data, ACTION_READ_CountParam)[KEY_DATA_IS_CORRECT] == "true")
            {
                string Count = "";
                byte[] Counts = null;
                // Selector 0x09 at offset 9 means all channels: 32 bytes, eight 4-byte counts. Any
                // other selector reads one 4-byte count. Take stops early on a short reply instead
                // of throwing, and the loop below catches that.
                if (data[9] == 0x09)
                {
                    Counts = data.Skip(10).Take(32).ToArray();
                }
                else
                {
                    Counts = data.Skip(10).Take(4).ToArray();
                }
                // Steps four bytes at a time and builds a comma-joined list. With high byte first,
                // 00 00 01 2C gives "300", and eight counts give seven commas.
                for (uint i = 0; i < Counts?.Count(); i += 4)
                {
                    // If fewer than four bytes remain, the reply was shorter than its selector
                    // promised. For example, 30 bytes fail at i = 28, and the whole result is
                    // discarded as null instead of a partial list.
                    if ((i + 3) >= Counts.Count())
                        return null;
                    //高位字节在前
                    Count += BytesToUInt(Counts[i], Counts[i + 1], Counts[i + 2], Counts[i + 3]).ToString();
                    // Skipping the comma on the last group keeps the string free of a trailing
                    // separator.
                    if ((i + 4) >= Counts.Count())
                        continue;
                    Count += ",";
                }
                result.Add(CountKey, Count);
                return result;
            }
            return null;
        }
        /// <summary>
        /// Reads step, delay and close parameters for one channel or all channels from a
        /// count-parameter reply and returns them as three comma-joined strings under the caller's
        /// keys.
        /// </summary>
        public Dictionary<string, string> HandleReadCountParamResponse(byte[] data, string StepKey, string DelayKey, string CloseKey)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_CountParam)[KEY_DATA_IS_CORRECT] == "true")
            {
                string Step = "";
                string Delay = "";
                string Close = "";
                byte[] bytes = null;
                // Selector 0x13 (19, the same value that selects all channels in
                // GetWriteCountParamCmd) reads 48 bytes as eight 6-byte groups. Any other selector
                // reads one group of 6.
                if (data[9] == 0x13)
                {
                    bytes = data.Skip(10).Take(48).ToArray();
                }
                else
                {
                    bytes = data.Skip(10).Take(6).ToArray();
                }
                // Each group holds three high-byte-first 2-byte fields: step, delay and close. A
                // group with fewer than 6 bytes left makes the method return null.
                for (uint i = 0; i < bytes?.Count(); i += 6)
                {
                    if ((i + 5) >= bytes.Count())
                        return null;
                    //高位字节在前
                    Step += BytesToUInt(0, 0, bytes[i], bytes[i + 1]).ToString();
                    // Delay and close are sent as hundredths, so dividing by 100.0 restores the
                    // caller's units. Raw 00 1D is 29, which becomes 0.29, matching the ×100
                    // scaling in GetWriteCountParamCmd.
                    Delay += (BytesToUInt(0, 0, bytes[i + 2], bytes[i + 3]) / 100.0).ToString();
                    Close += (BytesToUInt(0, 0, bytes[i + 4], bytes[i + 5]) / 100.0).ToString();
                    if ((i + 6) >= bytes.Count())
                        continue;
                    Step += ",";
                    Delay += ",";
                    Close += ",";
                }
                result.Add(StepKey, Step);
                result.Add(DelayKey, Delay);
                result.Add(CloseKey, Close);
                return result;
            }
            return null;
        }
        //获得写入计数参数指令
        public byte[] GetWriteCountCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] CountValues)
        {
            //写入计数参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" +
            "    " + "       " +
            "     ";
            // Unlike the read template, the command code, length and selector are inserted here,
            // at positions 6, 8 and 9, in that order.
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_WRITE_COUNTParam, 1));
            // The length byte counts the selector plus the data: 0x21 = 33 = 1 + 8 × 4 for all
            // eight channels, and 5 = 1 + 4 for one channel.
            int Lc = xh == 9 ? 0x21 : 5;
            bytes.InsertRange(8, ULongToByte((uint)Lc, 1));
            bytes.InsertRange(9, ULongToByte(xh, 1));
            uint[] Count = null;
            // xh 9 selects the eight-channel layout. In that case CountValues must not be null,
            // because LINQ Take throws on a null source.
            if (xh == 9)
            {
                Count = new uint[8];
                // Only the first eight values are used. With fewer, the remaining slots keep their
                // default 0, so the frame always carries exactly eight counts.
                CountValues.Take(8).ToArray().CopyTo(Count, 0);
            }
            else
            {
                Count = new uint[1];
                // In the single-channel case a null or empty array sends a count of 0 instead of
                // throwing.
                Count[0] = CountValues != null && CountValues.Count() >= 1 ? CountValues[0] : 0;
            }
            int index = 0;
            // Each count takes 4 bytes right after the selector at 9. The offset grows by 4 per
            // value so the counts stay in input order: 10, 14, 18 and so on.
            for (int i = 0; i < Count.Count(); i++)
            {
                //高位字节在前
                bytes.InsertRange(10 + index, ULongToByte(Count[i], 4));
                index += 4;
            }
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        //获得写入计数参数值指令
        public byte[] GetWriteCountParamCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] StepValues, double[] DelayValues, double[] CloseValues)
        {
            #region *100
            // The arrays are replaced by their copies before scaling. The null-conditional keeps a
            // null input null, so the later checks still see it.
            DelayValues = DelayValues?.ToArray(); //换算在副本上进行，不改动调用方的数组
            CloseValues = CloseValues?.ToArray();
            for (int i = 0; i < DelayValues?.Count(); i++)
            {
                // Delays and close times travel as whole hundredths: 0.29 becomes 29 and is
                // written as a 2-byte value.
                DelayValues[i] = Math.Round(DelayValues[i] * 100); //四舍五入，否则0.29*100转uint为28
            }
            for (int i = 0; i < CloseValues?.Count(); i++)
            {
                CloseValues[i] = Math.Round(CloseValues[i] * 100);
            }
            #endregion
            //写入计数参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" +
            "    " + "       " +
            "     ";
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_WRITE_COUNTParam, 1));
            // Length 0x31 = 49 = 1 + 8 × 6 for eight channels of step, delay and close. 7 = 1 + 6
            // covers one channel.
            int Lc = xh == 19 ? 0x31 : 7;
            bytes.InsertRange(8, ULongToByte((uint)Lc, 1));
            bytes.InsertRange(9, ULongToByte(xh, 1));
            uint[] Step = null;
            double[] Delay = null;
            double[] Close = null;
            // xh 19 (0x13) selects all channels. All three arrays must then be non-null for Take,
            // and missing entries past their length are sent as 0.
            if (xh == 19)
            {
                Step = new uint[8];
                Delay = new double[8];
                Close = new double[8];
                StepValues.Take(8).ToArray().CopyTo(Step, 0);
                DelayValues.Take(8).ToArray().CopyTo(Delay, 0);
                CloseValues.Take(8).ToArray().CopyTo(Close, 0);
            }
            else
            {
                Step = new uint[1];
                Delay = new double[1];
                Close = new double[1];
                Step[0] = StepValues != null && StepValues.Count() >= 1 ? StepValues[0] : 0;
                // The values were already rounded above, so the cast to uint only drops the
                // fractional type. The result goes back into a double slot and is cast again when
                // written.
                Delay[0] = DelayValues != null && DelayValues.Count() >= 1 ? ((uint)DelayValues[0]) : 0;
                Close[0] = CloseValues != null && CloseValues.Count() >= 1 ? ((uint)CloseValues[0]) : 0;
            }
            int index = 0;
            // Fields are interleaved per channel (step, delay, close), each 2 bytes, so channel n
            // starts at offset 10 + 6n.
            for (int i = 0; i < Step.Count(); i++)
            {
                //高位字节在前
                bytes.InsertRange(10 + index, ULongToByte(Step[i], 2));
                index += 2;
                //高位字节在前
                bytes.InsertRange(10 + index, ULongToByte((uint)Delay[i], 2));
                index += 2;
                //高位字节在前
                bytes.InsertRange(10 + index, ULongToByte((uint)Close[i], 2));
                index += 2;
            }
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        #endregion
        #region 读取光源器驱动输入状态
        //获得读取光源器驱动输入状态指令参数
        public byte[] GetReadInputStateCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            //读取计数参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" + "01" +
            "            ";
            // Reuses the read-count template shape and differs only in the command code inserted
            // at 6, so the same offsets apply.
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_READ_INPUTSTATE, 1));
            bytes.InsertRange(9, ULongToByte(xh, 1));
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        //处理读取光源器驱动输入状态状态指令响应
        public Dictionary<string, string> HandleReadInputStateCmdResponse(byte[] data, string InputStateKey)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_INPUTSTATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                byte[] values = null;
                // Selector 0x11 takes as many data bytes as the length byte at offset 8 announces,
                // minus one for the selector itself. Any other selector reads a single state byte.
                if (data[9] == 0x11)
                {
                    // Because the count comes from the reply's own length byte, this branch is not
                    // fixed at eight entries.
                    values = data.Skip(10).Take(data[8] - 1).ToArray();
                }
                else
                {
                    values = data.Skip(10).Take(1).ToArray();
                }
                // Each state byte is written as its decimal value, e.g. bytes 1, 0, 1 give
                // "1,0,1"; an empty slice gives an empty string.
                result.Add(InputStateKey, string.Join<byte>(",", values));
                return result;
            }
            return null;
        }
        #endregion
        #region 读取光源器驱动输出状态
        //获得读取读取光源器驱动输出状态设置参数命令
        public byte[] GetReadOutputStateParamCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            //读取计数参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" + "01" +
            "            ";
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_READ_OUTPUTSTATE, 1));
            bytes.InsertRange(9, ULongToByte(xh, 1));
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        //处理读取光源器驱动输出状态指令响应
        public Dictionary<string, string> HandleReadOutputStateCmdResponse(byte[] data, string OutputStateKey)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_OUTPUTSTATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                byte[] values = null;
                // Selector 0x09 reads eight one-byte output states; any other selector reads one.
                // A short reply just yields fewer entries, without a null.
                if (data[9] == 0x09)
                {
                    values = data.Skip(10).Take(8).ToArray();
                }
                else
                {
                    values = data.Skip(10).Take(1).ToArray();
                }
                string OutputState = "";
                for (int i = 0; i < values.Count(); i++)
                {
                    // Placing the byte in the lowest position makes the value equal to the byte
                    // itself, 0–255.
                    OutputState += BytesToUInt(0, 0, 0, values[i]).ToString();
                    if (i >= values.Count() - 1)
                        continue;
                    OutputState += ",";
                }
                result.Add(OutputStateKey, OutputState);
                return result;
            }
            return null;
        }
        //处理读取光源器驱动输出状态指令返回数据
        public Dictionary<string, string> HandleReadOutputParamCmdResponse(byte[] data, string SaveFlagKey, string TwinkONKey, string TwinkOFFKey)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_OUTPUTSTATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                byte[] values = null;
                // Shares the output-state command code with HandleReadOutputStateCmdResponse.
                // Selector 0x13 reads 24 bytes as eight groups of save flag, on time and off time,
                // one byte each; other selectors read one group.
                if (data[9] == 0x13)
                {
                    values = data.Skip(10).Take(24).ToArray();
                }
                else
                {
                    values = data.Skip(10).Take(3).ToArray();
                }
                string SaveFlag = "";
                string TwinkON = "";
                string TwinkOFF = "";
                for (uint i = 0; i < values.Count(); i += 3)
                {
                    if ((i + 2) >= values.Count())
                        return null;
                    SaveFlag += BytesToUInt(0, 0, 0, values[i]).ToString();
                    // On and off times are stored in tenths: raw 5 becomes 0.5, matching the ×10
                    // scaling in GetWriteOutputParamCmd.
                    TwinkON += (BytesToUInt(0, 0, 0, values[i + 1]) / 10.0).ToString();
                    TwinkOFF += (BytesToUInt(0, 0, 0, values[i + 2]) / 10.0).ToString();
                    if ((i + 3) >= values.Count())
                        continue;
                    SaveFlag += ",";
                    TwinkON += ",";
                    TwinkOFF += ",";
                }
                result.Add(SaveFlagKey, SaveFlag);
                result.Add(TwinkONKey, TwinkON);
                result.Add(TwinkOFFKey, TwinkOFF);
                return result;
            }
            return null;
        }
        //获得写入输出状态指令参数
        public byte[] GetWriteOutputStateCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] CountValues)
        {
            //写入输出状态指令参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" +
            "    " + "       " +
            "     ";
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_WRITE_OUTPUTSTATE, 1));
            // Length 9 = 1 + 8 one-byte states for all channels; 2 = 1 + 1 for a single channel.
            int Lc = xh == 9 ? 0x09 : 2;
            bytes.InsertRange(8, ULongToByte((uint)Lc, 1));
            bytes.InsertRange(9, ULongToByte(xh, 1));
            uint[] OutputValues = null;
            if (xh == 9)
            {
                OutputValues = new uint[8];
                CountValues.Take(8).ToArray().CopyTo(OutputValues, 0);
            }
            else
            {
                OutputValues = new uint[1];
                OutputValues[0] = CountValues != null && CountValues.Count() >= 1 ? CountValues[0] : 0;
            }
            // Each state is one byte, so state i goes at 10 + i. Values above 255 do not fit the
            // single-byte field.
            for (int i = 0; i < OutputValues.Count(); i++)
            {
                //高位字节在前
                bytes.InsertRange(10 + i, ULongToByte(OutputValues[i], 1));
            }
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        //获得写入输出状态参数
        public byte[] GetWriteOutputParamCmd(uint TargetAddress, uint LocalAddress, uint xh, uint[] SaveFlagValues, double[] TwinkONValues, double[] TwinkOFFValues)
        {
            #region *10
            // Copying first keeps the scaling below from changing the caller's arrays.
            TwinkONValues = TwinkONValues?.ToArray(); //换算在副本上进行，不改动调用方的数组
            TwinkOFFValues = TwinkOFFValues?.ToArray();
            for (int i = 0; i < TwinkONValues?.Count(); i++)
            {
                // Times become whole tenths: 0.29 is rounded to 3 and then written as one byte, so
                // the usable range is 0–25.5.
                TwinkONValues[i] = Math.Round(TwinkONValues[i] * 10); //四舍五入，否则0.29*10转uint为2
            }
            for (int i = 0; i < TwinkOFFValues?.Count(); i++)
            {
                TwinkOFFValues[i] = Math.Round(TwinkOFFValues[i] * 10);
            }
            #endregion
            //写入输出状态参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" +
            "    " + "       " +
            "     ";
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_WRITE_OUTPUTSTATE, 1));
            // Length 0x19 = 25 = 1 + 8 × 3 for all channels; 4 = 1 + 3 for one channel.
            int Lc = xh == 19 ? 0x19 : 4;
            bytes.InsertRange(8, ULongToByte((uint)Lc, 1));
            bytes.InsertRange(9, ULongToByte(xh, 1));
            uint[] SaveFlagValuesd = null;
            double[] TwinkONValues1 = null;
            double[] TwinkOFFValues1 = null;
            if (xh == 19)
            {
                SaveFlagValuesd = new uint[8];
                TwinkONValues1 = new double[8];
                TwinkOFFValues1 = new double[8];
                SaveFlagValues.Take(8).ToArray().CopyTo(SaveFlagValuesd, 0);
                TwinkONValues.Take(8).ToArray().CopyTo(TwinkONValues1, 0);
                TwinkOFFValues.Take(8).ToArray().CopyTo(TwinkOFFValues1, 0);
            }
            else
            {
                SaveFlagValuesd = new uint[1];
                TwinkONValues1 = new double[1];
                TwinkOFFValues1 = new double[1];
                SaveFlagValuesd[0] = SaveFlagValues != null && SaveFlagValues.Count() >= 1 ? SaveFlagValues[0] : 0;
                // Here the rounded double is stored without the uint cast used in the count
                // variant; the cast happens when the byte is written.
                TwinkONValues1[0] = TwinkONValues != null && TwinkONValues.Count() >= 1 ? TwinkONValues[0] : 0;
                TwinkOFFValues1[0] = TwinkOFFValues != null && TwinkOFFValues.Count() >= 1 ? TwinkOFFValues[0] : 0;
            }
            int index = 0;
            for (int i = 0; i < SaveFlagValuesd.Count(); i++)
            {
                bytes.InsertRange(10 + index, ULongToByte(SaveFlagValuesd[i], 1));
                index++;
                // Fields go per channel as save flag, on time, off time, so channel n starts at
                // offset 10 + 3n.
                bytes.InsertRange(10 + index, ULongToByte((uint)TwinkONValues1[i], 1));
                index++;
                bytes.InsertRange(10 + index, ULongToByte((uint)TwinkOFFValues1[i], 1));
                index++;
            }
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        #endregion
        #region 读取光源器驱动AD值
        //获得读取光源器驱动AD值指令
        public byte[] GetReadADValuesCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            //读取AD值指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" + "01" + "     " +
            "            ";
            // Same insert order as the other reads: addresses, command code at 6, then the
            // selector at 9.
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_READ_ADVALUES, 1));
            bytes.InsertRange(9, ULongToByte(xh, 1));
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        //处理读取光源器驱动读取AD值返回数据
        public Dictionary<string, string> HandleReadADValuesResponse(byte[] data, string ADValues)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_ADVALUES)[KEY_DATA_IS_CORRECT] == "true")
            {
                string CountValue = "";
                byte[] values = null;
                // Selector 0x11 reads 8 bytes as four high-byte-first 2-byte values; any other
                // selector reads one value.
                if (data[9] == 0x11)
                {
                    values = data.Skip(10).Take(8).ToArray();
                }
                else
                {
                    values = data.Skip(10).Take(2).ToArray();
                }
                // A leftover odd byte makes the method return null. 01 F4 becomes 500.
                for (uint i = 0; i < values?.Count(); i += 2)
                {
                    if ((i + 1) >= values.Count())
                        return null;
                    //高位字节在前
                    CountValue += BytesToUInt(0, 0, values[i], values[i + 1]).ToString();
                    if ((i + 2) >= values.Count())
                        continue;
                    CountValue += ",";
                }
                result.Add(ADValues, CountValue);
                return result;
            }
            return null;
        }
        #endregion
        #region 读取光源器驱动AD值参数
        //获得读取AD值参数指令
        public byte[] GetReadADParamCmd(uint TargetAddress, uint LocalAddress)
        {
            //读取AD值参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" + "01" + "23" + "   ";
            // Takes no selector, so only the addresses and the command code are inserted. The
            // remaining fields come from the template as written.
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            // The code inserted here is ACTION_READ_ADVALUES, the same command code that
            // GetReadADValuesCmd sends.
            bytes.InsertRange(6, ULongToByte(ACTION_READ_ADVALUES, 1));
            #endregion
            #region 计算结尾校验和
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        //获得写入AD值参数指令
        public byte[] GetWriteADParamCmd(uint TargetAddress, uint LocalAddress, uint ADCollectionModel)
        {
            //写入AD值参数指令
            var readCountParam = "3A" +
            "            " +
            "03" +
            "    " + "00" + "02" + "23" + "      ";
            var bytes = HexStringToByte(readCountParam).ToList();
            #region 插入字节
            bytes.InsertRange(1, ULongToByte(TargetAddress, 2));
            bytes.InsertRange(3, ULongToByte(LocalAddress, 2));
            bytes.InsertRange(6, ULongToByte(ACTION_WRITE_ADParam, 1));
            // The mode is appended after the template, so it sits just before the checksum. The
            // cast keeps only the low 8 bits: 258 would send 2.
            bytes.Add((byte)ADCollectionModel);
            #endregion
            #region 计算结尾校验和
            // The checksum covers the appended mode byte because it is computed after the Add.
            bytes.Add(CalcSum(bytes.ToArray()));
            #endregion
            return bytes.ToArray();
        }
        #endregion
        #endregion
        #region 辅助类
        //str转uint
        public uint strTouints(string str)
        {
            uint value = 0;
            // TryParse sets value to 0 when parsing fails, so null, empty or non-numeric input
            // returns 0 instead of throwing.
            uint.TryParse(str, out value);
            return value;
        }
        //str转int
        public int strToints(string str)
        {
            int value = 0;
            // Same as strTouints: text that is not a valid int, including out-of-range numbers,
            // comes back as 0.
            int.TryParse(str, out value);
            return value;
        }
        //str转double
        public double strTodouble(string str)
        {
            double value = 0;
            // Parsing uses the current culture, so "0,29" and "0.29" may read differently
            // depending on the machine, and any failure returns 0.
            double.TryParse(str, out value);
            return value;
        }
        #endregion
    }
}
