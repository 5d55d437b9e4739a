/*
 * Appends formatted lines to a log file named from each instance's application name, thread name
 * and id. Files sit under a base folder, one subfolder per day of the month. LogWrite filters by
 * the enable flag and the shared static level, then finds the calling method from the stack trace.
 * Under the instance lock it formats the line, deletes a file last written in another month, and
 * appends with Shift_JIS encoding. Exceptions inside that locked write are swallowed.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace SysCommon
{
    /// <summary>
    /// ログを出力するクラス
    /// </summary>
    public class Log
    {
        #region 公開クラス

        /// <summary>
        /// ログの出力項目を表すクラス
        /// </summary>
        public class LogCategory
        {
            /// <summary>
            /// タイトル
            /// </summary>
            public string Title { get; private set; }
            /// <summary>
            /// 値
            /// </summary>
            public string Value { get; private set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="title">タイトル</param>
            /// <param name="value">値</param>
            public LogCategory(string title, string value)
            {
                Title = title;
                Value = value;
            }

        }

        /// <summary>
        /// ログ出力の列挙型
        /// </summary>
        public enum EM_LOGLEVEL
        {
            /// <summary>
            /// デバッグ
            /// </summary>
            DEBUG = 0,

            /// <summary>
            /// 通常動作
            /// </summary>
            TRACE,

            /// <summary>
            /// 異常発生
            /// </summary>
            ERROR,
        }

        /// <summary>
        /// ログ出力される項目
        /// </summary>
        public enum EM_LOGCOL
        {
            DATETIME = 0,
            LEVEL,
            FUNC,
            MSG,

        }

        #endregion


        #region メンバ変数

        /// <summary>
        /// ログ出力フォルダ名
        /// </summary>
        private const string LOG_DIR_NAME = "Log";

        /// <summary>
        /// 出力ファイルの文字コード
        /// </summary>
        private const string DEF_ENCODE = "shift_jis";

        /// <summary>
        /// スタックトレースの改行コード
        /// </summary>
        private const string STACK_NEWLINE_STR = "\r\n";

        /// <summary>
        /// 除外するスタックトレースの行
        /// </summary>
        private const string STACK_SKIP_STR = "System.Environment";
        /// <summary>
        /// Stack lines containing this, ".WriteLog" or "System.Environment" count as the logger's
        /// own frames and are skipped by GetCallFunction.
        /// </summary>
        private const string LOG_CLASS = "Log.";
        private const string LOG_SETTING = ".WriteLog";

        /// <summary>
        /// スタックトレースの置換文字列
        /// </summary>
        private const string STACK_FILE_STR = "場所";
        /// <summary>
        /// The "場所" prefix of a stack frame line is replaced by a space and trimmed away.
        /// </summary>
        private const string STACK_FILE_REP = " ";

        /// <summary>
        /// 関数名の終端文字
        /// </summary>
        private const char STACK_FILE_SEP = '(';

        /// <summary>
        /// 日フォルダの書式
        /// </summary>
        private const string LOG_FOLDER_DAY_STR = "dd";

        /// <summary>
        /// 日時の書式
        /// </summary>
        private const string LOG_DATETIME_STR = "yyyy/MM/dd HH:mm:ss.";
        /// <summary>
        /// Three-digit milliseconds appended after the seconds and dot, e.g. 7 ms gives .007.
        /// </summary>
        private const string LOG_MILESEC_STR = "000";

        /// <summary>
        /// 出力項目の書式
        /// </summary>
        private const string LOG_SEPARATE_STR = "  :  ";
        private const string LOG_LEVEL_BEGIN_STR = "【";
        private const string LOG_LEVEL_END_STR = "】";
        private const string LOG_FUNCMSG_BEGIN_STR = "[";
        private const string LOG_FUNC_NAME_STR = "Function";
        private const string LOG_FUNCMSG_MID_STR = "]:";

        /// <summary>
        /// 区切り文字
        /// </summary>
        public static char DEF_SEPARATE = ' ';

        /// <summary>
        /// 出力レベル文字列
        /// </summary>
        public static string[] LEVEL_STR = new string[] { "デバッグ", "トレース", "異常" };

        /// <summary>
        /// 現在出力しているレベル
        /// </summary>
        public static int logLevel = (int)EM_LOGLEVEL.TRACE;

        /// <summary>
        /// ログを出力するかどうか
        /// </summary>
        protected bool enable = true;

        /// <summary>
        /// 出力先フォルダ
        /// </summary>
        protected string logDir = Path.Combine(Directory.GetCurrentDirectory(), LOG_DIR_NAME);

        /// <summary>
        /// アプリケーション名
        /// </summary>
        protected string appName = "app";

        /// <summary>
        /// スレッド名
        /// </summary>
        protected string threadName = "thread";

        /// <summary>
        /// ID
        /// </summary>
        protected int id = 0;

        /// <summary>
        /// ロックオブジェクト
        /// </summary>
        private Object syncObj = new object();

        #endregion


        #region プロパティ

        /// <summary>
        /// ログを出力するかどうか
        /// </summary>
        public bool Enable
        {
            set
            {
                this.enable = value;
            }
        }

        /// <summary>
        /// 出力するログのレベルを指定する
        /// </summary>
        public int LogLevel
        {
            set 
            {

                // logLevel is static, so setting it through any instance changes the threshold for
                // every Log in the process.
                logLevel = value;
            }
        }

        /// <summary>
        /// ログファイルを書き出すディレクトリを指定する
        /// </summary>
        /// <remarks>
        /// 出力先フォルダが存在しない場合は自動作成する
        /// </remarks>
        public string LogDir
        {
            set
            {
                // A relative path such as "Log" resolves against the current directory when
                // MakeDirToday creates or checks the folder.
                this.logDir = value;
            }
        }

        /// <summary>
        /// APP名を指定する
        /// </summary>
        public string AppName
        {
            set
            {
                this.appName = value;
            }
        }

        /// <summary>
        /// スレッド名を指定する
        /// </summary>
        public string ThreadName
        {
            set
            {
                this.threadName = value;
            }
        }

        /// <summary>
        /// IDを指定する
        /// </summary>
        public int Id
        {
            set
            {
                this.id = value;
            }
        }
        #endregion


        #region メソッド

        /// <summary>
        /// 現在の変数を元に新たにオブジェクトを作成する
        /// </summary>
        /// <returns>作成したオブジェクトのインスタンス</returns>
        public virtual Log Clone()
        {
            // The copy keeps folder, names and id but not enable, which starts as true in the new
            // instance; logLevel is static and shared anyway.
            return new Log()
            {
                logDir = this.logDir,
                appName = this.appName,
                threadName = this.threadName,
                id = this.id


            };
        }

        /// <summary>
        /// ログを出力する
        /// </summary>
        /// <param name="level">区分</param>
        /// <param name="data">出力する項目</param>
        public void LogWrite(EM_LOGLEVEL level, params LogCategory[] data)
        {
            LogWrite(appName, threadName, id, level, data);
        }

        /// <summary>
        /// ログを出力する
        /// </summary>
        /// <param name="appName">アプリケーション名</param>
        /// <param name="threadName">スレッド名</param>
        /// <param name="id">任意のID番号</param>
        /// <param name="level">区分</param>
        /// <param name="data">出力する項目</param>
        public void LogWrite(string appName, string threadName, int id, EM_LOGLEVEL level, params LogCategory[] data)
        {

            string strPath;
            string fileName = "";
            StreamWriter stw = null;
            
            //出力指定ではない
            if (!enable)
            {
                return;
            }

            //レベル
            if (level < (EM_LOGLEVEL)logLevel)
            {
                // With the default TRACE threshold only DEBUG calls stop here, by the enum order
                // DEBUG < TRACE < ERROR.
                return;
            }

            // The time is read once so the folder, the month check and the timestamp in the line
            // all agree.
            DateTime now = DateTime.Now;

            //出力文字列作成
            string strFn = GetCallFunction();

            // The lock is per instance, so it serializes writes only through this object;
            // FileShare.ReadWrite lets other writers open the same file. The stack lookup above
            // runs outside both the lock and the try.
            Monitor.Enter(syncObj);

            try
            {

                //日フォルダを作る
                var dir = MakeDirToday(now);

                //ファイル名を
                fileName = GetFileName(appName, threadName,id);
                // Example: logDir "Log", the 5th of a month, MeasurementManager, ClientThread and
                // id 0 give Log\05\MeasurementManager_ClientThread.tsv.
                strPath = Path.Combine(dir, fileName);

                var strWriteln = FormatLogString(now, level, strFn, data);

                //新しい月になったらログファイルを新規作成する
                UpdateFile(now,strPath);

                //ファイルオープン
                stw = new StreamWriter(new FileStream(strPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), System.Text.Encoding.GetEncoding(DEF_ENCODE));

                //ログ出力
                stw.WriteLine(strWriteln);

                //ファイルクローズ
                stw.Close();
            }
            catch (Exception )
            {
                //ログは出力するが、Exceptionは握りつぶす。ログが出力されなくても、処理を止めない
            }
            finally
            {
                // If the write failed, the writer is closed here; the lock is released in every
                // case.
                if(stw != null)
                {
                    stw.Close();
                }

                //ロックを解除する
                Monitor.Exit(syncObj);

            }


        }


        #endregion


        #region プライベートメソッド

        /// <summary>
        /// 関数名を取得する
        /// </summary>
        /// <returns></returns>
        private string GetCallFunction()
        {

            // Returns "UnKnown" when every stack line carries a skip marker. Otherwise the first
            // other line is cleaned, e.g. "   場所 MeasurementManager.ComModuleThread.ClosePort()"
            // becomes "MeasurementManager.ComModuleThread.ClosePort".
            string strFn = "UnKnown";
            int idx = 0;

            //スタックの取得
            var stackTrace = System.Environment.StackTrace;

            //改行コードで分割
            var strArry = stackTrace.Split(new string[] { STACK_NEWLINE_STR }, StringSplitOptions.None);

            //関連するメソッドの場合は除外
            string[] delStr = { STACK_SKIP_STR, LOG_CLASS, LOG_SETTING };
            for (int i = 0; i < strArry.Length; i++)
            {
                bool lineDel = false;
                for (int j = 0; j < delStr.Length; j++)
                {
                    // Markers are matched anywhere after the first character; stack lines begin
                    // with indentation, so that covers them.
                    if (strArry[i].IndexOf(delStr[j]) > 0)
                    {
                        lineDel = true;
                    }
                }
                if (!lineDel)
                {
                    strFn = strArry[i];
                    strFn = strFn.Replace(STACK_FILE_STR, STACK_FILE_REP);
                    strFn = strFn.Trim();
                    idx = strFn.IndexOf(STACK_FILE_SEP);
                    strFn =strFn.Substring(0, idx);
                    break;
                }
            }

            return strFn;
        }


        /// <summary>
        /// 今日を日付とするフォルダが存在しているかどうか確認する、存在しない場合は作成する
        /// </summary>
        /// <param name="now">現在日時</param>
        /// <returns>今日を日付とするフォルダのフルパス</returns>
        private string MakeDirToday(DateTime now)
        {

            //ベースパス
            string strPath = logDir + @"\" + now.ToString(LOG_FOLDER_DAY_STR);

            //日が存在しない
            if (!Directory.Exists(strPath))
            {
                // Only the day number names the folder, so the same folder is reused every month
                // and UpdateFile clears last month's file in it. A creation failure is rethrown to
                // LogWrite, whose catch drops the line.
                try
                {
                    //日付のフォルダを作る（親フォルダも作る）
                    Directory.CreateDirectory(strPath);
                }
                catch (Exception)
                {
                    //ログを出力したいのにフォルダが無かったら日付が変わった程度では対応できない、それは異常と判断し呼び出し元に返す
                    throw;
                }
            }
            return strPath;

        }

        /// <summary>
        /// ファイルを更新しなければならないかどうか
        /// </summary>
        /// <param name="now">現在日付</param>
        /// <param name="filePath">ファイルのフルパス</param>
        private void UpdateFile(DateTime now,string filePath)
        {
            try
            {
                // Example: a file in folder 05 last written in the previous month is deleted, so
                // the append starts it anew; a file written earlier this month is kept. Errors go
                // only to the console and the write continues.
                if (File.Exists(filePath))
                {
                    //前月のログファイルは削除する
                    if (File.GetLastWriteTime(filePath).Month !=  now.Month)
                    {
                        File.Delete(filePath);
                    }

                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

        }


        /// <summary>
        /// ファイル名を取得する
        /// </summary>
        /// <param name="appName">アプリケーション名</param>
        /// <param name="threadName">スレッド名</param>
        /// <param name="id">ID</param>
        /// <returns></returns>
        private string GetFileName(string appName,string threadName,int id)
        {

            string strFile = "";

            // A nonzero id is appended to the thread name without a separator, e.g. ClientThread
            // with id 3 gives MeasurementManager_ClientThread3.tsv.
            if (id != 0)
            {
                strFile = appName + "_" + threadName + id.ToString() + ".tsv";
            }
            else
            {
                strFile = appName + "_" + threadName + ".tsv";
            }


            return strFile;
        }

        /// <summary>
        /// 出力文字列を整形する。
        /// </summary>
        /// /// <param name="now">現在日付</param>
        /// <param name="level">ログレベル</param>
        /// <param name="funcName">関数名</param>
        /// <param name="data">出力データ</param>
        /// <returns></returns>
        private string FormatLogString(DateTime now,EM_LOGLEVEL level, String funcName, params LogCategory[] data)
        {
            // The line holds the date and time with milliseconds, "  :  ", then the level in 【】 as
            // its enum name (e.g. 【ERROR】, not a LEVEL_STR entry). Then come " [Function]:" with
            // the caller and finally the categories.
            string strWriteln = "";

            //日付　秒で出力
            strWriteln += now.ToString(LOG_DATETIME_STR);
            strWriteln += now.Millisecond.ToString(LOG_MILESEC_STR);
            strWriteln += LOG_SEPARATE_STR;

            //出力レベル
            strWriteln += LOG_LEVEL_BEGIN_STR;
            strWriteln += level.ToString();
            strWriteln += LOG_LEVEL_END_STR;

            strWriteln += DEF_SEPARATE.ToString();

            //関数名
            strWriteln += LOG_FUNCMSG_BEGIN_STR;
            strWriteln += LOG_FUNC_NAME_STR;
            strWriteln += LOG_FUNCMSG_MID_STR;
            strWriteln += funcName;
            strWriteln += DEF_SEPARATE.ToString();


            //出力する内容
            strWriteln += FormatCategories(data);
            return strWriteln;
        }

        /// <summary>
        /// 出力する内容を整形する（イベント一覧も同じ形で並べる）
        /// </summary>
        /// <param name="data">出力データ</param>
        internal static string FormatCategories(LogCategory[] data)
        {
            string strWriteln = "";

            //LogCategory([title],[data]) -> [title] : [data] [区切り文字]
            if (data != null)
            {
                // A null array yields an empty string. Each item becomes [title]:value plus a
                // space, e.g. ("接続","開始") gives "[接続]:開始 ".
                foreach (var item in data)
                {
                    strWriteln += LOG_FUNCMSG_BEGIN_STR;
                    strWriteln += item.Title;
                    strWriteln += LOG_FUNCMSG_MID_STR;
                    strWriteln += item.Value;
                    strWriteln += DEF_SEPARATE.ToString();
                }
            }
            return strWriteln;
        }



        #endregion
    }
}
