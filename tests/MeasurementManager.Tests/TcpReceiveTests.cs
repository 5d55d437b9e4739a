/*
 * Runs the current-module receivers end to end over loopback. HostModuleThread listens and the
 * test connects as the module, while ClientModuleThread connects to a listener the test opens; a
 * third test checks SocketBasic's UDP receive. Converted telegrams reach CollectThread.QueueEvent,
 * which puts them in a BlockingCollection so each test can wait for them with a timeout.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MeasurementManager;
using SysCommon;
using Xunit;

namespace MeasurementManager.Tests
{
    /// <summary>
    /// 受信スレッドが変換したイベントを集める制御スレッド
    /// </summary>
    class CollectThread : ThreadControlBase
    {
        public BlockingCollection<object> Events = new BlockingCollection<object>();

        public CollectThread() : base(null) { CycleTime = 10; }

        public override bool Init() { Start(); return true; }
        public override bool Term() { Stop(); return true; }

        protected override void QueueEvent(object obj) { Events.Add(obj); }
    }

    public class TcpReceiveTests
    {
        /// <summary>電流モジュールの電文：CH&lt;n&gt;:&lt;AD&gt;-&lt;time&gt;,&lt;sum&gt;CR LF</summary>
        internal static byte[] Telegram(string body)
        {
            // The checksum byte is the low 8 bits of the sum of the ASCII bytes. For "CH3:42-9,"
            // the bytes sum to 496, so 0xF0 is appended, then CR and LF, giving 12 bytes in all.
            var bytes = Encoding.ASCII.GetBytes(body).ToList();
            bytes.Add((byte)(bytes.Sum(b => b) & 0xFF));
            bytes.Add(13);
            bytes.Add(10);
            return bytes.ToArray();
        }

        static int FreePort()
        {
            // Binding port 0 lets the OS pick a free port, which is released again so the host
            // under test can listen on it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static CurrentModuleData Received(CollectThread ctrl)
        {
            object obj;
            // Waits up to 10 seconds and fails with "no event" instead of hanging.
            Assert.True(ctrl.Events.TryTake(out obj, 10000), "no event");
            return Assert.IsType<CurrentModuleData>(obj);
        }

        [Fact]
        public void HostReceivesTelegramFromModule()
        {
            var setting = new AppSetting { ConnectionMode = AppSetting.CONNECT_MODE.E_HOST, E_Host_IP = "127.0.0.1", E_Host_Port = FreePort() };
            var ctrl = new CollectThread();
            var host = new HostModuleThread(ctrl, "Host", 10);
            ctrl.Init();
            host.Init(setting);
            try
            {
                using (var module = new TcpClient())
                {
                    // Retries while the host is not yet listening. Failures with i below 50 sleep
                    // 100 ms, and the 51st failure escapes the filter and fails the test.
                    for (int i = 0; !module.Connected; i++)
                    {
                        try { module.Connect(IPAddress.Loopback, setting.E_Host_Port); }
                        catch (SocketException) when (i < 50) { Thread.Sleep(100); }
                    }
                    byte[] telegram = Telegram("CH12:1234-567,");
                    module.GetStream().Write(telegram, 0, telegram.Length);
                    var data = Received(ctrl);
                    Assert.Equal(new[] { 12, 1234, 567 }, new[] { data.CH, data.AD, data.Time });

                    // 同じ接続で2電文をまとめて送り、3電文目は途中で分けて送る
                    byte[] more = Telegram("CH1:10-20,").Concat(Telegram("CH2:30-40,")).Concat(Telegram("CH3:50-60,")).ToArray();
                    // All but the last 5 bytes go first, which leaves the third 13-byte telegram
                    // cut after 8 bytes, and the rest follows after the pause. The receiver must
                    // therefore split two joined telegrams and hold the partial one until it
                    // completes.
                    module.GetStream().Write(more, 0, more.Length - 5);
                    Thread.Sleep(300);
                    module.GetStream().Write(more, more.Length - 5, 5);
                    // Array elements are evaluated left to right, so the three takes must yield
                    // channels in sending order.
                    Assert.Equal(new[] { 1, 2, 3 }, new[] { Received(ctrl).CH, Received(ctrl).CH, Received(ctrl).CH });
                }
            }
            finally
            {
                host.Term();
                ctrl.Term();
            }
        }

        [Fact]
        public void ClientReceivesTelegramFromModule()
        {
            var module = new TcpListener(IPAddress.Loopback, 0);
            // The listener is started before the client's Init so there is a port to connect to,
            // and AcceptTcpClient below waits for that connection.
            module.Start();
            var setting = new AppSetting { ConnectionMode = AppSetting.CONNECT_MODE.E_CLIENT, E_Client_IP = "127.0.0.1", E_Client_Port = ((IPEndPoint)module.LocalEndpoint).Port };
            var ctrl = new CollectThread();
            var client = new ClientModuleThread(ctrl, "Client", 10);
            ctrl.Init();
            client.Init(setting);
            try
            {
                using (var connection = module.AcceptTcpClient())
                {
                    byte[] telegram = Telegram("CH3:42-9,");
                    connection.GetStream().Write(telegram, 0, telegram.Length);
                    var data = Received(ctrl);
                    Assert.Equal(new[] { 3, 42, 9 }, new[] { data.CH, data.AD, data.Time });

                    // 受信後も同じ接続で次の電文を受ける
                    telegram = Telegram("CH4:43-10,");
                    connection.GetStream().Write(telegram, 0, telegram.Length);
                    Assert.Equal(4, Received(ctrl).CH);
                }
            }
            finally
            {
                client.Term();
                ctrl.Term();
                module.Stop();
            }
        }

        [Fact]
        public async Task UdpReceiveWaitsForOneWholeDatagram()
        {
            int port;
            using (var probe = new UdpClient(0)) { port = ((IPEndPoint)probe.Client.LocalEndPoint).Port; }
            var sock = new FennoTec.SocketBasic();
            Assert.True(sock.Init(ProtocolType.Udp, "127.0.0.1", port, port) && sock.Open());
            try
            {
                // 何も届いていないうちに受信を始める
                var recv = Task.Run(() => { byte[] data; return sock.Recv(out data) ? data : null; });
                // The pause gives Recv time to block before the datagram is sent.
                Thread.Sleep(300);
                using (var sender = new UdpClient())
                {
                    sender.Send(new byte[] { 1, 2, 3 }, 3, "127.0.0.1", port);
                }
                // WhenAny with a 5-second delay fails the test instead of awaiting a Recv that
                // never returns.
                Assert.Same(recv, await Task.WhenAny(recv, Task.Delay(5000)));
                Assert.Equal(new byte[] { 1, 2, 3 }, await recv);
            }
            finally
            {
                sock.Close();
            }
        }
    }
}
