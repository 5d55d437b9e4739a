/*
 * Runs a TCP listener for the host connection mode and turns each CR LF-terminated message from
 * connected clients into a CurrentModuleData event. Init stores the shared settings, keeps a clone
 * for change detection, sets the CR LF delimiter and starts the loop. Each Proc pass drops one
 * dead client entry and closes the listener when the mode is not E_HOST or the host IP or port
 * changed. It then reopens the listener if needed and polls briefly for a new connection. Each
 * accepted socket gets a background thread running TcpProc, which reads one delimited message at a
 * time through Receive, logs and parses it, and on success passes it to Ctrl.AddEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SysCommon;

using System.Net.Sockets;
using System.Net;

namespace MeasurementManager
{
    /// <summary>
    /// HOSTモジュールスレッド
    /// </summary>
    class HostModuleThread : ChildThreadBase
    {
        #region フィールド

        /// <summary>
        /// ソケットID
        /// </summary>
        protected Socket Sock = null;

        /// <summary>
        /// エンドポイント
        /// </summary>
        protected EndPoint EndPt = null;

        /// <summary>
        /// 区切り文字を定義したバイト型リスト
        /// </summary>
        public List<byte> Delimiter
        {
            // Delimiter bytes are matched in list order at consecutive positions, so their order
            // is part of the message format.
            get;
            set;
        }

        /// <summary>
        /// マルチスレッドリスト
        /// </summary>
        private List<ThreadObj> ClientTh = new List<ThreadObj>();
        
        /// <summary>
        /// システムデータ
        /// </summary>
        private AppSetting SysData;

        /// <summary>
        /// 古いシステムデータ
        /// </summary>
        private AppSetting PrevSysData;

        /// <summary>
        /// 接続済みフラグ
        /// </summary>
        private bool IsConnected
        {
            get;
            set;
        }

        /// <summary>
        /// ログ
        /// </summary>
        private SysCommon.Log log = new SysCommon.Log();

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        private string ErrorMsg = "";

        #endregion フィールド

        #region プロパティ

        #endregion プロパティ

        #region メソッド

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ctrl">スレッド制御クラス</param>
        /// <param name="threadName">スレッド名</param>
        /// <param name="t">メインループスリープ時間</param>
        public HostModuleThread(ThreadControlBase ctrl, string threadName, int t)
            : base(ctrl, threadName, t)
        {
            IsConnected = false;
            Delimiter = new List<byte>();
            log.AppName = "MeasurementManager";
            log.LogDir = "Log";
            log.ThreadName = "HostThread";
        }

        #endregion コンストラクタ

        #region 初期化

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns>true：成功、false：失敗</returns>
        public override bool Init()
        {
            // ThreadBaseの初期化は呼ばれたくないので例外を投げる
            throw new NotSupportedException();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="sysdata">システムデータ</param>
        /// <returns>true：成功、false：失敗</returns>
        public bool Init(AppSetting sysdata)
        {
            // システムデータを取得
            this.SysData = sysdata;
            // SysData keeps the caller's object, so later changes to it are seen on each pass. The
            // clone holds the IP and port that DifSysParm compares against.
            PrevSysData = (AppSetting)sysdata.Clone();

            // 固定区切り文字取得
            Delimiter.Add(Define.CR);
            // CR must be added before LF, because Receive expects Delimiter[k] at position i+k.
            Delimiter.Add(Define.LF);

            // 処理開始
            Start();
            return true;
        }

        #endregion 初期化

        #region 終了時処理

        /// <summary>
        /// 終了時処理
        /// </summary>
        /// <returns>true：成功、false：失敗</returns>
        public override bool Term()
        {
            // 処理停止
            Stop();

            // ソケット閉じる
            SockTerm(true, ref Sock);

            // By now the listener is closed and every client thread has EndFlg set; each thread
            // closes its own socket the next time it checks the flag.
            return true;
        }

        #endregion 終了時処理

        #region 処理

        /// <summary>
        /// サブスレッドで繰り返し行う処理。
        /// </summary>
        protected override void Proc()
        {
            base.Proc();

            #region 切断検知
            // At most one entry is removed per pass: the first whose socket is null or no longer
            // connected. The break avoids walking a shifted list, and further dead entries are
            // removed on later passes.
            for (int i = 0; i < ClientTh.Count; ++i)
                if (ClientTh[i].Param.Sock?.Connected != true)
                {
                    ClientTh.RemoveAt(i);
                    break;
                }
            #endregion

            // Outside E_HOST mode each pass closes the listener, and even with no listener
            // SockTerm still sets EndFlg on every client thread.
            if(this.SysData.ConnectionMode != AppSetting.CONNECT_MODE.E_HOST)
            {
                SockTerm(true, ref Sock);
                return;
            }

            //IP変更判定
            if(DifSysParm())
            {
                // Closing here makes SockOpen below bind to the new address in the same pass.
                SockTerm(true, ref Sock);
            }

            // SockOpen returns true at once when a listener already exists, so binding happens
            // only after a close.
            if (SockOpen() == false)
            {
                SockTerm(true, ref Sock);
                return;
            }

            // This fails only when Poll or Accept throws; the listener is then closed and rebuilt
            // on the next pass.
            if(ConnectProc() == false)
            {
                SockTerm(true, ref Sock);
            }
        }

        //IP変更判定
        private bool DifSysParm()
        {
            // Only E_Host_IP and E_Host_Port are compared. The clone is refreshed when a change is
            // found, so each change reports true exactly once.
            bool Result = false;

            //接続先ポート
            if (SysData.E_Host_IP != PrevSysData.E_Host_IP || SysData.E_Host_Port != PrevSysData.E_Host_Port)
            {
                PrevSysData = (AppSetting)SysData.Clone();
                Result = true;
            }

            return Result;
        }

        /// <summary>
        /// Sockインスタンスを作成した後、IPEndPointに接続、リッスン開始
        /// </summary>
        /// <returns>true：成功、false：失敗</returns>
        private bool SockOpen()
        {
            if (Sock != null)
            {
                return true;
            }

            // A malformed IP throws in IPAddress.Parse, and so does a failed Bind. The catch logs
            // the error and discards the socket, and the next Proc pass tries again.
            try
            {
                // リッスン開始
                EndPt = new IPEndPoint(IPAddress.Parse(SysData.E_Host_IP), SysData.E_Host_Port);
                Sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                Sock.Bind(EndPt);
                // Up to 10 pending connections can queue before Accept takes them.
                Sock.Listen(10);
            }
            catch (Exception e)
            {
                InfoConnectError(e.Message);
                SockTerm(true, ref Sock);
                return false;
            }
            InfoOpenSucces();
            return true;
        }


        /// <summary>
        /// ソケットIDを閉じる 
        /// </summary>
        /// <param name="IsListen">リスニング中状態</param>
        private void SockTerm(bool IsListen, ref Socket sock)
        {
            // Closing the listener sets the end flag on all client threads. A client thread closing
            // its own socket leaves the others connected, and only the main thread uses ClientTh.
            if (IsListen)
            {
                // EndFlg is set before the null check below, so the client threads are told to end
                // even when there is no listener to close.
                foreach (ThreadObj threadObj in ClientTh)
                {
                    threadObj.Param.EndFlg = true;
                }
            }

            if (sock == null)
                return;

            try
            {
                // Shutdown and Disconnect run only for a connected socket such as an accepted
                // client; a listening socket is not connected and goes straight to Close.
                if (sock.Connected)
                {
                    sock.Shutdown(SocketShutdown.Both);
                    sock.Disconnect(true);
                }
                sock.Close();
            }
            catch (Exception e)
            {
                // On failure the reference is left as it is and no close log is written.
                string LogMsg = string.Format("切断時異常:{0}", e.Message);
                InfoDetectionClose(LogMsg);
                return;
            }

            // Clearing through ref empties the caller's field (Sock or param.Sock), and TcpProc
            // checks that field to leave its loop.
            sock = null;

            if (IsListen)
            {
                InfoCloseLog();
            }
            else
            {
                InfoDetectionClose("切断成功");
            }
        }

        /// <summary>
        /// 接続処理
        /// </summary>
        private bool ConnectProc()
        {
            bool Result = false;
            Socket newSocket = null;
            try
            {
                // 接続開始
                if (Sock.Poll(200000, SelectMode.SelectRead))
                {
                    newSocket = Sock.Accept();
                }
            }
            catch (Exception e)
            {
                Log.LogCategory errCategory = new Log.LogCategory("接続異常発生", e.Message);
                log.LogWrite(Log.EM_LOGLEVEL.ERROR, errCategory);
                return Result;
            }

            if (newSocket != null)
            {
                EndPoint Ep = newSocket.RemoteEndPoint;
                // Each client has its own ThreadParam, so its socket and EndFlg belong to that
                // connection alone.
                ThreadParam threadParam = new ThreadParam(newSocket);
                ThreadObj threadObj = new ThreadObj(new Thread(new ParameterizedThreadStart(TcpProc)), threadParam);
                // As a background thread it does not keep the process alive on exit.
                threadObj.Thread.IsBackground = true;
                threadObj.Thread.Start(threadObj.Param);
                ClientTh.Add(threadObj);

                // ログ出力
                InfoConnectSucces(Ep);
            }
            // The result is true also when no connection was waiting; only an exception makes it
            // false.
            Result = true;
            return Result;
        }


        /// <summary>
        /// クライアント受信処理
        /// </summary>
        private void TcpProc(object arg)
        {
            ThreadParam param = (ThreadParam)arg;
            // Messages are handled one after another until the peer closes or EndFlg is set. A
            // message still waiting for its CR LF stays queued until the rest arrives.
            while(true)
            {
                //待機終了フラグを確認
                if (!param.EndFlg)
                {
                    // A 100 ms poll timeout; continue goes back to the EndFlg check, so a set flag
                    // is seen within about 100 ms.
                    if (!param.Sock.Poll(100000, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    // Readable with zero bytes available means the peer closed. SockTerm nulls
                    // param.Sock, and the check below then ends the loop.
                    if (param.Sock.Available == 0)
                    {
                        SockTerm(false, ref param.Sock);
                    }
                    else
                    {
                        //受信処理
                        byte [] data = null;
                        // Receive returns false only on a socket exception; the error is logged
                        // and polling continues.
                        if (Receive(param.Sock, out data) == false)
                        {
                            // ログ出力
                            InfoRecvError(ErrorMsg);
                        }
                        else if (data == null)
                        {
                            // ログ出力
                            InfoRecvError("受信データ無し");
                            // The incomplete bytes stay in the socket buffer and keep it readable,
                            // so without this pause the loop would poll again at once.
                            Thread.Sleep(100);
                        }
                        else
                        {
                            // 受信データ記録
                            DataCatchLog(data);

                            // キャッチ数値データ変換
                            CurrentModuleData CatchModuleData = new CurrentModuleData();
                            // A new parser object is used for each message, and the measurement
                            // method is read from the shared settings at parse time.
                            if (CatchModuleData.ConvertData(data, SysData.MesurementMethod) == false)
                            {
                                ConvertFailedLog(data, CatchModuleData);
                            }
                            else
                            {
                                ConvertSuccessLog(CatchModuleData);

                                // イベント追加
                                Ctrl.AddEvent(CatchModuleData);
                            }
                        }
                    }
                }
                // Exits when the main thread set EndFlg or when this thread closed and nulled its
                // socket.
                if (param.EndFlg || param.Sock == null)
                {
                    break;
                }
            }
            // Runs once the peer has closed or EndFlg is set, closing the client socket.
            SockTerm(false, ref param.Sock);
        }

        /// <summary>
        /// 受信処理(データ分割対応)
        /// </summary>
        /// <param name="sock"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool Receive(Socket sock, out byte[] data)
        {
            // Only the first 4096 waiting bytes are inspected, so a message must end within them
            // to be found.
            byte[] RecvData = new byte[4096];
            int indexDelimiter = 0;
            int availableDataSize = 0;
            data = null;
            try
            {
                // Peek leaves the bytes in the socket buffer; only the bytes through the delimiter
                // are consumed below.
                availableDataSize = sock.Receive(RecvData, SocketFlags.Peek);

                //分割付き受信 (区切り文字の全バイトが受信データ内に収まる位置まで)
                for (int i = 0; i < availableDataSize - (Delimiter.Count - 1); ++i)
                {
                    // For each start i, IndexOf with count 1 tests whether Delimiter[cnt] sits
                    // exactly at i+cnt. For 'CH1:5-10,' plus a checksum byte, CR and LF (12
                    // bytes), CR is found at i=10 and LF at 11, so indexDelimiter is 11.
                    int cnt = 0;
                    foreach (byte c in Delimiter)
                    {
                        indexDelimiter = Array.IndexOf(RecvData, c, i + cnt, 1);
                        if (indexDelimiter == -1)
                        {
                            break;
                        }
                        ++cnt;
                    }
                    if (indexDelimiter != -1)
                    {
                        // Reads exactly through the last delimiter byte (12 bytes in the example),
                        // leaving any following message queued for the next call.
                        data = new byte[indexDelimiter + 1];
                        sock.Receive(data, data.Length, SocketFlags.None);
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
                return false;
            }
            return true;
        }

        private void ComServer(byte[] rcvData)
        {
            int index = 0;
            int recvDataLen = rcvData.Length;

            for (int i = 0; i < recvDataLen; ++i )
            {
                int cnt = 0;
                foreach(byte c in Delimiter)
                {
                    index = Array.IndexOf(rcvData, c, i + cnt, 1);
                    if (index == -1)
                    {
                        break;
                    }
                    ++cnt;
                }
                if(index != -1)
                {
                    byte[] SendData = new byte[index + 1];
                }
            }
        }

        /// <summary>
        /// 受信データ記録
        /// </summary>
        /// <param name="data">受信データ</param>
        private void DataCatchLog(byte[] data)
        {
            // ログ出力
            string strData = BitConverter.ToString(data);
            // The raw bytes are logged in hexadecimal at TRACE level before parsing, so failed
            // messages are recorded too.
            Log.LogCategory catchCategory = new Log.LogCategory("電文受信", strData);
            log.LogWrite(Log.EM_LOGLEVEL.TRACE, catchCategory);
        }

        /// <summary>
        /// 生データ変換結果ログ出力（成功）
        /// </summary>
        /// <param name="data">受信データ</param>
        private void ConvertSuccessLog(CurrentModuleData data)
        {
            // ログ出力
            string strData = string.Format("CH[{0}] AD値[{1}] Time/Signal[{2}]", data.CH, data.AD, data.Time);
            Log.LogCategory retCategory = new Log.LogCategory("電文受信", strData);
            log.LogWrite(Log.EM_LOGLEVEL.TRACE, retCategory);
        }

        /// <summary>
        /// 生データ変換結果ログ出力（失敗）
        /// </summary>
        /// <param name="data">受信データ</param>
        private void ConvertFailedLog(byte[] data, CurrentModuleData ErrorData)
        {
            List<Log.LogCategory> Category = new List<Log.LogCategory>();
            string strPoint = "";
            // '詳細' means ConvertData had no byte position, so the first entry gets empty text.
            if (ErrorData.LastErrorPoint != "詳細")
            {
                strPoint = string.Format("対象データ箇所:{0}", ErrorData.LastErrorPoint);
            }
            Category.Add(new Log.LogCategory("異常電文受信", strPoint));
            Category.Add(new Log.LogCategory(ErrorData.SupposesData, ErrorData.LastErrorMsg));
            log.LogWrite(Log.EM_LOGLEVEL.ERROR, Category.ToArray());
        }

        /// <summary>
        /// 接続オープンログ出力
        /// </summary>
        private void InfoOpenSucces()
        {
            string openInfo = string.Format("IPアドレス[{0}] ポート番号[{1}]", SysData.E_Host_IP, SysData.E_Host_Port);
            Log.LogCategory openCategory = new Log.LogCategory("接続待機開始", openInfo);
            log.LogWrite(Log.EM_LOGLEVEL.TRACE, openCategory);
        }
        /// <summary>
        /// 接続クローズログ出力
        /// </summary>
        private void InfoCloseLog()
        {
            string closeInfo = string.Format("IPアドレス[{0}] ポート番号[{1}]", SysData.E_Host_IP, SysData.E_Host_Port);
            Log.LogCategory closeCategory = new Log.LogCategory("接続待機終了", closeInfo);
            log.LogWrite(Log.EM_LOGLEVEL.TRACE, closeCategory);
        }

        /// <summary>
        /// 接続成功ログ出力
        /// </summary>
        /// <param name="Ep"></param>
        private void InfoConnectSucces(EndPoint Ep)
        {
            string ConnectInfo = string.Format("接続相手:{0}", Ep);
            Log.LogCategory ConnectCategory = new Log.LogCategory("接続開始", ConnectInfo);
            log.LogWrite(Log.EM_LOGLEVEL.TRACE, ConnectCategory);
        }

        /// <summary>
        /// 接続失敗ログ出力
        /// </summary>
        /// <param name="strError"></param>
        private void InfoConnectError(string strError)
        {
            Log.LogCategory errCategory = new Log.LogCategory("接続異常発生", strError);
            log.LogWrite(Log.EM_LOGLEVEL.ERROR, errCategory);

        }

        /// <summary>
        /// 受信失敗ログ出力
        /// </summary>
        /// <param name="strError"></param>
        private void InfoRecvError(string strError)
        {
            Log.LogCategory errCategory = new Log.LogCategory("受信異常発生", strError);
            log.LogWrite(Log.EM_LOGLEVEL.ERROR, errCategory);
        }

        /// <summary>
        /// 切断ログ出力
        /// </summary>
        /// <param name="strError"></param>
        private void InfoDetectionClose(string strError)
        {
            Log.LogCategory infoCategory = new Log.LogCategory("切断検知", strError);
            log.LogWrite(Log.EM_LOGLEVEL.TRACE, infoCategory);
        }

        #endregion 処理

        #region サブクラス

        /// <summary>
        /// マルチスレッド用クラス
        /// </summary>
        private class ThreadParam
        {
            /// <summary>
            /// ソケットID
            /// </summary>
            public Socket Sock;

            /// <summary>
            /// 待機終了フラグ
            /// </summary>
            public bool EndFlg
            {
                get;
                set;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="sock">ソケットID</param>
            public ThreadParam(Socket sock)
            {
                // Sock is a public field rather than a property so that TcpProc can pass it by ref
                // to SockTerm, which nulls it.
                this.Sock = sock;
                // EndFlg is written by the main thread in SockTerm and read by the client thread
                // in TcpProc.
                this.EndFlg = false;
            }
        }

        /// <summary>
        /// スレッドリスト用クラス
        /// </summary>
        private class ThreadObj
        {
            /// <summary>
            /// スレッドオブジェクト
            /// </summary>
            public Thread Thread
            {
                get;
                set;
            }

            /// <summary>
            /// スレッドパラメタ
            /// </summary>
            public ThreadParam Param
            {
                get;
                set;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="thread">スレッドオブジェクト</param>
            /// <param name="param">スレッドパラメタ</param>
            public ThreadObj(Thread thread, ThreadParam param)
            {
                // Pairs the client thread with its parameters so Proc can check the socket and
                // SockTerm can set EndFlg.
                this.Thread = thread;
                this.Param = param;
            }
        }

        #endregion サブクラス

        #endregion メソッド
    }
}
