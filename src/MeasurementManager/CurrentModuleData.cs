/*
 * Parses one received measurement message into a channel, an AD value and a time, and exposes the
 * parsed values in display and derived forms. ConvertData reads the bytes from the first 'C': then
 * 'H', channel digits, ':', AD digits, '-', time digits, ',', a checksum byte, CR and LF. It adds
 * each byte from 'C' through ',' into a running sum. At the first mismatch it returns false and
 * records a position, a likely cause and a detail through CreateErrorText, IsShortData or inline
 * code. Only a full success sets CH, AD, Time and MeasurementMethod, which TimeText, GetSec,
 * GetConvertedTime and GetTorque read; GetHexData and GetStrData render the raw bytes from the
 * last call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net.Sockets;

using SysCommon;

namespace MeasurementManager
{
    /// <summary>
    /// 計測モジュールデータクラス
    /// </summary>
    class CurrentModuleData : CommandBasic, ICloneable
    {
        #region フィールド

        /// <summary>
        /// 受信生データ
        /// </summary>
        private byte[] RecvByte;

        #region プロパティ

        /// <summary>
        /// 計測モジュールCH番号
        /// </summary>
        public int CH { get; private set; }

        /// <summary>
        /// AD値
        /// </summary>
        public int AD { get; private set; }

        /// <summary>
        /// 経過時間[ms]
        /// </summary>
        public int Time { get; private set; }

        /// <summary>
        /// 経過時間(グリッド表示用テキスト)[s]
        /// </summary>
        public string TimeText
        {
            get
            {
                // SIGNAL shows Time as a plain integer; any other method shows seconds with two
                // decimals from GetSec, so a quotient of 12.345 is shown as 12.35.
                if (this.MeasurementMethod == Global.MEASUREMENT_METHOD.SIGNAL)
                {
                    return this.Time.ToString("");
                }
                else
                {
                    return GetSec().ToString("F2");
                }
            }
        }

        /// <summary>
        /// 計測方式 確認
        /// </summary>
        public Global.MEASUREMENT_METHOD MeasurementMethod { get; private set; }

        /// <summary>
        /// 生データ変換失敗時の失敗箇所記録
        /// </summary>
        public string LastErrorPoint { get; private set; }

        /// <summary>
        /// 生データ変換失敗推定箇所
        /// </summary>
        public string SupposesData { get; private set; }

        /// <summary>
        /// 生データ変換失敗時のメッセージ
        /// </summary>
        public string LastErrorMsg { get; private set; }

        #endregion プロパティ

        #endregion フィールド

        #region メソッド

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CurrentModuleData()
            :base("ModuleThread", "Log")
        {
        }

        #endregion コンストラクタ

        #region CurrentModuleData 変換

        /// <summary>
        /// TCPデータを指定した構造体に変換する。
        /// </summary>
        /// <param name="data">変換TCPデータ</param>
        public bool ConvertData(object data, Global.MEASUREMENT_METHOD measurement)
        {
            // Result stays false on every early return; only the final success block sets it to
            // true.
            bool Result = false;

            if (!(data is byte[]))
            {
                // '詳細' as the error point tells ConvertFailedLog in HostModuleThread that there is
                // no byte position to report.
                LastErrorPoint = "詳細";
                SupposesData = "データ型異常";
                LastErrorMsg = string.Format("データ型 [{0}]", data.GetType());
            }
            else
            {
                int index = 0;
                byte[] TempData = (byte[])data;
                // The raw array is kept before any check, including bytes before the 'C', so
                // GetHexData and GetStrData can show it even when parsing fails.
                RecvByte = TempData;

                // Leading bytes are removed from this copied list, not from the caller's array.
                List<byte> Cut = new List<byte>();
                Cut.AddRange(TempData);

                #region ID検知
                if (Cut.Count() == 0)
                {
                    LastErrorPoint = "詳細";
                    SupposesData = "電文異常";
                    LastErrorMsg   = "検索データ無し[C]";
                    return Result;
                }
                // index stays 0 here, so each pass tests the current first byte and drops it if it
                // is not 'C'. When no 'C' exists the list empties and the call fails as having no
                // start.
                while (Cut[index] != 'C')
                {
                    Cut.RemoveAt(index);
                    if (Cut.Count() == 0)
                    {
                        LastErrorPoint = "詳細";
                        SupposesData = "電文異常";
                        LastErrorMsg   = "検索データ無し[C]";
                        return Result;
                    }
                }
                // From here TempData is the trimmed array, so every reported position counts from
                // the 'C' as position 1, not from the start of the received bytes.
                TempData = Cut.ToArray();
                int sum = 0;
                sum += TempData[index];
                ++index;
                // Each IsShortData check comes before the byte at index is read, so a truncated
                // message fails with a length error instead of an index exception.
                if (IsShortData(index, TempData))
                {
                    return Result;
                }
                // A wrong second byte records the error but does not return; with the else branch
                // skipped, the method falls through to the end and returns false.
                if (TempData[index] != 'H')
                {
                    CreateErrorText(index, "H", TempData[index]);
                }
                else
                {
                    sum += TempData[index];
                    ++index;
                #endregion ID検知

                    #region CH判定
                    string data_char = "";
                    // Reads at most Define.CHANNEL_LENGTH digits, stopping early at ':' or the end
                    // of data, and adds each digit to the sum. If more digits follow than the
                    // limit allows, the next byte is a digit and fails the ':' check below.
                    for (int i = 0; index < TempData.Length && TempData[index] != ':' && i < Define.CHANNEL_LENGTH; ++i, ++index)
                    {
                        if (TempData[index] < '0' || TempData[index] > '9')
                        {
                            CreateErrorText(index, "数値", TempData[index]);
                            return Result;
                        }
                        data_char += ((char)TempData[index]).ToString();
                        sum += TempData[index];
                    }
                    int chData;
                    // An empty digit run, as in 'CH:', fails here, as does a run too large for
                    // int. The range gives 1-based digit positions: for 'CH12:' index ends at 4,
                    // so the text is '3～4'.
                    if (!int.TryParse(data_char, out chData))
                    {
                        this.LastErrorPoint = string.Format("{0}～{1}", index + 1 - data_char.Length, index);
                        this.SupposesData = "数値変換失敗";
                        this.LastErrorMsg = string.Format("受信データ：[{0}]", data_char);
                        return Result;
                    }
                    // Valid channels run from 1 to Define.CH_COUNT inclusive; 0 is rejected.
                    if (chData < 1 || chData > Define.CH_COUNT)
                    {
                        this.LastErrorPoint = string.Format("{0}～{1}", index + 1 - data_char.Length, index);
                        this.SupposesData = "CH範囲外";
                        this.LastErrorMsg = string.Format("受信CH：[{0}]", chData);
                        return Result;
                    }
                    if (IsShortData(index, TempData))
                    {
                        return Result;
                    }
                    if (TempData[index] != ':')
                    {
                        CreateErrorText(index, "コロン(:)", TempData[index]);
                        return Result;
                    }
                    else
                    {
                        sum += TempData[index];
                        ++index;
                    #endregion CH判定

                        #region AD値判定
                        string ad_char = "";
                        // Same pattern as the channel: at most Define.AD_LENGTH digits, ended by
                        // '-'.
                        for (int i = 0; index < TempData.Length && TempData[index] != '-' && i < Define.AD_LENGTH; ++i, ++index)
                        {
                            if (TempData[index] < '0' || TempData[index] > '9')
                            {
                                CreateErrorText(index, "数値", TempData[index]);
                                return Result;
                            }
                            ad_char += ((char)TempData[index]).ToString();
                            sum += TempData[index];
                        }
                        int AD;
                        if (!int.TryParse(ad_char, out AD))
                        {
                            this.LastErrorPoint = string.Format("{0}～{1}", index + 1 - ad_char.Length, index);
                            this.SupposesData = "数値変換失敗";
                            this.LastErrorMsg = string.Format("受信データ：[{0}]", ad_char);
                            return Result;
                        }
                        if (IsShortData(index, TempData))
                        {
                            return Result;
                        }
                        if (TempData[index] != '-')
                        {
                            CreateErrorText(index, "ハイフン(-)", TempData[index]);
                            return Result;
                        }
                        else
                        {
                            sum += TempData[index];
                            ++index;
                        #endregion AD値判定

                            #region Time判定
                            string time_char = "";
                            // The digit limit depends on the method: Define.SIGNAL_LENGTH for
                            // SIGNAL, Define.TIME_LENGTH otherwise.
                            for (int i = 0; index < TempData.Length && TempData[index] != ',' && i < (measurement == Global.MEASUREMENT_METHOD.SIGNAL ? Define.SIGNAL_LENGTH : Define.TIME_LENGTH); ++i, ++index)
                            {
                                if (TempData[index] < '0' || TempData[index] > '9')
                                {
                                    CreateErrorText(index, "数値", TempData[index]);
                                    return Result;
                                }
                                time_char += ((char)TempData[index]).ToString();
                                sum += TempData[index];
                            }
                            int time;
                            if (!int.TryParse(time_char, out time))
                            {
                                this.LastErrorPoint = string.Format("{0}～{1}", index + 1 - time_char.Length, index);
                                this.SupposesData = "数値変換失敗";
                                this.LastErrorMsg = string.Format("受信データ：[{0}]", time_char);
                                return Result;
                            }
                            if (IsShortData(index, TempData))
                            {
                                return Result;
                            }
                            if (TempData[index] != ',')
                            {
                                CreateErrorText(index, "コンマ(,)", TempData[index]);
                                return Result;
                            }
                            else
                            {
                                // The ',' is the last byte added, so the sum covers 'C' through
                                // ','. For 'CH1:5-10,' it is 67+72+49+58+53+45+49+48+44 = 485
                                // before masking.
                                sum += TempData[index];

                                #region CheckSum
                                // The masked sum is compared with the single raw byte after ',',
                                // not with digit text.
                                int CalcSum = (sum & Define.FF);
                                index++;
                                if (IsShortData(index, TempData))
                                {
                                    return Result;
                                }
                                if (TempData[index] != CalcSum)
                                {
                                    // The expected and received checksums are logged in
                                    // hexadecimal.
                                    LastErrorPoint = (index + 1).ToString();
                                    SupposesData = string.Format("CheckSum異常　算出値:{0:X}", CalcSum);
                                    LastErrorMsg = string.Format("実際の受信データ：[{0:X}]", TempData[index]);
                                    return Result;
                                }
                                #endregion CheckSum

                                #region CRLF判定
                                //CR判定
                                ++index;
                                if (IsShortData(index, TempData))
                                {
                                    return Result;
                                }
                                // CR and LF must follow the checksum directly; any bytes after the
                                // LF are not examined.
                                if (TempData[index] != Define.CR)
                                {
                                    CreateErrorText(index, "CR(\r)", TempData[index]);
                                    return Result;
                                }
                                //LF判定
                                ++index;
                                if (IsShortData(index, TempData))
                                {
                                    return Result;
                                }
                                if (TempData[index] != Define.LF)
                                {
                                    CreateErrorText(index, "LF(\n)", TempData[index]);
                                    return Result;
                                }
                                //ここまで来たら正常電文データ取得成功
                                #endregion CRLF判定

                                this.CH = chData;
                                // The fields are set only here, so a failed call leaves CH, AD,
                                // Time and MeasurementMethod unchanged.
                                this.AD = AD;
                                this.Time = time;
                                this.MeasurementMethod = measurement;
                                Result = true;
                            }
                            #endregion Time判定
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// 失敗情報作成
        /// </summary>
        /// <param name="point"></param>
        /// <param name="TrueText"></param>
        /// <param name="data"></param>
        private void CreateErrorText(int point, string TrueText, byte data)
        {
            // Each byte is cast straight to a char code 0–255 for the message, and the reported
            // position is 1-based.
            string data_char = ((char)data).ToString();
            LastErrorPoint = string.Format("{0}", point + 1);
            SupposesData = string.Format("正常な場合の受信データ：{0}", TrueText);
            LastErrorMsg = string.Format("受信データ(文字変換後)：[{0}]", data_char);
        }

        /// <summary>
        /// 電文長不足判定
        /// </summary>
        /// <param name="point">参照位置</param>
        /// <param name="data">受信データ</param>
        /// <returns>true：データ不足、false：参照可能</returns>
        private bool IsShortData(int point, byte[] data)
        {
            // point is 0-based, so this passes while it is inside the array. On failure the
            // reported position is the missing byte: a 10-byte array with point 10 gives '11' and
            // a length of 10.
            if (point < data.Length)
            {
                return false;
            }
            LastErrorPoint = string.Format("{0}", point + 1);
            SupposesData = "電文長異常";
            LastErrorMsg = string.Format("受信データ長：[{0}]", data.Length);
            return true;
        }
        #endregion CurrentModuleData 変換

        #region 経過時間(秒)取得

        /// <summary>
        /// 経過時間(秒)取得
        /// 小数点第3位以下を四捨五入して小数点第2位までの秒数を取得する。
        /// </summary>
        /// <returns>経過時間(秒)</returns>
        public double GetSec()
        {
            // The division is done in decimal, so midpoints round exactly, and AwayFromZero turns
            // 12.345 into 12.35 rather than 12.34.
            return (double)Math.Round((decimal)Time / Define.MM_SEC, 2, MidpointRounding.AwayFromZero);
        }
        #endregion 経過時間(秒)取得

        #region 取得ストップウォッチデータ取得

        /// <summary>
        /// 取得ストップウォッチデータ(ms)取得
        /// </summary>
        /// <returns>取得ストップウォッチデータ(ms)</returns>
        public double GetConvertedTime()
        {
            // Same split as TimeText but numeric: the raw Time for SIGNAL, rounded seconds for any
            // other method.
            if(this.MeasurementMethod == Global.MEASUREMENT_METHOD.SIGNAL)
            {
                return this.Time;
            }
            else
            {
                return GetSec();
            }
        }
        #endregion 取得ストップウォッチデータ取得

        #region トルク値計算

        /// <summary>
        /// トルク値を計算して返す
        /// </summary>
        /// <param name="coefficient">AD → Nm変換係数</param>
        /// <returns>トルク値</returns>
        public double GetTorque(double coefficient)
        {
            // A plain linear scale with no offset; a successfully parsed AD is never negative,
            // because only digits are accepted.
            return AD * coefficient;
        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// オブジェクトをコピーする。
        /// </summary>
        /// <returns>コピーしたオブジェクト</returns>
        public object Clone()
        {
            // The copy is shallow, so a clone shares the same RecvByte array with the original.
            return this.MemberwiseClone();
        }

        #endregion ICloneable メンバ

        internal string GetHexData()
        {
            string Result = "";

            if (RecvByte != null)
            {
                // Produces hyphen-separated hex pairs such as '43-48-31'; the result is empty
                // before any ConvertData call.
                Result = BitConverter.ToString(RecvByte);
            }
            return Result;
        }

        public string GetStrData()
        {
            try
            {
                StringBuilder sb = new StringBuilder(
                                                this.RecvByte.Length);

                foreach (byte b in this.RecvByte)
                {
                    Char ch = (char)b;

                    // Control characters, including CR, LF and a checksum byte that falls in the
                    // control range, are dropped. A null RecvByte throws inside the try and yields
                    // 'Data Convert Error'.
                    if (!Char.IsControl(ch)) sb.Append(ch);
                }

                return sb.ToString();
            }
            catch (Exception)
            {
                return "Data Convert Error";
            }
        }

        #endregion メソッド
    }
}
