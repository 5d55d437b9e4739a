namespace SysCommon
{
    /// <summary>
    /// スレッドからイベントを受け取る画面
    /// </summary>
    public interface IAddEvent
    {
        void AddEvent(object obj);
    }
}
