/*
 * Wraps either a TCP or a UDP socket behind one connect, send and receive interface, plus static
 * helpers for local addresses and "ip:port" parsing. The constructor creates exactly one of the
 * two sockets. Type, Connected and every switch in the class key on which of those two fields is
 * non-null. When a receive callback was given, Connect starts a background loop that polls every 5
 * ms and passes each received byte block to the callback on that thread. Disconnect makes
 * Connected false, which ends the loop, and Send, Connect, Disconnect and the loop each lock the
 * socket object around socket use.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Aquarius
{
    public class AppNetClient
    {
        #region Net Info

        /// <summary>
        /// 获取本机IPv4地址
        /// </summary>
        public static string LocalIPv4
        {
            get
            {
                try
                {
                    // Resolves the local host name and takes the first address whose text contains
                    // a dot as IPv4. A list with no match, or any resolution failure, yields an
                    // empty string rather than an exception.
                    IPAddress[] ips = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                    if (ips != null && ips.Length > 0)
                    {
                        foreach (IPAddress ip in ips)
                        {
                            if (ip != null && ip.ToString().Contains("."))
                                return ip.ToString().Trim();
                        }
                    }

                    return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 获取本机IPv6地址
        /// </summary>
        public static string LocalIPv6
        {
            get
            {
                try
                {
                    // Same scan as LocalIPv4, except the first address whose text contains a colon
                    // is taken as IPv6. It returns an empty string when none is found or on
                    // failure.
                    IPAddress[] ips = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

                    if (ips != null && ips.Length > 0)
                    {
                        foreach (IPAddress ip in ips)
                        {
                            if (ip != null && ip.ToString().Contains(":"))
                                return ip.ToString().Trim();
                        }
                    }
                    return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 解析出网络地址
        /// </summary>
        public static IPEndPoint Parse(string address)
        {
            try
            {
                // Expects "address:port"; any failure, including bad address or port text, returns
                // null instead of throwing.
                if (string.IsNullOrEmpty(address) ||
                    !address.Contains(":"))
                    return null;

                string[] parts = address.Replace(" ", "").Split(new char[] { ':' });
                if (parts == null || parts.Length < 2)
                    return null;

                return new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region NetClient

        //####   公开枚举类型，用于判断网络连接信息
        public enum Protocol : int
        {
            Unknown = 0,      //未知
            UDP = 1,          //UDP协议
            TCP = 2,          //TCP协议
        }

        //####   私有成员变量，用于网络连接
        private TcpClient _tcpSCK;
        /// <summary>
        /// Only the constructor assigns the two socket fields, and it sets exactly one of them.
        /// Type is derived from which one that is.
        /// </summary>
        private UdpClient _udpSCK;
        /// <summary>
        /// For UDP this endpoint stands for the connection: Connect sets it, Disconnect clears it,
        /// and Connected is true only while it is non-null. Datagrams from any other endpoint are
        /// dropped.
        /// </summary>
        private IPEndPoint _udpEP;
        private Action<byte[]> _onReceive;
        /// <summary>
        /// Thread of the current receive loop; a loop keeps running only while it is the thread
        /// stored here.
        /// </summary>
        private Thread _thdReceive;

        //####   公有属性

        /// <summary>
        /// 类型
        /// </summary>
        public Protocol Type
        {
            get
            {
                if (_tcpSCK != null)
                    return Protocol.TCP;

                if (_udpSCK != null)
                    return Protocol.UDP;

                return Protocol.Unknown;
            }
        }

        /// <summary>
        /// 连接状态
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    switch (Type)
                    {
                        case Protocol.TCP:
                            // Uses the socket's own Connected flag, which reports the state as of
                            // the last socket operation rather than probing the peer.
                            return (_tcpSCK != null && _tcpSCK.Connected);

                        case Protocol.UDP:
                            // UDP has no real link, so "connected" only means a target endpoint
                            // has been set.
                            return (_udpSCK != null && _udpEP != null);

                        default:
                            return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// 获取连接的对象 IP:Port
        /// </summary>
        public IPEndPoint RemoteConnection
        {
            get
            {
                try
                {
                    if (Connected)
                    {
                        switch (Type)
                        {
                            case Protocol.TCP:
                                // The TCP peer comes from the underlying socket; for UDP it is the
                                // endpoint stored by Connect.
                                return (_tcpSCK.Client.RemoteEndPoint as IPEndPoint);

                            case Protocol.UDP:
                                return _udpEP;
                        }
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }
        #region 工作线程

        /// <summary>
        /// 工作线程
        /// </summary>
        void Receiving()
        {
            byte[] buffer;
            try
            {
                // A loop whose thread a later Connect has replaced ends too, so a quick Disconnect
                // and Connect leave one loop.
                while (Connected && _thdReceive == Thread.CurrentThread)
                {
                    buffer = null;

                    switch (Type)
                    {
                        case Protocol.TCP:
                            // Reads exactly the bytes already buffered so Receive does not wait.
                            // For example, Available 120 gives a 120-byte buffer; if Receive
                            // returns 100, the buffer is trimmed to 100.
                            if (_tcpSCK.Available > 0)
                            {
                                // The lock keeps Send and Disconnect from using the socket in the
                                // middle of a read.
                                lock (_tcpSCK)
                                {
                                    buffer = new byte[_tcpSCK.Available];
                                    int count = _tcpSCK.Client.Receive(buffer);
                                    if (count > 0)
                                    {
                                        if (buffer.Length > count)
                                            Array.Resize<byte>(ref buffer, count);
                                    }
                                    else
                                        buffer = null;
                                }
                            }
                            else if (_tcpSCK.Client.Poll(0, SelectMode.SelectRead) && _tcpSCK.Available == 0)
                            {
                                // Readable with nothing to read means that the peer closed the link.
                                Disconnect();
                            }
                            break;

                        case Protocol.UDP:
                            if (_udpSCK.Available > 0)
                            {
                                lock (_udpSCK)
                                {
                                    IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                                    // Receive fills ep with the sender's endpoint; Available > 0
                                    // means a datagram is already waiting.
                                    buffer = _udpSCK.Receive(ref ep);

                                    if (_udpEP != null)
                                    {
                                        // Drops datagrams whose sender differs from the stored
                                        // endpoint by address text (case-insensitive) or by port.
                                        // For example, a packet from the right address but port
                                        // 5001 is discarded when 5000 was set.
                                        if (string.Compare(ep.Address.ToString().Trim(), _udpEP.Address.ToString().Trim(), true) != 0 ||
                                            _udpEP.Port != ep.Port)
                                            buffer = null;
                                    }
                                }
                            }
                            break;

                        default:
                            Disconnect();
                            break;
                    }

                    // The callback runs on the receive thread outside any lock, so a slow callback
                    // delays further reads but holds no socket lock.
                    if (buffer != null && _onReceive != null)
                        _onReceive(buffer);

                    // The short sleep keeps the polling loop from spinning continuously between
                    // checks.
                    Thread.Sleep(5);
                }
            }
            catch
            {
                // Any socket or callback exception ends the loop by disconnecting, and the
                // exception itself is discarded.
                Disconnect();
            }
        }
        #endregion

        #region 函数

        /// <summary>
        /// 构造
        /// </summary>
        public AppNetClient(Protocol protocol, Action<byte[]> onReceive)
        {
            // Only TCP and UDP are accepted; any other value throws, so a constructed instance has
            // exactly one socket.
            switch (protocol)
            {
                case Protocol.TCP:
                    _tcpSCK = new TcpClient();
                    break;

                case Protocol.UDP:
                    _udpSCK = new UdpClient();
                    break;

                default:
                    throw new Exception("Unsupported Protocol~");
            }

            // A null callback is allowed; Connect then starts no receive thread, and the client
            // can only send.
            _onReceive = onReceive;
        }

        /// <summary>
        /// 建立连接
        /// </summary>
        public bool Connect(string ip, ushort port)
        {
            // Connecting an already connected client throws, unlike the bad-argument cases below,
            // which return false.
            if (Connected)
                throw new Exception("Already Connected~");

            // Only text containing a dot passes, so names like "localhost" are rejected. Since the
            // port is unsigned, this check only rejects 0.
            if (string.IsNullOrEmpty(ip) ||
                !ip.Contains(".") ||
                port <= 0)
                return false;

            switch (Type)
            {
                case Protocol.TCP:
                    try
                    {
                        lock (_tcpSCK)
                        {
                            // TcpClient.Connect blocks until it connects or fails; a failure lands
                            // in the catch and returns false.
                            _tcpSCK.Connect(ip, port);
                        }

                        if (_tcpSCK.Connected)
                        {
                            if (_onReceive != null)
                            {
                                // _thdReceive is assigned before Start, so the new loop finds
                                // itself stored as the current thread on its first check.
                                _thdReceive = new Thread(new ThreadStart(Receiving));
                                _thdReceive.Start();
                            }

                            return true;
                        }
                    }
                    catch
                    {
                        return false;
                    }

                    return false;

                case Protocol.UDP:
                    try
                    {
                        lock (_udpSCK)
                        {
                            // UDP has no handshake, so parsing the address and storing the
                            // endpoint is the whole connect. It succeeds for any valid address,
                            // even if nothing listens there.
                            _udpEP = new IPEndPoint(IPAddress.Parse(ip), port);
                        }

                        if (_onReceive != null)
                        {
                            _thdReceive = new Thread(new ThreadStart(Receiving));
                            _thdReceive.Start();
                        }

                        return true;
                    }
                    catch
                    {
                        // Keeps Connected false when the address fails to parse.
                        _udpEP = null;
                        return false;
                    }

                default:
                    return false;
            }
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Disconnect()
        {
            // Acts only when connected, so a second call, or a call from the receive loop after a
            // peer close, does nothing.
            if (Connected)
            {
                switch (Type)
                {
                    case Protocol.TCP:
                        try
                        {
                            lock (_tcpSCK)
                            {
                                // Closing the TcpClient makes Connected report false, and the
                                // receive loop exits on its next check.
                                _tcpSCK.Close();
                            }
                        }
                        catch
                        { }
                        break;

                    case Protocol.UDP:
                        lock (_udpSCK)
                        {
                            // The UDP socket stays open; clearing the endpoint alone makes
                            // Connected false and stops the loop.
                            _udpEP = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        public bool Send(byte[] data)
        {
            // Returns false without throwing when not connected, when data is null, when the send
            // throws, or when fewer bytes than data.Length were sent.
            if (Connected &&
                data != null)
            {
                switch (Type)
                {
                    case Protocol.TCP:
                        try
                        {
                            lock (_tcpSCK)
                            {
                                // A short send counts as failure, and the unsent remainder is not
                                // retried.
                                return (data.Length == _tcpSCK.Client.Send(data));
                            }
                        }
                        catch
                        {
                            return false;
                        }

                    case Protocol.UDP:
                        try
                        {
                            lock (_udpSCK)
                            {
                                // Each call sends the whole array as one datagram to the stored
                                // endpoint.
                                return (data.Length == _udpSCK.Send(data, data.Length, _udpEP));
                            }
                        }
                        catch
                        {
                            return false;
                        }

                    default:
                        return false;
                }
            }
            return false;
        }
        #endregion

        #endregion
    }
}
