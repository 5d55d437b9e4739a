/*
 * Receives current-sensor telegrams over a serial port while ConnectionMode is RS232C. Each Proc
 * pass opens the port from SysData.CurrentCon, reopening it when that connection no longer equals
 * the copy last used. It then drains the frames buffered by ComPort's receive callback and
 * converts each with CurrentModuleData. Successful results go to the control thread. Leaving
 * RS232C mode closes the port. OpenLog limits open-failure errors to one entry until the port
 * opens or closes. An exception in a pass is logged instead of leaving Proc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SysCommon;
using System.Windows.Controls;

namespace MeasurementManager
{
    /// <summary>
    /// Serial receiver for current-sensor telegrams, active only while ConnectionMode is RS232C.
    /// </summary>
    class ComModuleThread : SysCommon.ChildThreadBase
    {

        /// <summary>
        /// COMポート
        /// </summary>
        ComPort SerialPort;

        /// <summary>
        /// COMポートの開閉状態
        /// </summary>
        public bool IsOpen;

        /// <summary>
        /// スレッド開始前にセットされるシステムの設定
        /// </summary>
        AppSetting SysData;

        /// <summary>
        /// 前回のCOMポート情報
        /// </summary>
        Connection ConData = null;

        /// <summary>
        /// Set once an open failure is logged; while set, failures on later retries are not
        /// written. InfoOpenLog, InfoCloseLog and ClosePort clear it.
        /// </summary>
        bool OpenLog = false;

        SysCommon.Log log = new SysCommon.Log();

        public ComModuleThread(SysCommon.ThreadControlBase ctrl, string threadName, int t)
            : base(ctrl, threadName, t)
        {
            SerialPort = new ComPort();
            IsOpen = false;
            log.AppName = "MeasurementManager";
            log.LogDir = "Log";
            log.ThreadName = "ModuleThread";
        }
        /// <summary>
        /// Starts the thread without assigning SysData.
        /// </summary>
        public override bool Init()
        {
            Start();


            return true;
        }

        /// <summary>
        /// 初期設定
        /// </summary>
        /// <param name="sysdata">システムの設定</param>
        /// <returns></returns>
        public bool Init(AppSetting sysdata)
        {
            SysData = sysdata;

            // SysData is kept by reference, so a changed CurrentCon or ConnectionMode is picked up
            // by the next pass without calling Init again.
            Start();


            return true;
        }


        /// <summary>
        /// 指定したポートをオープンする、設定が変更されたらポートを一度クローズし新設定でオープンする
        /// </summary>
        /// <returns></returns>
        private bool OpenPort()
        {


            // Reuse is decided by Connection.Equals against ConData, a clone taken at the last
            // open, so edits to SysData.CurrentCon do not change ConData itself.
            if (IsOpen)
            {
                //ポートがオープンしているかつ、接続設定を変えていないならば現在オープン中のポートを使用する
                if (SysData.CurrentCon.Equals(ConData))
                {
                    return true;
                }
                else
                {

                    // Clearing OpenLog lets a failure with the new settings be logged.
                    OpenLog = false;
                    //ポートがオープンしている、かつ、接続設定が異なるならば現在オープン中のポートを閉じる
                    ClosePort();
                }

            }
            //区切り文字で受信データを区切る
            SerialPort.UseDelimiter = true;


            //区切り文字の設定
            List<byte> DelimiterList = new List<byte>();
            // A fresh CR/LF list replaces the delimiters on every open, so reopening never grows
            // it.
            DelimiterList.Add(Define.CR);
            DelimiterList.Add(Define.LF);
            SerialPort.Delimiter = DelimiterList;


            //接続設定のコピーを作成する（システム側の設定と切り離す）
            ConData = (Connection)SysData.CurrentCon.Clone();

            // Built before the open so one text serves both the success and failure entries.
            // Parity and Stop_Bit numbers are cast straight to System.IO.Ports enums, e.g. Parity
            // 2 becomes Even and Stop_Bit 1 becomes One.
            string strData = string.Format("COM:{0} BaudRate:{1} DataBit:{2} Parity:{3} StopBit:{4}", ConData.Com_No, ConData.Baud_Rate, ConData.Data_Length, ConData.Parity, ConData.Stop_Bit);

            //ポートオープン
            if (SerialPort.Init(ConData.Com_No, ConData.Baud_Rate, (System.IO.Ports.Parity)ConData.Parity, ConData.Data_Length, (System.IO.Ports.StopBits)ConData.Stop_Bit))
            {
                //オープン成功
                InfoOpenLog(strData);

                return true;
            }
            else
            {
                //オープン失敗
                strData += string.Concat(" ErroeMessage:", SerialPort.LastExcept.Message);

                // ErrorOpenLog drops this entry when an earlier failure was already logged.
                ErrorOpenLog(strData);

                // Proc sets IsOpen from this result, so the next pass retries the open from
                // scratch.
                return false;
            }

        }

        public override bool Term()
        {
            Stop();
            ClosePort();

            return true;
        }

        /// <summary>
        /// ポートオープン中なら、ポートクローズする
        /// </summary>
        /// <returns></returns>
        private bool ClosePort()
        {
            // ConData is read only inside this branch; it stays null until OpenPort's first
            // attempt.
            if (IsOpen)
            {
                SerialPort.Term();
                string strData = string.Format("COM:{0} BaudRate:{1} DataBit:{2} Parity:{3} StopBit:{4}", ConData.Com_No, ConData.Baud_Rate, ConData.Data_Length, ConData.Parity, ConData.Stop_Bit);

                InfoCloseLog(strData);
            }

            // Both flags are cleared even when nothing was open, so a later open failure can be
            // logged again.
            OpenLog = false;
            IsOpen = false;

            return true;

        }


        protected override void Proc()
        {
            try
            {
                base.Proc();


                //システムの状態が通常以外の場合は、ポートを終了する
                if(SysData.ConnectionMode != AppSetting.CONNECT_MODE.RS232C)
                {
                    // Any mode other than RS232C closes the port on every pass; when already
                    // closed, ClosePort only resets flags.
                    ClosePort();
                    return;
                }

                // Example: with the port open and CurrentCon changed so it no longer equals
                // ConData, OpenPort closes the old port, opens with the new settings and IsOpen
                // takes that result.
                IsOpen = OpenPort();
                if (IsOpen)
                {


                    //データ受信
                    List<byte[]> DataList = SerialPort.TakeDataList();
                    // TakeDataList swaps in a new list under ComPort's lock, so this list belongs
                    // to this pass and frames arriving meanwhile wait for the next pass.
                    foreach (var data in DataList)
                    {

                        //ログ出力
                        DataCatchLog(data);

                        //渡されたデータの変換を行う
                        CurrentModuleData ConvertData = new CurrentModuleData();
                        // Only a converted telegram is queued for the control thread; failures are
                        // logged with their error point and message.
                        if (!ConvertData.ConvertData(data,SysData.MesurementMethod))
                        {
                            //電文解析失敗
                            ConvertFailedLog(data, ConvertData);
                        }
                        else
                        {
                            //電文解析成功
                            ConvertSuccessLog(ConvertData);
                            Ctrl.AddEvent(ConvertData);
                        }

                    }
                    
                    //イベントキューに格納後、リストを消す。
                    DataList.Clear();


                }
            }
            catch (Exception ex)
            {
                // An exception ends the pass with an ERROR entry rather than propagating out of
                // Proc.
                Log.LogCategory logData = new Log.LogCategory("例外発生", ex.Message);
                log.LogWrite(Log.EM_LOGLEVEL.ERROR, logData);
            }

        }


        #region ログ出力

        /// <summary>
        /// ポートオープン成功時の出力文字列を作成する
        /// </summary>
        /// <param name="data"></param>
        private void InfoOpenLog(string data)
        {

            Log.LogCategory logData = new Log.LogCategory("ポートオープン成功", data);
            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
            OpenLog = false;
        }


        /// <summary>
        /// ポートオープン失敗時の出力文字列を作成する
        /// </summary>
        private void ErrorOpenLog(string data)
        {
            // Example: a missing port fails on every pass, and only the first failure is written.
            // Another is written only after InfoOpenLog, InfoCloseLog or ClosePort clears OpenLog.
            if (OpenLog)
            {
                //一度でも出力したらされない
                return;
            }
            //前回失敗時と同一タイミングでポートエラーを出力する
            Log.LogCategory logData = new Log.LogCategory("ポートオープン失敗", data);

            log.LogWrite(Log.EM_LOGLEVEL.ERROR, logData);
            OpenLog = true;
        }

        /// <summary>
        /// ポートクローズ成功時の出力文字列を作成する
        /// </summary>
        /// <param name="data"></param>
        private void InfoCloseLog(string data)
        {

            Log.LogCategory logData = new Log.LogCategory("ポート終了", data);

            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
            OpenLog = false;
        }

        /// <summary>
        /// 電文受信時の出力文字列を作成する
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
            Log.LogCategory logData = new Log.LogCategory("正常電文受信", strData);

            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
        }

        private void ConvertFailedLog(byte[] data, CurrentModuleData ErrorData)
        {
            List<Log.LogCategory> logDatas = new List<Log.LogCategory>();

            string LastErrorPoint = "";
            if (ErrorData.LastErrorPoint != "詳細")
            {
                LastErrorPoint = string.Format("対象データ箇所:{0}", ErrorData.LastErrorPoint);
            }
            logDatas.Add(new Log.LogCategory("異常電文受信", LastErrorPoint));
            logDatas.Add(new Log.LogCategory(ErrorData.SupposesData, ErrorData.LastErrorMsg));

            log.LogWrite(Log.EM_LOGLEVEL.ERROR, logDatas.ToArray());
        }


        #endregion
    }
}
