using System;
using System.Windows;

using System.Windows.Media.Imaging;

namespace MeasurementManager
{
  #region 大域
  /// <summary>
  /// 大域変数
  /// </summary>
  public class Global
  {
    /// <summary>
    /// The path is resolved as a relative URI. EndInit loads the image, so a missing file surfaces
    /// here rather than when the image is first drawn.
    /// </summary>
    public static BitmapImage GetImage(String FileName)
    {
      BitmapImage image = new BitmapImage();
      image.BeginInit();
      image.UriSource = new Uri(FileName, UriKind.Relative);
      image.EndInit();
      return image;
    }      

	#region 画面ID
	/// <summary>
	/// 画面ID
	/// </summary>
	public enum MODE{
		
		/// <summary>
		/// メイン
		/// </summary>
		MAIN = 0,
		
		/// <summary>
		/// モニタ
		/// </summary>
		MONITOR,
		
		/// <summary>
		/// 係数
		/// </summary>
		COEFFICIENT,
		
		/// <summary>
		/// 判定
		/// </summary>
		THRESHOLD,
		
		/// <summary>
		/// 接続
		/// </summary>
		CONNECTION,
		
		/// <summary>
		/// システム
		/// </summary>
		SYSTEM,
		
		/// <summary>
		/// 履歴
		/// </summary>
		HISTORY,
		/// <summary>
		/// メッセージ表示画面
		/// </summary>
		MESSAGE_CAPTION,
	};
	#endregion

	#region 言語
	/// <summary>
	/// 言語
	/// </summary>
	public enum LANGUAGE {
		
		/// <summary>
		/// 日本語
		/// </summary>
		JAPANESE = 0,

    /// <summary>
    /// English
    /// </summary>
    ENGLISH = 1,
	};
	#endregion
	
	#region トルク単位
    /// <summary>
    /// トルク単位
    /// </summary>
    public enum TORQU_UNIT {

      /// <summary>
      /// Nm
      /// </summary>
      NM = 0,

      /// <summary>
      /// cNm
      /// </summary>
      CNM = 1,

      /// <summary>
      /// lbfIn
      /// </summary>
      LBF_IN = 2,

      /// <summary>
      /// kgfcm
      /// </summary>
      KGF_CM = 3,
    };

    /// <summary>
    /// Display labels indexed by TORQU_UNIT. They must stay in the same order as the enum and as
    /// the rows of the Define torque tables.
    /// </summary>
    public static string[] TORQU_UNIT_STR
        = { "Nm",     "cNm",  "lbf・in",  "kgf・cm"};

    /// <summary>
    /// The same units written in the form used on the communication side, with "*" in place of the
    /// middle dot. They share the TORQU_UNIT order.
    /// </summary>
    public static string[] TORQU_UNIT_COMM
        = { "N*m",     "cN*m",  "lbf*in",  "kgf*cm"};

    /// <summary>
    /// 単位の桁数で切り捨て。6桁で丸めてから切り捨てるので、1.005 * 1000 = 1004.999… のような
    /// 浮動小数の誤差で最下位の桁を落とさない
    /// </summary>
    public static double TruncateTorque(double value, TORQU_UNIT unit)
    {
      return Math.Truncate(Math.Round(value * Define.TORQUE_LOWER_CALC[(int)unit], 6)) / Define.TORQUE_LOWER_CALC[(int)unit];
    }
    #endregion

    #region 判定方法
    /// <summary>
    /// 判定方法
    /// </summary>
    public enum MEASUREMENT_METHOD
    {

      /// <summary>
      /// 時間
      /// </summary>
      TIME = 0,

      /// <summary>
      /// シグナル
      /// </summary>
      SIGNAL = 1
    }; 

    /// <summary>
    /// Indexed by MEASUREMENT_METHOD and aligned with the rows of Define.MEASUREMENT_LIMIT_RANGE,
    /// so TIME is limited to 0 to 9.99 sec and SIGNAL to 0 to 60000.
    /// </summary>
    public static string[] MEASUREMENT_METHOD_STR
        = { "TIME", "SIGNAL"};   

    public static string[] MEASUREMENT_METHOD_UNIT_STR
        = { "sec", "signal" };   
    #endregion
  }  
  #endregion
	
	#region 画面別テキスト管理クラス
	/// <summary>
	/// 画面別テキスト管理クラス
	/// </summary>
	public class TextKey {
		
		#region プロパティ
		/// <summary>
		/// 画面識別ID
		/// </summary>
		public Global.MODE ScreenID { get; set; }

		/// <summary>
		/// コントロールID
		/// </summary>
		public string ContlorID { get; set; }

		/// <summary>
		/// モード
		/// </summary>
		public string Mode { get; set; }


		/// <summary>
		/// 対象プロパティ
		/// </summary>
		public TEXT Target { get; set; }

		/// <summary>
		/// 対象プロパティの種類
		/// </summary>
		public enum TEXT
		{
			/// <summary>
			/// テキスト プロパティ
			/// </summary>
			TEXT,
			/// <summary>
			/// ツールチップ プロパティ
			/// </summary>
			TOOLTIP
		}
		#endregion


		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TextKey()
		{
			// Empty strings rather than null are used, so GetHashCode and Equals can call members
			// on them without a null check.
			this.ScreenID = Global.MODE.MAIN;
			this.ContlorID = "";
			this.Mode = "";
			this.Target = TEXT.TEXT;
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="screenid">画面ID</param>
		/// <param name="controlid">コントロールID</param>
		/// <param name="target">対象プロパティ</param>
		/// <param name="mode">モード</param>
		public TextKey(Global.MODE screenid, string controlid, TEXT target = TEXT.TEXT, string mode = "")
		{
			this.ScreenID = screenid;
			this.ContlorID = controlid;
			this.Target = target;
			this.Mode = mode;
		}
		#endregion


		#region パブリックメソッド
		/// <summary>
		/// Hashes all four fields that Equals compares, so a TextKey can serve as a dictionary key.
		/// ContlorID and Mode must not be null, or this method throws.
		/// </summary>
		public override int GetHashCode()
		{
			return ScreenID.GetHashCode() ^ ContlorID.GetHashCode() ^ Mode.GetHashCode() ^ Target.GetHashCode();
		}

		/// <summary>
		/// Equal only when the screen, control ID, mode and target all match. A derived type still
		/// passes the "as" cast and is compared field by field.
		/// </summary>
		public override bool Equals(object obj)
		{
			// null、同じクラスでなければ False
			var key = obj as TextKey;
			if (key == null)
			{
				return false;
			}

			// 画面ID、コントロールID、モード、対象プロパティが一致するかを示す値を返す
			return (this.ScreenID == key.ScreenID &&
					this.ContlorID == key.ContlorID &&
					this.Mode == key.Mode &&
					this.Target == key.Target);
		}
		#endregion
	}
	#endregion

	#region メッセージ辞書表示メッセージキー管理クラス
	/// <summary>
	/// メッセージ辞書表示メッセージキー管理クラス
	/// </summary>
	public class MessageKey
	{
		#region プロパティ
		/// <summary>
		/// 画面識別ID
		/// </summary>
		public Global.MODE ScreenID { get; set; }

		/// <summary>
		/// メッセージID
		/// </summary>
		public string MessageID { get; set; }

		/// <summary>
		/// メッセージボックスのアイコン
		/// </summary>
		public MessageBoxImage Mode { get; set; }


		/// <summary>
		/// 対象プロパティ
		/// </summary>
		public BOX Target { get; set; }

		/// <summary>
		/// 対象プロパティの種類
		/// </summary>
		public enum BOX
		{
			/// <summary>
			/// テキスト プロパティ
			/// </summary>
			TEXT,
			/// <summary>
			/// キャプション プロパティ
			/// </summary>
			CAPTION
		}
		#endregion


		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MessageKey()
		{
			this.ScreenID = Global.MODE.MAIN;
			this.MessageID = "";
			this.Mode = MessageBoxImage.None;
			this.Target = BOX.TEXT;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="screenid">画面ID</param>
		/// <param name="messageid">メッセージID</param>
		/// <param name="mode">モード</param>
		/// <param name="target">対象プロパティ</param>
		public MessageKey(Global.MODE screenid, string messageid, MessageBoxImage mode, BOX target = BOX.TEXT)
		{
			this.ScreenID = screenid;
			this.MessageID = messageid;
			this.Mode = mode;
			this.Target = target;
		}
		#endregion


		#region パブリックメソッド
		/// <summary>
		/// Hashes the same four fields that Equals compares. A null MessageID throws here.
		/// </summary>
		public override int GetHashCode()
		{
			return ScreenID.GetHashCode() ^ MessageID.GetHashCode() ^ Mode.GetHashCode() ^ Target.GetHashCode();
		}

		/// <summary>
		/// The icon (Mode) is part of the key, so the same message ID with a different
		/// MessageBoxImage is treated as a separate entry.
		/// </summary>
		public override bool Equals(object obj)
		{
			// null、同じクラスでなければ False
			var key = obj as MessageKey;
			if (key == null)
			{
				return false;
			}

			// 画面ID、メッセージID、モード、対象プロパティが一致するかを示す値を返す
			return (this.ScreenID == key.ScreenID &&
					this.MessageID == key.MessageID &&
					this.Mode == key.Mode &&
					this.Target == key.Target);
		}
		#endregion
	}
	#endregion

}
