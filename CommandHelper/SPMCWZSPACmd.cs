/*
 * Builds request frames for an M-Bus measurement and control module that read or write its
 * one-byte address and its state, and checks and decodes the replies. Requests begin with 0x3A.
 * Replies go through the overridden check below, which expects a 0x2A head, the function code at
 * index 2 and a checksum as the last byte. Each handler then reads its single value from index 3.
 * The read-address frame is fixed; the other requests append a checksum computed from all bytes
 * before it.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
     /// <summary>
     /// M-Bus通讯测控模块
     /// 【产品规格书】《M-Bus通讯测控模块产品规格书0115.pdf》
     /// 【产品编号】SPMCW
     /// 【规格型号】ZSPA
     /// </summary>
    public class SPMCWZSPACmd : BaseCmd
    {
        /// <summary>
        /// Function codes, compared with reply byte 2 by the check below. Each write code is its
        /// read code plus 0x20: 0x41 and 0x61, 0x4F and 0x6F.
        /// </summary>
        public const int ACTION_READ_ADDRESS = 0x41;//读通讯测控模块地址
        public const int ACTION_WRITE_ADDRESS = 0x61;//写通讯测控模块地址
        public const int ACTION_READ_STATE = 0x4F;//读通讯测控模块状态
        public const int ACTION_WRITE_STATE = 0x6F;//写通讯测控模块状态


        public int PRODUCT_CODE = 0X01;


        #region 读写现场设备地址

        /// <summary> 生成读通讯测控模块地址命令数据  </summary>
        /// <param name="ProductCode">产品编码</param>
        public byte[] GetReadAddressCmd(byte ProductCode = 0X01)
        {
            //头1字节 功能码（读地址41） 尾1字节
            string CmdData = "3A FF 41 01 7B";

            // The read-address frame is sent exactly as written, including its last byte, so
            // nothing is computed here.
            var result = this.HexStringToByte(CmdData).ToList();

            return result.ToArray();
        }

        /// <summary> 处理读地址的返回数据 </summary>
        /// <param name="data">返回数据</param>
        /// <param name="localAddressKey">地址KEY</param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadAddressResponse(byte[] data, string localAddressKey, string targetAddressKey = "")
        {
            var result = new Dictionary<string, uint>();

            if (this.CheckReceiceData(data, ACTION_READ_ADDRESS)[KEY_DATA_IS_CORRECT] == "true")
            {
                // 地址值
                uint localAddressValue = this.BytesToUInt(0, 0, 0, data[3]);

                result.Add(localAddressKey, localAddressValue);

                return result;
            }

            return null;
        }

        /// <summary> 生成写通讯测控模块地址命令数据  </summary>
        /// <param name="LocalAddress">当前设备地址</param>
        public byte[] GetWriteAddressCmd(uint LocalAddress, uint TargetAddress = 0x00, byte ProductCode = 0X01)
        {
            // 头1字节 功能码（写地址61） 数据（当前设备地址 1字节）  校验和 尾1字节
            string CmdData = "3A FF 61      ";

            var result = this.HexStringToByte(CmdData).ToList();
            // 当前设备地址
            result.AddRange(this.ULongToByte(LocalAddress, 1));
            // 校验和
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }
        #endregion

        #region 读写通信状态
        /// <summary> 生成读通讯测控状态命令数据  </summary>
        /// <param name="LocalAddress">当前设备地址</param>
        public byte[] GetReadStateCmd(uint LocalAddress)
        {
            // 头一 功能码（读状态4F） 数据（当前地址 1字节）  校验和 尾1字节
            string CmdData = "3A    4F 01    ";

            var result = this.HexStringToByte(CmdData).ToList();
            // 当前设备地址
            result.InsertRange(1, this.ULongToByte(LocalAddress, 1));
            // 校验和
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        /// <summary> 处理读状态的返回信息 </summary>
        /// <param name="data">返回数据</param>
        /// <param name="stateKey">状态KEY</param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadStateResponse(byte[] data, string stateKey)
        {
            var result = new Dictionary<string, uint>();

            if (this.CheckReceiceData(data, ACTION_READ_STATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                // 状态值
                uint stateValue = this.BytesToUInt(0, 0, 0, data[3]);

                result.Add(stateKey, stateValue);

                return result;
            }

            return null;
        }


        /// <summary> 生成写通讯测控模块状态命令数据  </summary>
        /// <param name="LocalAddress">当前设备地址</param>
        /// <param name="State">当前设备状态</param>
        public byte[] GetWriteStateCmd(uint LocalAddress, uint State)
        {
            // 头 功能码（写状态6F） 数据（当前地址 1字节 + 状态 1字节）  校验和
            string CmdData = "3A    6F      ";

            var result = this.HexStringToByte(CmdData).ToList();
            // 当前设备地址
            result.InsertRange(1, this.ULongToByte(LocalAddress, 1));
            // 当前设备状态
            result.AddRange(this.ULongToByte(State, 1));
            // 校验和
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        #endregion

        #region 通用方法-重写

        /** 返回信息合法性检测
        * 1、数据长度>=5
        * 2、头1字节=0x2A
        * 3、功能码匹配(下标2)
        * 4、校验和匹配(末字节)
        */

        public override Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null, byte? expectProductCode = null)
        {
            // Every path fills both keys, and the reason is empty only on success. The order of
            // the checks keeps every index in range: null or empty first, then length, and only
            // then are data[2] and the last byte read.
            var result = new Dictionary<string, string>();

            //data长度0
            if (data == null || data.Length == 0)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, "数据为空");

                return result;
            }

            //data长度<5
            if (data.Length < 5)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, "数据长度不匹配，数据长度不小于5");

                return result;
            }

            //数据首字节不为0x2A
            if (data.First() != 0x2A)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, "数据首字节不为0x2A");

                return result;
            }

            //功能码不匹配
            if (expectFuntionCode.HasValue && data[2] != expectFuntionCode)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("功能码不匹配，预期功能码 - {0}，实际功能码 - {1}", expectFuntionCode, data[2]));

                return result;
            }

            // The sum covers every byte except the last, including the 0x2A head. The last byte
            // must equal that sum.
            int sum = this.CalcSum(data.Take(data.Length - 1).ToArray()) ;
            //校验和不匹配
            if (data.Last() != sum)
            {
                result.Add(KEY_DATA_IS_CORRECT, "false");
                result.Add(KEY_DATA_NOT_CORRECT_REASON, string.Format("校验和不匹配，预期校验和 - {0}，实际校验和 - {1}", sum, data.Last()));

                return result;
            }

            //校验通过
            result.Add(KEY_DATA_IS_CORRECT, "true");
            result.Add(KEY_DATA_NOT_CORRECT_REASON, "");

            return result;
        }

        #endregion
    }
}
