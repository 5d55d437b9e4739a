/*
 * Base for a periodic background thread. Start launches Loop, which calls Proc and then waits up
 * to CycleTime ms on endEvent before the next call; Stop sets that event and joins. Other threads
 * hand objects in through AddEvent, and the default Proc drains them on the worker thread into
 * QueueEvent, which subclasses override.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace FennoTec
{
    /// <summary>
    /// 周期処理スレッドの基底クラス
    /// </summary>
    public abstract class WorkerThread
    {
        /// <summary>
        /// 他スレッドから渡されたイベント
        /// </summary>
        private ConcurrentQueue<object> eventQue = new ConcurrentQueue<object>();

        /// <summary>
        /// 終了要求
        /// </summary>
        private ManualResetEvent endEvent = new ManualResetEvent(false);

        private Thread thread;

        /// <summary>
        /// サイクルタイム[ms]（毎周期読み直す）
        /// </summary>
        public int CycleTime { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="t">サイクルタイム[ms]</param>
        protected WorkerThread(int t)
        {
            CycleTime = t;
        }

        /// <summary>
        /// スレッド開始（起動済みなら何もしない）
        /// </summary>
        protected void Start()
        {
            if (thread != null)
            {
                return;
            }
            // Reset is needed after a Stop, which leaves the event set; without it the new Loop
            // would end after its first Proc.
            endEvent.Reset();
            thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// スレッド終了（実行中の周期処理が終わるまで待つ）
        /// </summary>
        protected void Stop()
        {
            // Setting the event before Join makes WaitOne in Loop return true so the loop ends; if
            // no thread was started, only the event is set.
            endEvent.Set();
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }
        }

        /// <summary>
        /// イベントを登録する（どのスレッドからでも呼べる）
        /// </summary>
        public void AddEvent(object obj)
        {
            eventQue.Enqueue(obj);
        }

        /// <summary>
        /// 周期処理：登録されたイベントをすべて QueueEvent に渡す
        /// </summary>
        protected virtual void Proc()
        {
            object obj;
            while (eventQue.TryDequeue(out obj))
            {
                QueueEvent(obj);
            }
        }

        /// <summary>
        /// イベント処理
        /// </summary>
        protected virtual void QueueEvent(object obj)
        {
        }

        private void Loop()
        {
            // Proc runs once before the first wait and the wait follows each Proc, so one cycle
            // lasts Proc's own time plus CycleTime.
            do
            {
                Proc();
            }
            while (!endEvent.WaitOne(CycleTime));
        }
    }
}
