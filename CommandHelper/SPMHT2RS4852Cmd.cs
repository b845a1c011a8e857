/*
 * Builds request frames for a temperature and humidity communication module and decodes its
 * replies into strings. Each request starts with 0x3A, ends with 0x0A, and carries a checksum just
 * before that tail, summed over the bytes between head and checksum. The overridden reply check
 * mirrors this layout: it sums from index 1 up to three bytes from the end and compares the result
 * with the second-to-last byte. Each handler runs that check with its own function code, then
 * reads values at fixed offsets, or returns null when the check fails.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// SPMHT2RS4852通讯模块
    /// 【产品规格书】《温湿度通讯模块产品规格书20150622.pdf》（《SPMHT2通讯模块用户手册20150630.doc》）
    /// 【产品编号】SPMHT2
    /// 【规格型号】RS4852/RS-232/CAN/ZigBee/LoRa  其它  温湿度：XX℃～XX℃   XX%RH～XX%RH
    /// </summary>
    public class SPMHT2RS4852Cmd : BaseCmd
    {
        /// <summary>
        /// Function codes written into requests at build time and expected at reply byte 2.
        /// </summary>
        public const int ACTION_READ_BOX_ADRESS = 0x5A;//读取盒子及板子地址，并设置波特率
        public const int ACTION_WRITE_BOX_ADRESS = 0x7A;//写入盒子及板子地址
        public const int ACTION_READ_WSD_VALUE = 0x78;//读取盒子温湿度值
        public const int ACTION_READ_WD_VALUE = 0x79;//读取盒子温度值
        public const int ACTION_READ_PCWSD_VALUE = 0x50;//盒子内网板
        /// <summary>
        /// 可通过功能码判断设备故障状态
        /// 正确返回功能码(0x78)
        /// 传感器故障返回功能码(0x78+0x80)
        /// 软件错误返回功能码(0x78+0xC0)
        /// </summary>
        public override Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null, byte? expectProductCode = null)
        {
            // Three bytes is the minimum that lets data[2] be read. No head byte is tested, so a
            // reply may start with any byte. The handlers index further into the reply without a
            // length check of their own.
            var result = new Dictionary<string, string>();

            //data长度0
            if (data == null || data.Length == 0)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, "数据为空");

                return result;
            }


            //data长度<3//[0X3A]+[0x??]+[cs校验和]
            if (data.Length < 3)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, "数据长度不匹配，数据长度不小于3");

                return result;
            }

            /** X	盒子内某一块板的地址
                【READ】0X5A     【READ】0X5A
                注意：Modbus 这是针对盒子内的板的
                非Modbus  这是针对总地址
             */

            //功能码不匹配
            if (expectFuntionCode.HasValue && data[2] != expectFuntionCode)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("功能码不匹配，预期功能码 - {0}，实际功能码 - {1}", expectFuntionCode, data[2]));

                return result;
            }

            //校验和
            int sum = this.CalcSum(data.Skip(1).Take(data.Length - 3).ToArray());
            // The reply's checksum sits second from the end, ahead of the tail byte. For a 10-byte
            // reply, bytes 1 to 7 are summed and compared with byte 8.
            var dataSum = data.Skip(data.Length - 2).Take(1).ToArray();

            //校验和不匹配
            if (dataSum[0] != sum)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("校验和不匹配，预期校验和 - {0}，实际校验和 - {1}", sum, dataSum[0]));

                return result;
            }

            //校验通过
            result.Add(KEY_DATA_IS_CORRECT, "true");
            result.Add(KEY_DATA_NOT_CORRECT_REASON, "");

            return result;
        }

        #region 盒子及板子地址
        /// <summary> 生成读盒子及板子地址命令数据  </summary>
        //    0X3A   0XFF             0XFF             0X5A           0X01                   校验和
        //第一个字节 【Productcode】 【BoardAdress】 第四位：功能码 校验 前五位相同：0X3A字头 0XFF(ProductCode) 0XFF(BoardAdress) 5A(MobusAdress)；校验和：01 注意：Modbus 这是针对盒子内的板的 非Modbus  这是针对总地址
        //00 结尾标识
        //手册说明
        //   地址：24b PC分配并管理每个盒子对应的板子分配号  
        ///00000000    00000000    00000000   主板
        ///00000000    00000000    11111111   1#
        ///00000000    00000000    11111110   2#
        ///00000000    00000000    11111101   3#
        ///00000000    00000000    11111100   4#
        ///00000000    00000000    11111011   5#
        ///00000000    00000000    11111010   6#  
        ///00000000    00000000    11111001   7#  

        /// Productcode 【FF】
        /// BoardAdress 【FF】
        /// <returns></returns>
        public byte[] GetReadBoxAdress()
        {
            string CmdData = "3A FF FF       0a";
            var result = this.HexStringToByte(CmdData).ToList();
            // Inserting 0x5A at index 3 turns 3A FF FF 0A into 3A FF FF 5A 0A.
            result.Insert(3, ACTION_READ_BOX_ADRESS);
            // The checksum covers bytes 1–3 (FF FF 5A) and is inserted before the 0x0A tail,
            // giving the six-byte frame 3A FF FF 5A CS 0A.
            result.Insert(4, CalcSum(result.Skip(1).Take(3).ToArray()));
            return result.ToArray();
        }


        /// <summary>
        /// 处理读地址的返回数据 
        /// </summary>
        /// <param name="Data">返回数据</param>
        /// <param name="BoardAdressKey">板子地址KEY</param>
        /// <param name="BoxAdressKey">盒子地址KEY</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadAdressResponse(byte[] Data, string BoardAdressKey, string BoxAdressKey)
        {
            var result = new Dictionary<string, string>();
            if (this.CheckReceiceData(Data, ACTION_READ_BOX_ADRESS)[KEY_DATA_IS_CORRECT] == "true")
            {
                //01 00 00 AA 43 AA 09 0A
                string BoardAdressValue = Data[1].ToString();// A（FF）
                // Byte.ToString gives decimal text, so a box byte 0xAA reads "170". The board
                // value comes from index 1.
                string BoxAdressValue = Data[3].ToString();// B(FF)  [X]AA为空占位
                result.Add(BoardAdressKey, BoardAdressValue);
                result.Add(BoxAdressKey, BoxAdressValue);
                return result;
            }
            return null;
        }

        /// <summary> 生成写盒子及板子地址命令数据  </summary>
        /// <param name="BoardAdress">板子编号</param>
        /// <param name="BoxAdress">盒子编号</param>
        /// <returns></returns>
        public byte[] GetWriteAdressCmd(uint BoardAdress, uint BoxAdress)
        {
            //[0x3A]+[BoardAdressValue]+[BoxAdressValue]+[写功能码7A]+0001 0203 （上电设备拥有初始地址，可不需要写地址）
            string CmdData = "3A FF FF    03          0A";
            //第三位，功能码
            var result = this.HexStringToByte(CmdData).ToList();
            // The successive inserts build 3A FF FF 7A 03 box board 0A. The box byte must go in
            // before the board byte, because each insert position assumes the previous insert is
            // done.
            result.Insert(3, ACTION_WRITE_BOX_ADRESS);
            // The (byte) cast keeps only the low eight bits, so a value of 0x1AB is sent as 0xAB.
            result.Insert(5, (byte)BoxAdress);//第五位，盒子地址
            result.Insert(6, (byte)BoardAdress);//第六位，模块地址
            // The checksum covers bytes 1–6 (FF FF 7A 03 box board) and is inserted before the
            // tail, giving a nine-byte frame.
            result.Insert(7, CalcSum(result.Skip(1).Take(6).ToArray()));
            return result.ToArray();
        }

        #endregion

        #region 温湿度值
        /// <summary> 生成读设备命令数据  </summary>
        //0X3A       [BoardAdress]          [BoxAdress]            0X78           00            0D 8F                  CS
        /// <param name="XuHao">XuHao  板子序号[00启动所有板子]</param>
        /// <param name="BoardAdress">板子物理地址 - 1:FF，2:FE,3:FD。。。</param>
        /// <param name="BoxAdress">盒子物理地址 - AA，AB,AC。。。</param>
        /// <returns></returns>
        public byte[] GetReadWSDCmd(uint BoardAdress, uint BoxAdress, uint XuHao)
        {
            string CmdData = "3A             0A";
            var result = this.HexStringToByte(CmdData).ToList();
            // The box address goes at index 1 and the board address at index 2. The finished frame
            // is 3A box board 78 XuHao CS 0A.
            result.Insert(1, (byte)BoxAdress);//Value
            result.Insert(2, (byte)BoardAdress);//Value
            result.Insert(3, ACTION_READ_WSD_VALUE);//功能码，位置按读盒子地址命令推断
            result.Insert(4, (byte)XuHao);//Value
            // The checksum covers the four bytes between head and checksum: box, board, function
            // code and XuHao.
            result.Insert(5, CalcSum(result.Skip(1).Take(4).ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// 处理读温湿度返回数据
        /// 温度值：2字节  分辨率为0.1摄氏度
        /// 湿度值：2字节  分辨率为0.1%RH
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="TempKey"></param>
        /// <param name="HumiKey"></param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadWSDResponse(byte[] Data, string TempKey, string HumiKey)
        {
            var result = new Dictionary<string, string>();

            // A passing reply is only guaranteed to be three bytes long. Reading indexes 5 to 8
            // needs at least nine bytes, or an IndexOutOfRangeException is thrown.
            if (this.CheckReceiceData(Data, ACTION_READ_WSD_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                //01 00 00 00 00 02 35 08 01 0A
                //返回参数byte集合首位为盒子的地址，第二位为boardaddress,所以温湿度开始取值起始位则改为第5、6、7、8位
                string TempValue = ((this.BytesToUInt(0, 0, Data[5], Data[6]) * 1.0) / 10.0).ToString("f1");
                // Both readings are in tenths. A raw 253 becomes "25.3" and a raw 600 becomes
                // "60.0", because the f1 format always keeps one decimal.
                string HumiValue = ((this.BytesToUInt(0, 0, Data[7], Data[8]) * 1.0) / 10.0).ToString("f1");

                result.Add(TempKey, TempValue);
                result.Add(HumiKey, HumiValue);

                return result;
            }

            return null;
        }

        #endregion

        #region 温度值
        /// <summary>
        /// 处理读温度返回数据
        /// 温度值：2字节  分辨率为0.1摄氏度
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="TempKey"></param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadWDResponse(byte[] Data, string TempKey)
        {
            var result = new Dictionary<string, string>();
            // Only bytes 5 and 6 are read, so the reply needs at least seven bytes. The value is
            // in tenths of a degree and is formatted with one decimal.
            if (this.CheckReceiceData(Data, ACTION_READ_WD_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                //01 5A 00 00 02 82 08 88
                //返回参数byte集合首位为盒子的地址，第二位为boardaddress，所以温度开始取值起始位则改为第5、6位
                string TempValue = ((this.BytesToUInt(0, 0, Data[5], Data[6]) * 1.0) / 10.0).ToString("f1");

                result.Add(TempKey, TempValue);

                return result;
            }

            return null;
        }

        #endregion

        #region 读pc内网板温湿度
        /// <summary> 生成读pc内网板温湿度命令数据  </summary>
        public byte[] GetReadPCBoardWSDCmd(uint BoardAdress)
        {
            string CmdData = "3A          0A";
            var result = this.HexStringToByte(CmdData).ToList();
            result.Insert(1, (byte)BoardAdress);
            result.Insert(2, ACTION_READ_PCWSD_VALUE);
            // The frame is 3A board 50 CS 0A. Its checksum covers only the board address and the
            // function code.
            result.Insert(3, CalcSum(result.Skip(1).Take(2).ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// 处理读PC内网温湿度io返回数据
        /// </summary>
        /// <param name="Data">返回的数据</param>
        /// <param name="TempKey">返回温度key</param>
        /// <param name="HumiKey">返回湿度key</param>
        /// <param name="TempBcKey">返回本插板温度Key</param>
        /// <param name="HumiBcKey">返回本插板湿度key</param>
        /// <returns></returns>
        public Dictionary<string, string> HandleReadPCBoardWSDResponse(byte[] Data, string TempKey, string HumiKey, string TempBcKey, string HumiBcKey)
        {
            var result = new Dictionary<string, string>();
            // Unlike the other handlers, these four values are raw single bytes written as decimal
            // text, with no scaling. Reading indexes 4 to 7 needs a reply of at least eight bytes.
            if (this.CheckReceiceData(Data, ACTION_READ_PCWSD_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                //返回参数byte集合首位为PC的地址，第二位为boardaddress，所以温湿度开始取值起始位则改为第4、5、6、7位
                string TempValue = Data[4].ToString();
                string HumiValue = Data[5].ToString();
                string TempBoard = Data[6].ToString();
                string HumiBoard = Data[7].ToString();

                result.Add(TempKey, TempValue);
                result.Add(HumiKey, HumiValue);
                result.Add(TempBcKey, TempBoard);
                result.Add(HumiBcKey, HumiBoard);

                return result;
            }

            return null;
        }


        #endregion



    }
}
