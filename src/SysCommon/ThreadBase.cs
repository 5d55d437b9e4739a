/*
 * Base for every worker thread here: it stores the thread name and passes t straight to
 * FennoTec.WorkerThread, leaving Init and Term abstract. threadNo is accepted but not stored.
 */
namespace SysCommon
{
    /// <summary>
    /// スレッドの基底クラス
    /// </summary>
    public abstract class ThreadBase : FennoTec.WorkerThread
    {


        #region プロパティ

        /// <summary>
        /// スレッド名
        /// </summary>
        public string threadName{get; protected set;}

        #endregion

        #region メソッド

        public ThreadBase(int threadNo, string threadName, int t)
            :base(t)
        {
            this.threadName = threadName;
        }

        public abstract bool Init();
        public abstract bool Term();

        #endregion

    }
}
