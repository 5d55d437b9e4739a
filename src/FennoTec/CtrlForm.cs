/*
 * Base forms that keep a window in the notification area. CtrlForm hides the form and shows its
 * tray icon whenever it is minimized, and it brings the form back from the icon's double click or
 * its menu. Any close not started by Exit or by Windows shutdown has to pass two questions.
 * EventCtrlForm builds on it: it starts minimized, adds tray items for the log level and for exit,
 * and lets other threads queue objects through AddEvent. A 20 ms UI timer moves those objects into
 * a BindingList of EventDataLog rows that holds the newest 100. Each EventDataLog stamps its event
 * with the time it was listed and formats it as text for bound controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using SysCommon;

namespace FennoTec
{
    /// <summary>
    /// タスクトレイ格納対応フォーム
    /// </summary>
    public class CtrlForm : Form
    {
        /// <summary>
        /// Created with the form but only set up later: OnLoad fills in its menu and tooltip,
        /// OnShown gives it an icon, and OnResize turns Visible on or off to match the window
        /// state.
        /// </summary>
        protected NotifyIcon trayIcon = new NotifyIcon();
        /// <summary>
        /// Shared with EventCtrlForm, whose OnLoad appends its own items after the restore item
        /// added here.
        /// </summary>
        protected ContextMenuStrip trayMenu = new ContextMenuStrip();
        protected ToolStripMenuItem trayMenuItemDisp = new ToolStripMenuItem();
        /// <summary>
        /// Set only by Exit, so a close started there skips the confirmation dialogs in
        /// OnFormClosing.
        /// </summary>
        private bool exit;          // 終了確認不要フラグ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CtrlForm()
        {
            this.exit = false;
        }

        /// <summary>
        /// フォーム終了処理
        /// </summary>
        protected void Exit()
        {
            // The flag must be set before Close, because Close raises OnFormClosing at once and
            // reads it there.
            this.exit = true;
            this.Close();
        }

        /// <summary>
        /// フォームロード時の処理
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // In the designer none of the tray setup runs, so the design-time instance gets no
            // handlers or menu items.
            if (this.DesignMode)
            {
                return;
            }

            // タスクトレイメニューの作成
            this.trayMenuItemDisp.Text = "画面表示";
            this.trayMenuItemDisp.Click += new EventHandler(this.trayMenuItemDisp_Click);
            this.trayMenu.Items.Add(this.trayMenuItemDisp);
            this.trayIcon.ContextMenuStrip = this.trayMenu;

            // タスクトレイの設定
            this.trayIcon.MouseDoubleClick += new MouseEventHandler(this.trayIcon_MouseDoubleClick);
            // The tooltip is copied from the title only once, here; a later title change does not
            // reach it unless code such as SetMouseOverText sets trayIcon.Text again.
            this.trayIcon.Text = this.Text;
        }

        /// <summary>
        /// フォーム表示時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (this.DesignMode)
            {
                return;
            }

            // The tray icon reuses the form's icon, assigned when the form is first shown;
            // NotifyIcon shows nothing in the tray until Icon is set.
            this.trayIcon.Icon = this.Icon;
        }

        /// <summary>
        /// フォームリサイズ時処理
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (this.DesignMode)
            {
                return;
            }

            // タスク格納対応
            if (this.WindowState == FormWindowState.Minimized)
            {
                // Minimizing swaps the window for the tray icon. Any other state, including the
                // Normal that the restore handlers set, shows the form again and removes the icon.
                this.trayIcon.Visible = true;
                this.Visible = false;
            }
            else
            {
                this.trayIcon.Visible = false;
                this.Visible = true;
            }
        }

        /// <summary>
        /// フォーム終了時処理
        /// XボタンやALT+F4による終了時に確認を行う
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (this.DesignMode)
            {
                return;
            }

            // Closes started through Exit, and those caused by Windows shutdown, skip both
            // questions, so shutdown is not held up by a dialog. For any other close, such as one
            // from Menu_Exit_Click, the user must answer No to the first question and Yes to the
            // second.
            if ((this.exit == false) && (e.CloseReason != CloseReason.WindowsShutDown))
            {
                // 2回確認して終了ダイアログを表示する
                if (MessageBox.Show("終了をキャンセルしますか？", "終了確認", MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // キャンセル
                    e.Cancel = true;
                    // Returning here skips base.OnFormClosing, so FormClosing event handlers are
                    // not raised for a close the user turned down.
                    return;
                }

                // The first question defaults to Yes and this one to No, so pressing Enter at
                // either dialog keeps the form open.
                if (MessageBox.Show("本当に終了してよろしいですか？", "終了確認", MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    // キャンセル
                    e.Cancel = true;
                    return;
                }
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// フォーム終了後処理
        /// タスクトレイアイコンを破棄する
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Disposing removes the icon from the notification area once the form has closed; the
            // icon is not used after this.
            this.trayIcon.Dispose();
        }

        #region イベント呼び出し関数
        /// <summary>
        /// タスクトレイ メニュー 画面表示クリックイベント
        /// </summary>
        private void trayMenuItemDisp_Click(object sender, EventArgs e)
        {
            // 画面を表示
            this.ShowInTaskbar = true;
            // The form is made visible first, and then the change to Normal raises OnResize, whose
            // else branch hides the tray icon again.
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// タスクトレイ ダブルクリックイベント
        /// </summary>
        private void trayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // 画面を表示
            this.ShowInTaskbar = true;
            // Same steps as the menu item, so a double click on the tray icon restores the window
            // in the same way.
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
        }
        #endregion
    }






    /// <summary>
    /// イベントログ対応フォーム
    /// </summary>
    public class EventCtrlForm : CtrlForm, SysCommon.IAddEvent
    {
        /// <summary>
        /// Handled by Menu_Exit_Click, which calls Close and not Exit, so the two confirmation
        /// dialogs in OnFormClosing still apply to it.
        /// </summary>
        private ToolStripMenuItem Menu_Exit = new ToolStripMenuItem();
        private ToolStripMenuItem toolStripMenuItemLogLv = new ToolStripMenuItem();
        private ToolStripMenuItem toolStripMenuItemLogLvErr = new ToolStripMenuItem();
        private ToolStripMenuItem toolStripMenuItemLogLvTrace = new ToolStripMenuItem();
        private ToolStripMenuItem toolStripMenuItemLogLvDebug = new ToolStripMenuItem();

        // イベント
        private Timer timerEvent = new Timer();
        /// <summary>
        /// The synchronized wrapper lets AddEvent and DelEvent be called from threads other than
        /// the UI thread; only timerEvent_Tick takes items out.
        /// </summary>
        private Queue eventQue = Queue.Synchronized(new Queue());
        /// <summary>
        /// Newest entry at index 0 and at most 100 entries (see QueueEvent); bound controls refresh
        /// through BindingList change notifications.
        /// </summary>
        protected BindingList<EventDataLog> EventLogHistory = new BindingList<EventDataLog>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EventCtrlForm()
        {
            // Without a control box the title bar has no minimize, maximize or close buttons.
            // ShowInTaskbar below stays false until a tray restore handler sets it to true.
            ControlBox = false;     // フォームコントロール非表示
            Font = new System.Drawing.Font("ＭＳ ゴシック", 12.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));

            // タスクバーに表示しない(フォーム非表示時)
            ShowInTaskbar = false;
        }

        /// <summary>
        /// イベントを保存
        /// </summary>
        public void AddEvent(object obj)
        {
            // Only enqueues. The object is handled later on the UI thread by timerEvent_Tick, on
            // the next tick of the 20 ms timer.
            eventQue.Enqueue(obj);
        }

        public void DelEvent()
        {
            // Drops every queued object not yet drained; entries already in EventLogHistory stay.
            eventQue.Clear();
        }

        /// <summary>
        /// 画面フォーカスを奪わない
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                // Returning true lets the form appear without taking focus from the active window.
                return true;
            }
        }

        /// <summary>
        /// フォームロード時の処理
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // CtrlForm.OnLoad runs first, so the tray menu already holds the restore item; the
            // items added below follow it in the order log level, separator, exit. Setting
            // Minimized next means CtrlForm.OnResize hides the form behind its tray icon from the
            // start.
            base.OnLoad(e);

            // ウィンドウ状態を最小化で
            WindowState = System.Windows.Forms.FormWindowState.Minimized;

            // コンテキストメニューを作成する
            this.Menu_Exit.Name = "Menu_Exit";
            this.Menu_Exit.Text = "プロセス終了";
            this.Menu_Exit.Click += new EventHandler(this.Menu_Exit_Click);

            trayMenu.Items.Add(toolStripMenuItemLogLv);
            trayMenu.Items.Add(new ToolStripSeparator());
            trayMenu.Items.Add(Menu_Exit);

            // The three level items make up the submenu. Their Name values must match the case
            // labels in toolStripMenuItemLogLvClick, which picks the level by Name.
            this.toolStripMenuItemLogLv.DropDownItems.AddRange(new ToolStripItem[] { this.toolStripMenuItemLogLvErr, this.toolStripMenuItemLogLvTrace, this.toolStripMenuItemLogLvDebug });
            this.toolStripMenuItemLogLv.Name = "toolStripMenuItemLogLv";
            this.toolStripMenuItemLogLv.Size = new System.Drawing.Size(160, 22);
            this.toolStripMenuItemLogLv.Text = "出力ログレベル";

            this.toolStripMenuItemLogLvErr.Name = "toolStripMenuItemLogLvErr";
            this.toolStripMenuItemLogLvErr.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItemLogLvErr.Text = "エラー";
            this.toolStripMenuItemLogLvErr.Click += new System.EventHandler(this.toolStripMenuItemLogLvClick);

            this.toolStripMenuItemLogLvTrace.Name = "toolStripMenuItemLogLvTrace";
            this.toolStripMenuItemLogLvTrace.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItemLogLvTrace.Text = "トレース";
            this.toolStripMenuItemLogLvTrace.Click += new System.EventHandler(this.toolStripMenuItemLogLvClick);

            this.toolStripMenuItemLogLvDebug.Name = "toolStripMenuItemLogLvDebug";
            this.toolStripMenuItemLogLvDebug.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItemLogLvDebug.Text = "デバッグ";
            this.toolStripMenuItemLogLvDebug.Click += new System.EventHandler(this.toolStripMenuItemLogLvClick);

            // Checks the item for the current level; a Log.logLevel matching none of the three
            // cases leaves every item unchecked.
            switch (Log.logLevel)
            {
                case (int)Log.EM_LOGLEVEL.ERROR:     // エラー
                    this.toolStripMenuItemLogLvErr.Checked = true;
                    break;
                case (int)Log.EM_LOGLEVEL.TRACE:     // トレース
                    this.toolStripMenuItemLogLvTrace.Checked = true;
                    break;
                case (int)Log.EM_LOGLEVEL.DEBUG:     // デバッグ
                    this.toolStripMenuItemLogLvDebug.Checked = true;
                    break;
            }

            // タイマー指定
            timerEvent.Tick        += new EventHandler(this.timerEvent_Tick);
            // Windows Forms timers tick on the UI thread, so QueueEvent can touch the bound list
            // and controls directly.
            timerEvent.Interval     = 20;
            timerEvent.Enabled      = true;

        }

        /// <summary>
        /// 右クリック メニュー 「終了」クリック時処理
        /// </summary>
        private void Menu_Exit_Click(object sender, EventArgs e)
        {
            //フォームを閉じる。
            this.Close();
        }


        /// <summary>
        /// 右クリック メニュー ログレベル設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripMenuItemLogLvClick(object sender, EventArgs e)
        {
            // All three are cleared first so that only the clicked level stays checked, like a
            // radio group.
            this.toolStripMenuItemLogLvErr.Checked      =
            this.toolStripMenuItemLogLvTrace.Checked    = 
            this.toolStripMenuItemLogLvDebug.Checked    = false;

            // The cast holds because OnLoad attaches this handler only to the three level items.
            switch (((ToolStripMenuItem)sender).Name)
            {
                case "toolStripMenuItemLogLvErr":
                    Log.logLevel = (int)Log.EM_LOGLEVEL.ERROR;
                    this.toolStripMenuItemLogLvErr.Checked = true;
                    break;
                case "toolStripMenuItemLogLvTrace":
                    Log.logLevel = (int)Log.EM_LOGLEVEL.TRACE;
                    this.toolStripMenuItemLogLvTrace.Checked = true;
                    break;
                case "toolStripMenuItemLogLvDebug":
                    Log.logLevel = (int)Log.EM_LOGLEVEL.DEBUG;
                    this.toolStripMenuItemLogLvDebug.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// タイマー処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerEvent_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while draining so that no further Tick runs in the middle of a
            // long drain. It starts again once the queue is empty.
            timerEvent.Enabled = false;
            // Count is read again on each round, so objects queued during the drain are handled in
            // the same pass.
            while (eventQue.Count > 0)
            {
                QueueEvent(eventQue.Dequeue());
            }
            timerEvent.Enabled = true;
        }

        /// <summary>
        /// マウスオーバーの内容を設定する
        /// </summary>
        protected void SetMouseOverText()
        {
            // The parameterless overload passes 0, so the tooltip name ends in 0.
            SetMouseOverText(0);
        }
        protected void SetMouseOverText(int appParam)
        {
            // The entry assembly's first module is the running executable; the last write time of
            // that file is shown as the build stamp.
            string appPath  = System.Reflection.Assembly.GetEntryAssembly().GetModules()[0].FullyQualifiedName;
            DateTime dt     = System.IO.File.GetLastWriteTime(appPath);
            string appName  = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(appPath));

            // The title gets the bare name and only the tooltip carries appParam. For example,
            // appParam 2 with App.exe gives the title App and the tooltip App2, a line break, then
            // Build: and the file time.
            this.Text = appName;
            appName += appParam.ToString();
            this.trayIcon.Text = appName + "\n Build:" + dt.ToString();
        }

        /// <summary>
        /// イベントログキュー保存
        /// </summary>
        /// <param name="obj">保存データ</param>
        protected virtual void QueueEvent(object obj)
        {
            // Only SysCommon.EventData objects are listed; anything else queued through AddEvent
            // is dropped here unless a subclass override handles it.
            if(obj is SysCommon.EventData)
            {
                // Inserted at index 0 so the newest entry comes first. When a 101st arrives, the
                // last and oldest entry is removed, so the list keeps 100.
                EventLogHistory.Insert(0, new EventDataLog((SysCommon.EventData)obj));
                if (EventLogHistory.Count > 100)
                {
                    EventLogHistory.RemoveAt(EventLogHistory.Count - 1);
                }
            }
        }
    }


    /// <summary>
    /// イベントログ情報 基底クラス
    /// </summary>
    [Serializable]
    public abstract class EventData
    {
        /// <summary>
        /// Each derived class supplies its content as an array of SysCommon.Log.LogCategory.
        /// </summary>
        public abstract SysCommon.Log.LogCategory[] ToLogString();
    }


    /// <summary>
    /// イベントログ情報 格納
    /// コントロールにて画面更新するためにデータバインディングする
    /// </summary>
    public class EventDataLog
    {
        /// <summary>
        /// Taken when the entry is built, which is when QueueEvent runs on the UI thread, not when
        /// AddEvent was called.
        /// </summary>
        private DateTime Time { get; set; }
        private SysCommon.EventData Evt { get; set; }
        public EventDataLog(SysCommon.EventData evt)
        {
            this.Time = System.DateTime.Now;
            this.Evt  = evt;
        }
        /// <summary>
        /// Bound controls that list items as text show this string: the time to the millisecond,
        /// then the categories as formatted by Log.FormatCategories.
        /// </summary>
        public override string ToString()
        {
            // ログと同じ [タイトル]:値 の形で並べる
            return Time.ToString("yyyy/MM/dd HH:mm:ss.fff") + "  :  " + Log.FormatCategories(Evt.ToLogString());
        }
    }
}
