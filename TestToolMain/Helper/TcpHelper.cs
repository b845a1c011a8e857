/*
 * Keeps one TCP client connection to ip and port and reports its state through TcpStatusChange.
 * StartConnect or a reconnect builds a fresh TcpClient, and once it is connected, keep-alive is
 * set. If IsAutoRead is true, one task reads bytes singly into myBytes with their wait times while
 * another cuts them into frames at gaps over breakTime and raises DataReceive. Each read loop is
 * bound to the client it started with and stops once the field holds another, which lets
 * reconnects replace the connection; without auto-read, SendAndReceviceData pulls replies. Util
 * parses TextBox text through a type's static TryParse.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TestToolMain.Helper
{
    /// <summary>
    /// var tcpHelper = TCPHelper("127.0.0.1",5600);
    /// tcpHelper.StartConnect();
    /// tcpHelper.SendCmd/tcpHelper.SendAndReceviceData发送数据
    /// tcpHelper.DataReceive 监听数据
    /// </summary>
    public class TcpHelper
    {
        /// <summary>
        /// Outcome of one SendDataSync call, handed to SendDone; Reason is empty on success.
        /// </summary>
        public class SendResult {
            public TcpHelper Sender { get; set; }
            public byte[] SendCmd { get; set; }
            public bool IsSuccess { get; set; }
            public string Reason { get; set; } 
        }
        public string ip;
        public int port;

        public delegate void DateReceiveDelegate(TcpHelper sender, byte[] data);
        public delegate void SendDelegate(SendResult sendResult);
        public delegate void TCPStatusChangeDelegate(TcpHelper sender, TCPStatusEnum tCPStatus);
        public enum TCPStatusEnum
        {
            CONECTTING = 0,
            CONECTED = 1,
            CONECT_FAILD = 2,
            INIT = 3,
        }

        public TCPStatusEnum GetTCPStatus() {
            return tCPStatus;
        }
        public  void SetTCPStatus(TCPStatusEnum value,int lineNumber = 0) {
            // TcpStatusChange is raised only when the value changes, so repeated failures are
            // reported once. With a positive lineNumber, the new status and that number are also
            // written to the system log.
            if (tCPStatus != value)
            {
                tCPStatus = value;
                TcpStatusChange?.Invoke(this, value);
                if (lineNumber > 0)
                    App.AddSystemLog(LogEntity.LogLevelEnum.Other, tCPStatus.ToString()+","+lineNumber.ToString());
            }
        }

        /// <summary>
        /// 判断是否还在自动读取模式
        /// </summary>
        public bool IsAutoRead { get; private set; } = true;
        /// <summary>
        /// 接收数据事件
        /// </summary>
        public event DateReceiveDelegate DataReceive;
        /// <summary>
        /// 发送结果回馈
        /// </summary>
        public event SendDelegate SendDone;

        /// <summary>
        /// Starts as CONECT_FAILD, so the first StartConnect reports a change to CONECTTING.
        /// </summary>
        private TCPStatusEnum tCPStatus = TCPStatusEnum.CONECT_FAILD;
        public event TCPStatusChangeDelegate TcpStatusChange ;

        TcpClient tcpClient = new TcpClient();

        private System.Threading.Thread readSpDataThread;

        /// <summary>
        /// Queue shared by the read task and the frame task; it is kept across reconnects.
        /// </summary>
        BlockingCollection<MyByte> myBytes = new BlockingCollection<MyByte>();
        /// <summary>
        /// Milliseconds of silence that end a frame.
        /// </summary>
        int breakTime = 30;
        public string Name = "";

        public TcpHelper(string ip, int port) {
            this.ip = ip;
            this.port = port;

        }

        /// <summary>
        /// 指令连接（无重入机制，先调用DestoryHelper，再调用此方法）
        /// </summary>
        public void StartConnect() {
            SetTCPStatus(TCPStatusEnum.CONECTTING);
            if (tcpClient?.Client == null) tcpClient = new TcpClient();//DestoryHelper已关闭上一个TcpClient
            // BeginConnect returns at once; ConnectDone runs when the attempt ends and gets this
            // client back through AsyncState.
            tcpClient.BeginConnect(ip, port, ConnectDone, tcpClient);
        }
        /// <summary>
        /// 连接完成回调
        /// </summary>
        /// <param name="ar"></param>
        private void ConnectDone(IAsyncResult ar) {
            try
            {
                tcpClient = (TcpClient)ar.AsyncState;
                // EndConnect throws when the attempt failed, which lands in the catch and reports
                // CONECT_FAILD.
                tcpClient.EndConnect(ar);
                if (tcpClient != null && tcpClient.Connected)
                {
                    // Turns on keep-alive probes after 3000 ms idle, repeated every 500 ms, so a
                    // dead peer can be noticed even without traffic.
                    tcpClient.Client.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveData(), null);
                    tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    tcpClient.SendTimeout = 1000;
                    SetTCPStatus(TCPStatusEnum.CONECTED);
                    // Read tasks start only in auto-read mode; otherwise replies must be pulled
                    // with SendAndReceviceData.
                    if (IsAutoRead)
                    {
                        StartRead(tcpClient);
                        StartCheckReceiveDataThread(tcpClient);
                    }

                }
                else
                {
                    SetTCPStatus(TCPStatusEnum.CONECT_FAILD,131);
                }

            }
            catch (Exception)
            {
                SetTCPStatus(TCPStatusEnum.CONECT_FAILD,136);
            }
        }
        /// <summary>
        /// 开始监听接收数据，一断开连接就会终止
        /// 这里和串口的监听不一样
        /// </summary>
        /// <param name="tcpClient"></param>
        private void StartRead(TcpClient tcpClient)
        {
            // Sets a 30-minute receive timeout; when it expires, the exception is logged and the
            // loop reads again while still connected.
            tcpClient.ReceiveTimeout = 1800000;
            Task.Factory.StartNew(() =>
            {
                // Ends once a reconnect has put another client in the field or this client is no
                // longer connected.
                while (this.tcpClient == tcpClient && IsConnected())
                {
                    try
                    {
                        var st = DateTime.Now;
                        // ReadByte blocks until a byte arrives; the time spent blocked becomes the
                        // byte's interval for framing.
                        var tmp = tcpClient.GetStream().ReadByte();
                        // ReadByte returns -1 when the peer has closed the stream, which stops the
                        // loop.
                        if (tmp != -1)
                        {
                            var et = DateTime.Now;
                            var iTime = (et - st).TotalMilliseconds;
                            myBytes.Add(new MyByte(et, iTime, (byte)tmp));
                        }
                        else {
                            App.AddSystemLog(LogEntity.LogLevelEnum.Other, "tcpClient:break");
                            break;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // Read errors are only logged; the loop condition then decides whether to
                        // keep reading.
                        App.AddSystemLog(LogEntity.LogLevelEnum.Other, "tcpClient:" + ex.Message);
                    }
                }
                App.AddSystemLog(LogEntity.LogLevelEnum.Other, $"tcpClient:{tcpClient},{tcpClient?.Connected},{tcpClient?.Client?.Connected}");
                if (this.tcpClient == tcpClient) SetTCPStatus(TCPStatusEnum.CONECT_FAILD,167);//已重连时不改新连接的状态
                tcpClient = null;
            });
        }
        /// <summary>
        /// 数据接收响应
        /// </summary>
        /// <param name="tcpClient"></param>
        private void StartCheckReceiveDataThread(TcpClient tcpClient)
        {
            Task.Factory.StartNew(() =>
            {
                // Runs while the client it was started with reports Connected, so it also ends
                // after a reconnect closes that client.
                while (tcpClient != null && tcpClient.Connected)
                {
                    // Waits until the newest byte is breakTime ms old, then takes from the front
                    // up to a byte that waited longer than breakTime. The first byte is always
                    // taken because its wait covers the idle time before it; e.g. waits of 900, 1
                    // and 2 ms followed by silence give one three-byte frame.
                    if (myBytes.Count > 0 && DateTime.Now - myBytes.Last().ReceiveTime > TimeSpan.FromMilliseconds(breakTime))
                    {
                        var tmp = myBytes.TakeWhile(item => item == myBytes.First() || item.IntervalTime <= breakTime).ToList();
                        var data = tmp.Select(item => item.data).ToArray();
                        // Removes the same number of items from the queue front, matching the
                        // bytes just copied.
                        tmp.ForEach(item => { myBytes.Take(); });
                        // Subscribers run on the thread pool rather than in this loop.
                        DataReceive?.BeginInvoke(this, data, null, null);
                    }
                    if (myBytes.Count == 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            });
        }
        /// <summary>
        /// 同步读取数据
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        private byte[] ReadDataSync(int timeOut)
        {
            try
            {
                var stream = tcpClient.GetStream();
                stream.ReadTimeout = timeOut;
                if (stream.CanRead)
                {
                    // Reads at most the bytes available right now: with none available the
                    // zero-length read gives 0 and null is returned, and any exception also yields
                    // null.
                    byte[] dataBytes = new byte[tcpClient.Available];
                    int length = 0;
                    try
                    {
                        length = stream.Read(dataBytes, 0, dataBytes.Length);
                        if (length > 0)
                        {
                            dataBytes = dataBytes.Take(length).ToArray();
                            return dataBytes;
                        }
                    }
                    catch (Exception)
                    {
                        if (length > 0)
                        {
                            dataBytes = dataBytes.Take(length).ToArray();
                            return dataBytes;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// 同步发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SendDataSync(byte[] data)
        {
            // A null array returns false without raising SendDone.
            if (data == null)
                return false;
            if (tcpClient != null && tcpClient.Connected)
            {
                var stream = tcpClient.GetStream();
                if (stream.CanWrite)
                {
                    // Exceptions from Write are not caught here; they reach the caller and
                    // SendDone is not raised.
                    stream.Write(data, 0, data.Length);
                    var sr = new SendResult();
                    sr.Sender = this;
                    sr.IsSuccess = true;
                    sr.Reason = "";
                    sr.SendCmd = data;
                    // SendDone is raised on the thread pool, so true can be returned before the
                    // handlers run.
                    SendDone?.BeginInvoke(sr,null,null);
                    
                    return true;
                }
                else {
                    var sr = new SendResult();
                    sr.Sender = this;
                    sr.IsSuccess = false;
                    sr.Reason = "NetworkStream不可写";
                    sr.SendCmd = data;
                    SendDone?.BeginInvoke(sr,null,null);
                    // An unwritable stream also marks the connection as failed.
                    SetTCPStatus(TCPStatusEnum.CONECT_FAILD,258);
                    return false;
                }
            }
            else
            {
                var sr = new SendResult();
                sr.Sender = this;
                sr.IsSuccess = false;
                sr.Reason = "TcpClient为空或者TcpClient已经断开连接";
                sr.SendCmd = data;
                SendDone?.BeginInvoke(sr, null, null);
                // A missing or disconnected client also marks the connection as failed.
                SetTCPStatus(TCPStatusEnum.CONECT_FAILD,270);
            }
            return false;
        }

        /// <summary>
        /// 发送校验并接收检验
        /// </summary>
        /// <param name="data">要发送的数据</param>
        /// <param name="delayTime">发送完数据后等待的时间</param>
        /// <param name="sendTimeout">发送的超时时间</param>
        /// <param name="readTimeout">读取的超时时间</param>
        /// <returns></returns>
        public Task<byte[]> SendAndReceviceData(byte[] data, int delayTime = 100, int sendTimeout = 100, int readTimeout = 100)
        {
            return Task<byte[]>.Factory.StartNew(() =>
            {
                try
                {
                    // Uses the socket directly. It sends, waits delayTime ms, then receives
                    // exactly the bytes available at that moment, and a reply arriving later stays
                    // in the socket; a disconnected client sets CONECT_FAILD and returns null, as
                    // does any exception.
                    if (tcpClient != null && tcpClient.Connected)
                    {
                        tcpClient.SendTimeout = sendTimeout;
                        tcpClient.ReceiveTimeout = readTimeout;
                        tcpClient.Client.Send(data);
                        System.Threading.Thread.Sleep(delayTime);
                        var readBuffer = new byte[tcpClient.Available];
                        tcpClient.Client.Receive(readBuffer);
                        return readBuffer;
                    }
                    else
                    {
                        SetTCPStatus(TCPStatusEnum.CONECT_FAILD);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                return null;
            });
        }

        /// <summary>
        /// 异步重连（无重入机制，先调用DestoryHelper，再调用此方法）
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="delay">毫秒</param>
        public void ReConnectAsync(int delay, string ip = "", int port = 0)
        {
            //关闭上一个TcpClient
            tcpClient?.Client?.Close();
            tcpClient?.Client?.Dispose();
            tcpClient?.Close();

            // An empty ip or a zero port falls back to the stored values; the stored fields are
            // not changed by the values passed.
            if (ip == "") ip = this.ip;
            if (port == 0) port = this.port;
            // The delay and the new connect run on a background task, so this returns at once;
            // replacing the field makes any read loop bound to the old client stop.
            Task.Factory.StartNew(() => {
                Thread.Sleep(delay);
                tcpClient = new TcpClient();
                SetTCPStatus(TCPStatusEnum.CONECTTING);
                tcpClient.BeginConnect(ip, port, ConnectDone, tcpClient);
            });
        }
        /// <summary>
        /// 同步重连，测试指令使用（无重入机制，先调用DestoryHelper，再调用此方法）
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="delay">毫秒</param>
        public bool ReConnectSync(int delay, string ip = "", int port = 0)
        {
            try
            {
                //关闭上一个TcpClient
                tcpClient?.Client?.Close();
                tcpClient?.Client?.Dispose();
                tcpClient?.Close();

                if (ip == "") ip = this.ip;
                if (port == 0) port = this.port;
                // Blocks the caller for delay ms plus the time the connect takes.
                Thread.Sleep(delay);
                tcpClient = new TcpClient();
                SetTCPStatus(TCPStatusEnum.CONECTTING);
                // Connect throws when the host refuses or cannot be reached; the catch then
                // reports CONECT_FAILD and returns false.
                tcpClient.Connect(ip, port);
                tcpClient.Client.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveData(), null);
                tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                SetTCPStatus(TCPStatusEnum.CONECTED);
                if (IsAutoRead)
                {
                    StartRead(tcpClient);
                    StartCheckReceiveDataThread(tcpClient);
                }
                return true;
            }
            catch (Exception)
            {
                SetTCPStatus(TCPStatusEnum.CONECT_FAILD,366);
                return false;
            }
        }

        /// <summary>
        /// 开始自动读取，并主动连接
        /// </summary>
        /// <returns></returns>
        public Task<bool> StartAutoRead() {
            return Task<bool>.Factory.StartNew(()=> {
                // IsAutoRead is set before reconnecting because the connect path checks it to
                // decide whether to start the read tasks; the reconnect drops the old connection
                // together with its tasks.
                IsAutoRead = true;
                return ReConnectSync(100);
            });

        }
        /// <summary>
        /// 停止自动读取，并重新连接
        /// </summary>
        /// <returns></returns>
        public Task<bool> StopAutoRead() {
            return Task<bool>.Factory.StartNew(() => {
                // Reconnects without read tasks, so incoming data stays in the socket until
                // SendAndReceviceData receives it.
                IsAutoRead = false;
                return ReConnectSync(100);
            });
        }

        public bool IsConnected()
        {
            // Socket.Connected reflects the last send or receive, so a silent drop shows only
            // after an I/O call fails or keep-alive detects it.
            return tcpClient != null && tcpClient.Client != null && tcpClient.Client.Connected;
        }
        private byte[] GetKeepAliveData()
        {
            uint dummy = 0;
            // Builds the 12-byte keep-alive structure for IOControlCode.KeepAliveValues. It holds
            // three 4-byte unsigned values in machine byte order: on/off (1), idle time before the
            // first probe (3000 ms), and interval between probes (500 ms).
            byte[] inOptionValues = new byte[Marshal.SizeOf(dummy) * 3];
            BitConverter.GetBytes((uint)1).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes((uint)3000).CopyTo(inOptionValues, Marshal.SizeOf(dummy));
            BitConverter.GetBytes((uint)500).CopyTo(inOptionValues, Marshal.SizeOf(dummy) * 2);
            return inOptionValues;
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseTcpClient()
        {
            // Status and subscribers are left as they are; a running read loop then sees
            // IsConnected false, ends and reports CONECT_FAILD.
            tcpClient?.Client?.Close();
            tcpClient?.Client?.Dispose();
            tcpClient?.Close();
        }
        /// <summary>
        /// 清除数据
        /// </summary>
        public void DestoryHelper()
        {
            // INIT is reported before the handlers are cleared, so subscribers see it; status
            // changes raised afterward reach none of the earlier subscribers.
            SetTCPStatus(TCPStatusEnum.INIT);
            if (readSpDataThread != null)
                readSpDataThread.Abort();
            if (tcpClient != null)
                tcpClient.Close();
            TcpStatusChange = null;
            DataReceive = null;
            SendDone = null;
        }
        /// <summary>
        /// 字符串转16进制字节数组
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] hexStringToByte(string data)
        {
            // Spaces are not removed here, so "0A 1B" has an odd length and returns null, while
            // "0A1B" gives {0x0A, 0x1B}.
            if (data.Count() % 2 != 0)
                return null;
            byte[] bytes = new byte[data.Count() / 2];
            for (int i = 0, j = 0; i < data.Count(); i += 2, j++)
            {
                bytes[j] = (byte)Convert.ToInt32(data.Substring(i, 2), 16);
            }
            return bytes;
        }

        //计算byte数组中的单字节加和校验
        public static int calcSum(byte[] data)
        {
            // Byte sum modulo 256, e.g. {0xFF, 0x02} gives 1.
            return (data.Select(x => (int)x).Sum() % 256) & 255;
        }
    }


    public class Util {
        /// <summary>
        /// Finds T's public static TryParse(string, out T) by reflection and calls it with the
        /// TextBox text. On success, the property named pName on t2 receives the parsed value,
        /// which is skipped when t2 is null or has no such property; on failure, a non-blank tip
        /// focuses the box and is shown in a message box. E.g. with T as int and text "42", this
        /// returns true and sets the property to 42.
        /// </summary>
        public static bool tryParse<T,T2>(System.Windows.Controls.TextBox tb,string tip,T2 t2,string pName) {
            var type = typeof(T);
            var methodInfo = type.GetMethod("TryParse", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public,
                     System.Type.DefaultBinder, new Type[] { typeof(string), type.MakeByRefType() }, new System.Reflection.ParameterModifier[] { new System.Reflection.ParameterModifier(2) });//如果找不到TryParse会报错的
            // The second slot starts as a default T instance, and reflection stores the out result
            // there after the call.
            object[] pares = new object[] { tb.Text, Activator.CreateInstance(type) };
            var result = (bool)methodInfo.Invoke(null, pares);
            if (result)
            {
                if (t2 != null)
                {
                    var mInfo = t2.GetType().GetProperties().FirstOrDefault(item => item.Name == pName);
                    if (mInfo != null)
                    {
                        mInfo.SetValue(t2, pares[1],  null);
                    }
                }
            }
            else {
                if(!string.IsNullOrWhiteSpace(tip)){ 
                    tb.Focus();
                    System.Windows.MessageBox.Show(tip);
                }
            }
            return result;
        }
        /// <summary>
        /// Parses the same way as the overload above, but the value goes to refData, which is left
        /// unchanged when parsing fails.
        /// </summary>
        public static bool tryParse<T>(System.Windows.Controls.TextBox tb, string tip,ref T refData)
        {
            var type = typeof(T);
            var methodInfo = type.GetMethod("TryParse", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public,
                     System.Type.DefaultBinder, new Type[] { typeof(string), type.MakeByRefType() }, new System.Reflection.ParameterModifier[] { new System.Reflection.ParameterModifier(2) });//如果找不到TryParse会报错的
            object[] pares = new object[] { tb.Text, Activator.CreateInstance(type) };
            var result = (bool)methodInfo.Invoke(null, pares);
            if (result)
            {
                refData = (T)pares[1];
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(tip))
                {
                    tb.Focus();
                    System.Windows.MessageBox.Show(tip);
                }
            }
            return result;
        }
    }
}
