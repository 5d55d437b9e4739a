/*
 * Main window that loads the system and language settings, starts the control thread and then
 * shows one of six page controls at a time according to the current mode. Other code hands data
 * objects to AddEvent, which puts them on a synchronized queue; a 50 ms Windows Forms timer drains
 * that queue and passes each object to the monitor or coefficient page, depending on Mode. Closing
 * asks for confirmation and terminates the control thread. The logging helpers write TRACE or
 * ERROR entries that always start with the current display mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections;
using static MeasurementManager.Global;
using SysCommon;

using System.Xml.Serialization;

using System.ComponentModel;
using System.Threading;
using System.Globalization;

namespace MeasurementManager
{
    public partial class MainWindow : Window, IAddEvent
    {
        /// <summary>
        /// Created on the UI thread, so its Tick handler runs there and can touch the page controls
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer timerEvent = new System.Windows.Forms.Timer();
        public ControlThread CtrlThread;
        public AppSetting SysFile;
        public LanguageSetting Lanfile;
        /// <summary>
        /// Current display mode. UpdateType sets it, and QueueEvent reads it to choose which page
        /// receives queued data.
        /// </summary>
        public Global.MODE Mode;
        /// <summary>
        /// Stays false until startup has fully succeeded, so an early Close skips the confirmation
        /// dialog and CtrlThread.Term.
        /// </summary>
        public bool Close_Question;
        /// <summary>
        /// Synchronized wrapper because AddEvent may be called from other threads while
        /// timerEvent_Tick dequeues on the UI thread.
        /// </summary>
        private Queue eventQue = Queue.Synchronized(new Queue());
        private Log log = new Log();

        private static System.Threading.Mutex mutex;

        /// <summary>
        /// When true, AddEvent discards incoming objects instead of queuing them.
        /// </summary>
        public bool MessageStop;
        public MainWindow()
        {
            InitializeComponent();
            log.AppName = "MeasurementManager";
            log.LogDir = "Log";
            log.ThreadName = "Monitor";

            Mode = Global.MODE.MAIN;
        }
        /// <summary>
        /// Startup order matters: settings file, language file, culture, control thread, event
        /// timer, then the monitor page. Any failure shows a bilingual or localized message, logs
        /// it and closes the window before the later steps run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Forces en-US while the settings are read; the culture is set again below once the
            // configured language is known.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");   // 日付を西暦表示にするためen-USとしておく。

            //システム設定ファイルの初期化
            SysFile = new AppSetting();
            // Startup aborts only when Init fails and ErrMsg is also true; a failed Init with
            // ErrMsg false lets startup continue.
            if(SysFile.Init()==false && SysFile.ErrMsg == true)
            {
                MessageBox.Show("システム設定ファイル読み込み異常\nアプリケーションの起動を中止します。\nError reading system setting file.\nAborting application startup.", "異常/Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                string strErrorText = "システムファイル読み込み異常:" + SysFile.ErrorText;
                ErrorLogWrite("起動失敗", strErrorText);
                this.Close();
                return;
            }
            //言語ファイルの初期化
            Lanfile = new LanguageSetting();
            if(Lanfile.Init(SysFile.Language)==false)
            {
                MessageBox.Show("言語設定ファイル読み込み異常\nアプリケーションの起動を中止します。\nError reading language setting file.\nAborting application startup.", "異常/Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                string strErrorText = "言語ファイル読み込み異常:" + Lanfile.ErrorText;
                ErrorLogWrite("起動失敗", strErrorText);
                this.Close();
                return;
            }

            // Japanese selects ja-JP; every other language falls back to en-US.
            switch (SysFile.Language)
            {
                case LANGUAGE.JAPANESE:
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                    break;
                default:
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");   // 日付を西暦表示にするためen-USとしておく。
                    break;
            }
            //機種名取得
            MachineName.Content = SysFile.Equip_Name;
            

            //制御スレッド始動
            CtrlThread = new ControlThread(this, Define.TIME_SPAN, SysFile);
            // Term is called even though Init failed, before the window closes.
            if (CtrlThread.Init()==false)
            {
                CtrlThread.Term();
                MessageBox.Show(Lanfile.GetMessageText("THRED_START_FAILED", MessageBoxImage.Stop), Lanfile.GetMessageCaption(MessageBoxImage.Stop), MessageBoxButton.OK, MessageBoxImage.Stop);
                ErrorLogWrite("起動失敗", "スレッド起動失敗(※対象スレッドは「ControlThred_Log」を参照してください。)");
                this.Close();
                return;
            }
            // Queued events are processed every 50 ms from here on.
            Start(50);
            SuccesLogWrite("アプリケーション起動","成功");
            //モニタ画面へ遷移
            UpdateType(Global.MODE.MONITOR);
            // Set last, so only a fully started application asks before closing.
            Close_Question = true;

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Close_Question == true)
            {
                // The confirmation text is looked up under MAIN, so Target is switched
                // temporarily. It is restored only if the user cancels, because the window stays
                // open in that case.
                MODE backupMode = Lanfile.Target;
                Lanfile.Target = Global.MODE.MAIN;
                if (MessageBox.Show(Lanfile.GetMessageText("APP_FIN_QUESTION", MessageBoxImage.Question), Lanfile.GetMessageCaption(MessageBoxImage.Question), MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    CtrlThread.Term();
                }
                else
                {
                    Lanfile.Target = backupMode;
                    // Cancelling the close keeps the window and the control thread running.
                    e.Cancel = true;
                    return;
                }
            }

            SuccesLogWrite("アプリケーション終了", "成功");
        }

        /// <summary>
        /// Logs the change first, while Mode still holds the old value. It then builds a visibility
        /// table, fills in the title key, logo and page wiring for the new mode, and finally
        /// applies Mode, the language target and every page's visibility together.
        /// </summary>
        public void UpdateType(Global.MODE mode)
        {

            //ログ出力：[表示モード] 変更
            ChangeModeWrite(mode);
            
            // Indexed by (int)MODE, so there is one slot for each MODE value from MAIN (0) to
            // HISTORY (6). A mode not in the switch, such as MAIN, leaves every page hidden.
            Visibility[] backupVisible = {
                                         System.Windows.Visibility.Hidden, 
                                         System.Windows.Visibility.Hidden, 
                                         System.Windows.Visibility.Hidden, 
                                         System.Windows.Visibility.Hidden, 
                                         System.Windows.Visibility.Hidden, 
                                         System.Windows.Visibility.Hidden,  
                                         System.Windows.Visibility.Hidden 
                                         };
            // Example: for MONITOR, key.Mode becomes "MODE_0" and the title is read from
            // WindowText with that key. A mode outside the switch keeps the key as constructed
            // here.
            TextKey key = new TextKey(Global.MODE.MAIN, "TITLE", TextKey.TEXT.TEXT, "");
            switch (mode)
            {
                case Global.MODE.MONITOR:
                    TypeMonitor.ParentWindow = this;
                    TypeMonitor.LanData = Lanfile;
                    backupVisible[(int)MODE.MONITOR] = System.Windows.Visibility.Visible;
                    key.Mode = "MODE_0";
                    PageLogo.Source = Global.GetImage(@"Resources/dlv04c2_mid.png");
                    break;
                case Global.MODE.COEFFICIENT:
                    TypeCoefficient.ParentWindow = this;
                    TypeCoefficient.LanData = Lanfile;
                    backupVisible[(int)MODE.COEFFICIENT] = System.Windows.Visibility.Visible;
                    key.Mode = "MODE_1";
                    PageLogo.Source = Global.GetImage(@"Resources/check_mini.png");
                    break;
                case Global.MODE.THRESHOLD:
                    TypeThreshold.ParentWindow = this;
                    TypeThreshold.LanData = Lanfile;
                    backupVisible[(int)MODE.THRESHOLD] = System.Windows.Visibility.Visible;
                    key.Mode = "MODE_2";
                    PageLogo.Source = Global.GetImage(@"Resources/check_setting_mini.png");
                    break;
                case Global.MODE.CONNECTION:
                    TypeConnection.ParentWindow = this;
                    TypeConnection.LanData = Lanfile;
                    backupVisible[(int)MODE.CONNECTION] = System.Windows.Visibility.Visible;
                    key.Mode = "MODE_3";
                    PageLogo.Source = Global.GetImage(@"Resources/connect_mid.png");
                    break;
                case Global.MODE.SYSTEM:
                    TypeAppSet.ParentWindow = this;
                    TypeAppSet.LanData = Lanfile;
                    backupVisible[(int)MODE.SYSTEM] = System.Windows.Visibility.Visible;
                    key.Mode = "MODE_4";
                    PageLogo.Source = Global.GetImage(@"Resources/setting_mid.png");
                    break;
                case Global.MODE.HISTORY:
                    TypeHistory.ParentWindow = this;
                    TypeHistory.LanData = Lanfile;
                    backupVisible[(int)MODE.HISTORY] = System.Windows.Visibility.Visible;
                    key.Mode = "MODE_5";
                    PageLogo.Source = Global.GetImage(@"Resources/detail_mid.png");
                    break;
            }
            PageTitle.Content = Lanfile.WindowText[key];
            // QueueEvent routes data by this value, so pending events go to the new page from the
            // next tick on.
            Mode = mode;
            // Lanfile lookups that depend on Target, such as GetMessageText, now resolve against
            // the new mode.
            Lanfile.Target = mode;                 //モードの切替え
            TypeMonitor.Visibility = backupVisible[(int)MODE.MONITOR]; //モニタ画面表示切替
            TypeCoefficient.Visibility = backupVisible[(int)MODE.COEFFICIENT]; //係数画面表示切替
            TypeThreshold.Visibility = backupVisible[(int)MODE.THRESHOLD]; //しきい値画面表示切替
            TypeConnection.Visibility = backupVisible[(int)MODE.CONNECTION]; //接続先設定画面表示切替
            TypeAppSet.Visibility = backupVisible[(int)MODE.SYSTEM]; //システム設定画面表示切替
            TypeHistory.Visibility = backupVisible[(int)MODE.HISTORY]; //履歴画面表示切替
        }

        #region //ログ処理
        /// <summary>
        /// Must run before Mode is updated, because it records the current Mode next to the target
        /// mode.
        /// </summary>
        public void ChangeModeWrite(Global.MODE mode)
        {
            List<SysCommon.Log.LogCategory> LogList = new List<SysCommon.Log.LogCategory>();
            LogList.Add(new SysCommon.Log.LogCategory("表示モード", "変更"));
            LogList.Add(new SysCommon.Log.LogCategory("表示中モード", Mode.ToString()));
            LogList.Add(new SysCommon.Log.LogCategory("移行先モード", mode.ToString()));

            // Written at TRACE level, like the other non-error helpers.
            log.LogWrite(SysCommon.Log.EM_LOGLEVEL.TRACE, LogList.ToArray()); 
        }

        /// <summary>
        ///  汎用Function　成功時書き込み
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        public void CommandLogWrite(string title,string text)
        {
            List<SysCommon.Log.LogCategory> LogList = new List<SysCommon.Log.LogCategory>();
            LogList.Add(new SysCommon.Log.LogCategory("表示モード", Mode.ToString()));
            LogList.Add(new SysCommon.Log.LogCategory(title, text));

            log.LogWrite(SysCommon.Log.EM_LOGLEVEL.TRACE, LogList.ToArray());

        }

        /// <summary>
        /// 成功時の処理を未実装のものへ記述。
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        public void SuccesLogWrite(string title ,string text = "成功")
        {
            List<SysCommon.Log.LogCategory> LogList = new List<SysCommon.Log.LogCategory>();
            LogList.Add(new SysCommon.Log.LogCategory("表示モード", Mode.ToString()));
            LogList.Add(new SysCommon.Log.LogCategory(title, text));

            log.LogWrite(SysCommon.Log.EM_LOGLEVEL.TRACE, LogList.ToArray());
        }

        /// <summary>
        /// 汎用ログ書き出し Function title ログ内容 text ログ本文
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        public void ErrorLogWrite(string title,string text)
        {
            // A null reason is replaced so the error entry always has text.
            if (text == null) text = "原因不明";

            List<SysCommon.Log.LogCategory> LogList = new List<SysCommon.Log.LogCategory>();
            LogList.Add(new SysCommon.Log.LogCategory("表示モード", Mode.ToString()));
            LogList.Add(new SysCommon.Log.LogCategory(title,text));
            // The only helper that writes at ERROR level.
            log.LogWrite(SysCommon.Log.EM_LOGLEVEL.ERROR, LogList.ToArray());
        }
        #endregion

        /// <summary>
        /// Picks between two values by the configured measurement method: oSignal when it is
        /// SIGNAL, oTime for any other method. Example: with SIGNAL, (10, 20) returns 20; otherwise
        /// it returns 10.
        /// </summary>
        public object SelectByMeasurementMethod(object oTime, object oSignal)
        {
            object result = oTime;
            if (SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.SIGNAL)result = oSignal;
            return result;
        }

        //イベントキューのデータをクリア
        public void DelEvent()
        {
            // Pending objects that have not been drained yet are discarded, not delivered.
            eventQue.Clear();
        }

        #region //タイマ処理
        /// <summary>
        /// 指定時間(ms)毎のタイマ処理開始(非同期)
        /// </summary>
        /// <param name="interval">タイマ処理実行間隔(ms)</param>
        protected void Start(int interval)       
        {
            // Interval is in milliseconds; Window_Loaded passes 50.
            timerEvent.Interval = interval;
            timerEvent.Enabled = true;
            timerEvent.Tick += new System.EventHandler(timerEvent_Tick);
        }

        /// <summary>
        /// オーバーライドしたProcedureイベントハンドラを呼び出す
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void timerEvent_Tick(object o, EventArgs e)
        {
            // Disabled so that no further Tick is raised while the queue is being drained. The
            // loop keeps going until the queue is empty, including objects other threads add in
            // the meantime.
            timerEvent.Enabled = false;
            while (eventQue.Count > 0)
            {
                QueueEvent(eventQue.Dequeue());
            }
            // Re-enabled only after the queue has been emptied.
            timerEvent.Enabled = true;
        }

        /// <summary>
        /// キューから取り出されたイベントを処理
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void QueueEvent(object obj)
        {
            // Only the monitor and coefficient pages receive data; objects dequeued in any other
            // mode are dropped.
            if (this.Mode == Global.MODE.MONITOR)
            {
                TypeMonitor.ValueSet(obj);
            }
            else if (this.Mode == Global.MODE.COEFFICIENT)
            {
                TypeCoefficient.ValueSet(obj);
            }
        }
        //キューにイベントを追加する
        public void AddEvent(Object obj)
        {
            // メッセージサーバが停止したら、メッセージを取りこぼすようにしてみた。
            if (MessageStop == false)
            {
                // Delivered to a page on a later timer tick, not immediately.
                eventQue.Enqueue(obj);
            }
        }
        #endregion

    }
}
