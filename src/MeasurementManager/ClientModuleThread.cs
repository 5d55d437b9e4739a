/*
 * Runs a TCP client that works only while ConnectionMode is E_CLIENT. It connects to the
 * configured IP and port, with CR and LF as delimiters, and converts each received telegram with
 * CurrentModuleData. Successful results go to the control thread through Ctrl.AddEvent.
 * Init(AppSetting) must run first: it stores the shared settings, snapshots them for change
 * detection and starts the thread. Each Proc pass closes the socket when the mode or target
 * address changes, reconnects when disconnected and calls RecvProc, whose failure closes the
 * socket so the next pass reconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SysCommon;
using System.Net.Sockets;

namespace MeasurementManager
{
    class ClientModuleThread : SysCommon.ChildThreadBase
    {
        /// <summary>
        /// スレッド開始前にセットされるシステムの設定
        /// </summary>
        AppSetting SysData;
        /// <summary>
        /// Clone of SysData taken at Init and after each detected change; DifSysParm compares the
        /// live IP and port against it. SysData is kept by reference, so edits made through that
        /// object are seen on the next pass.
        /// </summary>
        AppSetting PrevSysData;

        /// <summary>
        /// ソケット
        /// </summary>
        private FennoTec.SocketBasic Sock = new FennoTec.SocketBasic();

        /// <summary>
        /// ログ
        /// </summary>
        private SysCommon.Log log = new SysCommon.Log();

        public ClientModuleThread(SysCommon.ThreadControlBase ctrl, string threadName, int t)
            : base(ctrl, threadName, t)
        {
            // With the default Id 0, every entry from this thread goes to
            // MeasurementManager_ClientThread.tsv under the relative Log folder, in one subfolder
            // per day of the month.
            log.AppName = "MeasurementManager";
            log.LogDir = "Log";
            log.ThreadName = "ClientThread";
        }
        public override bool Init()
        {
            // Returns false without starting the thread; only the overload taking AppSetting
            // starts it.
            return false;
        }

        /// <summary>
        /// 初期設定
        /// </summary>
        /// <param name="sysdata">システムの設定</param>
        /// <returns></returns>
        public bool Init(AppSetting sysdata)
        {
            SysData = sysdata;
            PrevSysData = (AppSetting)SysData.Clone();
            // Delimiter setup sits here rather than in the reconnect path of Proc, so reconnects
            // reuse it.
            Sock.UseDelimiter = true;
            Sock.Delimiter.Add(Define.CR);
            Sock.Delimiter.Add(Define.LF);
            // Start comes last so the first pass already sees SysData and its snapshot.
            Start();
            return true;
        }

        public override bool Term()
        {
            Stop();
            SockTerm();
            return true;
        }

        protected override void Proc()
        {
            base.Proc();

            //システムの状態がクライアント以外の場合は、ポートを終了する
            if (SysData.ConnectionMode != AppSetting.CONNECT_MODE.E_CLIENT)
            {
                // Leaving client mode closes any connection on every pass; SockTerm does nothing
                // when already disconnected.
                SockTerm();
                return;
            }
            // A changed IP or port drops the connection here; the block below then reconnects in
            // the same pass with the new values.
            if (DifSysParm())
            {
                SockTerm();
            }

            if (!Sock.IsConnected)
            {
                // Init or Open failure closes the socket and ends the pass, so a connection is
                // retried once per pass until it succeeds.
                if (!Sock.Init(ProtocolType.Tcp, SysData.E_Client_IP, SysData.E_Client_Port, 0))
                {
                    SockTerm();
                    return;
                }
                if (!Sock.Open())
                {
                    SockTerm();
                    return;
                }
                InfoDetectionOpen();
            }

            // RecvProc returns false only on a detected close or a failed read; closing here makes
            // the next pass reconnect.
            if (!RecvProc())
            {
                SockTerm();

            }

        }

        /// <summary>
        /// データ取得し出力までの期限とログの処理
        /// </summary>
        /// <returns>接続断ならばfalse、成功ならtrue</returns>
        private bool RecvProc()
        {
            // Readable with 0 or -1 bytes available is taken as the peer having closed, as a
            // readable socket with no data means end of stream. A telegram that fails to parse
            // still counts as a live connection and returns true. When Poll reports nothing to
            // read, the pass ends with true.
            if (Sock.Poll(10000, SelectMode.SelectRead))
            {
                if (Sock.Available == 0 || Sock.Available == -1)
                {
                    //切断された場合
                    InfoDetectionClose();
                }
                else
                {
                    //データを受信
                    byte[] RecvData = null;
                    if (!Sock.Recv(out RecvData))
                    {
                        InfoRecvError(Sock.LastExceptionMessage);
                    }
                    else if (RecvData == null)
                    {
                        InfoRecvError(Sock.LastExceptionMessage);
                    }
                    else
                    {

                        //ログ出力
                        DataCatchLog(RecvData);


                        // Conversion depends on SysData.MesurementMethod; only a converted
                        // telegram is queued to the control thread.
                        CurrentModuleData ConvertData = new CurrentModuleData();
                        if (!ConvertData.ConvertData(RecvData, SysData.MesurementMethod))
                        {
                            //電文解析失敗
                            ConvertFailedLog(RecvData, ConvertData);
                        }
                        else
                        {
                            //電文解析成功
                            ConvertSuccessLog(ConvertData);
                            Ctrl.AddEvent(ConvertData);
                        }
                        // 電文を受けた接続はそのまま次の電文を待つ
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            // Reached when the peer closed or no telegram could be read, so the caller closes the
            // socket and reconnects on the next pass.
            return false;
        }

        /// <summary>
        /// 接続先IPアドレス、ポートの差分を算出する
        /// </summary>
        /// <returns></returns>
        private bool DifSysParm()
        {
            // Example: port changed from 5000 to 5001 returns true once and refreshes PrevSysData,
            // so the next pass returns false and does not reconnect again. Changes to other
            // settings never trigger this.
            bool difFlag = false;
            if (SysData.E_Client_IP != PrevSysData.E_Client_IP || SysData.E_Client_Port != PrevSysData.E_Client_Port)
            {
                PrevSysData = (AppSetting)SysData.Clone();
                difFlag = true;
            }

            return difFlag;
        }
        /// <summary>
        /// ソケット切断メソッド
        /// </summary>
        private void SockTerm()
        {
            // Only an open connection is logged as closed, so repeated calls log the close once.
            if (Sock != null)
            {
                if (Sock.IsConnected)
                {
                    InfoDetectionClose();
                    Sock.Close();
                }
            }
        }

        #region ログ出力
        /// <summary>
        /// BitConverter.ToString writes dash-separated hex, e.g. bytes 0x31 0x0D become 31-0D.
        /// </summary>
        private void DataCatchLog(byte[] data)
        {
            //接続時の出力文字列を作成する
            Log.LogCategory logData = new Log.LogCategory("電文受信", BitConverter.ToString(data));

            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
        }

        private void ConvertSuccessLog(CurrentModuleData data)
        {
            string strData = string.Format("CH[{0}] AD値[{1}] Time/Signal[{2}]", data.CH, data.AD, data.Time);
            Log.LogCategory logData = new Log.LogCategory("電文受信", strData);

            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
        }

        private void ConvertFailedLog(byte[] data, CurrentModuleData ErrorData)
        {
            List<Log.LogCategory> logDatas = new List<Log.LogCategory>();

            string LastErrorPoint = "";
            // When LastErrorPoint is "詳細" the first entry keeps an empty value; the second entry
            // uses SupposesData as its title and LastErrorMsg as its value.
            if (ErrorData.LastErrorPoint != "詳細")
            {
                LastErrorPoint = string.Format("対象データ箇所:{0}", ErrorData.LastErrorPoint);
            }
            logDatas.Add(new Log.LogCategory("異常電文受信", LastErrorPoint));
            logDatas.Add(new Log.LogCategory(ErrorData.SupposesData, ErrorData.LastErrorMsg));

            log.LogWrite(Log.EM_LOGLEVEL.ERROR, logDatas.ToArray());
        }

        /// <summary>
        /// 受信時異常発生出力文字列を作成する
        /// </summary>
        private void InfoRecvError(string message)
        {
            Log.LogCategory logData = new Log.LogCategory("受信異常発生", message);

            log.LogWrite(Log.EM_LOGLEVEL.ERROR, logData);
        }

        /// <summary>
        /// 接続検知時の出力文字列を作成する
        /// </summary>
        private void InfoDetectionOpen()
        {
            string strData = string.Format("IPアドレス [{0}] ポート番号[{1}]", SysData.E_Client_IP, SysData.E_Client_Port.ToString());
            Log.LogCategory logData = new Log.LogCategory("接続", "開始");

            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
        }

        /// <summary>
        /// 切断検知時の出力文字列を作成する
        /// </summary>
        private void InfoDetectionClose()
        {
            string strData = string.Format("IPアドレス [{0}] ポート番号[{1}]", SysData.E_Client_IP, SysData.E_Client_Port.ToString());
            Log.LogCategory logData = new Log.LogCategory("接続", "終了");

            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
        }

        #endregion
    }
}
