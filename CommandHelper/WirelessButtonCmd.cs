/*
 * Builds request frames for a device bound to product code 0x01 and parses its replies, using the
 * framing helpers of BaseCmd. Each builder fills a spaced hex template with two-byte target and
 * local addresses and inserts the action code at index 6. It then appends any index or state bytes
 * and finishes with a CalcSum checksum over all preceding bytes. Each response handler validates
 * the reply with the product-code-bound CheckReceiceData against the matching action code. It then
 * reads payload bytes from offset 10 and returns a one-entry dictionary, or null if validation
 * fails.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// 无线按钮命令 命令
    /// 读取存储的开关信息
    /// 写入存储的开关信息
    /// 读取5个键值状态值
    /// 写入5个键值状态值
    /// </summary>
    public class WirelessButtonCmd : BaseCmd
    {
        /// <summary>
        /// 遥控器的产品代码
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x01;
        //读取存储的开关信息
        public const int ACTION_READ_STATE_SAVE = 0x50;
        //写入存储的开关信息
        public const int ACTION_WRITE_STATE_SAVE = 0x70;
        //读取5个键值状态值
        public const int ACTION_READ_BTN_STATE = 0x53;
        //写入5个键值状态值
        public const int ACTION_WRITE_BTN_STATE = 0x73;

        /// <summary>
        /// 检查传入的数据是否正确
        /// </summary>
        /// <param name="data"></param>
        /// <param name="expectFuntionCode"></param>
        /// <returns></returns>
        public new Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            // Hides rather than overrides the base method, so replies checked through this type
            // are always matched against product code 0x01.
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }

        #region 读取存储的开关信息

        public byte[] GetReadStateSaveCmd(uint TargetAddress, uint LocalAddress, uint XuHao)
        {
            string tempCmd = @"3A             01    00 01      ";//示例命令
            // 初始化命令列表
            List<byte> cmdList = HexStringToByte(tempCmd).ToList();
            // 替换控制器地址
            cmdList.InsertRange(1, ULongToByte(TargetAddress, 2));
            // 替换遥控器地址
            cmdList.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmdList.InsertRange(6, ULongToByte(ACTION_READ_STATE_SAVE, 1));
            // Takes only the first byte that ULongToByte returns for a one-byte width, so XuHao
            // adds exactly one byte after the 00 01 pair.
            cmdList.Add(ULongToByte(XuHao, 1)[0]);
            cmdList.Add(CalcSum(cmdList.ToArray()));
            return cmdList.ToArray();
        }

        public Dictionary<string, string> HandleReadStateSaveResponse(byte[] Data, string StateKey)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (CheckReceiceData(Data, ACTION_READ_STATE_SAVE)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The state byte at offset 10 is stored as decimal text, so 0x0A becomes "10".
                string StateValue = Data[10].ToString();
                dict.Add(StateKey, StateValue);
                return dict;
            }

            return null;
        }

        public byte[] GetWriteStateSaveCmd(uint TargetAddress, uint LocalAddress, uint XuHao, uint iState)
        {
            string tempCmd = @"3A             01    00 02         ";//示例命令
            // 初始化命令列表
            List<byte> cmdList = HexStringToByte(tempCmd).ToList();
            // 替换控制器地址
            cmdList.InsertRange(1, ULongToByte(TargetAddress, 2));
            // 替换遥控器地址
            cmdList.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmdList.InsertRange(6, ULongToByte(ACTION_WRITE_STATE_SAVE, 1));
            // Both casts keep only the low byte, so an index or state of 300 would be sent as 44.
            cmdList.Add((byte)XuHao);
            cmdList.Add((byte)iState);
            cmdList.Add(CalcSum(cmdList.ToArray()));
            return cmdList.ToArray();
        }

        #endregion

        #region 读取按钮状态值

        public byte[] GetReadBtnStateCmd(uint TargetAddress, uint LocalAddress)
        {
            // Unlike the stored-state read, the byte after 00 01 is fixed at FF rather than
            // supplied by the caller.
            string tempCmd = @"3A             01    00 01 FF   ";//示例命令
            // 初始化命令列表
            List<byte> cmdList = HexStringToByte(tempCmd).ToList();
            // 替换控制器地址
            cmdList.InsertRange(1, ULongToByte(TargetAddress, 2));
            // 替换遥控器地址
            cmdList.InsertRange(3, ULongToByte(LocalAddress, 2));
            cmdList.InsertRange(6, ULongToByte(ACTION_READ_BTN_STATE, 1));
            cmdList.Add(CalcSum(cmdList.ToArray()));
            return cmdList.ToArray();
        }

        public Dictionary<string, string> HandleReadBtnStateResponse(byte[] Data, string BtnStateKey)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (CheckReceiceData(Data, ACTION_READ_BTN_STATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                string BtnStateString = "";
                // Up to 25 bytes from offset 10 are listed, fewer if the reply is shorter; each
                // value is followed by a comma, so bytes 1, 0, 2 give "1,0,2,".
                byte[] BtnStateData = Data.Skip(10).Take(25).ToArray();
                for (int i = 0; i < BtnStateData.Length; i++)
                {
                    BtnStateString += BtnStateData[i] + ",";
                }
                dict.Add(BtnStateKey, BtnStateString);
                return dict;
            }
            return null;
        }

        #endregion
    }
}
