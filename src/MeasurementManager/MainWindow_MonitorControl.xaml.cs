/*
 * Shows one tightening measurement on the monitor screen, judges it against the channel's limits
 * and records the result. The parent window hands each reading to ValueSet, which checks the
 * channel, formats torque and time, and passes them to JudgeSet. JudgeSet colours the torque, time
 * and overall indicators, always appends a row to the daily CSV through FileWrite, and also writes
 * a separate history file through AutoFileWrite when History_Output is on. All settings, logging
 * and screen switching go through ParentWindow and its SysFile, while label text comes from
 * LanData, whose Target section is switched and restored around lookups.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;

namespace MeasurementManager
{
	/// <summary>
	/// MonitorControl.xaml の相互作用ロジック
	/// </summary>
	public partial class MonitorControl : UserControl
	{
		/// <summary>
		/// Source of the SysFile settings, the log writers and UpdateType; it is dereferenced
		/// without a null check, so it must be assigned before the control first becomes visible or
		/// receives data.
		/// </summary>
		public MainWindow ParentWindow;
		public LanguageSetting LanData;

		/// <summary>
		/// True until the first time the control is shown, so labels, tooltips and icons load once
		/// rather than on every visibility change.
		/// </summary>
		private bool IsInit = false;

        // コンストラクタ
		public MonitorControl()
		{
			this.InitializeComponent();

			// Set only after InitializeComponent, so the named labels and buttons exist before the
			// first visibility handler uses them.
			this.IsInit = true;
		}

        // 表示状態が変更された場合の初期化
		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// IsVisibleChanged fires on both show and hide; the Visibility check keeps the
			// one-time setup to a show.
			if (this.IsInit && this.Visibility == System.Windows.Visibility.Visible)
			{
				// GetWindowText and GetTooltipText resolve keys within the section chosen by
				// Target, so it must be set to MONITOR before the lookups below.
				LanData.Target = Global.MODE.MONITOR;
				// ラベル初期化
				WorkChannel.Content = LanData.GetWindowText("WORK_CHANNEL");

				Torque.Content = LanData.GetWindowText("OUTPUT_TORQUE");
				JudgeText.Content = LanData.GetWindowText("JUDGE");

                // ボタンのツールチップ初期化
                ConversionButton.ToolTip = LanData.GetTooltipText("COEFFICIENT_BUTTON", "");
                ThresholdButton.ToolTip = LanData.GetTooltipText("THRESHOLD_BUTTON", "");
                ConnectionButton.ToolTip = LanData.GetTooltipText("CONNECTION_BUTTON", "");
                SettingButton.ToolTip = LanData.GetTooltipText("SYSTEM_BUTTON", "");
                HistoryButton.ToolTip = LanData.GetTooltipText("HISTORY_BUTTON", "");

                ConversionImage.Source = Global.GetImage("../Resources/check_mini.png");
				ThresholdImage.Source = Global.GetImage("../Resources/check_setting_mini.png");
				ConnectionImage.Source = Global.GetImage("../Resources/connect_mini.png");
				SettingImage.Source = Global.GetImage("../Resources/setting_mini2.png");
				HistoryImage.Source = Global.GetImage("../Resources/detail_mini.png"); 

				// Cleared so later shows skip the label and image loading and only refresh the
				// units below.
				this.IsInit = false;
			}

			// 常にトルクの単位とモードは確認
			this.TorqueUnit.Content = Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit];
            // Both the time caption and the signal caption are passed to the parent, which
            // supplies the one that is shown.
            this.ThreadTime.Content = ParentWindow.SelectByMeasurementMethod(LanData.GetWindowText("SCREW_TIME"), LanData.GetWindowText("SCREW_SIGNAL"));
			this.TimeUnit.Content = Global.MEASUREMENT_METHOD_UNIT_STR[(int)ParentWindow.SysFile.MesurementMethod];
		}

        // 換算ボタンクリック
		private void ConversionButton_Click(object sender, RoutedEventArgs e)
		{
			// Each button handler only asks the parent to switch to another mode screen; this
			// control does no work of its own for them.
			this.ParentWindow.UpdateType(Global.MODE.COEFFICIENT);
		}

        // 閾値変更ボタンクリック
		private void ThresholdButton_Click(object sender, RoutedEventArgs e)
		{
			this.ParentWindow.UpdateType(Global.MODE.THRESHOLD);
		}

        // 接続設定ボタンクリック
		private void ConnectionButton_Click(object sender, RoutedEventArgs e)
		{
			this.ParentWindow.UpdateType(Global.MODE.CONNECTION);
		}

        // 履歴ボタンクリック
		private void HistoryButton_Click(object sender, RoutedEventArgs e)
		{
			this.ParentWindow.UpdateType(Global.MODE.HISTORY);
		}

        // 各種設定ボタンクリック
		private void SettingButton_Click(object sender, RoutedEventArgs e)
		{
			this.ParentWindow.UpdateType(Global.MODE.SYSTEM);
		}

        // 画面へのモニターデータ表示
		public void ValueSet(Object obj)
		{
            // Input of any other type is ignored without a message.
            if (!(obj is CurrentModuleData)) return;
            // All later reads use the Clone result rather than the object the caller passed in.
            CurrentModuleData data = (CurrentModuleData)(((CurrentModuleData)obj).Clone());

			// Analyzerの返答データのチェック
			int Ch = data.CH; //CH値

            // チャンネル未設定の場合はメッセージを表示して抜ける
            if (this.ParentWindow.SysFile.Channel[Ch - 1].Update_Time == "")
            {
                // CH is one-based while the Channel array is zero-based, so CH 3 reads Channel[2];
                // an empty Update_Time counts as an unconfigured channel, and MessageStop stays
                // raised only while the modal box is open, with nothing judged or written for that
                // reading.
                this.ParentWindow.MessageStop = true;
                MessageBox.Show(LanData.GetMessageText("NOT_CHANNEL_SETTING", MessageBoxImage.Exclamation),
                        LanData.GetMessageCaption(MessageBoxImage.Exclamation), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.ParentWindow.MessageStop = false;
                return;
            }

            // 換算値トルク値を取得
            double torque_value = Global.TruncateTorque(data.GetTorque(this.ParentWindow.SysFile.Channel[Ch - 1].coefficient),
                                                        this.ParentWindow.SysFile.TorquUnit);

            // 変換後時間値取得(回転信号はそのままの数値)
            double time_value = data.GetConvertedTime();

			//モニター部分のデータ表示
			WorkChannelValue.Content = data.CH;
            // Above TORQUE_UPPER_VALUE the display reads "OF", but the numeric value is still
            // judged and logged.
            if (torque_value > Define.TORQUE_UPPER_VALUE)
            {
                TorqueValue.Content = "OF";
            }
            else
            {
                TorqueValue.Content = torque_value.ToString("F3");
            }
			TimeValue.Content = data.TimeText;

            // The truncated torque, not the raw reading, is what gets judged and written to the
            // files.
            JudgeSet(Ch, this.ParentWindow.SysFile.Channel[Ch - 1], torque_value, time_value);
            //メッセージログ表示
            LogText.Content = string.Format("{0} {1}", DateTime.Now.ToString(), data.GetStrData());
        }

        // 判定結果セット
        private void JudgeSet(int channel_num, Channel channel, double torque_value, double time_value)
        {
            // 判定色
            // OK色 RGB(0,176,239) #FF00B0EF
            Brush ok = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0xB0, 0xEF));
            // NG色 RGB(255,0,0) #FFFF0000
            Brush ng = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));

            // トルク値判定
            bool torque_judge_result = false;
            // 時間／回転信号判定
            bool time_judge_result = false;

            // トルク値判定
            if (torque_value >= channel.torque_lower && torque_value <= channel.torque_upper)
            {
                // Both limits are inclusive: with torque_lower 1.0 and torque_upper 2.0, a torque
                // of 2.0 is OK and 2.001 is NG; the time check below follows the same rule.
                torque_judge_result = true;
                this.TorqueJudgeColor.Background = ok;
            }
            else
            {
                this.TorqueJudgeColor.Background = ng;
            }

            // 時間判定
            if (time_value >= channel.time_lower && time_value <= channel.time_upper)
            {
                time_judge_result = true;
                this.TimeJudgeColor.Background = ok;
            }
            else
            {
                this.TimeJudgeColor.Background = ng;
            }

            // 総合判定
            if (torque_judge_result == true && time_judge_result == true)
            {
                // OK only when both the torque and the time pass; a single failure makes the
                // overall result NG.
                this.JudgeResult.Content = "OK";
                this.JudgeColor.Background = ok;
            }
            else
            {
                this.JudgeResult.Content = "NG";
                this.JudgeColor.Background = ng;
            }

            // The daily CSV is written for every judged reading, while the separate history file
            // depends on the History_Output setting.
            FileWrite(channel_num, channel, torque_value, time_value, torque_judge_result, time_judge_result);

            if (this.ParentWindow.SysFile.History_Output)
            {
                // 履歴ファイル自動出力
                AutoFileWrite(channel_num, channel, torque_value, time_value, torque_judge_result, time_judge_result);
            }
        }

        // 判定出力ファイル作成(自動作成)
        private void FileWrite(int channel_num, Channel channeldata, double torque_value, double time_value, bool torque_judge, bool time_judge)
        {
            // 出力位置取得(カレントディレクトリ/Data/日付.csv)
            string path = Directory.GetCurrentDirectory();
            // The folder is relative to the process's current directory, so the output location
            // follows whatever directory the program is started in.
            path += "\\Data";

            // Dataフォルダが無ければ作成する
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

			// One file per calendar day, for example Data\TighteningHistory_20240105.csv;
			// FileMode.Append adds a row each time and never writes a header.
			path = string.Format("{0}\\TighteningHistory_{1}.csv", path, DateTime.Now.ToString("yyyyMMdd"));

            // 判定出力ログ出力
            ParentWindow.CommandLogWrite("締付け判定実行", path);

            //ファイルストリーム
            FileStream fs = null;

            try
            {
                // 判定出力ファイルを開く
                fs = new FileStream(path, FileMode.Append);

                // This file stamps rows with a fixed yyyy/MM/dd HH:mm:ss.fff format, while
                // AutoFileWrite uses the culture's default date format.
                string write_date = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
				string write_channel = channel_num.ToString();
                string tmp_torque = torque_value.ToString("F3");
				string torque_unit = Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit];
				string mesurement_method = Global.MEASUREMENT_METHOD_STR[(int)ParentWindow.SysFile.MesurementMethod];
                // Over-range torque is written as "OF", as on screen, although the judgment still
                // used the number.
                if (torque_value > Define.TORQUE_UPPER_VALUE)
                {
                    tmp_torque = "OF";
                }
                string torque_judge_result = Convertbool(torque_judge);

                // 時間に対する書き込みの時だけ文字列表示する
                string tmp_time = "";
                // A rotation-signal count keeps its default formatting, while a time is rounded to
                // two decimals, so 1.236 becomes "1.24"; torque above uses three, so 12.3456
                // becomes "12.346".
                if (ParentWindow.SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.SIGNAL)
                {
                    tmp_time = time_value.ToString();
                }
                else
                {
                    tmp_time = time_value.ToString("F2");
                }
                string time_judge_result = Convertbool(time_judge);

                // Passing both results gives NG if either one failed, matching the overall
                // judgment shown on screen.
                string total_judge_result = Convertbool(torque_judge, time_judge);

                // 2013.10.02 時間／回転信号判定に対する追加
                string[] writebuffer = { write_date,
                                       write_channel,
                                       tmp_torque,
                                       torque_unit,
                                       torque_judge_result,
                                       tmp_time,
                                       mesurement_method, 
                                       time_judge_result,
                                       total_judge_result };

                // string型の配列データをCSV形式に変換する
                string write_buffer = string.Join(",", writebuffer);

                // 書き込み(UTF-8でエンコードされます)
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    // The nine fields stay in the same order as the CreateHeader columns, so rows
                    // line up with headers used in the history files.
                    sw.WriteLine(write_buffer);
                }

                // 成功ログ出力
                string success_message = String.Format("CH:{0} 出力トルク(換算値):{1}/{2}{3}({4}～{5}) 時間／回転信号判定値:{6}/{7}{8}({9}～{10}) 総合判定:{11}",
                    write_channel, tmp_torque, torque_unit, torque_judge_result, ParentWindow.SysFile.Channel[channel_num - 1].torque_lower, ParentWindow.SysFile.Channel[channel_num - 1].torque_upper,
                    tmp_time, mesurement_method, time_judge_result, ParentWindow.SysFile.Channel[channel_num - 1].time_lower, ParentWindow.SysFile.Channel[channel_num - 1].time_upper, total_judge_result);
                // The success log repeats the written values together with the channel's lower and
                // upper limits, read again from SysFile.
                ParentWindow.SuccesLogWrite("判定データ出力", success_message);
            }
            catch (Exception ex)
            {
                // 失敗ログ出力
                string error_message = string.Format("出力位置:{0} 失敗理由:{1}", path, ex.Message);
                // Any open or write failure, such as the CSV being locked by another program, is
                // only logged, and the screen keeps its result.
                ParentWindow.ErrorLogWrite("判定データ出力失敗", error_message);
            }
            finally
            {
                //開いていたら閉じる
                if (fs != null)
                {
                    // Closing here covers the case where the stream opened but the writer was
                    // never created or threw.
                    fs.Close();
                }
            }
        }

        // 履歴ファイル出力(自動出力)
        private void AutoFileWrite(int channel_num, Channel channeldata, double torque_value, double time_value, bool torque_judge, bool time_judge)
        {
			// 設定画面で指定した出力先を取得
			string path = ParentWindow.SysFile.History_Output_Path;

			ParentWindow.CommandLogWrite("履歴ファイル(自動出力)作成実行", path);

			// With no output folder set, the history file is skipped and only an error is logged;
			// the daily CSV has already been written by then.
			if (path == "")
			{
				// 失敗ログ出力
				ParentWindow.ErrorLogWrite("履歴ファイル(自動出力)作成失敗", "ファイルパス未設定");
				return;
			}

			// Unlike the Data folder, this directory is never created; a missing one is logged as
			// an error.
			if (!Directory.Exists(path))
			{
				// 失敗ログ出力
				ParentWindow.ErrorLogWrite("履歴ファイル(自動出力)作成失敗", "指定パスディレクトリ無し");
				return;
			}

			// ファイル名作成
			path = string.Format("{0}\\TighteningHistory_{1}.csv", path, DateTime.Now.ToString("yyyyMMddHHmmssfff"));

			//ファイルストリーム
			FileStream fs = null;

			// The file name includes milliseconds, so each call normally creates a new file, which
			// is why the header and then one row are written each time.
			try
			{
				// 判定出力ファイルを開く
				fs = new FileStream(path, FileMode.Append);

                // ヘッダー情報取得
                string[] tmp_header = CreateHeader(ParentWindow.Lanfile);
                string write_header = string.Join(",", tmp_header);

				// The date uses the current culture's default format, unlike the fixed format in
				// FileWrite.
				string write_date = DateTime.Now.ToString();
				string write_channel = channel_num.ToString();
				string tmp_torque = torque_value.ToString("F3");
				string torque_unit = Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit];
				string mesurement_method = Global.MEASUREMENT_METHOD_STR[(int)ParentWindow.SysFile.MesurementMethod];
				if (torque_value > Define.TORQUE_UPPER_VALUE)
				{
					tmp_torque = "OF";
				}
				string torque_judge_result = Convertbool(torque_judge);

                // 時間に対する書き込みの時だけ文字列表示する
                string tmp_time = "";
                if (ParentWindow.SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.SIGNAL)
                {
                    tmp_time = time_value.ToString();
                }
                else
                {
                    tmp_time = time_value.ToString("F2");
                }
                string time_judge_result = Convertbool(time_judge);

				string total_judge_result = Convertbool(torque_judge, time_judge);

                string[] writebuffer = { write_date ,
                                       write_channel ,
                                       tmp_torque ,
                                       torque_unit ,
                                       torque_judge_result ,
                                       tmp_time ,
                                       mesurement_method , 
                                       time_judge_result , 
                                       total_judge_result };

				// string型の配列データをCSV形式に変換する
				string write_buffer = string.Join(",", writebuffer);

				// 書き込み(UTF-8でエンコードされます)
				using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
				{
                    // ヘッダー書き込み
                    sw.WriteLine(write_header);

					// Each history file holds exactly one header line followed by one data row.
					sw.WriteLine(write_buffer);
				}

				// 成功ログ出力
				string success_message = String.Format("CH:{0} 出力トルク(換算値):{1}/{2}{3}({4}～{5}) 時間／回転信号判定値:{6}/{7}{8}({9}～{10}) 総合判定:{11}",
					write_channel, tmp_torque, torque_unit, torque_judge_result, ParentWindow.SysFile.Channel[channel_num - 1].torque_lower, ParentWindow.SysFile.Channel[channel_num - 1].torque_upper,
					tmp_time, mesurement_method, time_judge_result, ParentWindow.SysFile.Channel[channel_num - 1].time_lower, ParentWindow.SysFile.Channel[channel_num - 1].time_upper, total_judge_result);
				ParentWindow.SuccesLogWrite("履歴ファイル(自動出力)成功", success_message);
			}
			catch (Exception ex)
			{
				// 失敗ログ出力
				string error_message = string.Format("出力位置:{0} 失敗理由:{1}", path, ex.Message);
				ParentWindow.ErrorLogWrite("履歴ファイル(自動出力)作成失敗", error_message);
			}
			finally
			{
				//開いていたら閉じる
				if (fs != null)
				{
					fs.Close();
				}
			}
		}

        private string Convertbool(params bool[] result)
        {
            // Starts as OK and turns NG on the first false value; Convertbool(true, false) gives
            // "NG", and calling it with no arguments gives "OK".
            string output_result = "OK";

            foreach (bool b in result)
            {
                if (!b)
                {
                    output_result = "NG";
                }
            }

            return output_result;
        }

        // 履歴ヘッダ作成
        private string[] CreateHeader(LanguageSetting LanData)
        {
			// Header keys are looked up in the HISTORY section, so Target is switched here and set
			// back to MONITOR before returning.
			this.LanData.Target = Global.MODE.HISTORY;

            // 保存日時
            string tmp_savedate = this.LanData.GetWindowText("DATE_TIME");

            // チャンネル
            string tmp_ch = this.LanData.GetWindowText("CHANNEL");

            // トルク換算値
            string tmp_tcoefficient = this.LanData.GetWindowText("TORQUE_COEFFICIENT");

            // トルク単位
            string tmp_tunit = this.LanData.GetWindowText("TORQUE_UNIT");

            // トルク値判定
            string tmp_tjudge = this.LanData.GetWindowText("TORQUE_RESULT");

            // 締付け時間/回転信号
            string tmp_time = this.LanData.GetWindowText("TIME");

            // 測定方式
            string tmp_measure = this.LanData.GetWindowText("MEASUREMENT_METHOD");

            // 時間／回転信号判定
            string tmp_timejudge = this.LanData.GetWindowText("TIME_RESULT");

            // 合格判定結果
            string tmp_judge = this.LanData.GetWindowText("TOTAL_RESULT");

            string[] header = { tmp_savedate, tmp_ch, tmp_tcoefficient, tmp_tunit, tmp_tjudge, tmp_time, tmp_measure, tmp_timejudge, tmp_judge };

            // Matches any run of whitespace, including tabs and line breaks, so every run
            // collapses to a single space.
            Regex re = new Regex(@"\s+");

            // Removes line breaks, trims the ends and collapses inner gaps, so " Torque\r\n
            // Result " becomes "Torque Result", keeping each header a single CSV field.
            for (int i = 0; i < header.Length; i++)
            {
                // 改行削除
                string s = header[i].Replace("\r\n", "");

                // (2つ以上の)空白文字を1コの空白文字に変換
                header[i] = re.Replace(s.Trim(), @" ");
            }

			// Restored so that later label lookups on this screen read the MONITOR section again.
			this.LanData.Target = Global.MODE.MONITOR;

            return header;
        }
    }
}
