// 替身（stand-in）：代替 SuperSocket 1.6 的 SuperSocket.SocketBase（AppServer / AppSession），
// 只含 TestTools 用到的成员：TcpListener 监听，每个客户端一个会话，收到的数据经会话的接收过滤器变成请求。
using SuperSocket.SocketBase.Protocol;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        ServerShutdown,
        ClientClosing,
        SocketError
    }

    public delegate void SessionHandler<TSession>(TSession session);
    public delegate void SessionHandler<TSession, TParam>(TSession session, TParam value);
    public delegate void RequestHandler<TSession, TRequestInfo>(TSession session, TRequestInfo requestInfo);

    public abstract class AppSession<TSession, TRequestInfo>
        where TSession : AppSession<TSession, TRequestInfo>, new()
        where TRequestInfo : class, IRequestInfo
    {
        TcpClient client;
        IReceiveFilter<TRequestInfo> filter;
        AppServer<TSession, TRequestInfo> server;

        public string SessionID { get; private set; }
        public IPEndPoint RemoteEndPoint { get; private set; }

        internal void Initialize(AppServer<TSession, TRequestInfo> server, TcpClient client, IReceiveFilter<TRequestInfo> filter)
        {
            this.server = server;
            this.client = client;
            this.filter = filter;
            SessionID = Guid.NewGuid().ToString();
            RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
            OnSessionStarted();
        }

        /// <summary>
        /// TrySend writes synchronously to the network stream and returns false only when that
        /// write throws; SuperSocket instead queues the data for asynchronous sending and returns
        /// false when its send queue is full.
        /// </summary>
        public bool TrySend(byte[] data, int offset, int length)
        {
            try
            {
                client.GetStream().Write(data, offset, length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            // Closing from the server side reports ServerShutdown here, whereas SuperSocket
            // reports CloseReason.ServerClosing, a value this stub's enum lacks.
            Close(CloseReason.ServerShutdown);
        }

        internal void Run()
        {
            var buffer = new byte[4096];
            var reason = CloseReason.ClientClosing;
            try
            {
                var stream = client.GetStream();
                int length;
                while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Process(buffer, 0, length);
                }
            }
            catch (Exception e)
            {
                reason = CloseReason.SocketError;
                HandleException(e);
            }
            Close(reason);
        }

        //把收到的数据交给过滤器，直到全部处理完
        void Process(byte[] buffer, int offset, int length)
        {
            while (length > 0)
            {
                var request = filter.Filter(buffer, offset, length, true, out int rest);
                // On a filter error this stub resets the filter, drops the rest of the buffer and
                // keeps the connection open, whereas SuperSocket closes the session with
                // CloseReason.ProtocolError.
                if (filter.State == FilterState.Error)
                {
                    filter.Reset();
                    return;
                }
                if (filter.NextReceiveFilter != null)
                    filter = filter.NextReceiveFilter;
                if (request != null && !server.OnRequestReceived((TSession)this, request))
                    HandleUnknownRequest(request);
                offset += length - rest;
                length = rest;
            }
        }

        void Close(CloseReason reason)
        {
            var c = Interlocked.Exchange(ref client, null);
            if (c == null)
                return;
            c.Close();
            OnSessionClosed(reason);
            server.OnSessionClosed((TSession)this, reason);
        }

        protected virtual void OnSessionStarted() { }
        protected virtual void HandleUnknownRequest(TRequestInfo requestInfo) { }
        protected virtual void HandleException(Exception e) { }
        protected virtual void OnSessionClosed(CloseReason reason) { }
    }

    public abstract class AppServer<TSession, TRequestInfo>
        where TSession : AppSession<TSession, TRequestInfo>, new()
        where TRequestInfo : class, IRequestInfo
    {
        readonly IReceiveFilterFactory<TRequestInfo> filterFactory;
        readonly ConcurrentDictionary<string, TSession> sessions = new ConcurrentDictionary<string, TSession>();
        TcpListener listener;
        int port;

        public event SessionHandler<TSession> NewSessionConnected;
        public event RequestHandler<TSession, TRequestInfo> NewRequestReceived;
        public event SessionHandler<TSession, CloseReason> SessionClosed;

        protected AppServer(IReceiveFilterFactory<TRequestInfo> receiveFilterFactory)
        {
            filterFactory = receiveFilterFactory;
        }

        public bool Setup(int port)
        {
            if (port <= 0 || port > 65535)
                return false;
            this.port = port;
            return true;
        }

        public bool Start()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
            }
            catch (SocketException)
            {
                listener = null;
                return false;
            }
            OnStartup();
            Task.Factory.StartNew(() => Accept(listener), TaskCreationOptions.LongRunning);
            return true;
        }

        void Accept(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = l.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;//监听已停止
                }
                var session = new TSession();
                session.Initialize(this, client, filterFactory.CreateFilter());
                sessions[session.SessionID] = session;
                NewSessionConnected?.Invoke(session);
                Task.Factory.StartNew(session.Run, TaskCreationOptions.LongRunning);
            }
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Stop();
            listener = null;
            foreach (var session in sessions.Values)
                session.Close();
            OnStopped();
        }

        internal bool OnRequestReceived(TSession session, TRequestInfo requestInfo)
        {
            var handler = NewRequestReceived;
            handler?.Invoke(session, requestInfo);
            return handler != null;
        }

        internal void OnSessionClosed(TSession session, CloseReason reason)
        {
            sessions.TryRemove(session.SessionID, out _);
            SessionClosed?.Invoke(session, reason);
        }

        protected virtual void OnStartup() { }
        protected virtual void OnStopped() { }
    }
}
