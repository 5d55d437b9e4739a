/*
 * Runs a tray form that lists events. A counter thread produces a CountEvent each cycle,
 * ExampleControl receives it and passes it to the form through IAddEvent.AddEvent, and the form's
 * ListBox shows EventLogHistory. Main builds the form first because the control needs it as its
 * event sink. It then starts both threads through ctrl.Init, runs the message loop, and stops the
 * threads with ctrl.Term only after the form closes.
 */
using System;
using System.Windows.Forms;
using FennoTec;
using SysCommon;

namespace EventLogExample
{
    /// <summary>
    /// 例：子スレッドのイベントを制御スレッド経由でタスクトレイのフォームに一覧表示する
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            LogForm form = new LogForm();
            ExampleControl ctrl = new ExampleControl(form);
            ctrl.Init();
            // Blocks until the form closes, so Term runs afterwards on this same thread.
            Application.Run(form);
            ctrl.Term();
        }
    }

    /// <summary>
    /// EventLogHistory を一覧表示するフォーム（起動時はタスクトレイ）
    /// </summary>
    class LogForm : EventCtrlForm
    {
        public LogForm()
        {
            ListBox list = new ListBox();
            list.Dock = DockStyle.Fill;
            // Binding to EventLogHistory makes the list show whatever the base form stores there;
            // no items are added here.
            list.DataSource = EventLogHistory;
            Controls.Add(list);
            Size = new System.Drawing.Size(600, 400);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // タイトルとトレイのツールチップにプログラム名とビルド日時を出す
            SetMouseOverText();
        }
    }

    /// <summary>
    /// 子スレッドから受けたイベントを画面に渡す制御スレッド
    /// </summary>
    class ExampleControl : ThreadControlBase
    {
        private CounterThread counter;

        public ExampleControl(IAddEvent f) : base(f)
        {
            CycleTime = 50;
            counter = new CounterThread(this);
        }

        public override bool Init()
        {
            // The control starts before the counter, and Term stops them in the reverse order.
            Start();
            return counter.Init();
        }

        public override bool Term()
        {
            counter.Term();
            Stop();
            return true;
        }

        protected override void QueueEvent(object obj)
        {
            frm.AddEvent(obj);
        }
    }

    /// <summary>
    /// 1 秒ごとにカウンタを送る子スレッド
    /// </summary>
    class CounterThread : ChildThreadBase
    {
        private int count;

        public CounterThread(ThreadControlBase ctrl) : base(ctrl, "Counter", 1000)
        {
        }

        public override bool Init()
        {
            Start();
            return true;
        }

        public override bool Term()
        {
            Stop();
            return true;
        }

        protected override void Proc()
        {
            base.Proc();
            // Pre-increment makes the first event carry 1, the next 2, and so on.
            AddEvent(new CountEvent(++count));
        }
    }

    [Serializable]
    class CountEvent : SysCommon.EventData
    {
        private int count;

        public CountEvent(int count)
        {
            this.count = count;
        }

        public override Log.LogCategory[] ToLogString()
        {
            return new Log.LogCategory[] { new Log.LogCategory("カウンタ", count.ToString()) };
        }
    }
}
