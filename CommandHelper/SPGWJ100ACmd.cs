/*
 * Builds request frames for a device with product code 0x03 and parses its replies into string
 * dictionaries keyed by names the caller supplies. Every request has the same layout: 0x3A, a
 * two-byte target address at 1, a two-byte local address at 3, 0x03 at 5, the action code at 6 and
 * 0x00 at 7. Next comes a count byte at 8 equal to the number of payload bytes, then the payload
 * and a single CalcSum byte. Multi-channel builders return one frame per channel selector in a
 * fixed order. Each reply goes to the matching Handle method, which validates through
 * CheckReceiceData, returns null on failure and reads fields from index 9 on.
 */
using System.Collections.Generic;
using System.Linq;
namespace CommandHelper
{
    /// <summary>
    /// op1000A产品的指令
    /// </summary>
    public class SPGWJ100ACmd:BaseCmd
    {
        /// <summary>
        /// 产品码
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x03;


        #region 动作码
        /// <summary>
        /// Each read action pairs with a write action 0x20 higher (0x44/0x64, 0x51/0x71, 0x4F/0x6F,
        /// 0x53/0x73). 0x72 and 0x70 have no read partner here.
        /// </summary>
        public const int ACTION_READ_CARD_NUMBER = 0x44;
        /// <summary>
        /// 计数卡内容
        /// </summary>
        public const int ACTION_WRITE_CARD_COUNT = 0x64;
        /// <summary>
        /// 计数值
        /// </summary>
        public const int ACTION_READ_COUNT_VALUE = 0x51;
        /// <summary>
        /// 0x51 and 0x71 carry both count values (selectors 0x01 and 0x02) and counting parameters
        /// (0x0B and 0x0C); only the selector byte at index 9 tells them apart.
        /// </summary>
        public const int ACTION_WRITE_COUNT_VALUE = 0x71;
        /// <summary>
        /// 输出状态
        /// </summary>
        public const int ACTION_READ_OUTPUT_STATE = 0x4F;
        /// <summary>
        /// Output actions work the same way: selectors 0x01 to 0x04 address output state, and 0x0B
        /// to 0x0E address output parameters.
        /// </summary>
        public const int ACTION_WRITE_OUTPUT_STATE = 0x6F;
        /// <summary>
        /// 呼叫状态
        /// </summary>
        public const int ACTION_READ_CALL_STATE = 0x53;
        /// <summary>
        /// 0x53 reads call state for channels 0x01 to 0x05. 0x73 is written into the
        /// GetWriteCallStateCmd template with one channel byte.
        /// </summary>
        public const int ACTION_WRITE_CALL_STATE = 0x73;
        /// <summary>
        /// 编辑开关
        /// </summary>
        public const int ACTION_WRITE_CALL_PROJECT = 0x72;
        /// <summary>
        /// Sent with a payload of 0x06 followed by the switch value; see GetWriteEditParasCmd.
        /// </summary>
        public const int ACTION_WRITE_EDIT_SWITCH = 0x70;
        #endregion

        /// <summary>
        /// Because this is declared with new rather than override, a call made through a BaseCmd
        /// reference runs the base method without PRODUCT_CODE. Here PRODUCT_CODE is passed as the
        /// base method's third argument.
        /// </summary>
        new public Dictionary<string,string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }

        /// <summary>
        /// 获取设置卡内容指令
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="XuHao"></param>
        /// <returns></returns>
        public byte[] GetReadCardContentCmd(uint TargetAddress, uint LocalAddress, uint XuHao)
        {
            //3A LL LL RR RR RR RR 03 44 ND CH CL SU
            string hexString = "3A             03    00 01      ";
            // With two-byte addresses, the three inserts turn 3A 03 00 01 into 3A TT TT LL LL 03
            // 44 00 01. The sequence byte then lands at index 9 and the sum at 10, 11 bytes in
            // all.
            List<byte> lbs = HexStringToByte(hexString).ToList();
            lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
            lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
            lbs.InsertRange(6, ULongToByte(ACTION_READ_CARD_NUMBER,1));
            // Only the first byte of ULongToByte's result is kept, so the sequence number is a
            // single byte.
            lbs.Add((ULongToByte(XuHao,1))[0]);
            // CalcSum receives the whole frame built so far, start byte included, and its one byte
            // closes the frame.
            lbs.Add(CalcSum(lbs.ToArray()));
            return lbs.ToArray();
        }
        /// <summary>
        /// 处理读取卡内容响应
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="CardNumberKey"></param>
        /// <returns></returns>
        public Dictionary<string,string> HandleReadCardContentResponse(byte[] Data, string CardNumberKey)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            // A failed check returns null and drops the reason. The indexes read below need at
            // least 14 bytes, or 18 for type 0x03.
            if (CheckReceiceData(Data, ACTION_READ_CARD_NUMBER)[KEY_DATA_IS_CORRECT] == "true")
            {
                string kahao = "";
                // Byte 9 picks the encoding: 0x03 gives 8 bytes as hex and 0x01 gives 4 bytes as
                // hex. Every other type, 0x02 included, becomes the decimal string of bytes 10 to
                // 13 through BytesToUInt.
                if(Data[9] == 0x03)
                {
                    kahao = ByteToHexString(Data.Skip(10).Take(8).ToArray());
                }
                else if(Data[9] == 0x01 )
                {
                    kahao = ByteToHexString(Data.Skip(10).Take(4).ToArray());
                }
                else
                {
                    kahao = BytesToUInt(Data[10], Data[11], Data[12], Data[13]).ToString();
                }
                res.Add(CardNumberKey, kahao);
                return res;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取写计数卡内容
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="CardCount"></param>
        /// <param name="XuHao"></param>
        /// <returns></returns>
        public byte[] GetWriteCardContentCmd(uint TargetAddress, uint LocalAddress, uint CardCount, uint XuHao)
        {
            //3A LL LL RR RR RR RR 03 64 ND CH DAT CL SU
            string hexString = "3A             03    00 05                 ";
            // After the three inserts the frame is 3A TT TT LL LL 03 64 00 05. The sequence byte
            // goes to index 9, the four CardCount bytes to 10 to 13 and the sum to 14, so count 05
            // equals 1 + 4 and the frame is 15 bytes.
            List<byte> lbs = HexStringToByte(hexString).ToList();
            lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
            lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
            lbs.InsertRange(6, ULongToByte(ACTION_WRITE_CARD_COUNT, 1));
            lbs.InsertRange(9, ULongToByte(XuHao, 1));
            lbs.InsertRange(10, ULongToByte(CardCount, 4));
            lbs.Add(CalcSum(lbs.ToArray()));
            return lbs.ToArray();
        }
        /// <summary>
        /// 获取计数值参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <returns></returns>
        public List<byte[]> GetReadCountContentCmd(uint TargetAddress, uint LocalAddress)
        {
            List<byte[]> res = new List<byte[]>();
            // These are the channel selectors placed at index 9; the loop builds one 11-byte frame
            // per selector, 0x01 first, and the frames differ only in that byte and the sum.
            byte[] HexDatas = new byte[] { 0x01, 0x02 };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                //3A LL LL RR RR RR RR 03 51 CH CL SU
                string hexString = "3A             03    00 01     ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_READ_COUNT_VALUE, 1));
                lbs.Add(HexDatas[i]);
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 处理读取计数值响应
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="TongDaoKey"></param>
        /// <param name="JiShuValueKey"></param>
        /// <returns></returns>
        public Dictionary<string,string> HandleReadCountContentResponse(byte[] Data, string TongDaoKey,string JiShuValueKey)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            // The reply carries the channel at 9 and the four-byte count at 10 to 13, so at least
            // 14 bytes are read.
            if (CheckReceiceData(Data, ACTION_READ_COUNT_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                string tongdao = Data[9].ToString();
                string jishu = BytesToUInt(Data[10], Data[11], Data[12], Data[13]).ToString();
                res.Add(TongDaoKey, tongdao);
                res.Add(JiShuValueKey, jishu);
                return res;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取写计数值参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="idata"></param>
        /// <returns></returns>
        public List<byte[]> GetWriteCountContentCmd(uint TargetAddress, uint LocalAddress,List<uint> idata)
        {
            // idata is matched by position: idata[0] goes to channel 0x01 and idata[1] to 0x02.
            // Fewer than two entries throws ArgumentOutOfRangeException, and extra entries are
            // ignored.
            List<byte[]> res = new List<byte[]>();
            byte[] HexDatas = new byte[] { 0x01, 0x02 };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                //3A LL LL RR RR RR RR 03 71 CH DATAHH DATAHL DATALH DATALL CL SU
                string hexString = "3A             03    00 05                 ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_WRITE_COUNT_VALUE, 1));
                lbs.Add(HexDatas[i]);
                // The four value bytes plus the selector make the five bytes counted by 05 in the
                // template.
                lbs.AddRange(ULongToByte(idata[i],4));
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 获取读计数参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <returns></returns>
        public List<byte[]> GetReadJiShuParamsCmd(uint TargetAddress, uint LocalAddress)
        {
            List<byte[]> res = new List<byte[]>();
            // This uses the same action 0x51 as GetReadCountContentCmd. Replies to selectors 0x0B
            // and 0x0C carry step, interval and close values, so they belong to
            // HandleReadJiShuParamsResponse.
            byte[] HexDatas = new byte[] { 0x0B, 0x0C };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                //3A LL LL RR RR RR RR 03 51 CH CL SU
                string hexString = "3A             03    00 01      ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_READ_COUNT_VALUE, 1));
                lbs.Add(HexDatas[i]);
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }

        /// <summary>
        /// 处理读取计数参数响应
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="TongDaoKey"></param>
        /// <param name="BuChangKey"></param>
        /// <param name="JianGeKey"></param>
        /// <param name="BiHeKey"></param>
        /// <returns></returns>
        public Dictionary<string,string> HandleReadJiShuParamsResponse(byte[] Data, string TongDaoKey, string BuChangKey, string JianGeKey, string BiHeKey)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            // Indexes 9 through 15 are read, so the reply needs at least 16 bytes. The step value
            // stays a plain integer.
            if (CheckReceiceData(Data, ACTION_READ_COUNT_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                string tongdao = Data[9].ToString();
                string buchang = BytesToUInt(0, 0, Data[10], Data[11]).ToString();
                // Interval and close values are stored in hundredths, so a raw 250 becomes "2.50".
                // ToString("f2") follows the current culture, so the decimal separator can differ.
                string jiange = (BytesToUInt(0, 0, Data[12], Data[13]) * 1.0 / 100).ToString("f2");
                string bihe = (BytesToUInt(0, 0, Data[14], Data[15]) * 1.0 / 100).ToString("f2");
                res.Add(TongDaoKey, tongdao);
                res.Add(BuChangKey, buchang);
                res.Add(JianGeKey, jiange);
                res.Add(BiHeKey, bihe);
                return res;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取写计数参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="istep"></param>
        /// <param name="interval"></param>
        /// <param name="iclose"></param>
        /// <returns></returns>
        public List<byte[]> GetWriteJiShuParamsCmd(uint TargetAddress, uint LocalAddress, List<uint> istep, List<uint> interval, List<uint> iclose)
        {
            // Each list is matched by position, index 0 for 0x0B and 1 for 0x0C, so every list
            // needs at least two entries. Values are sent raw: to read back "2.50" through the
            // handler's division by 100, pass 250.
            List<byte[]> res = new List<byte[]>();
            byte[] HexDatas = new byte[] { 0x0B, 0x0C };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                //3A LL LL RR RR RR RR 03 71 CH CHH CHL IH IL CC CL SU
                string hexString = "3A             03    00 07                        ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_WRITE_COUNT_VALUE, 1));
                lbs.Add(HexDatas[i]);
                lbs.AddRange(ULongToByte(istep[i],2));
                lbs.AddRange(ULongToByte(interval[i], 2));
                lbs.AddRange(ULongToByte(iclose[i], 2));
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 获取读输出状态参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <returns></returns>
        public List<byte[]> GetReadShuChuStateCmd(uint TargetAddress, uint LocalAddress)
        {
            List<byte[]> res = new List<byte[]>();
            // Four frames are built, for channels 0x01 to 0x04 in order, all with action 0x4F.
            byte[] HexDatas = new byte[] { 0x01, 0x02 ,0x03 ,0x04 };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                // 3A LL LL RR RR RR RR 03 4F CH CL SU
                string hexString = "3A             03    00 01     ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_READ_OUTPUT_STATE, 1));
                lbs.Add(HexDatas[i]);
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 处理读取输出状态响应
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="TongDaoKey"></param>
        /// <param name="OutputKey"></param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadShuChuStateResponse(byte[] Data, string TongDaoKey, string OutputKey)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            // The channel at 9 and the output byte at 10 come back as decimal strings, so at least
            // 11 bytes are read.
            if (CheckReceiceData(Data, ACTION_READ_OUTPUT_STATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                string tongdao = Data[9].ToString();
                string output = Data[10].ToString();
                res.Add(TongDaoKey, tongdao);
                res.Add(OutputKey, output);
                return res;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取写输出状态参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="idata"></param>
        /// <returns></returns>
        public List<byte[]> GetWriteShuChuStateCmd(uint TargetAddress, uint LocalAddress,List<uint> idata)
        {
            List<byte[]> res = new List<byte[]>();
            // idata needs at least four entries, one per channel in order, and each is encoded as
            // one byte.
            byte[] HexDatas = new byte[] { 0x01, 0x02, 0x03, 0x04 };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                // 3A LL LL RR RR RR RR 03 6F CH CL SU
                string hexString = "3A             03    00 02         ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_WRITE_OUTPUT_STATE, 1));
                lbs.Add(HexDatas[i]);
                lbs.AddRange(ULongToByte(idata[i], 1));
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 获取一个通道输出指令
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="XuHao"></param>
        /// <param name="stateVlue"></param>
        /// <returns></returns>
        public byte[] GetWriteShuChuStateOneCmd(uint TargetAddress, uint LocalAddress, uint XuHao, uint stateVlue)
        {
            // 3A LL LL RR RR RR RR 03 6F CH CL SU
            string hexString = "3A             03    00 02         ";
            List<byte> lbs = HexStringToByte(hexString).ToList();
            lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
            lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
            lbs.InsertRange(6, ULongToByte(ACTION_WRITE_OUTPUT_STATE, 1));
            // Both values are cast to byte, so in the default unchecked context anything above 255
            // wraps; 257 becomes 1.
            lbs.AddRange(new byte[] { (byte)XuHao, (byte)stateVlue});
            lbs.Add(CalcSum(lbs.ToArray()));
            return lbs.ToArray();
        }
        /// <summary>
        /// 获取读输出参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <returns></returns>
        public List<byte[]> GetReadShuChuParamsCmd(uint TargetAddress, uint LocalAddress)
        {
            List<byte[]> res = new List<byte[]>();
            // Selectors 0x0B to 0x0E reuse the output-state action 0x4F, so their replies go to
            // HandleReadShuChuParamsResponse.
            byte[] HexDatas = new byte[] { 0x0B, 0x0C, 0x0D, 0x0E };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                //3A LL LL RR RR RR RR 03 4F CH CL SU
                string hexString = "3A             03    00 01      ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_READ_OUTPUT_STATE, 1));
                lbs.Add(HexDatas[i]);
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 处理读取输出参数响应
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="TongDaoKey"></param>
        /// <param name="SaveIdentKey"></param>
        /// <param name="OpenTimeKey"></param>
        /// <param name="BreakTimeKey"></param>
        /// <returns></returns>
        public Dictionary<string,string> HandleReadShuChuParamsResponse(byte[] Data, string TongDaoKey, string SaveIdentKey, string OpenTimeKey, string BreakTimeKey)
        {
            //符合  05     0B 01 52 61 00
            //响应  08     0B 01 01 52 61 01 00
            // 2A 00 10 17 28 99 53 0B 02 01 00 61 00 FF FF
            Dictionary<string, string> res = new Dictionary<string, string>();
            // The reply needs at least 13 bytes. Each time is one byte, zero-padded through
            // BytesToUInt and divided by 10, so a raw 25 yields "2.5".
            if (CheckReceiceData(Data, ACTION_READ_OUTPUT_STATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                string tongdao = Data[9].ToString();
                string SaveIdent = Data[10].ToString();
                string OpenTime = (BytesToUInt(0, 0, 0, Data[11]) * 1.0 / 10).ToString("f1");
                string BreakTime = (BytesToUInt(0, 0, 0, Data[12]) * 1.0 / 10).ToString("f1");
                res.Add(TongDaoKey, tongdao);
                res.Add(SaveIdentKey, SaveIdent);
                res.Add(OpenTimeKey, OpenTime);
                res.Add(BreakTimeKey, BreakTime);
                return res;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取写输出参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="SaveIdentVlue"></param>
        /// <param name="OpenTimeVlue"></param>
        /// <param name="BreakTimeVlue"></param>
        /// <returns></returns>
        public List<byte[]> GetWriteShuChuParamsCmd(uint TargetAddress, uint LocalAddress, List<uint> SaveIdentVlue, List<uint> OpenTimeVlue, List<uint> BreakTimeVlue)
        {
            // All three lists need at least four entries, one per selector 0x0B to 0x0E. Each
            // value is cast to byte, so times go in as tenths (25 for 2.5) and wrap above 255.
            List<byte[]> res = new List<byte[]>();
            byte[] HexDatas = new byte[] { 0x0B, 0x0C, 0x0D, 0x0E };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                //3A LL LL RR RR RR RR 03 6F CH CH SI TH TL CC CL SU
                string hexString = "3A             03    00 04               ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_WRITE_OUTPUT_STATE, 1));
                lbs.AddRange(new byte[] { HexDatas[i], (byte)SaveIdentVlue[i], (byte)OpenTimeVlue[i], (byte)BreakTimeVlue[i] });
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 获取读呼脚状态参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <returns></returns>
        public List<byte[]> GetReadHuJiaoStateCmd(uint TargetAddress, uint LocalAddress)
        {
            List<byte[]> res = new List<byte[]>();
            // Five frames are built, for channels 0x01 to 0x05 in order.
            byte[] HexDatas = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05 };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                //3A LL LL RR RR RR RR 03 53 CH CL SU
                string hexString = "3A             03    00 01      ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_READ_CALL_STATE, 1));
                lbs.Add(HexDatas[i]);
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 处理读取呼叫状态响应
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="TongDaoKey"></param>
        /// <param name="SaveIdentKey"></param>
        /// <param name="CallStateKey"></param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadHuJiaoStateResponse(byte[] Data, string TongDaoKey, string SaveIdentKey, string CallStateKey)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            // Channel, SaveIdent and call state are bytes 9, 10 and 11, returned as decimals, so
            // at least 12 bytes are read.
            if (CheckReceiceData(Data, ACTION_READ_CALL_STATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                string tongdao = Data[9].ToString();
                string SaveIdent = Data[10].ToString();
                string CallState = Data[11].ToString();
                res.Add(TongDaoKey, tongdao);
                res.Add(SaveIdentKey, SaveIdent);
                res.Add(CallStateKey, CallState);
                return res;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取写项目名称参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="byteConent"></param>
        /// <returns></returns>
        public List<byte[]> GetWriteXiangMuNameCmd(uint TargetAddress, uint LocalAddress, List<byte[]> byteConent)
        {
            List<byte[]> res = new List<byte[]>();
            // byteConent supplies one payload per channel 0x01 to 0x05 by position, so it needs
            // five non-null arrays.
            byte[] HexDatas = new byte[] { 0x01, 0x02, 0x03, 0x04,0x05 };
            for (int i = 0; i < HexDatas.Length; i++)
            {
                // 3A LL LL RR RR RR RR 03 72 CC CH DATA CL SU
                string hexString = "3A             03    00                        ";
                List<byte> lbs = HexStringToByte(hexString).ToList();
                lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
                lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
                lbs.InsertRange(6, ULongToByte(ACTION_WRITE_CALL_PROJECT, 1));
                // Count is the selector plus the payload length, cast to byte. A 6-byte payload
                // gives count 7 and a 17-byte frame: 9 header bytes, the selector, 6 bytes and the
                // sum. A 255-byte payload wraps the count to 0.
                lbs.AddRange(new byte[] { (byte)(1+byteConent[i].Length),HexDatas[i] });
                lbs.AddRange(byteConent[i]);
                lbs.Add(CalcSum(lbs.ToArray()));
                res.Add(lbs.ToArray());
            }
            return res;
        }
        /// <summary>
        /// 获取写开关参数指令
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="SwitchValue"></param>
        /// <returns></returns>
        public byte[] GetWriteEditParasCmd(uint TargetAddress, uint LocalAddress, uint SwitchValue)
        {
            // CLocal -> CTarget   3A Length ___CTarget___ ___CLocal___ 03 70 02 06 CHECK_SUM
            string hexString = "3A             03    00 02 06      ";
            // The result is 3A TT TT LL LL 03 70 00 02 06 SS plus the sum, 12 bytes. SwitchValue
            // is cast to a single byte.
            List<byte> lbs = HexStringToByte(hexString).ToList();
            lbs.InsertRange(1, ULongToByte(TargetAddress, 2));
            lbs.InsertRange(3, ULongToByte(LocalAddress, 2));
            lbs.InsertRange(6, ULongToByte(ACTION_WRITE_EDIT_SWITCH, 1));
            lbs.Add((byte)SwitchValue);
            lbs.Add(CalcSum(lbs.ToArray()));
            return lbs.ToArray();
        }
        /// <summary>
        /// 获取写呼脚状态参数
        /// </summary>
        /// <param name="TargetAddress"></param>
        /// <param name="LocalAddress"></param>
        /// <param name="RoadKey"></param>
        /// <returns></returns>
        public byte[] GetWriteCallStateCmd(byte[] TargetAddress, byte[] LocalAddress, byte RoadKey)
        {
            // Unlike the other builders, this one has the action 0x73 in the template and takes
            // the addresses as ready-made byte arrays.
            string hexString = "3A             03 73 00 01      ";
            List<byte> lbs = HexStringToByte(hexString).ToList();
            // Both arrays must be exactly two bytes, because the offsets 3 and 9 assume it. A
            // longer target array would put the local address inside it, and shorter arrays make
            // Insert(9) throw ArgumentOutOfRangeException.
            lbs.InsertRange(1, TargetAddress);
            lbs.InsertRange(3, LocalAddress);
            // With two-byte addresses, index 9 is the end of the list, so RoadKey becomes the
            // single payload byte counted by 01.
            lbs.Insert(9, RoadKey);
            lbs.Add(CalcSum(lbs.ToArray()));
            return lbs.ToArray();
        }


        /// <summary>
        /// 设备库时间转换
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public uint strTouints(string str)
        {
            uint value = 0;
            // TryParse sets value to 0 on failure, so null, empty, negative or too-large text
            // ("-1", "4294967296") returns 0. A real 0 cannot be told apart from a failure.
            uint.TryParse(str, out value);
            return value;
        }

        /// <summary>
        /// 设备库时间转换
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public int strToints(string str)
        {
            int value = 0;
            // The same contract applies for int: text that does not parse returns 0, and parsing
            // follows the current culture.
            int.TryParse(str, out value);
            return value;
        }

        /// <summary>
        /// 设备库时间转换
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public double strTodouble(string str)
        {
            double value = 0;
            // Text that does not parse returns 0. double.TryParse follows the current culture, so
            // the same text can parse differently on differently configured machines.
            double.TryParse(str, out value);
            return value;
        }
    }
}
