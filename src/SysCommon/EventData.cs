using System;

namespace SysCommon
{
    /// <summary>
    /// メインスレッドに渡すためのクラス
    /// </summary>
    [Serializable]
    public abstract class EventData
    {
        /// <summary>
        /// Logに出力するための文字列作成処理
        /// </summary>
        /// <returns>Logに出力する文字列</returns>
        public abstract Log.LogCategory[] ToLogString();

        /// <summary>
        /// このオブジェクトを継承したクラスはこのクラスのメソッド・プロパティを使うことは禁じる
        /// </summary>
        protected EventData()
        {
        }

    }
}
