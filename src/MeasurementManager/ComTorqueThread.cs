/*
 * Receives torque telegrams over a serial port, but only while the parent ControlThread's Mode is
 * COEFFICIENT. Init(Connection) stores the connection to use. Each Proc pass opens the port,
 * reusing it while that connection equals the copy last opened. It then drains the frames buffered
 * by ComPort, converts each with TorqueModuleData and queues successful results to the control
 * thread. Any other mode closes the port. Open failures are logged once until a successful open or
 * a close clears OpenLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SysCommon;

namespace MeasurementManager
{
    class ComTorqueThread : SysCommon.ChildThreadBase
    {
        ControlThread Parent;
        /// <summary>
        /// COMポート
        /// </summary>
        ComPort SerialPort;

        /// <summary>
        /// COMポートの開閉状態
        /// </summary>
        bool IsOpen;

        /// <summary>
        /// スレッド開始前にセットされるシステムのオープンするコネクション設定
        /// </summary>
        Connection SysCon;

        /// <summary>
        /// 前回のCOMポート情報
        /// </summary>
        Connection ConData = null;

        bool OpenLog = false;

        SysCommon.Log log = new SysCommon.Log();

        public ComTorqueThread(SysCommon.ThreadControlBase ctrl, string threadName, int t)
            : base(ctrl, threadName, t)
        {
            SerialPort = new ComPort();
            // The cast throws InvalidCastException unless ctrl is a ControlThread; Proc reads
            // Parent.Mode on every pass.
            this.Parent = (ControlThread)ctrl;
            log.AppName = "MeasurementManager";
            log.LogDir = "Log";
            log.ThreadName = "TorqueThread";
            IsOpen = false;
        }
        public override bool Init()
        {
            Start();
            return true;
        }

        public bool Init(Connection condata)
        {
            // SysCon is kept by reference; OpenPort compares it against its own clone in ConData
            // on every pass.
            SysCon = condata;

            Start();

            return true;
        }
        /// <summary>
        /// ポートをオープンする
        /// </summary>
        /// <returns></returns>
        public bool OpenPort()
        {
            
                        

            // Reuse is decided by SysCon.Equals(ConData); a mismatch closes the old port before
            // reopening with the new values.
            if (IsOpen)
            {
                //ポートがオープンしているかつ、接続設定を変えていないならば現在オープン中のポートを使用する
                if (SysCon.Equals(ConData))
                {
                    return true;
                }
                else
                {
                    OpenLog = false;
                    //ポートがオープンしている、かつ、接続設定が異なるならば現在オープン中のポートを閉じる
                    ClosePort();
                }
            }

            //受信サイズの設定
            SerialPort.RecvSize = Define.DATA_LENGTH;


            // Just above, RecvSize is set to Define.DATA_LENGTH instead of the CR/LF delimiters
            // used by the current-sensor threads. The clone keeps the opened settings apart from
            // later edits to SysCon.
            ConData = (Connection)SysCon.Clone();

            // Parity and Stop_Bit numbers are cast directly to System.IO.Ports enums, so their
            // numeric values must match those enums.
            string strData = string.Format("COM:{0} BaudRate:{1} DataBit:{2} Parity:{3} StopBit:{4}", ConData.Com_No, ConData.Baud_Rate, ConData.Data_Length, ConData.Parity, ConData.Stop_Bit);

            //ポートオープン
            if (SerialPort.Init(ConData.Com_No, ConData.Baud_Rate,(System.IO.Ports.Parity) ConData.Parity, ConData.Data_Length, (System.IO.Ports.StopBits) ConData.Stop_Bit))
            {
                //オープン成功
                InfoOpenLog(strData);

                return true;
            }
            else
            {
                //オープン失敗
                strData += string.Concat(" ErroeMessage:" , SerialPort.LastExcept.Message);

                // Suppressed when an earlier failure is already logged; Proc then sets IsOpen
                // false and retries on the next pass.
                ErrorOpenLog(strData);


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
        private void ClosePort()
        {
            // ConData is read only here, after OpenPort has assigned it.
            if (IsOpen)
            {
                SerialPort.Term();
                string strData = string.Format("COM:{0} BaudRate:{1} DataBit:{2} Parity:{3} StopBit:{4}", ConData.Com_No, ConData.Baud_Rate, ConData.Data_Length, ConData.Parity, ConData.Stop_Bit);

                InfoCloseLog(strData);
            }

            // Cleared even when nothing was open, so a later open failure can be logged.
            OpenLog = false;
            IsOpen = false;
        }

        protected override void Proc()
        {
            base.Proc();

            //係数設定からポート設定メッセージを受けなければポートは使用しない
            if(Parent.Mode != Global.MODE.COEFFICIENT)
            {
                // Outside COEFFICIENT mode the port is closed on every pass; when already closed,
                // only the flags are reset.
                ClosePort();
                return;
            }

            // IsOpen follows each OpenPort result, so a failed open is retried on the next pass.
            IsOpen = OpenPort();
            if (IsOpen)
            {
                //データ受信
                List<byte[]> DataList = SerialPort.TakeDataList();
                // The list from TakeDataList is detached from ComPort, so clearing it afterwards
                // does not touch frames received meanwhile.
                foreach (var data in DataList)
                {

                    //ログ出力
                    DataCatchLog(data);

                    //渡されたデータの変換を行う
                    TorqueModuleData ConvertData = new TorqueModuleData();
                    // TorqueModuleData converts without a measurement-method argument; only
                    // converted telegrams reach Ctrl.AddEvent.
                    if (!ConvertData.ConvertData(data))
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

            log.LogWrite(Log.EM_LOGLEVEL.TRACE,logData);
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

        private void ConvertSuccessLog(TorqueModuleData data)
        {
            Log.LogCategory logData = new Log.LogCategory("正常電文受信", data.ValueText);

            log.LogWrite(Log.EM_LOGLEVEL.TRACE, logData);
        }

        private void ConvertFailedLog(byte[] data, TorqueModuleData ErrorData)
        {
            List<Log.LogCategory> logDatas = new List<Log.LogCategory>();

            string LastErrorPoint = "";
            if (ErrorData.LastErrorPoint != "詳細")
            {
                LastErrorPoint = string.Format("対象データ箇所:{0}", ErrorData.LastErrorPoint);
            }
            logDatas.Add(new Log.LogCategory("異常電文受信", LastErrorPoint));
            logDatas.Add(new Log.LogCategory(ErrorData.SupposesData, ErrorData.LastErrorMsg));


            log.LogWrite(Log.EM_LOGLEVEL.ERROR,logDatas.ToArray());
        }

        #endregion
    }
}
