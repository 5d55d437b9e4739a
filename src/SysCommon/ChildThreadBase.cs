/*
 * Base for worker threads that talk only to the control thread. It keeps the ThreadControlBase in
 * Ctrl, and AddEvent forwards an EventData there, doing nothing when Ctrl is null.
 */
using System.Collections.Generic;


namespace SysCommon
{
    /// <summary>
    /// メインスレッドとの通信のみ行うスレッドで使用する。
    /// </summary>
    public abstract class ChildThreadBase : ThreadBase
    {
        #region メンバー変数

        /// <summary>
        /// メインスレッドの参照
        /// </summary>
        protected ThreadControlBase Ctrl;

        #endregion



        #region メソッド

        /// <summary>
        /// Child threads always pass 0 as threadNo.
        /// </summary>
        public ChildThreadBase(ThreadControlBase ctrl, string threadName, int t):base(0, threadName, t)
        {
            Ctrl = ctrl;
        }

        protected void AddEvent(EventData obj)
        {
            if (Ctrl != null)
            {

                List<Log.LogCategory> logString = new List<Log.LogCategory>();
                logString.Add(new Log.LogCategory("処理", "送信"));
                logString.AddRange(obj.ToLogString());


                Ctrl.AddEvent(obj);
            }

        }
        #endregion
    }


}
