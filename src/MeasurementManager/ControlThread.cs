/*
 * Manages four module threads (Com, Host, Client, Torque) and starts and stops them as one group.
 * The constructor creates all four with the same cycle value. Init starts this object's own thread
 * first and then initializes the modules in the order Com, Client, Host, Torque, halting at the
 * first failure and logging which module failed. Term shuts them down in the same order and calls
 * Stop last. Events handled by the base class are also passed on to frm.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SysCommon;
using System.Windows;

namespace MeasurementManager
{
  public class ControlThread : ThreadControlBase
  {
    private Log log = new Log();
    /// <summary>
    /// Read from the window on every access; nothing is cached here.
    /// </summary>
    public Global.MODE Mode
    {
      get
      {
        return Window.Mode;
      }
    }

    ComModuleThread ComThread;
    HostModuleThread HostThread;
    ClientModuleThread ClientThread;
    ComTorqueThread TorqueThread;
    AppSetting SysData;
    MainWindow Window;

    /// <summary>
    /// ウインドウを同期登録用の Queue
    /// </summary>
    Queue eventQue = Queue.Synchronized(new Queue());

    /// <summary>
    /// Forms.Controlスレッド初期化
    /// </summary>
    /// <param name="f">ウインドウ</param>
    /// <param name="cycletime">スレッドサイクルタイム</param>
    /// <param name="SetData">共通データ</param>
    public ControlThread(IAddEvent f, int cycletime, AppSetting SetData) : base(f)
    {
      this.CycleTime = cycletime;
      this.SysData = SetData;
      // The cast throws InvalidCastException unless f is a MainWindow, so only that window type
      // can be passed in.
      this.Window = (MainWindow)f;

      log.AppName = "MeasurementManager";
      log.LogDir = "Log";
      log.ThreadName = "ControlThread";

      // Each module gets this controller, a name and Define.TIME_SPAN (50) as its cycle value.
      this.ComThread = new ComModuleThread(this, "Com", Define.TIME_SPAN);
      this.HostThread = new HostModuleThread(this, "Host", Define.TIME_SPAN);
      this.ClientThread = new ClientModuleThread(this, "Client", Define.TIME_SPAN);
      this.TorqueThread = new ComTorqueThread(this, "Torque", Define.TIME_SPAN);
    }

    /// <summary>
    /// Control スレッド初期化
    /// </summary>
    /// <returns>成功：true、失敗：false</returns>
    public override bool Init()
    {
      // The else-if chain stops at the first failure: if ClientThread.Init fails, HostThread and
      // TorqueThread are never initialized, and ComThread stays initialized. Start has already
      // run, so this thread keeps running even when false is returned.
      bool ret = true;

      // スレッド起動
      Start();

      if (!this.ComThread.Init(this.SysData))
      {
        this.InfoInitFailed("ComThread");
        ret = false;
      }
      else if (!this.ClientThread.Init(this.SysData))
      {
        this.InfoInitFailed("ClientThread");
        ret = false;
      }
      else if (!this.HostThread.Init(this.SysData))
      {
        this.InfoInitFailed("HostThread");
        ret = false;
      }
      else if(!this.TorqueThread.Init(this.SysData.TorqueCon))
      {
        this.InfoInitFailed("TorqueThread");
        ret = false;
      }
      else
      {
        this.InfoInitSucces();
      }

      return ret;
    }

    public override bool Term()
    {
      bool ret = true;

      // A failed Term skips the modules after it, but Stop below runs whatever ret is.
      if(!this.ComThread.Term())
      {
        this.InfoTermFailed("ComThread");
        ret = false;
      }
      else if(!this.ClientThread.Term())
      {
        this.InfoTermFailed("ClientThread");
        ret = false;
      }
      else if(!this.HostThread.Term())
      {
        this.InfoTermFailed("HostThread");
        ret = false;
      }
      else if(!this.TorqueThread.Term())
      {
        this.InfoTermFailed("TorqueThread");
        ret = false;
      }
      else
      {
        this.InfoTermSucces();
      }

      // スレッド終了
      Stop();

      return ret;
    }

    #region イベント制御
    /// <summary>
    /// ウインドウのイベントを登録
    /// </summary>
    /// <param name="obj">イベント種別</param>
    protected override void QueueEvent(object obj)
    {
      base.QueueEvent(obj);
      // After the base handling, the same object is passed to frm.AddEvent.
      this.frm.AddEvent(obj);
    }
    #endregion

    #region ログ出力処理
    /// <summary>
    /// 初期化成功時のログ出力
    /// </summary>
    private void InfoInitSucces()
    {
      Log.LogCategory data = new Log.LogCategory("スレッド起動", "成功");
      log.LogWrite(Log.EM_LOGLEVEL.TRACE, new Log.LogCategory[] { data });
    }

    /// <summary>
    /// 初期化失敗時のログ出力
    /// </summary>
    /// <param name="ThreadName">該当スレッド名称</param>
    private void InfoInitFailed(string ThreadName)
    {
      // A failure entry has two categories, the result and the module name, and is logged at
      // ERROR; success uses one category at TRACE.
      List<Log.LogCategory> data = new List<Log.LogCategory>();

      data.Add(new Log.LogCategory("スレッド起動", "失敗"));
      data.Add(new Log.LogCategory("該当スレッド", ThreadName));
      log.LogWrite(Log.EM_LOGLEVEL.ERROR, data.ToArray());
    }

    /// <summary>
    /// 解放成功時のログ出力
    /// </summary>
    private void InfoTermSucces()
    {
      Log.LogCategory data = new Log.LogCategory("スレッド終了", "成功");
      log.LogWrite(Log.EM_LOGLEVEL.TRACE, new Log.LogCategory[] { data });
    }

    /// <summary>
    /// 解放失敗時のログ出力
    /// </summary>
    /// <param name="ThreadName">該当スレッド名称</param>
    private void InfoTermFailed(string ThreadName)
    {
      List<Log.LogCategory> data = new List<Log.LogCategory>();

      data.Add(new Log.LogCategory("スレッド終了", "失敗"));
      data.Add(new Log.LogCategory("該当スレッド", ThreadName));
      log.LogWrite(Log.EM_LOGLEVEL.ERROR, data.ToArray());
    }
    #endregion
  }
}
