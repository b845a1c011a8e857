/*
 * Carries one received chunk as raw bytes; MyReceiveFilter leaves Key unset.
 */
using SuperSocket.SocketBase.Protocol;

namespace TestToolMain.SuperSocket.Server
{
   public class MyRequestInfo : IRequestInfo
    {
        public string Key { get; set; }
        public byte[] body { get; set; }
    }
}
