/*
 * Extends the eight-channel AD command set with a temperature/humidity read, a two-value AD
 * decoder and an AD write that carries no data. All frames are built with the inherited GetCmd and
 * validated with the inherited CheckReceiceData, and the handlers return null when validation
 * fails.
 */
using System.Collections.Generic;

namespace CommandHelper
{
    /// <summary>
    /// SP-MPT2RS485（洗碗机）指令帮助类
    /// 复位/联机/读版本号/读AD 与 SP-AD8TRS485 相同，继承 SPAD8TRS485Cmd
    /// </summary>
    public class SPMPT2RS485Cmd : SPAD8TRS485Cmd
    {
        /// <summary>
        /// 读温湿度：0x48
        /// </summary>
        public const int ACTION_READ_THValue = 0x48;

        #region 读温湿度 0x48

        public byte[] GetReadTHValueCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            return GetCmd(TargetAddress, LocalAddress, ACTION_READ_THValue, xh);
        }

        /// <summary>
        /// 处理读温湿度返回数据：[10][11] SHT温度，[12][13] SHT湿度，[14][15] B20温度（顺序按页面参数推断），
        /// 有符号16位，高字节在前，单位0.1
        /// </summary>
        public Dictionary<string, short> HandleReadTHValueResponse(byte[] data, string TempKey, string HumiKey, string TempKey2)
        {
            var res = new Dictionary<string, short>();
            if (CheckReceiceData(data, ACTION_READ_THValue)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Values are kept raw in tenths and are not divided, so 253 means 25.3.
                res.Add(TempKey, BytesToShort(0, 0, data[10], data[11]));
                res.Add(HumiKey, BytesToShort(0, 0, data[12], data[13]));
                res.Add(TempKey2, BytesToShort(0, 0, data[14], data[15]));
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 读AD值 0x49

        /// <summary>
        /// 处理读AD值返回数据：[9] 通道号，[10][11] 值；通道5、6 另带 [12][13] 第二个值（高字节在前）
        /// </summary>
        public Dictionary<string, uint> HandleReadADValueResponse(byte[] data, string ADValueKey, string ADValueKey2)
        {
            var res = new Dictionary<string, uint>();
            if (CheckReceiceData(data, ACTION_READ_ADValue)[KEY_DATA_IS_CORRECT] == "true")
            {
                res.Add(ADValueKey, BytesToUInt(0, 0, data[10], data[11]));
                // data[9] echoes the sequence number that was sent, which is the channel. Only
                // channels 5 and 6 carry a second value at [12][13], so ADValueKey2 is absent for
                // all other channels.
                if (data[9] == 0x05 || data[9] == 0x06)
                {
                    res.Add(ADValueKey2, BytesToUInt(0, 0, data[12], data[13]));
                }
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// AD校准：功能码 0x69，只带序号（未知，按 写 = 读 + 0x20 推断）
        /// </summary>
        public byte[] GetWriteADCmd(uint TargetAddress, uint LocalAddress, uint xh)
        {
            // Sends no data bytes, so the length field is 1. Unlike the inherited four-argument
            // overload, no input type is sent.
            return GetCmd(TargetAddress, LocalAddress, ACTION_WRITE_ADValue, xh);
        }
    }
}
