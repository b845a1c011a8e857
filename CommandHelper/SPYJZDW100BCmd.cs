/*
 * Builds and parses frames that read and write pulse counts and analog sensor values, using
 * helpers inherited from CYNOREL200ACmd. Each Get...Cmd method parses a 3A template and inserts
 * target and local addresses, a function code and a channel byte xh, at positions counted in the
 * growing list. It then appends CalcSum over everything before it. Each Handle...Response method
 * first needs CheckReceiceData to report the reply correct for the expected function code. It then
 * picks the payload length from the byte at index 9, reads from index 10 and returns
 * comma-separated values under keys the caller supplies, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    public class SPYJZDW100BCmd : CYNOREL200ACmd
    {

        /// <summary>
        /// 读脉冲累计次数：0x43
        /// </summary>
        public const int ACTION_READ_FxCount = 0x43;

        /// <summary>
        /// 定制脉冲累计次数：0x63
        /// </summary>
        public const int ACTION_WRITE_FxCount = 0x63;


        #region 读取脉冲累计次数 0x43

        /// <summary>
        /// The insert indices place the target at 1–2 and the local address at 3–4. The function
        /// code goes to 6, just after the 0x03 byte, and xh to 9, just after the 00 01 length,
        /// because each later index already counts the bytes inserted before it. The checksum ends
        /// up at index 10.
        /// </summary>
        public byte[] GetReadFxCountCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            string hexString = "3A" 
                            + "             " 
                            + "03" 
                            + "    "
                            + "00 01"    
                            + "      ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.InsertRange(6, ULongToByte(ACTION_READ_FxCount, 1));
            sendData.InsertRange(9, ULongToByte(xh, 1));

            // The sum covers every byte so far, including 3A.
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }
        /// <summary>
        /// 处理读取脉冲累计次数命令返回数据
        /// </summary>
        /// <param name="data"></param>
        public Dictionary<string, string> HandleReadFxCountResponse(byte[] data, string jinCountKey, string chuCountKey)
        {
            var res = new Dictionary<string, string>();
            // Callers get null both for a frame that fails CheckReceiceData and for a truncated
            // record, so null alone cannot tell the two apart.
            if (CheckReceiceData(data, ACTION_READ_FxCount)[KEY_DATA_IS_CORRECT] == "true")
            {
                string jinCount = "";
                string chuCount = "";

                byte[] bytes = null;

                // An xh of 5 in the reply selects all four records, 32 bytes; any other value
                // reads one 8-byte record. Take returns fewer bytes when the frame is short, which
                // the loop below detects.
                if (data[9] == 5)
                {
                    // 这是"读所有脉冲累计次数"的响应 数据帧的长度触发大
                    bytes = data.Skip(10).Take(32).ToArray();
                }
                else
                {
                    // 这是"读某个脉冲累计次数"的响应  数据帧的长度触发小
                    bytes = data.Skip(10).Take(8).ToArray();
                }

                // Each 8-byte record gives a jinCount value from its first four bytes and a
                // chuCount value from its last four, and values are joined with commas; four
                // records give "a,b,c,d" in each string. A trailing record under 8 bytes makes the
                // whole call return null. An empty payload leaves both strings empty.
                for (uint i = 0; i < bytes.Count(); i += 8)
                {
                    if (i + 7 >= bytes.Count())
                    {
                        // 返回内容不全（OK，防止异常数据报文引起程序异常）
                        return null;
                    }

                    // 合并“进”和“出”的处理，因为两者的数据格式完全一样
                    jinCount += BytesToUInt(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3]);
                    chuCount += BytesToUInt(bytes[i + 4], bytes[i + 5], bytes[i + 6], bytes[i + 7]);

                    if (i + 8 >= bytes.Count())
                    {
                        // 这是最后一个
                    }
                    else
                    {
                        jinCount += ",";
                        chuCount += ",";
                    }
                }

                // Dictionary.Add throws if jinCountKey and chuCountKey are equal.
                res.Add(jinCountKey, jinCount);
                res.Add(chuCountKey, chuCount);
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion


        #region 定制脉冲累计次数 0x63

        /// <summary>
        /// The length 00 09 matches the nine payload bytes: xh, then jinCount at indices 10–13 and
        /// chuCount at 14–17, with the sum at 18.
        /// </summary>
        public byte[] GetWriteFxCountCmd(uint TargetAddress, uint LocalAddress, uint xh, uint jinCount, uint chuCount)
        {
            string hexString = "3A"
                            + "             "
                            + "03"
                            + "    "
                            + "00 09"
                            + "      ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.InsertRange(6, ULongToByte(ACTION_WRITE_FxCount, 1));
            sendData.InsertRange(9, ULongToByte(xh, 1));
            sendData.InsertRange(10, ULongToByte(jinCount, 4));
            sendData.InsertRange(14, ULongToByte(chuCount, 4));

            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        #endregion


        /// <summary>
        /// 读模拟量传感器值：0x55
        /// </summary>
        public const int ACTION_READ_ADValues = 0x55;

        /// <summary>
        /// 定制模拟量传感器值：0x75
        /// </summary>
        public const int ACTION_WRITE_ADValues = 0x75;

        #region 读取模拟量值 0x55

        /// <summary>
        /// Same frame as GetReadFxCountCmd, with function code 0x55.
        /// </summary>
        public byte[] GetReadADCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            string hexString = "3A"
                            + "             "
                            + "03"
                            + "    "
                            + "00 01"
                            + "      ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.InsertRange(6, ULongToByte(ACTION_READ_ADValues, 1));
            sendData.InsertRange(9, ULongToByte(xh, 1));

            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }
        /// <summary>
        /// 处理读取模拟量传感器命令返回数据
        /// </summary>
        /// <param name="data"></param>
        public Dictionary<string, string> HandleReadADResponse(byte[] data, string valuesKey)
        {
            var res = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_ADValues)[KEY_DATA_IS_CORRECT] == "true")
            {
                string values = "";

                byte[] bytes = null;

                // The byte at index 9 selects the shape: 0x11 reads four 2-byte values (8 bytes),
                // 0x01–0x04 read one 2-byte value, and 0x23 reads a single byte. Any other value
                // passes the check but stores an empty string.
                if (data[9] == 0x11)
                {
                    // 这是"读所有模拟量传感器值"的响应 数据帧的长度触发大
                    bytes = data.Skip(10).Take(8).ToArray();

                    for (uint i = 0; i < bytes.Count(); i += 2)
                    {
                        // A missing second byte of a pair returns null rather than a partial list.
                        if (i + 1 >= bytes.Count())
                        {
                            // 返回内容不全（OK，防止异常数据报文引起程序异常）
                            return null;
                        }

                        values += BytesToUInt(0, 0, bytes[i], bytes[i + 1]);

                        if (i + 2 >= bytes.Count())
                        {
                            // 这是最后一个
                        }
                        else
                        {
                            values += ",";
                        }
                    }

                }
                else if (data[9] >= 0x01 && data[9] <= 0x04)
                {
                    // 这是"读某个模拟量传感器值"的响应  数据帧的长度触发小
                    bytes = data.Skip(10).Take(2).ToArray();

                    for (uint i = 0; i < bytes.Count(); i += 2)
                    {
                        if (i + 1 >= bytes.Count())
                        {
                            // 返回内容不全（OK，防止异常数据报文引起程序异常）
                            return null;
                        }

                        values += BytesToUInt(0, 0,bytes[i], bytes[i + 1]);

                        if (i + 2 >= bytes.Count())
                        {
                            // 这是最后一个
                        }
                        else
                        {
                            values += ",";
                        }
                    }
                    
                }
                else if (data[9] == 0x23)
                {
                    // 这是"读零点"的响应  数据帧的长度触发小
                    bytes = data.Skip(10).Take(1).ToArray();

                    // Only one byte is taken, so this loop yields at most one value and adds no
                    // comma.
                    for (uint i = 0; i < bytes.Count(); i += 1)
                    {
                        values += BytesToUInt(0, 0, 0, bytes[i]);
                    }
                }

                res.Add(valuesKey, values);
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion



        #region 定制模拟量传感器值 0x75

        /// <summary>
        /// The length 00 02 covers xh and values, each inserted with width 1, at indices 9 and 10;
        /// the sum follows at 11.
        /// </summary>
        public byte[] GetWriteADCmd(uint TargetAddress, uint LocalAddress, uint xh,uint values)
        {
            string hexString = "3A"
                            + "             "
                            + "03"
                            + "    "
                            + "00 02"     //定制模拟量传感器值。 2个字节长度。
                            + "      ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.InsertRange(6, ULongToByte(ACTION_WRITE_ADValues, 1));
            sendData.InsertRange(9, ULongToByte(xh, 1));
            sendData.InsertRange(10, ULongToByte(values, 1));

            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        #endregion


    }

}
