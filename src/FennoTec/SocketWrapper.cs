/*
 * Wraps one Socket for Tcp or Udp use. A derived class first calls an Init overload to record the
 * protocol and endpoints; Open then creates the socket, binds it to the local endpoint and, for
 * Tcp, connects to the remote one. Send, Recv, FixRecv and Poll act on that socket, Close shuts it
 * down and clears it, and Reset runs Close and then Open. Each operation that can fail catches its
 * exceptions, stores them in LastExcept and reports failure through a false or -1 result.
 * SocketBasic only makes the protected members public.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace FennoTec
{
    /// <summary>
    /// ソケット ベースクラス
    /// </summary>
    public abstract class SocketBase
    {
        /// <summary>
        /// Null until Open succeeds, and null again after Close or a failed Open. Members that use
        /// it without a null check then end up in their catch block.
        /// </summary>
        private Socket soc;
        private ProtocolType proType;
        /// <summary>
        /// Always IPAddress.Any with the given local port, so the socket binds to every local
        /// address; port 0 leaves the choice to the system.
        /// </summary>
        private EndPoint localEp;
        /// <summary>
        /// Set only by the overloads that take a remote address. Tcp Open connects to it, and Udp
        /// Send sends every datagram to it.
        /// </summary>
        private EndPoint remoteEp;

        public bool UseDelimiter { get; set; }
        public List<byte> Delimiter { get; set; }

        /// <summary>
        /// 接続中か
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Socket.Connected reflects the state as of the last operation on the socket, not
                // a live check of the peer.
                if ((soc != null) && (soc.Connected))
                {
                    return true;
                }
                return false;
            }
        }

        // 最後に発生した例外
        private Exception lastExcept;
        public Exception LastExcept
        {
            get { return lastExcept; }
            protected set { lastExcept = value; }
        }

        public string LastExceptionMessage
        {
            get
            {
                if (LastExcept != null)
                {
                    return LastExcept.Message;
                }
                // Returned when a failure happened without an exception, such as an unsupported
                // protocol or a short send, so callers still get a message.
                return "例外発生対象外エラー";
            }
        }

        /// <summary>
        /// 受信データ数取得
        /// </summary>
        public int Available
        {
            get
            {
                try
                {
                    return soc.Available;
                }
                catch (Exception ex)
                {
                    lastExcept = ex;
                    // -1 marks an error, including a call made before Open while soc is null.
                    return -1;
                }
            }
        }

        public EndPoint LocalEp { get { return localEp; } }
        public EndPoint RemoteEp { get { return remoteEp; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SocketBase()
        {
            lastExcept = null;
            UseDelimiter = false;
            Delimiter = new List<byte>();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected bool Init(ProtocolType proType, int localPort)
        {
            try
            {
                this.proType = proType;
                // IPEndPoint rejects ports outside 0 to 65535, which lands in the catch and
                // returns false.
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, localPort);
                localEp = ep;
            }
            catch (Exception e)
            {
                this.lastExcept = e;
                return false;
            }

            return true;
        }
        protected bool Init(ProtocolType proType, string remoteIp, int remotePort)
        {
            // Local port 0 lets the system assign one at Bind.
            return Init(proType, remoteIp, remotePort, 0);
        }
        /// <summary>
        /// 初期化
        /// </summary>
        protected bool Init(ProtocolType proType, string remoteIp, int remotePort, int localPort)
        {
            if (Init(proType, localPort))
            {
                try
                {
                    // IPAddress.Parse takes only a literal address, not a host name; bad text
                    // throws, is stored, and the method returns false.
                    IPEndPoint ep = new IPEndPoint(IPAddress.Parse(remoteIp), remotePort);
                    remoteEp = ep;
                }
                catch (Exception e)
                {
                    this.lastExcept = e;
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// オープン
        /// </summary>
        protected bool Open()
        {
            try
            {
                if (proType == System.Net.Sockets.ProtocolType.Tcp)
                {
                    // TCPクライアント生成
                    soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // KeepAlive makes the system probe an idle Tcp connection so that a dead peer
                    // is eventually noticed.
                    soc.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
                }
                else if (proType == System.Net.Sockets.ProtocolType.Udp)
                {
                    // UDPクライアント生成
                    soc = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                }
                else
                {
                    // Any protocol other than Tcp and Udp fails without storing an exception and
                    // leaves soc unchanged.
                    return false;
                }

                // クライアントアドレス紐付け
                soc.Bind(localEp);

                if (soc.ProtocolType == ProtocolType.Tcp)
                {
                    // Udp skips Connect and relies on remoteEp at Send. After the local-only Init
                    // overload, remoteEp is null, so Tcp Connect throws into the catch.
                    soc.Connect(remoteEp);
                }
            }
            catch (Exception e)
            {
                // A socket left over from a failed open is closed, so a retry does not hold the port.
                soc?.Close();
                soc = null;
                this.lastExcept = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// クローズ
        /// </summary>
        protected bool Close()
        {
            if (soc == null)
            {
                return true;
            }

            try
            {
                // Shutdown is called only on a connected Tcp socket, since it throws on one that
                // is not connected.
                if ((soc.ProtocolType == System.Net.Sockets.ProtocolType.Tcp) && (soc.Connected))
                {
                    soc.Shutdown(SocketShutdown.Both);
                }

                soc.Close();
                soc = null;
            }
            catch (Exception e)
            {
                // soc is cleared even when closing fails, so the next Close returns true at once
                // and Open starts with a new socket.
                soc = null;
                this.lastExcept = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// ポーリング
        /// </summary>
        /// <returns>true:データ到着 false:タイムアウト</returns>
        protected bool Poll(int microSeconds, SelectMode mode)
        {
            try
            {
                // False comes back both on timeout and after a caught error, so the result alone
                // does not tell the two apart.
                return soc.Poll(microSeconds, mode);
            }
            catch (Exception e)
            {
                this.lastExcept = e;
            }

            return false;
        }

        /// <summary>
        /// リセット
        /// </summary>
        protected bool Reset()
        {
            // Clearing first means LastExcept afterwards holds only an error from this Close or
            // Open.
            lastExcept = null;
            if (Close() == false)
            {
                return false;
            }

            return Open();
        }

        /// <summary>
        /// 送信
        /// </summary>
        protected bool Send(byte[] data)
        {
            try
            {
                int sentLen;
                if (soc.ProtocolType == System.Net.Sockets.ProtocolType.Tcp)
                {
                    // Tcp Send goes to the connected peer; Udp needs SendTo with remoteEp because
                    // it never connects.
                    sentLen = soc.Send(data);
                }
                else if (soc.ProtocolType == System.Net.Sockets.ProtocolType.Udp)
                {
                    sentLen = soc.SendTo(data, remoteEp);
                }
                else
                {
                    return false;
                }

                // A partial send counts as failure without any exception, leaving LastExcept
                // unchanged.
                if (sentLen != data.GetLength(0))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                this.lastExcept = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 受信（ノンブロッキング）
        /// </summary>
        protected bool Recv(out byte[] data)
        {
            short i;
            int delimiterPos = 0;
            int recvAvail = 0;
            int peek = 0;
            // Peeks fill this buffer, so one Tcp call looks at, and takes, at most 4096 bytes.
            byte[] buf = new byte[4096];
            EndPoint recvEp = new IPEndPoint(IPAddress.Any, 0);

            data = null;

            try
            {
                if (soc.ProtocolType == System.Net.Sockets.ProtocolType.Tcp)
                {
                    // 受信データが来る保障はないので
                    // 10回くらいごまかす
                    for (i = 0; i < 10; ++i)
                    {
                        // Each of up to ten rounds peeks again. If no round finds a complete
                        // message, the loop ends and the method returns true with data still null.
                        if (UseDelimiter)
                        {
                            // データが取得できるまで Peekでゴマかす
                            peek = soc.Receive(buf, SocketFlags.Peek);
                            // j stops where the whole Delimiter still fits in the peeked bytes, so
                            // a full buffer ending in part of it is not searched past its end.
                            for (int j = 0; j < peek - Math.Max(Delimiter.Count - 1, 0); ++j)
                            {
                                // Tests the Delimiter bytes one by one at j, j+1 and so on;
                                // IndexOf over a one-byte range returns that position or -1. On a
                                // full match, delimiterPos is the index of the last delimiter
                                // byte. For example, peeked bytes 5, 3, 4 with Delimiter {3, 4}
                                // match at j=1 and give delimiterPos 2.
                                int k = 0;
                                foreach (byte d in Delimiter)
                                {
                                    delimiterPos = Array.IndexOf(buf, d, j + k, 1);
                                    if (delimiterPos == -1)
                                    {
                                        break;
                                    }
                                    k++;
                                }
                                if (delimiterPos != -1)
                                {
                                    // Takes exactly the bytes up to and including the delimiter,
                                    // so anything after it stays queued for the next Recv.
                                    data = new byte[delimiterPos + 1];
                                    soc.Receive(data, data.Length, SocketFlags.None);
                                    return true;
                                }
                            }
                            continue;
                        }

                        // 受信中のデータがなくなるまでごまかす
                        if (recvAvail == soc.Receive(buf, SocketFlags.Peek))
                        {
                            // Bytes are taken once two peeks in a row report the same count: peeks
                            // of 5 and then 5 take 5 bytes, while 5 and then 8 peek again. A first
                            // peek of 0, which a peer closing the connection gives, matches the
                            // starting recvAvail of 0 and returns an empty array.
                            data = new byte[recvAvail];
                            soc.Receive(data, SocketFlags.None);
                            return true;
                        }
                        recvAvail = soc.Receive(buf, SocketFlags.Peek);
                    }
                }
                else if (soc.ProtocolType == System.Net.Sockets.ProtocolType.Udp)
                {
                    // ReceiveFrom waits for and takes one datagram, so the buffer holds the largest
                    // one and data gets its real length. The sender address in recvEp is not kept.
                    byte[] datagram = new byte[ushort.MaxValue];
                    data = new byte[soc.ReceiveFrom(datagram, ref recvEp)];
                    Array.Copy(datagram, data, data.Length);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                this.lastExcept = e;
                return false;
            }

            return true;
        }


        /// <summary>
        /// 受信
        /// </summary>
        /// <param name="length">受信データ長</param>
        protected bool FixRecv(out byte[] data, uint length)
        {
            int peek = 0;
            int retry = 0;
            byte[] buf = new byte[4096];

            // Starts as an empty array, so data is not null even after a failed call.
            data = new byte[0];
            try
            {
                // 受信データが来る保障はないので
                // 10回くらいごまかす
                for (retry = 0; retry < 10; ++retry)
                {
                    // データが取得できるまで Peekでゴマかす
                    peek = soc.Receive(buf, SocketFlags.Peek);
                    // Stops peeking once length bytes are queued; otherwise, after ten rounds, it
                    // takes whatever the last peek saw. For example, length 8 with peeks of 5 in
                    // every round yields 5 bytes. A length above 4096 is never reached, because a
                    // peek returns at most the buffer size.
                    if (peek >= length)
                    {
                        peek = (int)length;
                        break;
                    }
                }
                data = new byte[peek];
                // Only the counted bytes are removed from the socket; any surplus stays for the
                // next read.
                soc.Receive(data, data.Length, SocketFlags.None);
            }
            catch (Exception e)
            {
                this.lastExcept = e;
                return false;
            }

            return true;
        }
    }




    /// <summary>
    /// ソケット 基本クラス
    /// </summary>
    public class SocketBasic : SocketBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SocketBasic()
            : base()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="localPort">ポート番号</param>
        public bool Init(ProtocolType proType, int localPort)
        {
            // Sets no remote endpoint, so Open then fails for Tcp at Connect, and Udp Send has no
            // target.
            return base.Init(proType, localPort);
        }

        /// <summary>
        /// UDP初期化
        /// </summary>
        /// <param name="remoteIp">ターゲットIPアドレス</param>
        /// <param name="remotePort">ターゲットポート番号</param>
        public bool Init(ProtocolType proType, string remoteIp, int remotePort)
        {
            return base.Init(proType, remoteIp, remotePort);
        }
        /// <summary>
        /// UDP初期化
        /// </summary>
        /// <param name="remoteIp">ターゲットIPアドレス</param>
        /// <param name="remotePort">ターゲットポート番号</param>
        /// <param name="localPort">ローカルポート番号(0:自動割振り)</param>
        public bool Init(ProtocolType proType, string remoteIp, int remotePort, int localPort)
        {
            return base.Init(proType, remoteIp, remotePort, localPort);
        }

        /// <summary>
        /// オープン
        /// </summary>
        public bool Open()
        {
            // Call after an Init overload, which supplies the protocol and the endpoints used
            // here.
            return base.Open();
        }

        /// <summary>
        /// クローズ
        /// </summary>
        public bool Close()
        {
            return base.Close();
        }

        /// <summary>
        /// ポーリング
        /// </summary>
        /// <returns>true:データ到着 false:タイムアウト</returns>
        public bool Poll(int microSeconds, SelectMode mode)
        {
            return base.Poll(microSeconds, mode);
        }

        /// <summary>
        /// リセット
        /// </summary>
        public bool Reset()
        {
            return base.Reset();
        }

        /// <summary>
        /// 送信
        /// </summary>
        public bool Send(byte[] data)
        {
            return base.Send(data);
        }

        /// <summary>
        /// 受信（ノンブロッキング）
        /// </summary>
        public bool Recv(out byte[] data)
        {
            return base.Recv(out data);
        }

        /// <summary>
        /// 受信（ノンブロッキング）
        /// </summary>
        public bool FixRecv(out byte[] data, uint length)
        {
            return base.FixRecv(out data, length);
        }
    }
}
