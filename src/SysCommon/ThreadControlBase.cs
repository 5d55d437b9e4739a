/*
 * Base for the control thread: it keeps the IAddEvent passed in as frm and names itself
 * ThreadControl. SendEvent hands an EventData to a given thread's AddEvent and ignores a null
 * thread.
 */
namespace SysCommon
{
    /// <summary>
    /// メインスレッドのクラス
    /// </summary>
    public abstract class ThreadControlBase : ThreadBase
    {

        #region メンバ変数
                
        /// <summary>
        /// UIを持つパネルへの参照
        /// </summary>
        protected IAddEvent frm;

        #endregion


        #region メソッド

        public ThreadControlBase(IAddEvent f):base(0,"ThreadControl",0)
        {
            frm = f;
        }

        /// <summary>
        /// The empty body adds no handling at this level; subclasses may override it again.
        /// </summary>
        protected override void QueueEvent(object obj)
        {
        }


        /// <summary>
        /// メインスレッドからスレッドにメッセージを送信する
        /// </summary>
        /// <param name="th">対象スレッド</param>
        /// <param name="cd">EventData</param>
        protected void SendEvent(ThreadBase th, EventData cd)
        {

            if (th != null)
            {
                th.AddEvent(cd);
            }
        }

        #endregion

    }
}
