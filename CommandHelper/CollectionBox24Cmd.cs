/*
 * Builds request frames in two framings. Short frames start with 0x3A and end with 0x0A, and the
 * byte before 0x0A is CalcSum of every byte between the start byte and that checksum. Modbus RTU
 * frames end with Crc16, low byte first. The read-address frames are fixed and are returned
 * without recalculation.
 */
using System.Linq;

namespace CommandHelper
{
    public class CollectionBox24Cmd : BaseCmd
    {
        /// <summary>
        /// 读采集 功能码
        /// </summary>
        public const int ACTION_READ_Data = 0x43;
        public const int ACTION_Write_Address = 0x7A;
        public const int ACTION_Read_Address = 0x5A;

        public const int ACTION_READ_Data_Modbus = 0X04;
        public const int ACTION_Write_Address_Modbus = 0X06;
        public const int ACTION_Read_Address_Modbus = 0X03;

        public byte[] ReadState(int Address)
        {
            var RET = HexStringToByte("3A 01 43 44 0A");
            RET[1] = (byte)Address;
            // The checksum sums bytes 1 and 2 only. For Address 1 that is 0x01 + 0x43 = 0x44,
            // which is the value already in the template.
            RET[3] = CalcSum(RET.Skip(1).Take(RET.Length - 3).ToArray());
            return RET;
        }
        public byte[] WriteAddress(int Address)
        {
            var RET = HexStringToByte("3A FF FF 7A 02 01 02 7D 0A");
            RET[6] = (byte)Address;
            // The checksum sums bytes 1 to 6. For Address 2 that is 0xFF + 0xFF + 0x7A + 0x02 +
            // 0x01 + 0x02 = 637, and 637 % 256 = 0x7D.
            RET[7] = CalcSum(RET.Skip(1).Take(RET.Length - 3).ToArray());
            return RET;
        }
        public byte[] ReadAddress()
        {
            return HexStringToByte("3A FF FF 5A 58 0A");
        }
        //---modbus--------------------------------------
        public byte[] ReadState_Modbus(int Address)
        {
            var RET = HexStringToByte("01 04 00 00 00 18 F0 00");
            RET[0] = (byte)Address;
            var crc = Crc16(RET.Take(RET.Length - 2).ToArray());
            RET[6] =  crc[1];
            RET[7] = crc[0];
            return RET;
        }
        public byte[] WriteAddress_Modbus(int Address)
        {
            var RET = HexStringToByte("01 06 00 00 00 01 48 0A");
            RET[5] = (byte)Address;
            var crc = Crc16(RET.Take(RET.Length - 2).ToArray());
            RET[6] = crc[1];
            RET[7] = crc[0];
            return RET;
        }
        public byte[] ReaAddress_Modbus()
        {
            return HexStringToByte("01 03 00 00 00 01 84 0A");
        }
    }
}
