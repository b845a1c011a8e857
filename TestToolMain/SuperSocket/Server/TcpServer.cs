/*
 * SuperSocket server whose sessions use MyReceiveFilter, so each received chunk arrives as one
 * MyRequestInfo. SendData writes the same bytes to every session in App.SelectedTcpSession and
 * raises DateSended once per session with the result of TrySend, which is false when the data
 * could not be queued for sending.
 */
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Protocol;

namespace TestToolMain.SuperSocket.Server
{
    public class TcpServer : AppServer<MyAppSession, MyRequestInfo>
    {
        public TcpServer()
          : base(new DefaultReceiveFilterFactory<MyReceiveFilter, MyRequestInfo>())//使用SuperSocket.SocketBase.Protocol中与AppServer关联的终端协议项；
        {
        }

        public void SendData(byte[] data) {
            foreach (var item in App.SelectedTcpSession)
            {
                var session = item.Value;
                var isSuccess = session.TrySend(data, 0, data.Length);
                DateSended?.BeginInvoke(session, isSuccess, data, null, null);
            }
        }

        protected override void OnStartup()
        {
            base.OnStartup();

        }

        protected override void OnStopped()
        {
            base.OnStopped();
        }
        public delegate void DateSendDelegate(MyAppSession sender, bool isSuccess, byte[] data);
        public event DateSendDelegate DateSended;
    }
}
