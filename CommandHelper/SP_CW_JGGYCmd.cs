/*
 * Builds and parses frames for a device with product code 0x0E. Each Get...Cmd method parses a
 * template that already holds the product code, function code, length 00 01 and one data byte. It
 * inserts the two-byte target and local addresses after the 3A and appends CalcSum. Each Handle...
 * method validates through the local CheckReceiceData, which forwards PRODUCT_CODE, then reads
 * fixed bytes from index 10 under keys the caller supplies, or returns null when validation fails.
 * Two methods return fixed 5A frames with no addresses and no computed checksum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommandHelper
{
    public class SP_CW_JGGYCmd : BaseCmd
    {
        /// <summary>
        /// Used only when checking replies; the outgoing templates write 0E as literal text.
        /// </summary>
        public readonly byte PRODUCT_CODE = 0X0E;

        /// <summary>
        /// 读设备配置参数：0x56
        /// </summary>
        public const int ACTION_READ_DEVICE_INFO = 0x56;

        /// <summary>
        /// 写设备连接参数：0x3F
        /// </summary>
        public const int ACTION_WRITE_DEVICE_CONNECTION = 0x3F;

        /// <summary>
        /// 设备连接参数响应：0x21
        /// </summary>
        public const int ACTION_RESPONSE_DEVICE_LINK = 0x21;

        /// <summary>
        /// 写设备复位：0x52
        /// </summary>
        public const int ACTION_WRITE_DEVICE_RESET = 0x52;

        /// <summary>
        /// 读设备计数状态：0x43
        /// </summary>
        public const int ACTION_READ_DEVICE_STATE = 0x43;

        /// <summary>
        /// 读设备具体计数值：0x44
        /// </summary>
        public const int ACTION_READ_DEVICE_CONTENT = 0x44;

        /// <summary>
        /// 校验收到的数据
        /// </summary>
        public Dictionary<string, string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            // Forwards to the three-argument BaseCmd overload with PRODUCT_CODE, so the handlers
            // here need only give the function code. Their int ACTION constants convert to byte
            // implicitly because they are constants within byte range.
            return base.CheckReceiceData(data, expectFuntionCode, PRODUCT_CODE);
        }

        #region 读设备配置参数 0x56

        /// <summary>
        /// With the addresses inserted, the frame is 3A, target at 1–2, local at 3–4, then 0E, 56,
        /// 00 01, 03, with the sum at 10. The function code is literal text here, so changing
        /// ACTION_READ_DEVICE_INFO does not change the frame.
        /// </summary>
        public byte[] GetReadInfoCmd(uint TargetAddress, uint LocalAddress)
        {
            string hexString = "3A"
                            + "             "
                            + "0E"  //触发符合帧地址 CW0E 就填0E
                            + " 56"
                            + " 00 01"
                            + " 03"
                            + "   ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        /// <summary>
        /// 处理读取设备配置参数命令返回数据
        /// </summary>
        /// <param name="data"></param>
        public Dictionary<string, string> HandleReadInfoResponse(byte[] data, string ascKey)
        {
            var res = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_DEVICE_INFO)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The serial text is the six bytes at indices 10–15, so the reply must have at
                // least 16 bytes. Encoding.ASCII turns any byte above 0x7F into '?'.
                byte[] receiceData = new byte[] { data[10], data[11], data[12],data[13], data[14], data[15] };

                //这里通过ASCII码转字符
                string sensorSerialNum = Encoding.ASCII.GetString(receiceData);              
                res.Add(ascKey, sensorSerialNum);
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 读设备通道信息 0x3F

        /// <summary>
        /// Same frame shape with function byte 3F, the value of ACTION_WRITE_DEVICE_CONNECTION, and
        /// data byte 01.
        /// </summary>
        public byte[] GetReadCountParamCmd(uint TargetAddress, uint LocalAddress)
        {
            string hexString = "3A"
                            + "             "
                            + "0E"  //触发符合帧地址 计次仪是0E 就填0E
                            + " 3F"
                            + " 00 01"
                            + " 01"
                            + "   ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        #endregion

        #region 写设备复位 0x52

        /// <summary>
        /// Differs from GetReadCountParamCmd only in the function byte, 52.
        /// </summary>
        public byte[] GetWriteDeviceResetCmd(uint TargetAddress, uint LocalAddress)
        {
            string hexString = "3A"
                            + "             "
                            + "0E"  //触发符合帧地址 计次仪是0E 就填0E
                            + " 52"
                            + " 00 01"
                            + " 01"
                            + "   ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        #endregion

        #region 读设备计数状态 0x43

        /// <summary>
        /// Function byte 43 with data byte 01; HandleReadStateResponse parses the reply.
        /// </summary>
        public byte[] GetReadDeviceStateCmd(uint TargetAddress, uint LocalAddress)
        {
            string hexString = "3A"
                            + "             "
                            + "0E"  //触发符合帧地址 计次仪是0E 就填0E
                            + " 43"
                            + " 00 01"
                            + " 01"
                            + "   ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        public Dictionary<string, uint> HandleReadStateResponse(byte[] data, string stateKey)
        {
            var res = new Dictionary<string, uint>();
            if (CheckReceiceData(data, ACTION_READ_DEVICE_STATE)[KEY_DATA_IS_CORRECT] == "true")
            {
                // The state is the single byte at index 10, passed as the last of four BytesToUInt
                // arguments after three zeros.
                uint stateData = BytesToUInt(0, 0, 0, data[10]);
                res.Add(stateKey,stateData);
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 读设备具体计数值 0x44

        /// <summary>
        /// Function byte 44; HandleReadDeviceContentResponse parses the reply.
        /// </summary>
        public byte[] GetReadDeviceContentCmd(uint TargetAddress, uint LocalAddress)
        {
            string hexString = "3A"
                            + "             "
                            + "0E"  //触发符合帧地址 计次仪是0E 就填0E
                            + " 44"
                            + " 00 01"
                            + " 01"
                            + "   ";

            List<byte> sendData = HexStringToByte(hexString).ToList();
            sendData.InsertRange(1, ULongToByte(TargetAddress, 2));
            sendData.InsertRange(3, ULongToByte(LocalAddress, 2));
            sendData.Add(CalcSum(sendData.ToArray()));

            return sendData.ToArray();
        }

        /// <summary>
        /// Reads the seven bytes at indices 10–16 as one value each, so the reply must hold at
        /// least 17 bytes. The seven keys must differ, since Dictionary.Add throws
        /// ArgumentException on a repeated key.
        /// </summary>
        public  Dictionary<string, string> HandleReadDeviceContentResponse(byte[] data, string IDoneKey, string IDtwoKey, string IDthreeKey,
                                                                                        string IDfourKey, string IDfiveKey, string IDsixKey, string IDsevenKey)
        {
            var res = new Dictionary<string, string>();
            if (CheckReceiceData(data, ACTION_READ_DEVICE_CONTENT)[KEY_DATA_IS_CORRECT] == "true")
            {
                string IDone = BytesToUInt(0, 0, 0, data[10]).ToString();
                string IDtwo = BytesToUInt(0, 0, 0, data[11]).ToString();
                string IDthree = BytesToUInt(0, 0, 0, data[12]).ToString();
                string IDfour = BytesToUInt(0, 0, 0, data[13]).ToString();
                string IDfive = BytesToUInt(0, 0, 0, data[14]).ToString();
                string IDsix = BytesToUInt(0, 0, 0, data[15]).ToString();
                string IDseven = BytesToUInt(0, 0, 0, data[16]).ToString();

                res.Add(IDoneKey, IDone);
                res.Add(IDtwoKey, IDtwo);
                res.Add(IDthreeKey, IDthree);
                res.Add(IDfourKey, IDfour);
                res.Add(IDfiveKey, IDfive);
                res.Add(IDsixKey, IDsix);
                res.Add(IDsevenKey, IDseven);
                return res;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 设置脉冲口输出频率 0x06

        /// <summary>
        /// 获取设置脉冲口输出频率命令
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] GetSetFrequencyCmd(byte data)
        {
            //5A 06 03 0A 
            byte[] sendData = { 0x5A, 0x06, 0x03, 0x0A, 0x00, 0x00 };
            // Only index 3 changes: 5A 06 03 stay fixed, the last two bytes stay 0x00, and no
            // checksum is computed. The array is allocated per call, so callers may change it.
            sendData[3] = data;
            return sendData;
        }

        #endregion

        /// <summary>
        /// Returns a new fixed four-byte frame, 5A 04 11 00, with nothing inserted.
        /// </summary>
        public byte[] GetSaveSetCmd()
        {
            //5A 04 11
            byte[] sendData = { 0x5A, 0x04, 0x11, 0x00 };
            return sendData;
        }
    }
}
