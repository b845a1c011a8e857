/*
 * One client connection of the SuperSocket server. MySessionName raises PropertyChanged so bound
 * views refresh when it changes, exceptions in the session are written to the system log, and
 * requests with an unknown key are ignored.
 */
using SuperSocket.SocketBase;
using System;

namespace TestToolMain.SuperSocket.Server
{
    public class MyAppSession : AppSession<MyAppSession, MyRequestInfo>, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        string mySessionName = "";
        public string MySessionName {
             get => mySessionName; 
            set {
                mySessionName = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(MySessionName)));
            }
        }
        protected override void OnSessionStarted()
        {
            // The name is the remote address, a colon and the remote port, set as soon as the
            // session starts.
            MySessionName = RemoteEndPoint.Address?.ToString() + ":" + RemoteEndPoint.Port.ToString();
        }
        protected override void HandleUnknownRequest(MyRequestInfo requestInfo)
        {

        }
        protected override void HandleException(Exception e)
        {
            App.AddSystemLog(LogEntity.LogLevelEnum.OtherException, "TCP会话:" + e.Message);
        }
        protected override void OnSessionClosed(CloseReason reason)
        {
            base.OnSessionClosed(reason);
        }
    }
}
