/*
 * Computes a CRC-16 over a byte array and builds command frames addressed by a box and a border
 * address. Each builder parses a fixed hex template with HexStringToByte and inserts one-byte
 * addresses at fixed positions. It then appends a CalcSum checksum over every byte after the
 * leading 0x3A and ends the frame with 0x0A. GetReadAdressCmd is the exception and returns its
 * template unchanged. The CRC method runs on its own and shares no state with the builders.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
///  app_uart.c接收的命令类
/// </summary>
namespace CommandHelper
{
    public class SPAD433ABoxCmd : BaseCmd
    {
        #region 新冠通
        /// <summary>
        /// 获取MODBUSCRC16
        /// </summary>
        /// <param name="bytes"></param>  
        /// <returns></returns>
        public byte[] GetModbusCrc16(byte[] bytes)
        {

            // The 16-bit CRC register is kept as two bytes that both start at 0xFF, so an empty
            // array returns FF FF, and a null array throws on bytes.Length.
            byte CRCHigh = 0xFF, CRCLow = 0xFF;

            byte Polynom = 0xA0, Flag = 0x01;
            for (int i = 0; i < bytes.Length; i++)
            {
                CRCLow = (byte)(CRCLow ^ bytes[i]);
                for (int j = 0; j < 8; j++)
                {
                    // Each inner step shifts High:Low right as one 16-bit value, moving the old
                    // low bit of CRCHigh into bit 7 of CRCLow. When the bit shifted out of CRCLow
                    // was 1, 0xA0 and 0x01 are XORed in, which together form 0xA001.
                    byte OldHigh = CRCHigh;
                    byte OldLow = CRCLow;
                    CRCHigh >>= 1;
                    CRCLow >>= 1;
                    if ((OldHigh & 1) == 1)
                        CRCLow |= 0x80;
                    if ((OldLow & 1) == 1)
                    {
                        CRCHigh = (byte)(CRCHigh ^ Polynom);
                        CRCLow = (byte)(CRCLow ^ Flag);
                    }

                }
            }

            // The result is returned low byte first, then high byte.
            byte[] CRCBytes = new byte[2];
            CRCBytes[0] = CRCLow;
            CRCBytes[1] = CRCHigh;
            return CRCBytes;
        }



        public byte[] GetReadAdressCmd()
        {
            string HexData = "3A FF FF 5A 58 0A";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            return dataList.ToArray();
        }

        public byte[] GetWriteAdressCmd(uint BoxAdress, uint BorderAdress)
        {
            string HexData = "3A FF FF 7A 02            ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            // Insert positions count only the template's written hex bytes, 3A FF FF 7A 02, so the
            // border address lands at index 5 and the box address at 6. These are the two bytes
            // announced by the count byte 02.
            dataList.InsertRange(5, ULongToByte(BorderAdress, 1));
            dataList.InsertRange(6, ULongToByte(BoxAdress, 1));
            // The checksum skips the leading 0x3A; the 0x0A added afterwards is not summed.
            dataList.Add(CalcSum(dataList.Skip(1).ToArray()));
            dataList.Add(0X0A);
            return dataList.ToArray();
        }

        public byte[] GetReadParaCmd(uint BoxAdress, uint BorderAdress)
        {
            string HexData = "3A    9A 01         ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            // Inserting at 1 first shifts the template, so index 4 falls after 9A 01, giving 3A,
            // box, 9A, 01, border.
            dataList.InsertRange(1, ULongToByte(BoxAdress, 1));
            dataList.InsertRange(4, ULongToByte(BorderAdress, 1));
            dataList.Add(CalcSum(dataList.Skip(1).ToArray()));
            dataList.Add(0X0A);
            return dataList.ToArray();
        }

        public byte[] GetWriteParaCmd(uint BoxAdress, uint BorderAdress, int  XinDao, int KeyState, int IsCancel)
        {
            string HexData = "3A    8A 04                  ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(BoxAdress, 1));
            dataList.InsertRange(4, ULongToByte(BorderAdress, 1));
            // The three settings are cast to byte, so only their low 8 bits are sent; with the
            // border address they make the four bytes counted by 04.
            dataList.AddRange(new byte[]{(byte)XinDao,(byte)KeyState, (byte)IsCancel });
            dataList.Add(CalcSum(dataList.Skip(1).ToArray()));
            dataList.Add(0X0A);
            return dataList.ToArray();
        }

        public byte[] GetReadModnusAdressCmd(uint BoxAdress, uint BorderAdress)
        {
            string HexData = "3A    BA 01         ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(BoxAdress, 1));
            dataList.InsertRange(4, ULongToByte(BorderAdress, 1));
            dataList.Add(CalcSum(dataList.Skip(1).ToArray()));
            dataList.Add(0X0A);
            return dataList.ToArray();
        }

        public byte[] GetWriteModnusAdressCmd(uint BoxAdress, uint BorderAdress, int IsOpen, uint DevAdress, uint MoudbusIadr)
        {
            string HexData = "3A    AA 05                     ";
            List<byte> dataList = HexStringToByte(HexData).ToList();
            dataList.InsertRange(1, ULongToByte(BoxAdress, 1));
            dataList.InsertRange(4, ULongToByte(BorderAdress, 1));
            // IsOpen and DevAdress take one byte each and MoudbusIadr two, which with the border
            // address gives the five bytes counted by 05.
            dataList.AddRange(new byte[] { (byte)IsOpen, (byte)DevAdress });
            dataList.AddRange(ULongToByte(MoudbusIadr, 2));
            dataList.Add(CalcSum(dataList.Skip(1).ToArray()));
            dataList.Add(0X0A);
            return dataList.ToArray();
        }
        #endregion
    }
}
