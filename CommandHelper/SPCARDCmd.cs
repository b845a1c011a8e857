/*
 * Builds request frames for a card reader, and checks and parses its replies. Requests start with
 * 0x3A. Their fields are spliced into a parsed hex template, and the inherited Crc16 is appended
 * at the end. Replies must start with 0x2A and end with the CRC computed by GetModbusCrc16. Each
 * Handle method runs CheckReceiceData first and reads fixed indexes only if the check passes;
 * otherwise it returns null.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommandHelper
{
    public class SPCARDCmd : BaseCmd
    {
        public readonly byte PRODUCT_CODE = 0xFF;

        /// <summary>
        /// Action codes sit at index 6 of both request and reply, and CheckReceiceData compares
        /// data[6] with them.
        /// </summary>
        public const int ACTION_READ_ADRESS_DATA = 0x41;
        public const int ACTION_WRITE_ADRESS_DATA = 0x61;
        public const int ACTION_READ_CARD_DATA = 0x44;

        /// <summary>
        /// The checks run in order and the first failure returns, so null or empty input never
        /// reaches the indexing below. The result always holds KEY_DATA_IS_CORRECT as "true" or
        /// "false", plus a reason that is empty on success. Only 7 bytes are guaranteed, and a null
        /// expectFuntionCode skips the code check.
        /// </summary>
        public Dictionary<string,string> CheckReceiceData(byte[] data, byte? expectFuntionCode = null)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            if (data == null || data.Length == 0)
            {
                res.Add(KEY_DATA_IS_CORRECT, "false");
                res.Add(KEY_DATA_NOT_CORRECT_REASON, "数据为空");
                return res;
            }
            else if (data.First() != 0x2A)
            {
                res.Add(KEY_DATA_IS_CORRECT, "false");
                res.Add(KEY_DATA_NOT_CORRECT_REASON, "数据首字节不为0x2A");
                return res;
            }
            else if (data.Length < 7)
            {
                res.Add(KEY_DATA_IS_CORRECT, "false");
                res.Add(KEY_DATA_NOT_CORRECT_REASON, "数据长度不匹配，数据长度不小于7");
                return res;
            }
            else if (expectFuntionCode.HasValue && data[6] != expectFuntionCode)
            {
                res.Add(KEY_DATA_IS_CORRECT, "false");
                res.Add(KEY_DATA_NOT_CORRECT_REASON, $"功能码不匹配，预期功能码 - {expectFuntionCode}，实际功能码 - {data[6]}");
                return res;
            }

            // The CRC covers everything between the 0x2A start byte and the two trailing CRC
            // bytes; for a 7-byte reply that is bytes 1 to 4.
            byte[] crcres = GetModbusCrc16(data.Skip(1).Take(data.Length - 3).ToArray());

            if (data[data.Length-2] != crcres[0] || data[data.Length - 1] != crcres[1])
            {
                res.Add(KEY_DATA_IS_CORRECT, "false");
                res.Add(KEY_DATA_NOT_CORRECT_REASON, $"校验和不匹配");
                return res;
            }

            res.Add(KEY_DATA_IS_CORRECT, "true");
            res.Add(KEY_DATA_NOT_CORRECT_REASON, "");
            return res;
        }

        /// <summary>
        /// This is CRC-16/Modbus: the register starts at 0xFFFF, each byte is XORed into the low
        /// byte, then eight right shifts apply the reflected polynomial 0xA001 whenever a 1 bit
        /// drops out. CRC16Hi actually holds the low byte, so the result is low byte first, which
        /// is the order CheckReceiceData compares. Empty input gives {0xFF, 0xFF}.
        /// </summary>
        private byte[] GetModbusCrc16(byte[] bytes)
        {
            byte CRC16Lo = 0xFF;
            byte CRC16Hi = 0xFF;
            byte CL = 0xA0;
            byte CH = 0x01;
            for (int i = 0; i < bytes.Length; i++)
            {
                CRC16Hi ^= bytes[i];
                for (int j = 0; j < 8; j++)
                {
                    byte SaveHi = CRC16Lo;
                    byte SaveLo = CRC16Hi;
                    CRC16Lo >>= 1;
                    CRC16Hi >>= 1;
                    if ((SaveHi & 0x01) == 0x01)
                    {
                        CRC16Hi |= 0x80;
                    }
                    if ((SaveLo & 0x01) == 0x01)
                    {
                        CRC16Lo ^= CL;
                        CRC16Hi ^= CH;
                    }
                }
            }
            return new byte[] { CRC16Hi, CRC16Lo };
        }

        #region 读写地址数据

        public byte[] GetReadAdressCmd()
        {
            // Inserting the action at index 6 gives 3A FF FF FF FF FF 41 00 01 00, and then the
            // CRC is appended.
            string hexString = "3A FF FF FF FF FF    00 01 00      ";
            List<byte> lbs = HexStringToByte(hexString).ToList();
            lbs.InsertRange(6, ULongToByte(ACTION_READ_ADRESS_DATA, 1));
            lbs.AddRange(Crc16(lbs.ToArray()));
            return lbs.ToArray();
        }

        public Dictionary<string, string> HandleReadAdressResponse(byte[] Data,string AimAdressKey, string LocalAdressKey)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            // A failed check returns null and drops the reason text. Indexes 10 to 13 need a reply
            // of at least 14 bytes.
            if (CheckReceiceData(Data, ACTION_READ_ADRESS_DATA)[KEY_DATA_IS_CORRECT] == "true")
            {
                string aimAdress = BytesToUInt(0, 0, Data[10], Data[11]).ToString();
                string locAdress = BytesToUInt(0, 0, Data[12], Data[13]).ToString();
                res.Add(AimAdressKey, aimAdress);
                res.Add(LocalAdressKey, locAdress);
                return res;
            }
            else
            {
                return null;
            }
        }

        public byte[] GetWriteAdressCmd(uint AimAdress,uint LocalAdress)
        {
            // The action 0x61 is written into the template itself. The count byte 05 matches what
            // follows it before the CRC: the 00 plus two two-byte addresses.
            string hexString = "3A FF FF FF FF FF 61 00 05 00                  ";
            List<byte> lbs = HexStringToByte(hexString).ToList();
            lbs.AddRange(ULongToByte(AimAdress, 2));
            lbs.AddRange(ULongToByte(LocalAdress, 2));
            lbs.AddRange(Crc16(lbs.ToArray()));
            return lbs.ToArray();
        }

        #endregion

        #region 读取读数卡内容

        //3A LL LL RR RR RR RR 44 01 ND CH CL SU
        public byte[] GetReadCardParaCmd(uint AimAdress, uint LocalAdress, uint XuHao)
        {
            // With two-byte addresses, the inserts at 1, 3 and 9 give 3A TT TT LL LL 03 44 00 01
            // XX. Index 9 is then the end of the list, so the sequence byte is appended just
            // before the CRC.
            string hexString = "3A             03 44 00 01         ";
            List<byte> lbs = HexStringToByte(hexString).ToList();
            lbs.InsertRange(1, ULongToByte(AimAdress, 2));
            lbs.InsertRange(3, ULongToByte(LocalAdress, 2));
            lbs.InsertRange(9, ULongToByte(XuHao, 1));
            lbs.AddRange(Crc16(lbs.ToArray()));
            return lbs.ToArray();
        }

        public Dictionary<string, string> HandleReadCardParaResponse(byte[] Data, string CardNumberKey)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            if (CheckReceiceData(Data, ACTION_READ_CARD_DATA)[KEY_DATA_IS_CORRECT] == "true")
            {
                string kahao = "";
                // Types 0x01 and 0x02 read 4 bytes as hex and 0x03 reads 8. Any other type leaves
                // the card number as an empty string, not null.
                if (Data[9] == 0x01 || Data[9] == 0x02)
                {
                    kahao = ByteToHexString(Data.Skip(10).Take(4).ToArray());
                }
                else if (Data[9] == 0x03)
                {
                    kahao = ByteToHexString(Data.Skip(10).Take(8).ToArray());
                }
                res.Add(CardNumberKey, kahao);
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
