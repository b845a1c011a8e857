/*
 * Holds the application-wide connection state shared by the main window and the device pages: the
 * open serial port, the connected TCP client, the running TCP server with its selected sessions,
 * and the two device addresses. Each stays null or zero until the main window sets it. Log entries
 * are created on the calling thread and inserted into the bound collections on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows;
using TestToolMain.SuperSocket.Server;

namespace TestToolMain
{
    public partial class App : Application
    {
        /// <summary>
        /// 已打开的串口，未打开时为null
        /// </summary>
        public static Helper.SerialPortHelper SerialPortHelper;
        /// <summary>
        /// 已连接的TCP客户端，未连接时为null
        /// </summary>
        public static Helper.TcpHelper TcpHelper;
        /// <summary>
        /// 运行中的TCP服务端，未启动时为null
        /// </summary>
        public static TcpServer TcpServer;
        /// <summary>
        /// TCP服务端中选中的连接，发送数据时发往这些连接（Key为SessionID）
        /// </summary>
        public static ConcurrentDictionary<string, MyAppSession> SelectedTcpSession = new ConcurrentDictionary<string, MyAppSession>();
        /// <summary>
        /// 设备本机地址（指令的目的地址）
        /// </summary>
        public static uint DeviceLocalAddress;
        /// <summary>
        /// 设备目的地址
        /// </summary>
        public static uint DeviceTargetAddress;

        /// <summary>
        /// The newest entries sit at index 0, and these collections are changed only on the
        /// dispatcher thread.
        /// </summary>
        public static ObservableCollection<LogEntity> SystemLogs = new ObservableCollection<LogEntity>();
        public static ObservableCollection<LogEntity> SerialPortLogs = new ObservableCollection<LogEntity>();

        /// <summary>
        /// 系统日志，可在任意线程调用
        /// </summary>
        public static void AddSystemLog(LogEntity.LogLevelEnum level, string msg)
        {
            AddLog(SystemLogs, level, msg);
        }

        /// <summary>
        /// 通讯日志，可在任意线程调用
        /// </summary>
        public static void AddSerialPortLog(LogEntity.LogLevelEnum level, string msg)
        {
            AddLog(SerialPortLogs, level, msg);
        }

        static void AddLog(ObservableCollection<LogEntity> logs, LogEntity.LogLevelEnum level, string msg)
        {
            // The time is taken when the call is made, not when the UI thread inserts the entry.
            var log = new LogEntity() { Time = DateTime.Now, Level = level, Msg = msg };
            // BeginInvoke queues the insert without waiting, and when there is no current
            // Application the entry is dropped.
            Current?.Dispatcher.BeginInvoke(new Action(() => logs.Insert(0, log)));
        }

        /// <summary>
        /// 通过TCP服务端发给选中的连接，服务端未启动时不发送
        /// </summary>
        public static void TcpServerSendData(byte[] data)
        {
            TcpServer?.SendData(data);
        }

        /// <summary>
        /// TCP服务端已启动并选中了连接
        /// </summary>
        public static bool IsTcpServerHasSession()
        {
            return TcpServer != null && !SelectedTcpSession.IsEmpty;
        }
    }
}
