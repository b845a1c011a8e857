/*
 * Builds clock-synchronisation frames from DateTime.Now, which each method reads once so every
 * field comes from one instant. Two methods insert date or time fields as two-digit decimal text
 * through HexStringToByte and end with a Get_CheckXor byte. The other two fill fixed byte
 * templates with binary date and time values and end with the low byte of a sum. All take the
 * weekday from Weeks and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommandHelper
{
    public class HF_WSDCmd : BaseCmd
    {
        /// <summary>
        /// Each insert lands one index after the previous one, so year, month, day and weekday
        /// follow each other from index 3. For example, a year ending 24, month 9, day 5 and
        /// weekday 4 give the texts "24", "09", "05" and "04".
        /// </summary>
        public byte[] GetDateTimeSyncCmd()
        {

            // 当前时间
            DateTime dt = System.DateTime.Now;
            string hexString = "AA" + "F0" + "99" + "      ";

            List<byte> sendData = HexStringToByte(hexString).ToList();

            byte[] bTime11 = HexStringToByte(dt.Year.ToString().Substring(2,2));//年
            sendData.InsertRange(3, bTime11);
           
            

            byte[] bTime12 = HexStringToByte(dt.Month.ToString().PadLeft(2, '0'));//月
            sendData.InsertRange(4, bTime12);
         

            byte[] bTime13 = HexStringToByte(dt.Day.ToString().PadLeft(2, '0'));//日
            sendData.InsertRange(5, bTime13);
          
            byte[] bTime4 = HexStringToByte(((int)Weeks(dt)).ToString().PadLeft(2, '0'));//星期
            sendData.InsertRange(6, bTime4);

            // 校验值
            sendData.Add(Get_CheckXor(sendData.Skip(2).Take(5).ToArray()));

            // The checksum added just before this covers the five bytes from index 2: the byte
            // just before the date fields plus all four of them.
            return sendData.ToArray();
        }

        /// <summary>
        /// Same scheme with header byte F1, carrying hour, minute and second, plus a constant 0x01
        /// appended before the checksum.
        /// </summary>
        public byte[] LeiJiaoShiTwo()
        {

            // 当前时间
            DateTime dt = System.DateTime.Now;
            string hexString = "AA" + "F1" + "99" + "      ";

            List<byte> sendData = HexStringToByte(hexString).ToList();



            byte[] bTime11 = HexStringToByte(dt.Hour.ToString().PadLeft(2, '0'));//时
            sendData.InsertRange(3, bTime11);


            byte[] bTime12 = HexStringToByte(dt.Minute.ToString().PadLeft(2, '0'));//分
            sendData.InsertRange(4, bTime12);


            byte[] bTime13 = HexStringToByte(dt.Second.ToString().PadLeft(2, '0'));//秒
            sendData.InsertRange(5, bTime13);

            sendData.Add((byte)0x01);

            // 校验值
            sendData.Add(Get_CheckXor(sendData.Skip(2).Take(5).ToArray()));

            return sendData.ToArray();
        }

        /// <summary>
        /// Fills a fixed 14-byte frame, from 0x3a to 0x0a, with binary values rather than hex text.
        /// A year ending 24 goes out as the decimal bytes 20 and 24, that is 0x14 and 0x18.
        /// </summary>
        public byte[] GetCalibrationCmd(uint iadress)
        {

            DateTime dt = System.DateTime.Now;
            // Sums every value written into buffer[1] to buffer[11], leaving out the 0x3a start
            // byte. The full iadress is added, but its low byte equals iadress % 256, and
            // (byte)cks keeps only that low byte; for example, 0x105 and 0x05 give the same
            // checksum.
            int cks = (int)(iadress + 0x74 + 8) + int.Parse(dt.Year.ToString().Substring(0,2)) + int.Parse(dt.Year.ToString().Substring(2, 2)) + dt.Month + dt.Day + Weeks(dt) + dt.Hour + dt.Minute + dt.Second;
            byte[] buffer =  {0x3a,0x00,0x74,0x08,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00, 0x00,0x0a};

            buffer[1] = (byte)(iadress % 256);
            buffer[4] =  byte.Parse(dt.Year.ToString().Substring(0, 2));

            buffer[5] = byte.Parse(dt.Year.ToString().Substring(2, 2));

            buffer[6] = (byte)(dt.Month%256);
            buffer[7] = (byte)dt.Day;
            buffer[8] = (byte)Weeks(dt);
            buffer[9] = (byte)dt.Hour;
            buffer[10] = (byte)dt.Minute;
            buffer[11] = (byte)dt.Second;
            buffer[12] = (byte)cks;


            return buffer;
        }

        // 获取一周中是几
        private static int Weeks(DateTime dt)
        {
            // Matches the English DayOfWeek names, so Monday gives 1 and Sunday gives 7, whereas
            // the enum itself numbers Sunday as 0.
            string tt = dt.DayOfWeek.ToString().ToUpper().Substring(0, 3);

            switch (tt)
            {
                case "MON":
                    return 1;
                case "TUE":
                    return 2;

                case "WED":
                    return 3;

                case "THU":
                    return 4;

                case "FRI":
                    return 5;

                case "SAT":
                    return 6;

                case "SUN":
                    return 7;

                default:
                    return 0;

            }
        }

        public byte[] NewJiaoShi(uint TargetAddress,uint LocalAddress)
        {
            DateTime dt = System.DateTime.Now;
            // Sums bytes 0 to 17 of the finished frame, this time including the 0x3a start byte;
            // the 0x00 at index 7 adds nothing.
            int cks = (int)(0x3a + TargetAddress / 256 % 256 + TargetAddress % 256 + LocalAddress / 256 % 256 + LocalAddress % 256 + 0x01+0x74+0x09 + 0x01) + int.Parse(dt.Year.ToString().Substring(0, 2)) + int.Parse(dt.Year.ToString().Substring(2, 2)) + dt.Month + dt.Day + Weeks(dt) + dt.Hour + dt.Minute + dt.Second;
            byte[] spothigh_assress_buffer = BitConverter.GetBytes(TargetAddress);
            // On a little-endian machine the first two bytes are low then high, so reversing them
            // puts the high byte first. For example, 0x1234 becomes 0x12, 0x34, and bits above 16
            // are dropped.
            byte[] spotsend_ok1 = spothigh_assress_buffer.Take(2).Reverse().ToArray();
            byte[] spothigh_assress_buffer2 = BitConverter.GetBytes(LocalAddress);
            byte[] spotsend_ok2 = spothigh_assress_buffer2.Take(2).Reverse().ToArray();
            byte[] buffer = { 0x3a, 0x00,0x01,0x00,0x02,0x01, 0x74,  0x00,0x09,0x01, 0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00, 0x00 };
            buffer[10] = byte.Parse(dt.Year.ToString().Substring(0, 2));
            buffer[11] = byte.Parse(dt.Year.ToString().Substring(2, 2));
            buffer[12] = (byte)(dt.Month % 256);
            buffer[13] = (byte)dt.Day;
            buffer[14] = (byte)Weeks(dt);
            buffer[15] = (byte)dt.Hour;
            buffer[16] = (byte)dt.Minute;
            buffer[17] = (byte)dt.Second;
            buffer[18] = (byte)cks;
       
        
            buffer[1] = spotsend_ok1[0];
            buffer[2] = spotsend_ok1[1];
            buffer[3] = spotsend_ok2[0];
            buffer[4] = spotsend_ok2[1];
            return buffer;
        }
    }
}
