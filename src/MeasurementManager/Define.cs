using System;

namespace MeasurementManager
{
  #region 定数
  /// <summary>
  /// 定数
  /// </summary>
  static class Define
  {
    #region エラー
    //--入力テキストボックスの上限下限値
    /// <summary>
    /// 下限値：係数
    /// </summary>
    public const int COEFFICIENT_LOWER = 10;

    /// <summary>
    /// 上限値：係数
    /// </summary>
    public const int COEFFICIENT_UPPER = 1;

    /// <summary>
    /// 下限値：判定時間
    /// </summary>
    public const int TIME_LOWER = 2;

    /// <summary>
    /// 上限値：判定時間
    /// </summary>
    public const int TIME_UPPER = 1;

    /// <summary>
    /// 上限値：電流値
    /// </summary>
    public const int CURRENT_UPPER = 5;

    /// <summary>
    /// 下限値：電流値
    /// </summary>
    public const int CURRENT_LOWER = 3;
    #endregion

    #region アプリケーション
    /// <summary>
    /// ミリ秒
    /// </summary>
    public const int MM_SEC = 1000;

    /// <summary>
    /// 時分秒時：途中計算時
    /// </summary>
    public const int DEF_HOUR = 0;

    /// <summary>
    /// 時分秒分：途中計算時
    /// </summary>
    public const int DEF_MIN = 0;

    /// <summary>
    /// 時分秒秒：途中計算時
    /// </summary>
    public const int DEF_SEC = 0;

    /// <summary>
    /// 以降に日付を１日進める
    /// </summary>
    public const int ADD_DAY = 1;

    /// <summary>
    /// 日時：桁数
    /// </summary>
    public const int DATETIME_LENGTH = 23;

    /// <summary>
    /// 履歴画面：表示最大数
    /// </summary>
    public const int HISTORY_DATA_COUNT = 9;

    /// <summary>
    /// 判定データ数初期値
    /// </summary>
    public const int DEF_COUNT = 99;

    /// <summary>
    /// 係数データ：データ数：下限値
    /// </summary>
    public const int COEFFICIENT_COUNT_LOWER = 0;
    #endregion

	#region 値域
	/// <summary>
	/// Comモジュール数下限値
	/// </summary>
	public const int COM_LOWER = 1;

	/// <summary>
	/// Comモジュール数上限値
	/// </summary>
	public const int COM_UPPER = 50;

    /// <summary>
    /// ポート番号の下限値
    /// </summary>
    public const int PORT_LOWER_VALUE = 0;    

    /// <summary>
    /// ポート番号の上限値
    /// </summary>
    public const int PORT_UPPER_VALUE = 65535;

    /// <summary>
    /// 電流値：下限値
    /// </summary>
    public const int CURRENT_LOWER_VALUE = 1;

    /// <summary>
    /// 電流値：上限値
    /// </summary>
    public const int CURRENT_UPPER_VALUE = 99999;

    /// <summary>
    /// 係数データ：下限値
    /// </summary>
    public const Double COEFFICIENT_LOWER_VALUE = 0.0000000001;

    /// <summary>
    /// 係数データ：上限値
    /// </summary>
    public const Double COEFFICIENT_UPPER_VALUE = 9.9999999999;

    /// <summary>
    /// トルク単位別の下限値・上限値
    /// </summary>
    public static double[,] TORQU_LIMIT_RANGE
        = new double[,] 
        { { -8.0, 8.0   },
          { -800.0, 800.0 },
          { -82.0, 82.0 },
          { -71.0, 71.0 } };

    /// <summary>
    /// Each row matches the numeric limits in TORQU_LIMIT_RANGE and is indexed by TORQU_UNIT.
    /// Digits after the point follow TORQUE_LOWER, for example cNm gives "-800.0" with one decimal.
    /// </summary>
    public static string[,] TORQU_LIMIT_RANGE_STR
        = new string[,] 
        { { "-8.000"   , "8.000"    },
          { "-800.0"  , "800.0"   },
          { "-82.00" , "82.00"  },
          { "-71.00" , "71.00"  } };

    /// <summary>
    /// トルク単位上限値  Nm = N * m
    /// </summary>
    public static int[] TORQUE_UPPER
        = { 1, 3, 2, 2 }; //(小数点以下の桁数)

    /// <summary>
    /// トルク単位下限値
    /// </summary>
    public static int[] TORQUE_LOWER
        = { 3, 1, 2, 2 }; //(小数点以下の桁数)

    /// <summary>
    /// Equals 10 raised to TORQUE_LOWER for each unit, for example 3 decimals gives 1000.0, so a
    /// value scaled by it becomes an integer count of the smallest step. Keep the two arrays in
    /// step with each other.
    /// </summary>
    public static double[] TORQUE_LOWER_CALC
        = { 1000.0, 10.0, 100.0, 100.0 };

    /// <summary>
    /// トルク値：下限値
    /// </summary>
    public const Double TORQUE_LOWER_VALUE = 0.0;
    /// <summary>
    /// トルク値：上限値
    /// </summary>
    public const Double TORQUE_UPPER_VALUE = 999.999;

    /// <summary>
    /// 判定通過トルクの単位下限値
    /// </summary>
    public const Double TORQUE_UNIT_LOWER_VALUE = 0.001;

    /// <summary>
    /// 判定通過トルクの単位上限値
    /// </summary>
    public const Double TORQUE_UNIT_UPPER_VALUE = 99.999;

    /// <summary>
    /// 判定時間：下限値
    /// </summary>
    public const Double TIME_LOWER_VALUE = 0.0;

    /// <summary>
    /// 判定時間：上限値
    /// </summary>
    public const Double TIME_UPPER_VALUE = 9.99;

    /// <summary>
    /// 判定シグナル：下限値
    /// </summary>
    public const Double SIGNAL_LOWER_VALUE = 0.0;

    /// <summary>
    /// 判定シグナル：上限値
    /// </summary>
    public const Double SIGNAL_UPPER_VALUE = 60000.0;

    /// <summary>
    /// 判定方法別の下限値・上限値
    /// </summary>
    public static double[,] MEASUREMENT_LIMIT_RANGE
        = new double[,] 
        { { 0.0, 9.99},
          { 0.0, 60000.0 } };
    #endregion

    #region 通信
    /// <summary>
    /// 通信：Ch数
    /// </summary>
    public const int CH_COUNT = 30;

    /// <summary>
    /// 通信：スレッドスリープ値
    /// </summary>
    public const int TIME_SPAN = 50;

    /// <summary>
    /// 通信：アッセンブリー装置受信データバイト数上限値
    /// </summary>
    public const int DATA_LENGTH = 21;

    /// <summary>
    /// 通信：CAN
    /// </summary>
    public const byte CAN = 0x18;

    /// <summary>
    /// 通信：SPACE
    /// </summary>
    public const byte SPACE = 0x20;

    /// <summary>
    /// 通信：SO
    /// </summary>
    public const byte SO = 0x0E;

    /// <summary>
    /// 通信：＋
    /// </summary>
    public const byte PLUS = 0x2b;

    /// <summary>
    /// 通信：－
    /// </summary>
    public const byte MINUS = 0x2D;

    /// <summary>
    /// 通信：０
    /// </summary>
    public const byte ZERO = 0x30;

    /// <summary>
    /// 通信：９
    /// </summary>
    public const byte NINE = 0x39;

    /// <summary>
    /// 通信：.
    /// </summary>
    public const byte DOT = 0x2E;

    /// <summary>
    /// 通信：SI
    /// </summary>
    public const byte SI = 0x0F;

    /// <summary>
    /// 通信：N
    /// </summary>
    public const byte UNIT_N = 0x4E;

    /// <summary>
    /// 通信：*
    /// </summary>
    public const byte UNIT_ASTERISK = 0x2A;

    /// <summary>
    /// 通信：m
    /// </summary>
    public const byte UNIT_M = 0x6D;

    /// <summary>
    /// 通信：CR
    /// </summary>
    public const byte CR = 0x0D;

    /// <summary>
    /// 通信：C
    /// </summary>
    public const byte C = 0x43;

    /// <summary>
    /// 通信：H
    /// </summary>
    public const byte H = 0x48;

    /// <summary>
    /// 通信：値 １ byte
    /// </summary>
    public const int ONE = 1;

    /// <summary>
    /// 通信：値 30 byte
    /// </summary>
    public const int THIRTY = 30;

    /// <summary>
    /// 通信：値 FF
    /// </summary>
    public const int FF = 0xFF;

    /// <summary>
    /// 通信：：
    /// </summary>
    public const byte COLON = 0x3A;

    /// <summary>
    /// 通信：-
    /// </summary>
    public const byte HYPHEN = 0x2D;

    /// <summary>
    /// 通信：,
    /// </summary>
    public const byte COMMA = 0x2C;

    /// <summary>
    /// 通信：[LF]
    /// </summary>
    public const byte LF = 0x0A;

    /// <summary>
    /// 通信：[NULL]
    /// </summary>
    public const byte NULL = 0x0;
    #endregion

    #region 通信タイトル部地
    /// <summary>
    /// Field widths in bytes for the parts of a received record, in the order channel, AD, time,
    /// signal.
    /// </summary>
    public const int CHANNEL_LENGTH = 2;
    public const int AD_LENGTH = 4;
    public const int TIME_LENGTH = 4;
    public const int SIGNAL_LENGTH = 5;

    #endregion

    /// <summary>
    /// TORQU_LIMIT_RANGE・MEASUREMENT_LIMIT_RANGE の列
    /// </summary>
    public enum RANGE
    {
      LOWER = 0,
      UPPER = 1
    }
  }
  #endregion
}
