/*
 * Wraps a serial port that is already open. One background task reads bytes one at a time and
 * queues each with its arrival time and how many milliseconds the read waited. A second task
 * groups queued bytes into frames, treating silence longer than BreakTime as the end of a frame,
 * and raises DataReceive with each frame. Both tasks run while isReading is true, and
 * DestoryHelper clears it and closes the port. With autoReadData off no task starts, and callers
 * poll with ReadData or SendAndReceviceData; the static members convert between hex text,
 * integers, dates and bytes and compute checksums.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace TestToolMain.Helper
{
    public class SerialPortHelper
    {
        public delegate void DataDelegate(SerialPortHelper serialPortHelper,byte[] data);
        public delegate void SerialPortErrorDelegate(Exception exception);
        public event DataDelegate DataReceive;
        public event DataDelegate DataSended;
        public event SerialPortErrorDelegate SerialPortError;

        public SerialPort sp;//所控制的串口对象；

        /// <summary>
        /// Shared FIFO between the reader task, which only adds, and the frame task, which only
        /// removes from the front.
        /// </summary>
        BlockingCollection<MyByte> myBytes = new BlockingCollection<MyByte>();//从串口对象读出来的数据在序数表中的位置顺序；
        /// <summary>
        /// A frame is emitted once the newest byte is older than this many milliseconds, and a byte
        /// whose read waited longer than this begins a new frame.
        /// </summary>
        public int BreakTime = 30;//判断指令接收完毕的间隔时间；

        bool isReading = false;
        public string Name = ""; 
         
        /// <summary>
        /// Hidden so every instance is built around a port.
        /// </summary>
        private SerialPortHelper() { }

        public SerialPortHelper(SerialPort sp, bool autoReadData = true, int breakTime = 30)
        {
            BreakTime = breakTime;
            this.sp = sp;
            // The caller must open the port first; breakTime is stored before either task can read
            // BreakTime.
            if (!sp.IsOpen)
            {
                throw new Exception("串口未开启");
            }
            if (autoReadData)
            {
                StartReadOnNewThread();
                StartCheckReceiveDataThread();//检测串口是否收到数据，如果收到数据，执行DataReceive函数
            }
        }

        private void StartCheckReceiveDataThread() {
            Task.Factory.StartNew(() => {
                while (isReading)
                {
                    // Waits until the newest byte is older than BreakTime, so a frame that is
                    // still arriving is not cut short.
                    if (myBytes.Count > 0 && DateTime.Now - myBytes.Last().ReceiveTime > TimeSpan.FromMilliseconds(BreakTime))
                    {
                        // Takes from the front up to the first byte whose read waited more than
                        // BreakTime; the first byte is always kept because its wait usually covers
                        // the idle time before the frame. E.g. waits of 800, 2, 3, 45 and 2 ms
                        // with BreakTime 30 give a frame of the first three bytes, and the last
                        // two form the next frame on a later pass.
                        var tmp = myBytes.TakeWhile(item => item == myBytes.First() || item.IntervalTime <= BreakTime).ToList();
                        var data = tmp.Select(item => item.data).ToArray();
                        // Removes exactly as many items as were copied, from the front, so the
                        // queue drops the same bytes TakeWhile saw.
                        tmp.ForEach(item => { myBytes.Take();});
                        // BeginInvoke runs subscribers on a thread-pool thread, so a slow handler
                        // does not delay framing.
                        DataReceive?.BeginInvoke(this,data, null, null);
                    }
                    // Polls every 100 ms while idle and every BreakTime ms while bytes are
                    // pending.
                    if (myBytes.Count == 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    else {
                        System.Threading.Thread.Sleep(BreakTime);
                    }
                }
            });
        }


        /// <summary>
        /// 在新线程开始读取数据，如果已经开启，则不再开启
        /// </summary>
        private void StartReadOnNewThread() {
            // A second call is a no-op while the reader is running.
            if (!isReading)
            {
                isReading = true;//须在两个线程启动前置位，否则检测线程可能立即退出
                Task.Factory.StartNew(() => {
                    while (isReading)
                    {
                        try
                        {
                            var st = DateTime.Now;
                            // ReadByte blocks until a byte arrives or the port's ReadTimeout
                            // elapses; the time spent blocked becomes the byte's interval used for
                            // framing.
                            var tmp = (byte)sp.ReadByte();
                            var et = DateTime.Now;
                            var iTime = (et - st).TotalMilliseconds;
                            myBytes.Add(new MyByte(et, iTime, tmp));
                        }
                        catch (Exception e)
                        {
                            //SerialPort正在END的时候，从另外一个线程读取串口数据，会产生异常出来；
                            SerialPortError?.BeginInvoke(e, null, null);
                            if (!(e is TimeoutException)) isReading = false;//串口已失效（如被拔出），停止读取，不再空转
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Both loops end after their current pass; no method reopens the port, so the instance
        /// cannot be reused afterward.
        /// </summary>
        public void DestoryHelper() {
            isReading = false;
            sp.Close();
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        public void SendData(byte[] data) {
            // When the port is null or closed this does nothing and raises no event; exceptions
            // from Write, such as a write timeout, reach the caller.
            if (sp != null && sp.IsOpen)
            {
                sp.Write(data, 0, data.Count());
                DataSended?.BeginInvoke(this, data, null, null);
            }
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="readTimeout"></param>
        public byte[] ReadData(int readTimeout) {
            try
            {
                // Only bytes already buffered when this is called are returned. ReadTimeout stays
                // set on the port for later reads, and any exception yields null.
                var readBuffer = new byte[this.sp.BytesToRead];
                sp.ReadTimeout = readTimeout;
                this.sp.Read(readBuffer, 0, readBuffer.Length);
                return readBuffer;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 发送并接收
        /// </summary>
        /// <param name="data"></param>
        /// <param name="delayTime">发送后等待内部处理时间</param>
        /// <param name="sendTimeout">发送时的超时时间</param>
        /// <param name="readTimeout">读取时的超时时间</param>
        /// <returns></returns>
        public Task<byte[]> SendAndReceviceData(byte[] data, int delayTime = 100, int sendTimeout = 100, int readTimeout = 100) {
            return Task<byte[]>.Factory.StartNew(() => {
                try
                {
                    // WriteTimeout stays set on the port afterward.
                    sp.WriteTimeout = sendTimeout;
                    SendData(data);
                    // Gives the device delayTime ms to reply before whatever has arrived is read;
                    // with the defaults a reply slower than 100 ms is not collected.
                    System.Threading.Thread.Sleep(delayTime);
                    return ReadData(readTimeout);
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }


        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string byteToHexString(byte[] data)
        {
            string str = "";
            foreach (byte b in data)
            {
                // Two uppercase hex digits per byte with no separator, e.g. {0x0A, 0xFF} gives
                // "0AFF"; an empty array gives an empty string.
                str += b.ToString("X2");
            }
            return str;
        }


        /// <summary>
        /// 字符串转16进制字节数组
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] hexStringToByte(string data) {
            // Spaces are removed first, so "0A 1B" becomes "0A1B" and yields {0x0A, 0x1B}; an odd
            // digit count returns null, and a non-hex pair makes Convert throw.
            data = data.Replace(" ", "");
            if (data.Count() % 2 != 0)
                return null;
            byte[] bytes = new byte[data.Count() / 2];
            for (int i = 0, j = 0; i < data.Count(); i += 2, j++)
            {
                bytes[j] = (byte)Convert.ToInt32(data.Substring(i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// crc16检验（高字节在前，低字节在后）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] crc16(byte[] data)
        {
            // An empty array throws instead of returning the initial value.
            if (data.Length == 0)
                throw new Exception("调用CRC16校验算法,（低字节在前，高字节在后）时发生异常，异常信息：被校验的数组长度为0。");
            // Initial value 
            int crc = 0xffff;//初始值
            // Reflected CRC-16 with polynomial 0xA001 and start value 0xFFFF, as in CRC-16/MODBUS.
            // Each byte is XORed into the low bits, then eight right shifts XOR in the polynomial
            // whenever the bit shifted out was 1.
            int p = 0xA001;//校验位
            for (int i = 0; i < data.Length; ++i)
            {
                crc ^= data[i];
                for (byte j = 0; j < 8; ++j)
                {
                    byte temp = (byte)(crc & 1);
                    crc >>= 1;
                    if (temp == 1)
                        crc ^= p;
                }
            }
            // The high byte comes first, then the low byte.
            return new byte[] { (byte)(crc >> 8), (byte)(crc & 0xff) };
        }


        public static int byteToInt(byte b1, byte b2, byte b3, byte b4)
        {
            // Big-endian, with b1 as the most significant byte: (0, 0, 1, 2) gives 258, and a b1
            // of 0x80 or more gives a negative result.
            return (b1 << 24) + (b2 << 16) + (b3 << 8) + b4;
        }

        public static int byteToShort(byte b1, byte b2)
        {
            // The cast to short sign-extends, so (0xFF, 0xFE) gives -2 while (0x01, 0x02) gives
            // 258.
            return (short)((b1 << 8) + b2);
        }

        /// <summary>
        /// int转0位在低地址的byte数组
        /// </summary>
        /// <param name="num"></param>
        /// <param name="byteCount">byte数组长度</param>
        /// <returns></returns>
        public static byte[] intToByte(int num, int byteCount)
        {
            var bytes = new byte[sizeof(int)];
            bytes[0] = (byte)(num >> 24 & 0xff);
            bytes[1] = (byte)(num >> 16 & 0xff);
            bytes[2] = (byte)(num >> 8 & 0xff);
            bytes[3] = (byte)(num & 0xff);
            // Keeps the last byteCount bytes of the big-endian form, e.g. num 258 with byteCount 2
            // gives {0x01, 0x02}; a byteCount above 4 still returns 4 bytes.
            return bytes.Skip(sizeof(int) - byteCount).Take(byteCount).ToArray();
        }
        //计算byte数组中的单字节加和校验
        public static int calcSum(byte[] data)
        {
            // Sum of all bytes modulo 256, e.g. {0xFF, 0x02} sums to 257 and gives 1; an empty
            // array gives 0.
            return (data.Select(x => (int)x).Sum() % 256) & 255;
        }

        public static byte[] DateTimeToBytes(DateTime dttime)
        {
            // The year is split into its decimal halves, so a four-digit year ABCD gives the bytes
            // AB and CD. Then come month, day, weekday from Weeks, hour, minute and second; a year
            // with fewer than four digits makes Substring throw.
            return new byte[] { byte.Parse(dttime.Year.ToString().Substring(0, 2)), byte.Parse(dttime.Year.ToString().Substring(2, 2)), (byte)(dttime.Month % 256), (byte)dttime.Day, (byte)Weeks(dttime), (byte)dttime.Hour, (byte)dttime.Minute, (byte)dttime.Second };
        }

        private static int Weeks(DateTime dt)
        {
            // DayOfWeek.ToString returns the enum name regardless of culture, so Monday maps to 1
            // through Sunday to 7.
            var value = dt.DayOfWeek.ToString().ToUpper().Substring(0, 3);
            switch (value)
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



    }
    /// <summary>
    /// One received byte, the time its read returned, and how many milliseconds that read waited.
    /// </summary>
    class MyByte
    {
        public DateTime ReceiveTime;
        public double IntervalTime;
        public byte data;
        public MyByte(DateTime receiveTime, double intervalTime, byte data)
        {
            IntervalTime = intervalTime;
            ReceiveTime = receiveTime;
            this.data = data;
        }
    }
}
