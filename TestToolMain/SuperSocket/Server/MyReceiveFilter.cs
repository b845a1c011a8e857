/*
 * Turns each received chunk into one request whose body is a copy of exactly those bytes. Setting
 * rest to zero carries nothing over to the next call, and no framing or key is parsed.
 */
using SuperSocket.SocketBase.Protocol;
using System.Linq;

namespace TestToolMain.SuperSocket.Server
{
    class MyReceiveFilter : IReceiveFilter<MyRequestInfo>
    {


        public int LeftBufferSize { get;}

        public IReceiveFilter<MyRequestInfo> NextReceiveFilter { get; }

        public FilterState State => FilterState.Normal;

        public MyRequestInfo Filter(byte[] readBuffer, int offset, int length, bool toBeCopied, out int rest)
        {
            var mr = new MyRequestInfo();
            mr.body =  readBuffer.Skip(offset).Take(length).ToArray();
            rest = 0;
            return mr;
        }

        public void Reset()
        {
        }
    }
}
