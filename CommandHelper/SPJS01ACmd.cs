/*
 * Builds request frames for the JS01A device and parses its replies. Each template already holds
 * 0x3A, product code 0D, the function code, the two-byte data count and usually the first data
 * byte. The two-byte target and local addresses are inserted at 1 and 3, which puts the codes at 5
 * and 6, the count at 7–8 and data from 9. Any further fields go in from index 9 or 10, and a
 * CalcSum byte over the whole frame ends it. Each Handle method validates the reply through the
 * two-argument CheckReceiceData, then reads fixed offsets and returns null on failure.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
///  app_uart.c接收的命令类
/// </summary>
namespace CommandHelper
{
    /// <summary>
    /// JS01A-产品代码13
    /// </summary>
    public class SPJS01ACmd : BaseCmd
    {
        /// <summary>
        /// 读取计数参数
        /// </summary>
        public const int ACTION_READ_COUNT_PARAM = 0x51;
        /// <summary>
        /// 设置计数参数
        /// </summary>
        public const int ACTION_WRITE_COUNT_PARAM = 0x71;

        /// <summary>
        /// 读取定向感应器方向值
        /// </summary>
        public const int ACTION_READ_DIRECTION_VALUE = 0x43;
        /// <summary>
        /// 设置定向感应器方向值
        /// </summary>
        public const int ACTION_WRITE_DIRECTION_VALUE = 0x63;

        /// <summary>
        /// 读取定向感应器反应状态
        /// </summary>
        public const int ACTION_READ_REACTION_STATUS = 0x49;

        /// <summary>
        /// 读取设备参数
        /// </summary>
        public const int ACTION_READ_DEVICE_PARAM = 0x50;
        /// <summary>
        /// 设置设备参数
        /// </summary>
        public const int ACTION_WRITE_DEVICE_PARAM = 0x70;


        /// <summary>
        /// 读取设备WiFi参数
        /// </summary>
        public const int ACTION_DEVICE_WIFI_PARAM = 0x50;
        /// <summary>
        /// 设置设备WiFi参数
        /// </summary>
        public const int ACTION_WRITE_DEVICE_WIFI_PARAM = 0x70;

        /// <summary>
        /// 本设备的产品代码
        /// </summary>
        public readonly byte PRODUCT_CODE = 0x0D;


        /// <summary>
        /// 验证解析数据的方法（Dictionaty<string,string> Result -  
        /// 【IsCorrect,IsCorrectReason】） 
        /// </summary>
        /// <param name="data"></param>
        /// <returns> Dictionaty<string,string> Result -
        /// 【IsCorrect,IsCorrectReason】 </returns>
        public Dictionary<string, string> CheckReceiceData(
            byte[] data,
            byte? expectFuntionCode = null)
        {
            // Handlers call this two-argument form, which forwards PRODUCT_CODE as the expected
            // product code to the base three-argument check.
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }

        /// <summary>
        /// 读取计数参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadCountParamCmd(uint TargetAddress, uint LocalAddress)
        {
            // Product code 0D and function code 51 are written literally here rather than taken
            // from PRODUCT_CODE or ACTION_READ_COUNT_PARAM. Changing those constants therefore
            // changes only the reply check. The built frame is 3A, target, local, 0D, 51, 00 01,
            // 0B, then the sum.
            string HexData = "3A" + "             " + "0D 51 " + "00 01 " + "0B   ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析读取计数参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, float> HandleReadCountParamResponse(
            byte[] Data,
            string StepKey,
            string DelayTimeKey,
            string ClostTimeKey)
        {
            Dictionary<string, float> dic = new Dictionary<string, float>();
            if (CheckReceiceData(Data, ACTION_READ_COUNT_PARAM)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Step is the raw two-byte value at 10–11, while the times at 12–13 and 14–15 are
                // divided by 100, so a raw 250 reads back as 2.5.
                float Step = BytesToUInt(0, 0, Data[10], Data[11]);
                float DelayTime = ((float)BytesToUInt(0, 0, Data[12], Data[13])) / 100.0f;
                float ClostTime = ((float)BytesToUInt(0, 0, Data[14], Data[15])) / 100.0f;
                // Dictionary.Add throws ArgumentException if two of the key strings are equal.
                dic.Add(StepKey, Step);
                dic.Add(DelayTimeKey, DelayTime);
                dic.Add(ClostTimeKey, ClostTime);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }
        /// <summary>
        /// 设置计数参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteCountParamCmd(uint TargetAddress, uint LocalAddress, uint Step, uint DelayTime, uint CloseTime)
        {
            // Times are sent as raw integers, so to round-trip with the reader a caller passes 250
            // for 2.5. Count 00 07 is the 0B byte plus three two-byte fields at 10, 12 and 14.
            string HexData = "3A" + "             " + "0D 71 " + "00 07 " + "0B                     ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.InsertRange(10, ULongToByte(Step, 2));
            dataList.InsertRange(12, ULongToByte(DelayTime, 2));
            dataList.InsertRange(14, ULongToByte(CloseTime, 2));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 读取定向感应器方向值
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadDirectionValueCmd(uint TargetAddress, uint LocalAddress)
        {
            // The data byte at index 9 is fixed at 01 here, while the write takes it from Serial.
            string HexData = "3A" + "             " + "0D 43 " + "00 01 " + "01   ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析读取定向感应器方向值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDirectionValueResponse(
            byte[] Data,
            string InValueKey,
            string OutValueKey)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            if (CheckReceiceData(Data, ACTION_READ_DIRECTION_VALUE)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Inbound and outbound values are four-byte fields at 10–13 and 14–17, the
                // positions GetWriteDirectionValueCmd fills.
                uint InValue = BytesToUInt(Data[10], Data[11], Data[12], Data[13]);
                uint OutValue = BytesToUInt(Data[14], Data[15], Data[16], Data[17]);
                dic.Add(InValueKey, InValue);
                dic.Add(OutValueKey, OutValue);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }

        /// <summary>
        /// 写入定向感应器方向值
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteDirectionValueCmd(uint TargetAddress, uint LocalAddress,
            uint Serial, uint InValue, uint OutValue)
        {
            // Count 00 09 is the serial byte plus two four-byte values. The template ends at the
            // count, so Serial is appended at 9 and the values follow at 10 and 14.
            string HexData = "3A" + "             " + "0D 63 " + "00 09" + "                              ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Insert(9, (byte)Serial);
            dataList.InsertRange(10, ULongToByte(InValue, 4));
            dataList.InsertRange(14, ULongToByte(OutValue, 4));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 读取定向感应器反应状态
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadReactionStatusCmd(uint TargetAddress, uint LocalAddress, uint Serial)
        {
            string HexData = "3A" + "             " + "0D 49 " + "00 01" + "      ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            // Serial fills index 9 as the single data byte counted by 00 01, and the byte cast
            // keeps only its low 8 bits.
            dataList.Insert(9, (byte)Serial);
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析读取定向感应器反应状态
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadReactionStatusResponse(
           byte[] Data,
           string ReactionStatusKey)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            if (CheckReceiceData(Data, ACTION_READ_REACTION_STATUS)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The status is the single byte at index 10.
                uint InValue = Data[10];
                dic.Add(ReactionStatusKey, InValue);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }

        /// <summary>
        /// 读取设备参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadDeviceParamCmd(uint TargetAddress, uint LocalAddress)
        {
            // The data byte 01 at index 9 is what separates this request from the WiFi read, which
            // sends the same function code 0x50 with 07.
            string HexData = "3A" + "             " + "0D 50 " + "00 01 " + "01   ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 解析读取设备参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDeviceParamResponse(
           byte[] Data,
           string DistanceKey)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            if (CheckReceiceData(Data, ACTION_READ_DEVICE_PARAM)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The distance is read as the one byte at index 10, matching the single byte the
                // write sends.
                uint InValue = Data[10];
                dic.Add(DistanceKey, InValue);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }

        /// <summary>
        /// 写入设备参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteDeviceParamCmd(uint TargetAddress, uint LocalAddress,uint Distance)
        {
            string HexData = "3A" + "             " + "0D 70 " + "00 02 " + "01      ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            // The template already ends with 01 at index 9, so Distance is appended at 10 after a
            // byte cast; count 00 02 covers these two bytes.
            dataList.Insert(10, (byte)Distance);
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }

        /// <summary>
        /// 读取设备WiFi参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetReadDeviceWiFiParamCmd(uint TargetAddress, uint LocalAddress)
        {
            // This shares function code 0x50 with GetReadDeviceParamCmd; only the 07 at index 9
            // differs.
            string HexData = "3A" + "             " + "0D 50 " + "00 01 " + "07   ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }
        /// <summary>
        /// 解析读取设备WiFi参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, uint> HandleReadDeviceWiFiParamResponse(
           byte[] Data,
            string SwitchKey,
            string ChannelKey,
            string PowerKey)
        {
            Dictionary<string, uint> dic = new Dictionary<string, uint>();
            if (CheckReceiceData(Data, ACTION_DEVICE_WIFI_PARAM)[KEY_DATA_IS_CORRECT] == "true")
            {
                // Switch, channel and power are single bytes at 10, 11 and 12, where
                // GetWriteDeviceWiFiParamCmd writes them.
                uint Switch = Data[10];
                uint Channel = Data[11];
                uint Power = Data[12];
                dic.Add(SwitchKey, Switch);
                dic.Add(ChannelKey, Channel);
                dic.Add(PowerKey, Power);
                return dic;
            }
            //如果校验失败，返回空
            return null;
        }

        /// <summary>
        /// 写入设备WiFi参数
        /// </summary>
        /// <returns></returns>
        public byte[] GetWriteDeviceWiFiParamCmd(uint TargetAddress, uint LocalAddress, uint Switch, uint Channel, uint Power)
        {
            // Count 00 04 is the 07 data byte plus the three one-byte settings appended at 10–12,
            // each cast to byte.
            string HexData = "3A" + "             " + "0D 70 " + "00 04 " + "07            ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(TargetAddress, 2));
            dataList.InsertRange(3, ULongToByte(LocalAddress, 2));
            dataList.Insert(10, (byte)Switch);
            dataList.Insert(11, (byte)Channel);
            dataList.Insert(12, (byte)Power);
            dataList.Add(CalcSum(dataList.ToArray()));
            return dataList.ToArray();
        }
    }
}
