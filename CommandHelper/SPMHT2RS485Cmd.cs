/*
 * Builds request frames for a temperature/humidity module and decodes its device-info and reading
 * replies. All requests share the private GetCmd, which sends only a sequence byte and no data, so
 * the length field is fixed at 00 01. Each handler validates the reply with the inherited
 * CheckReceiceData against the expected function code and returns null when it does not report
 * "true".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommandHelper
{
    /// <summary>
    /// SPMHT2RS485温湿度模块（与SPMHT2RS4852Cmd协议不同）
    /// 命令：3A + 目标地址(2) + 本机地址(2) + 产品代码 + 功能码 + 长度(2) + 序号 + 数据 + 累加和；应答以2A开头
    /// </summary>
    public class SPMHT2RS485Cmd : BaseCmd
    {
        /// <summary>
        /// 产品代码：代码中无从得知，按BaseCmd约定推断为0xFF（任意产品）
        /// </summary>
        public readonly byte PRODUCT_CODE = 0xFF;

        /// <summary>
        /// 写设备复位：'S'(0x53)，按页面应答分支推断
        /// </summary>
        public const int ACTION_WRITE_DEVICE_RESET = 0x53;

        /// <summary>
        /// 写设备联机：'?'(0x3F)
        /// </summary>
        public const int ACTION_WRITE_DEVICE_CONNECT = 0x3F;

        /// <summary>
        /// 读设备信息：'V'(0x56)
        /// </summary>
        public const int ACTION_READ_DEVICE_INFO = 0x56;

        /// <summary>
        /// 读温湿度：'H'(0x48)
        /// </summary>
        public const int ACTION_READ_WSD_VALUE = 0x48;

        /// <summary>
        /// 生成无数据的命令：3A + 目标地址 + 本机地址 + 产品代码 + 功能码 + 00 01 + 序号 + 累加和
        /// </summary>
        private byte[] GetCmd(uint TargetAddress, uint LocalAddress, int FunctionCode, uint xh)
        {
            // The template provides only 3A and the fixed length 00 01; everything else is
            // inserted around them in the steps below.
            string hexString = "3A"
                            + " 00 01"
                            + "   ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            // Insert order matters: target at 1, local at 3, product at 5 and function at 6 each
            // push the length bytes further right. The frame ends up as 3A, target(2), local(2),
            // product, function, 00 01, so the appended sequence byte sits at [9], matching the
            // offsets the handlers read.
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.Insert(5, PRODUCT_CODE);
            sendData.Insert(6, (byte)FunctionCode);
            // The cast keeps only the low byte of xh.
            sendData.Add((byte)xh);
            // The checksum covers every byte before it, including 3A.
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        #region 写设备复位 'S' / 联机 '?'

        public byte[] GetWriteDeviceResetCmd(uint TargetAddress, uint LocalAddress)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_WRITE_DEVICE_RESET, 0x01);
        }

        public byte[] GetWriteDeviceConnectCmd(uint TargetAddress, uint LocalAddress)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_WRITE_DEVICE_CONNECT, 0x01);
        }

        #endregion

        #region 读设备信息 'V'

        /// <summary>
        /// 读设备1、设备2的信息，每个设备一条命令（序号01、02）
        /// </summary>
        public List<byte[]> GetReadDeviceInfoCmd(uint TargetAddress, uint LocalAddress)
        {
            // These are two separate frames, and the caller sends each one. Both replies go
            // through HandleReadDeviceInfoResponse, which does not look at the sequence byte [9],
            // so the caller must track which device answered.
            return new List<byte[]>
            {
                GetCmd(TargetAddress, LocalAddress, ACTION_READ_DEVICE_INFO, 0x01),
                GetCmd(TargetAddress, LocalAddress, ACTION_READ_DEVICE_INFO, 0x02)
            };
        }

        /// <summary>
        /// 处理读设备信息返回数据：序号之后、校验和之前为ASCII文本（推断，同SP_CW_JGGYCmd）
        /// </summary>
        public Dictionary<string, string> HandleReadDeviceInfoResponse(byte[] data, string DeviceInfoKey)
        {
            var res = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_DEVICE_INFO)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The text runs from [10] up to, but not including, the last byte, which is the
                // checksum.
                string info = Encoding.ASCII.GetString(data.Skip(10).Take(data.Length - 11).ToArray());
                res.Add(DeviceInfoKey, info);
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 读温湿度 'H'

        /// <summary>
        /// 读温湿度，序号01（页面注释：0x01为主控端）
        /// </summary>
        public byte[] GetReadWSDValueCmd(uint TargetAddress, uint LocalAddress)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_READ_WSD_VALUE, 0x01);
        }

        /// <summary>
        /// 处理读温湿度返回数据
        /// 温度、湿度、温度2各2字节（高字节在前），分辨率0.1，温度为有符号数
        /// </summary>
        public Dictionary<string, string> HandleReadWSDValueResponse(byte[] data, string TempKey, string HumiKey, string TempKey2)
        {
            var res = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_WSD_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Each value is divided by 10.0 and formatted with one decimal, so a raw 253
                // becomes "25.3" and a raw -45 becomes "-4.5".
                string TempValue = (BytesToShort(0, 0, data[10], data[11]) / 10.0).ToString("f1");
                // Humidity is decoded as unsigned, so it never shows a negative value.
                string HumiValue = (BytesToUInt(0, 0, data[12], data[13]) / 10.0).ToString("f1");
                string TempValue2 = (BytesToShort(0, 0, data[14], data[15]) / 10.0).ToString("f1");

                res.Add(TempKey, TempValue);
                res.Add(HumiKey, HumiValue);
                res.Add(TempKey2, TempValue2);
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
