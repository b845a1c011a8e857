/*
 * Builds the 3A request frames for an eight-channel AD module and decodes its device-info and
 * AD-value replies. Every request goes through the protected GetCmd, which SPMPT2RS485Cmd also
 * reuses. Every reply is first validated by the inherited CheckReceiceData with the expected
 * function code, and a handler returns null unless that check reports "true". Reset and connect
 * send sequence number 1 with no data, so their length field is 1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommandHelper
{
    /// <summary>
    /// SP-AD8TRS485 八路AD采集模块指令帮助类
    /// 复位/联机/读版本号/读AD 与 SP-MPT2RS485 相同，SPMPT2RS485Cmd 继承本类
    /// </summary>
    public class SPAD8TRS485Cmd : BaseCmd
    {
        /// <summary>
        /// 产品码未知，按 BaseCmd 的约定用 0xFF（任意产品，推断）；
        /// 因此返回帧不比较产品码，直接用 BaseCmd.CheckReceiceData
        /// </summary>
        public readonly byte PRODUCT_CODE = 0xFF;

        /// <summary>
        /// 写设备复位：0x52
        /// </summary>
        public const int ACTION_WRITE_DEVICE_RESET = 0x52;

        /// <summary>
        /// 写设备联机：0x3F（设备返回 0x21）
        /// </summary>
        public const int ACTION_WRITE_DEVICE_CONNECTION = 0x3F;

        /// <summary>
        /// 读设备信息（版本号）：0x56
        /// </summary>
        public const int ACTION_READ_DEVICE_INFO = 0x56;

        /// <summary>
        /// 读AD值：0x49（序号 1-8 为通道值，0x0A-0x11 为通道输入类型）
        /// </summary>
        public const int ACTION_READ_ADValue = 0x49;

        /// <summary>
        /// 写AD：0x69（未知，按 写 = 读 + 0x20 推断）
        /// </summary>
        public const int ACTION_WRITE_ADValue = 0x69;

        /// <summary>
        /// 组帧：3A 目标地址(2) 本机地址(2) 产品码 功能码 长度(2，= 1 + 数据字节数) 序号 数据 校验和
        /// </summary>
        protected byte[] GetCmd(uint TargetAddress, uint LocalAddress, int action, uint xh, params byte[] values)
        {
            // Starts as 3A, product code, function code, and the two address fields are spliced in
            // afterwards; with action 0x56 the string is "3AFF56".
            string hexString = "3A" + PRODUCT_CODE.ToString("X2") + action.ToString("X2");

            List<byte> sendData = HexStringToByte(hexString).ToList();
            // The target address must be inserted before the local address. After that insert,
            // index 3 is the slot right behind it, so the frame reads 3A, target(2), local(2),
            // product, function. The sequence byte then lands at [9] and data starts at [10],
            // which the response handlers rely on.
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            // The length counts the sequence byte plus the data bytes, so GetWriteADCmd's single
            // value byte gives a length of 2.
            sendData.AddRange(ULongToByte((ulong)(1 + values.Length), 2));
            sendData.AddRange(ULongToByte(xh, 1));
            sendData.AddRange(values);
            // The checksum is computed over every byte before it, including the 3A header, and is
            // appended last.
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        public byte[] GetWriteDeviceResetCmd(uint TargetAddress, uint LocalAddress)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_WRITE_DEVICE_RESET, 1);
        }

        public byte[] GetWriteDeviceOnlineCmd(uint TargetAddress, uint LocalAddress)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_WRITE_DEVICE_CONNECTION, 1);
        }

        #region 读设备信息 0x56

        public byte[] GetReadDeviceInfoCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_READ_DEVICE_INFO, xh);
        }

        /// <summary>
        /// 处理读设备信息返回数据：序号之后到校验和之前为版本号（ASCII）
        /// </summary>
        public Dictionary<string, string> HandleReadDeviceInfoResponse(byte[] data, string DeviceInfoKey)
        {
            var res = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_DEVICE_INFO)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Skip(10) drops the header, addresses, product, function, length and sequence
                // bytes, and Take(Length - 11) stops before the final checksum byte. For example,
                // a 16-byte reply yields the five bytes at [10]..[14] as text.
                res.Add(DeviceInfoKey, Encoding.ASCII.GetString(data.Skip(10).Take(data.Length - 11).ToArray()));
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 读AD值 0x49

        public byte[] GetReadADValueCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_READ_ADValue, xh);
        }

        /// <summary>
        /// 处理读AD值返回数据：[10][11] 为有符号16位值（高字节在前），页面按 [0] 取值
        /// </summary>
        public Dictionary<string, short[]> HandleReadADValueResponse(byte[] data, string ADValueKey)
        {
            var res = new Dictionary<string, short[]>();
            if (CheckReceiceData(data, ACTION_READ_ADValue)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Only the first value at [10][11] is decoded, even if more bytes follow, and it
                // is wrapped in a one-element array.
                res.Add(ADValueKey, new short[] { BytesToShort(0, 0, data[10], data[11]) });
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// 写通道 xh 的输入类型，值 1 个字节（同 SPYJZDW100BCmd.GetWriteADCmd）
        /// </summary>
        public byte[] GetWriteADCmd(uint TargetAddress, uint LocalAddress, uint xh, uint values)
        {
            // The channel number travels as the sequence byte and the input type as the single
            // data byte.
            return GetCmd(TargetAddress, LocalAddress, ACTION_WRITE_ADValue, xh, ULongToByte(values, 1));
        }
    }
}
