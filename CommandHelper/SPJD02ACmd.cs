/***********************************
* 交流监控模块E2(编码：SPJD02A)
* 通信速率：9600
* 数据位：8
* 停止位：1
* 奇偶校验：无
************************************/

using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    /// <summary>
    /// Builds the status-read request for this AC monitor and decodes its two-branch reply. Each
    /// branch has one status byte and one two-byte reading.
    /// </summary>
    public class SPJD02ACmd : BaseCmd
    {
        /// <summary>
        /// Expected product code passed to the base reply check. The same 0x0A also appears in the
        /// request template.
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x0A;

        public const int ACTION_READ_DEVICE_STATUS = 82;//0x52 读取各支路实测状态命令

        /// <summary>
        /// Lets callers check a reply by naming only the function code. The product code is always
        /// this class's PRODUCT_CODE.
        /// </summary>
        public Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }

        #region 各支路实测状态
        /// <summary>
        /// 生成读取各支路实测状态命令数据
        /// 3A            BB BB VV 52 00 01 CS
        ///第4字节：00
        ///第5字节：读命令功能码0x52
        ///第6字节：01
        /// </summary>
        /// <param name="TargetAddress">监控模块地址</param>
        /// <param name="LocalAddress">默认地址01</param>
        /// <returns></returns>
        public byte[] GetReadDeviceStatusCmd(uint TargetAddress, uint LocalAddress)
        {
            string CmdData = "3A             0A 52 00 01 01    ";
            var result = this.HexStringToByte(CmdData).ToList();
            // Each insert shifts the bytes after it. The two target-address bytes land at indexes
            // 1–2, then the two local-address bytes at 3–4, so the target must be inserted first.
            result.InsertRange(1, this.ULongToByte(TargetAddress, 2));
            result.InsertRange(3, this.ULongToByte(LocalAddress, 2));
            // The checksum is appended last and is computed from every byte built so far.
            result.Add(this.CalcSum(result.ToArray()));

            return result.ToArray();
        }

        /// <summary>
        /// Returns null when the reply fails the check. Otherwise it returns four entries read from
        /// fixed offsets 10 to 15, so a passing reply shorter than 16 bytes throws on indexing. The
        /// four keys must all differ, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        public Dictionary<string, uint> HandleReadDeviceStatusResponse(byte[] Data
            , string DeviceStatusKey1, string DeviceStatusKey2
            , string ValueKey1, string ValueKey2)
        {
            var result = new Dictionary<string, uint>();

            if (this.CheckReceiceData(Data, ACTION_READ_DEVICE_STATUS)[KEY_DATA_IS_CORRECT] == "true")
            {
                //db[10]=支路1无电、未告警 00
                //db[10]=支路1无电、告警 AA
                //db[10]=支路1有电、未告警 55
                //db[10]=支路1有电、告警 FF
                uint DeviceStatus1 = Data[10];
                //电流
                uint Value1 = this.BytesToUInt(0, 0, Data[11], Data[12]);
                //db[13]=支路2无电、未告警 00
                //db[13]=支路2无电、告警 AA
                //db[13]=支路2有电、未告警 55
                //db[13]=支路2有电、告警 FF
                uint DeviceStatus2 = Data[13];
                //电压
                uint Value2 = this.BytesToUInt(0, 0, Data[14], Data[15]);

                result.Add(DeviceStatusKey1, DeviceStatus1);
                result.Add(ValueKey1, Value1);

                result.Add(DeviceStatusKey2, DeviceStatus2);
                result.Add(ValueKey2, Value2);

                return result;
            }

            return null;
        }
        #endregion
    }
}
