/*
 * Makes each command a Log writer whose file name comes from the given application and thread
 * names; Id 0 adds no suffix.
 */
using SysCommon;

namespace MeasurementManager
{
    /// <summary>
    /// メインウィンドウ側に通信を行うスレッドから送られてくるメッセージを各スレッドに振り分ける
    /// </summary>
    public abstract class CommandBasic : SysCommon.Log
    {


        public CommandBasic(string appname, string threadname)
            : base()
        {
            base.AppName = appname;
            base.ThreadName = threadname;
            base.Id = 0;
        }

    }
}
