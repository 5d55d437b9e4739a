/*
 * Settings screen that shows the values held in the main window's SysFile and lets the user edit
 * six groups of them: equipment name, language, coefficient trial count, automatic history output,
 * torque unit and range, and measurement method. Each group is saved on its own by writing the
 * system file. Change handlers on the inputs set one pending flag per group, and ButtonImageSet
 * turns those flags into highlighted register-button images, plus a highlighted back button when
 * any group is pending. Each register handler validates its inputs, copies them into SysFile,
 * calls SysFile.Write, logs command, error or success through the main window, and clears its flag
 * only after a successful write. ParentWindow and LanData must be assigned before the control
 * first becomes visible, because the visibility handler and the click handlers use them without
 * null checks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace MeasurementManager
{
    /// <summary>
    /// AppSetControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AppSetControl : System.Windows.Controls.UserControl
    {
        // コントローラーのインスタンス
        public MainWindow ParentWindow;

        // 言語情報
        public LanguageSetting LanData;

        /// <summary>
        /// Stays true from construction until the first visible display has filled texts and
        /// combos. While it is true, ButtonImageSet forces every change flag back to false, so
        /// change events raised during that first setup never mark a group as pending.
        /// </summary>
        bool IsInit;                 //コントロール初回表示
        /// <summary>
        /// One flag per register button. Each is set by its input's change handler, cleared by its
        /// register handler after a successful write, and cleared for all groups at the end of
        /// InitControl. The back button asks for confirmation while any flag is true.
        /// </summary>
        bool MeasureChange;          // 装置名称変更
        bool LanguageChange;         // 言語設定変更
        bool CountChange;            // 係数回数設定変更
        bool OutChange;              // ファイル出力設定変更
        bool TorquRangeChange;       // トルク範囲設定変更
        bool MeasurementMethodChange; // 計測方法設定変更

        /// <summary>
        /// Last CoefficientCount text that CoefficientCount_TextChanged accepted. Invalid typing is
        /// rolled back to it, and text equal to it counts as no change.
        /// </summary>
        string LastNum ="";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AppSetControl()
        {
            // InitializeComponent runs first so the named XAML elements exist before anything
            // touches them.
            InitializeComponent();
            // IsInit true marks that the one-time label and combo setup in the visibility handler
            // has not yet run.
            IsInit = true;
            MeasureChange = false;
            LanguageChange = false;
            this.CountChange = false;
            this.OutChange = false;
            this.TorquRangeChange = false;
            this.MeasurementMethodChange = false;
        }

        /// <summary>
        /// コントロール表示切り替え処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// コントロールを表示するときの動作
        /// ・表示テキストを選択した言語でセット
        /// ・コンボボックスの中身をセット
        /// </remarks>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires both when the control is shown and when it is hidden; only
            // the shown case does any work here.
            if (this.Visibility == Visibility.Visible)
            {
                // Labels, tooltips, version text and combo item lists are filled only on the first
                // show. Every show, including the first, then calls InitControl, which reloads all
                // inputs from SysFile, so edits left unregistered are dropped.
                if (IsInit == true)
                {
                    // Target is switched to the system screen before any GetWindowText or
                    // GetTooltipText call, so the lookups below read this screen's texts.
                    LanData.Target = Global.MODE.SYSTEM;

                    LanguageSettingText.Content = LanData.GetWindowText("LANGUAGE_SETTING");
                    MeasureSettingText.Content = LanData.GetWindowText("EQUIP_NAME");
                    CoefficientCountText.Content = LanData.GetWindowText("COEFFICIENT_COUNT");
                    OutPut_File_Setting.Content = LanData.GetWindowText("AUTO_OUTPUT_SETTING");
                    OutPut_File_Notice.Content = LanData.GetWindowText("AUTO_OUTPUT_NOTICE");
                    Auto_Output.Content = LanData.GetWindowText("AUTO_OUTPUT");
                    FileOutput_Path.Content = LanData.GetWindowText("OUTPUT_PATH");
                    TorquUnitSettingText.Content = LanData.GetWindowText("UNIT_SETTING");
                    TorquRangeMessageText.Content = LanData.GetWindowText("RANGE_MESSAGE");
                    MeasurementMethodText.Content = LanData.GetWindowText("MEASUREMENT_METHOD");
                    MeasurementMethodMessageText.Content = LanData.GetWindowText("MEASUREMENT_METHOD_MESSAGE");

                    this.BackButton.ToolTip = LanData.GetTooltipText("BACK_BUTTON", "");
                    // One tooltip string is fetched once and shared by the five register images
                    // assigned below.
                    string buttonTip = LanData.GetTooltipText("REGISTER_BUTTON", "");
                    this.MeasureRegistImage.ToolTip = buttonTip;
                    this.RegistImage.ToolTip = buttonTip;
                    this.TorqueRegistImage.ToolTip = buttonTip;
                    this.HistoryRegistImage.ToolTip = buttonTip;
                    this.MeasurementMethodRegistImage.ToolTip = buttonTip;
                    // The folder icon for the path-select button is loaded here once, not in
                    // ButtonImageSet, because it never changes with the pending flags.
                    this.PathSelectImage.Source = Global.GetImage(@"../Resources/folder_mini.png");

                    // アプリケーションのバージョン取得
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    VersionText.Content = string.Format(@"Ver {0}", myAssembly.GetName().Version);

                    // The item order matters. RegistButton_Click maps index 0 to JAPANESE and
                    // index 1 to ENGLISH, and InitControl selects them the same way, so these two
                    // items must stay in this order.
                    List<string> languageItems = new List<string>();    // 言語リスト
                    // 言語リストに項目を追加する
                    languageItems.Add("日本語");
                    languageItems.Add("English");

                    LanguageSettingCombo.ItemsSource = languageItems;
                    // Cleared before filling so the combo holds one entry per TORQU_UNIT value, in
                    // Enum.GetValues order. The handlers later treat SelectedIndex as a TORQU_UNIT
                    // and as a row of TORQU_LIMIT_RANGE.
                    TorquUnitSettingValue.Items.Clear();
                    //コンボボックスに列挙型の全ての値を格納する
                    foreach (Global.TORQU_UNIT unit in Enum.GetValues(typeof(Global.TORQU_UNIT)))
                    {
                        TorquUnitSettingValue.Items.Add(Global.TORQU_UNIT_STR[(int)unit]);
                    }
                    // Filled the same way as the unit combo. MeasurementMethodRegistButton_Click
                    // casts SelectedIndex back to MEASUREMENT_METHOD, and InitControl selects
                    // index 0 for TIME and 1 for SIGNAL.
                    MeasurementMethodCombo.Items.Clear();
                    //コンボボックスに列挙型の全ての値を格納する
                    foreach (Global.MEASUREMENT_METHOD method in Enum.GetValues(typeof(Global.MEASUREMENT_METHOD)))
                    {
                        MeasurementMethodCombo.Items.Add(Global.MEASUREMENT_METHOD_STR[(int)method]);
                    }
                    // Cleared before InitControl runs, so ButtonImageSet stops forcing the flags
                    // to false. InitControl then resets every flag itself once all inputs are
                    // loaded.
                    IsInit = false;

                }
                // 初期情報設定
                InitControl();
            }
        }

        /// <summary>
        /// 戻るボタンクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// メインウィンドウのコントロールを変更する
        /// </remarks>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Any of the six pending flags means at least one group was edited but not registered.
            if (this.MeasureChange || this.LanguageChange || this.CountChange || this.OutChange || this.TorquRangeChange || this.MeasurementMethodChange)
            {
                // Cancel is both a choice and the default result, so cancelling keeps the user on
                // this screen with the edits intact. OK leaves without saving them.
                if (MessageBox.Show(this.LanData.GetMessageText("UPDATE_QUESTION", MessageBoxImage.Question),
                                    this.LanData.GetMessageCaption(MessageBoxImage.Question),
                                    MessageBoxButton.OKCancel,
                                    MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
                
            }
            // Switching to MONITOR mode writes nothing. Unregistered edits live only in the inputs
            // and are overwritten by InitControl the next time this screen is shown.
            this.ParentWindow.UpdateType(Global.MODE.MONITOR);
        }

        /// <summary>
        /// 装置名称更新ボタンクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        ///  入力された装置名称を更新して登録する
        /// </remarks>
        private void MeasureRegistButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a completely empty name is refused; a name made of spaces passes this check.
            if (this.MeasureSettingValue.Text == "")
            {
                MessageBox.Show(this.LanData.GetMessageText("NOT_EQUIPNAME_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // SysFile and the main window's name label are updated before Write. If the write
            // fails, the new name stays in memory and on screen, and MeasureChange stays true.
            this.ParentWindow.SysFile.Equip_Name = this.MeasureSettingValue.Text;
            this.ParentWindow.MachineName.Content = this.MeasureSettingValue.Text;

            // 装置名称更新ボタンクリックログ
            this.ParentWindow.CommandLogWrite("装置名称更新ボタンクリック", this.ParentWindow.SysFile.Equip_Name);

            // システムファイルのオーバーライト
            string strMessage;
            // Write takes no field argument and saves what SysFile currently holds. On failure,
            // strMessage carries the reason into the error log.
            if (this.ParentWindow.SysFile.Write(out strMessage) == false)
            {
                MessageBox.Show(this.LanData.GetMessageText("SAVE_EQUIPNAME_ERROR", MessageBoxImage.Error),
                                this.LanData.GetMessageCaption(MessageBoxImage.Error),
                                MessageBoxButton.OK, MessageBoxImage.Error);

                // 装置名称更新失敗エラーログ
                this.ParentWindow.ErrorLogWrite("装置名称更新失敗", strMessage);

                return;
            }
            // 装置名称更新成功ログ
            this.ParentWindow.SuccesLogWrite("装置名称更新", "成功");

            // Clearing the flag only after a successful write keeps the button highlighted when
            // saving fails.
            MeasureChange = false;
            ButtonImageSet();
        }

        /// <summary>
        /// 言語設定更新ボタンクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        ///  選択された言語を更新して登録する
        /// </remarks>
        private void RegistButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts from the saved language, so an index other than 0 or 1 (for example -1 with
            // nothing selected) falls through the default case and keeps it.
            Global.LANGUAGE language = ParentWindow.SysFile.Language;
            switch (LanguageSettingCombo.SelectedIndex)
            {
                case 0:
                    language = Global.LANGUAGE.JAPANESE;
                    break;
                case 1:
                    language = Global.LANGUAGE.ENGLISH;
                    break;
                default:
                    break;
            }
            // The chosen enum name is appended in brackets on a new line, for example "[ENGLISH]",
            // so the user sees which value will be stored.
            if (MessageBox.Show(this.LanData.GetMessageText("LANGUAGE_UPDATE_QUESTION", MessageBoxImage.Question) + "\n" + "[" + language + "]",
                                this.LanData.GetMessageCaption(MessageBoxImage.Question),
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            // Assigned only after OK; any other answer returns above with SysFile untouched.
            ParentWindow.SysFile.Language = language;

            // 言語設定更新ボタンクリックログ
            this.ParentWindow.CommandLogWrite("言語設定更新ボタンクリック", this.ParentWindow.SysFile.Language.ToString());

            // システムファイルのオーバーライト
            string strMessage;
            if (this.ParentWindow.SysFile.Write(out strMessage) == false)
            {
                MessageBox.Show(this.LanData.GetMessageText("SAVE_LANGUAGE_ERROR", MessageBoxImage.Error),
                                this.LanData.GetMessageCaption(MessageBoxImage.Error),
                                MessageBoxButton.OK, MessageBoxImage.Error);

                // 言語設定更新失敗エラーログ
                this.ParentWindow.ErrorLogWrite("言語設定更新失敗", strMessage);

                return;
            }
            // 言語設定更新成功ログ
            this.ParentWindow.SuccesLogWrite("言語設定更新", "成功");

            // Reached only after a successful write. The labels on this screen were set once on
            // first display and are not refreshed by this handler.
            MessageBox.Show(this.LanData.GetMessageText("LANGUAGE_UPDATE_INFO", MessageBoxImage.Information),
                            this.LanData.GetMessageCaption(MessageBoxImage.Information),
                            MessageBoxButton.OK, MessageBoxImage.Information);

            LanguageChange = false;
            ButtonImageSet();
        }

        /// <summary>
        /// 測定回数更新ボタンクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        ///  入力された測定回数を更新して登録する
        /// </remarks>
        private void TorqueRegist_Click(object sender, RoutedEventArgs e)
        {
            int iVal;
            // The count passes three checks that all show the same warning: text not empty, text
            // parses as an int, and the value is at least 1.
            if (this.CoefficientCount.Text == "")
            {
                MessageBox.Show(this.LanData.GetMessageText("SET_COEFFICIENT_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // TryParse also fails for values beyond int range, such as "99999999999", so those are
            // refused here rather than overflowing.
            if (!int.TryParse(this.CoefficientCount.Text, out iVal))
            {
                MessageBox.Show(this.LanData.GetMessageText("SET_COEFFICIENT_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Zero can be typed because CoefficientCount_TextChanged only rolls back negatives, so
            // 0 is refused here.
            if (iVal < 1)
            {
                MessageBox.Show(this.LanData.GetMessageText("SET_COEFFICIENT_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            this.ParentWindow.SysFile.Measure_Count = iVal;

            // トルク換算係数測定時試行回数更新ボタンクリックログ
            this.ParentWindow.CommandLogWrite("トルク換算係数測定時試行回数更新ボタンクリック", this.ParentWindow.SysFile.Measure_Count.ToString());

            // システムファイルのオーバーライト
            string strMessage;
            // If the write fails, the new count is already in SysFile while CountChange stays set.
            if (this.ParentWindow.SysFile.Write(out strMessage) == false)
            {
                MessageBox.Show(this.LanData.GetMessageText("SAVE_COEFFICIENT_ERROR", MessageBoxImage.Error),
                                this.LanData.GetMessageCaption(MessageBoxImage.Error),
                                MessageBoxButton.OK, MessageBoxImage.Error);

                // トルク換算係数測定時試行回数更新失敗エラーログ
                this.ParentWindow.ErrorLogWrite("トルク換算係数測定時試行回数更新失敗", strMessage);

                return;
            }
            // トルク換算係数測定時試行回数更新成功ログ
            this.ParentWindow.SuccesLogWrite("トルク換算係数測定時試行回数更新", "成功");

            CountChange = false;
            ButtonImageSet();
        }

        /// <summary>
        /// ファイル出力更新ボタンクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        ///  入力された出力情報を更新して登録する
        /// </remarks>
        private void HistoryRegist_Click(object sender, RoutedEventArgs e)
        {
            // The folder is checked only when automatic output is enabled. With output disabled,
            // whatever path text is present, even empty, is saved unchanged.
            if (this.RadioEnable.IsChecked == true)
            {
                if (this.HistoryPath.Text == "")
                {
                    MessageBox.Show(this.LanData.GetMessageText("SET_PATH_WARNING", MessageBoxImage.Warning),
                                    this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Directory.Exists also returns false for a path that names a file or cannot be
                // accessed, so those cases show the same warning.
                if (!Directory.Exists(this.HistoryPath.Text))
                {
                    MessageBox.Show(this.LanData.GetMessageText("SET_PATH_WARNING", MessageBoxImage.Warning),
                                    this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // Both values go into SysFile before Write, so a failed write leaves them changed in
            // memory with OutChange still set.
            this.ParentWindow.SysFile.History_Output = this.RadioEnable.IsChecked.Value;
            this.ParentWindow.SysFile.History_Output_Path = this.HistoryPath.Text;

            // 履歴ファイル(自動出力)設定更新ボタンクリックログ
            string log = string.Format("自動出力：{0} 出力位置：{1}", this.ParentWindow.SysFile.History_Output, this.ParentWindow.SysFile.History_Output_Path);
            this.ParentWindow.CommandLogWrite("履歴ファイル(自動出力)設定更新ボタンクリック", log);

            // システムファイルのオーバーライト
            string strMessage;
            // The log entry above is written before this attempt, so a command log line exists
            // even when saving then fails.
            if (this.ParentWindow.SysFile.Write(out strMessage) == false)
            {
                MessageBox.Show(this.LanData.GetMessageText("SAVE_PATH_ERROR", MessageBoxImage.Error),
                                this.LanData.GetMessageCaption(MessageBoxImage.Error),
                                MessageBoxButton.OK, MessageBoxImage.Error);

                // 履歴ファイル(自動出力)設定更失敗エラーログ
                this.ParentWindow.ErrorLogWrite("履歴ファイル(自動出力)設定更新失敗", strMessage);

                return;
            }
            // 履歴ファイル(自動出力)設定更新成功ログ
            this.ParentWindow.SuccesLogWrite("履歴ファイル(自動出力)設定更新", "成功");

            OutChange = false;
            ButtonImageSet();
        }

        /// <summary>
        /// トルク範囲設定ボタンクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        ///  入力された下限値と上限値を更新して登録する
        /// </remarks>
        private void TorquRangeButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs in a fixed order, and each failure shows SET_TORQU_WARNING and
            // leaves SysFile untouched: both fields filled, both parse as double, the pair inside
            // the selected unit's limits, and lower strictly below upper.
            double lowerVal, upperVal;
            double lowerLimt;
            double upperLimt;

            // 下限値と上限値の入力チェック
            if (this.TorquRangeLowerSettingValue.Text == "" || this.TorquRangeUpperSettingValue.Text == "")
            {
                MessageBox.Show(this.LanData.GetMessageText("SET_TORQU_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!double.TryParse(this.TorquRangeLowerSettingValue.Text, out lowerVal) || !double.TryParse(this.TorquRangeUpperSettingValue.Text, out upperVal))
            {
                MessageBox.Show(this.LanData.GetMessageText("SET_TORQU_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // 選択中の単位で設定可能な下限値を取得
            lowerLimt = Define.TORQU_LIMIT_RANGE[this.TorquUnitSettingValue.SelectedIndex, (int)Define.RANGE.LOWER];
            // 選択中の単位で設定可能な上限値を取得
            upperLimt = Define.TORQU_LIMIT_RANGE[this.TorquUnitSettingValue.SelectedIndex, (int)Define.RANGE.UPPER];
            // Only the outer bounds are checked here. For example, with row limits 0 and 50,
            // entries 10 and 60 fail because 60 exceeds 50, while 30 and 20 pass this check and
            // are refused by the next one.
            if(lowerVal < lowerLimt || upperLimt < upperVal)
            {
                MessageBox.Show(this.LanData.GetMessageText("SET_TORQU_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Equal bounds are refused too, so 20 and 20 never become a range.
            if(lowerVal >= upperVal)
            {
                MessageBox.Show(this.LanData.GetMessageText("SET_TORQU_WARNING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 単位を変更時のみ保存値クリアの確認
            if (this.ParentWindow.SysFile.TorquUnit != (Global.TORQU_UNIT)this.TorquUnitSettingValue.SelectedIndex)
            {
                // A unit change clears stored channel data further down, so the user confirms
                // first. Cancel is the default, and any answer other than OK leaves without
                // saving.
                MessageBoxResult result;
                result = MessageBox.Show(this.LanData.GetMessageText("SET_TORQU_UNIT_SETTING", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning,
                                MessageBoxResult.Cancel);
                switch (result)
                {
                    case MessageBoxResult.OK:
                        break;
                    default:
                        return;
                }
            }

            // トルクチェッカ更新ボタンクリックログ
            this.ParentWindow.CommandLogWrite("トルクチェッカ設定更新ボタンクリック", string.Format("単位：{0} 下限値：{1} 上限値：{2}", (Global.TORQU_UNIT)this.TorquUnitSettingValue.SelectedIndex, lowerVal, upperVal));

            // 単位を変更時の処理
            if (this.ParentWindow.SysFile.TorquUnit != (Global.TORQU_UNIT)this.TorquUnitSettingValue.SelectedIndex)
            {
                // システム設定に単位を設定
                this.ParentWindow.SysFile.TorquUnit = (Global.TORQU_UNIT)this.TorquUnitSettingValue.SelectedIndex;
                //既存のチャンネル情報、要注意回数を削除する
                this.ParentWindow.SysFile.ClearChannelData();
            }

            // 入力値を切捨てガード(小数点な第3位以下を切捨て)に変更したためCalcの再設定
            this.ParentWindow.SysFile.TorquRangeLower = Global.TruncateTorque(lowerVal, this.ParentWindow.SysFile.TorquUnit);
            // The unit is assigned above before truncation, so both bounds are truncated by the
            // rules of the newly chosen unit rather than the old one.
            this.ParentWindow.SysFile.TorquRangeUpper = Global.TruncateTorque(upperVal, this.ParentWindow.SysFile.TorquUnit);

            // システムファイルのオーバーライト
            string strMessage;
            // When Write runs after a unit change, the unit has already been replaced and channel
            // data cleared in memory. On failure, those stay changed while TorquRangeChange
            // remains set.
            if (this.ParentWindow.SysFile.Write(out strMessage) == false)
            {
                MessageBox.Show(this.LanData.GetMessageText("SAVE_TORQU_ERROR", MessageBoxImage.Error),
                                this.LanData.GetMessageCaption(MessageBoxImage.Error),
                                MessageBoxButton.OK, MessageBoxImage.Error);

                // トルクチェッカ設定更新失敗エラーログ
                this.ParentWindow.ErrorLogWrite("トルクチェッカ設定更新失敗", strMessage);
                return;
            }

            // トルクチェッカ設定更新成功ログ
            this.ParentWindow.SuccesLogWrite("トルクチェッカ設定更新完了", "成功");

            // GUI上の下限値と上限値を最新の値に更新
            TorquRangeLowerSettingValue.Text = this.ParentWindow.SysFile.TorquRangeLower.ToString();
            // Rewriting the boxes shows the truncated values that were actually saved.
            // TorquRangeChange is cleared only after these assignments, so any text-change
            // handling they trigger cannot leave the button highlighted.
            TorquRangeUpperSettingValue.Text = this.ParentWindow.SysFile.TorquRangeUpper.ToString();

            // フラグの切換とイメージボタンを変更
            TorquRangeChange = false;
            ButtonImageSet();
        }

        /// <summary>
        /// 計測方法更新ボタンクリック処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        ///  入力された計測方法を切換える・継続する
        /// </remarks>
        private void MeasurementMethodRegistButton_Click(object sender, RoutedEventArgs e)
        {
            // 変更時のみ保存値クリアの確認
            if (this.ParentWindow.SysFile.MesurementMethod != (Global.MEASUREMENT_METHOD)this.MeasurementMethodCombo.SelectedIndex)
            {
                // Switching method clears stored channel information, so the user confirms first.
                // Registering the same method again skips both the question and the clearing and
                // only writes the file.
                MessageBoxResult result;
                result = MessageBox.Show(this.LanData.GetMessageText("SET_MEASUREMENT_METHOD", MessageBoxImage.Warning),
                                this.LanData.GetMessageCaption(MessageBoxImage.Warning),
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning,
                                MessageBoxResult.Cancel);
                switch (result)
                {
                    case MessageBoxResult.OK:
                        break;
                    default:
                        return;
                }
            }

            // 計測方法設定更新ボタンクリックログ
            this.ParentWindow.CommandLogWrite("計測方法設定更新ボタンクリック", ((Global.MEASUREMENT_METHOD)this.MeasurementMethodCombo.SelectedIndex).ToString());

            //計測方法を変更時のみ既存情報をクリア
            if (this.ParentWindow.SysFile.MesurementMethod != (Global.MEASUREMENT_METHOD)this.MeasurementMethodCombo.SelectedIndex)
            {
                // システム設定計測方法を設定
                this.ParentWindow.SysFile.MesurementMethod = (Global.MEASUREMENT_METHOD)this.MeasurementMethodCombo.SelectedIndex;
                //計測方法の変更及び再設定時にチャンネル情報、要注意回数を削除する
                this.ParentWindow.SysFile.ClearChannelDataMeasureMethod();
            }

            // システムファイルのオーバーライト
            string strMessage;
            // As with the torque range, the new method and the cleared channel data are already in
            // SysFile when Write runs. A failed write leaves them changed in memory with the flag
            // still set.
            if (this.ParentWindow.SysFile.Write(out strMessage) == false)
            {
                MessageBox.Show(this.LanData.GetMessageText("SAVE_MEASUREMENT_METHOD_ERROR", MessageBoxImage.Error),
                                this.LanData.GetMessageCaption(MessageBoxImage.Error),
                                MessageBoxButton.OK, MessageBoxImage.Error);

                // 計測方法設定更新失敗エラーログ
                this.ParentWindow.ErrorLogWrite("計測方法設定更新失敗", strMessage);
                return;
            }

            // 計測方法設定更新成功ログ
            this.ParentWindow.SuccesLogWrite("計測方法設定更新", "成功");

            // フラグの切換とイメージボタンを変更
            MeasurementMethodChange = false;
            ButtonImageSet();
        }

        /// <summary>
        /// 装置名称テキスト更新処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// テキストに変更があった場合、装置名称更新ボタンを点滅
        /// </remarks>
        private void MeasureSettingValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the name text marks the group pending. InitControl resets this flag
            // after loading the inputs, so values it loads do not count as edits.
            MeasureChange = true;
            ButtonImageSet();
        }

        /// <summary>
        /// 言語選択変更処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// 選択に変更があった場合、設定更新ボタンを点滅
        /// </remarks>
        private void LanguageSettingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also runs when InitControl selects the saved language; that flag is reset at the end
            // of InitControl.
            LanguageChange = true;
            ButtonImageSet();
        }


        /// <summary>
        /// ファイル出力設定変更処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        ///  出力情報に変更があった場合、ボタンを点滅
        /// </remarks>
        private void RadioEnable_Checked(object sender, RoutedEventArgs e)
        {
            // Marks the output group pending, then enables the path box and folder button only
            // while RadioEnable is checked. With output disabled, the path can be neither typed
            // nor browsed.
            OutChange = true;
            ButtonImageSet();
            if (this.RadioEnable.IsChecked == true)
            {
                this.HistoryPath.IsEnabled =true;
                this.PathSelect.IsEnabled = true;
            }
            else
            {
                this.HistoryPath.IsEnabled = false;
                this.PathSelect.IsEnabled = false;
            }
        }


        /// <summary>
        /// トルク換算単位選択変更処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// 選択に変更があった場合、ボタンを点滅
        /// </remarks>
        private void TorquUnitCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag is set before the range texts are rewritten below, so the range group shows
            // as pending whichever way the change arrives.
            TorquRangeChange = true;
            // Picking a unit resets the range to its widest span: lower becomes "0" and upper
            // becomes that unit's upper limit from TORQU_LIMIT_RANGE. Cases 0 to 3 differ only in
            // the row index; any other index puts "0" in both boxes.
            switch (TorquUnitSettingValue.SelectedIndex)
            {
                case 0:
                     this.TorquRangeLowerSettingValue.Text = "0";
                     this.TorquRangeUpperSettingValue.Text = Define.TORQU_LIMIT_RANGE[0, (int)Define.RANGE.UPPER].ToString();
                    break;
                case 1:
                     this.TorquRangeLowerSettingValue.Text = "0";
                     this.TorquRangeUpperSettingValue.Text = Define.TORQU_LIMIT_RANGE[1, (int)Define.RANGE.UPPER].ToString();
                    break;
                case 2:
                     this.TorquRangeLowerSettingValue.Text = "0";
                     this.TorquRangeUpperSettingValue.Text = Define.TORQU_LIMIT_RANGE[2, (int)Define.RANGE.UPPER].ToString();
                    break;
                case 3:
                     this.TorquRangeLowerSettingValue.Text = "0";
                     this.TorquRangeUpperSettingValue.Text = Define.TORQU_LIMIT_RANGE[3, (int)Define.RANGE.UPPER].ToString();
                    break;
                default:
                    this.TorquRangeLowerSettingValue.Text = "0";
                    this.TorquRangeUpperSettingValue.Text = "0";
                    break;
            }
            // The label shows the allowed span for the selected unit from TORQU_LIMIT_RANGE_STR,
            // as the RANGE_SETTING text followed by " (lower～upper)" taken from that row.
            TorquRangeSettingText.Content = LanData.GetWindowText("RANGE_SETTING") + string.Format(" ({0}～{1})",
                                                                  Define.TORQU_LIMIT_RANGE_STR[TorquUnitSettingValue.SelectedIndex, (int)Define.RANGE.LOWER],
                                                                  Define.TORQU_LIMIT_RANGE_STR[TorquUnitSettingValue.SelectedIndex, (int)Define.RANGE.UPPER]);

            ButtonImageSet();
        }

        /// <summary>
        /// トルク測定範囲設定変更処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// 入力値に変更があった場合、イメージボタンを点滅
        /// </remarks>
        private void TorquRangeValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any range text change, including one made by code, marks the range group pending
            // until a successful save or the next InitControl clears it.
            TorquRangeChange = true;
            ButtonImageSet();
        }

        /// <summary>
        /// 計測方法選択処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// 選択に変更があった場合、ボタンを点滅
        /// </remarks>
        private void MeasurementMethodCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the method group pending. MeasurementMethodRegistButton_Click decides whether
            // the selection really differs from SysFile.
            MeasurementMethodChange = true;
            ButtonImageSet();
        }

        /// <summary>
        /// 出力パスの選択ダイアログ表示
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <returns>なし</returns>
        /// <remarks>
        /// 出力先パスをダイアログ表示で指定し、パス文字入力欄に現在のパスを表示する
        /// 変更ありフラグを変更して、保存ボタンを点滅する
        /// </remarks>
        private void PathSelect_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts at the process's current working directory, not at the saved
            // output path.
            System.Windows.Forms.FolderBrowserDialog pathSelect = new FolderBrowserDialog();

            //現在のアプリケーションのパスを表示する
            pathSelect.SelectedPath = System.IO.Directory.GetCurrentDirectory();

            //ダイアログを表示します
            if (pathSelect.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //変更ありフラグをセットして保存ボタンを点滅する
                OutChange = true;
                // Only an OK result marks the output group pending and replaces the path text;
                // cancelling leaves both unchanged.
                ButtonImageSet();
                //テキストボックスに出力パスを表示
                this.HistoryPath.Text = pathSelect.SelectedPath;
            }
            //不要になったときは、Disposeを呼び出す
            pathSelect.Dispose();
        }

        /// <summary>
        /// トルク係数回数テキスト更新処理
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// <remarks>
        /// テキストが変更された場合、トルク換算係数測定時試行回数更新ボタンを点滅
        /// </remarks>
        private void CoefficientCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Acts as an input filter: empty text is accepted and remembered, text that is not an
            // int or is negative is replaced by LastNum, and only a new valid value sets
            // CountChange.
            if (this.CoefficientCount.Text == "")
            {
                // The empty string becomes LastNum, so a later invalid entry rolls the box back to
                // empty.
                LastNum = this.CoefficientCount.Text;
                return;
            }
            if (!int.TryParse(this.CoefficientCount.Text, out int val))
            {
                // Assigning Text raises TextChanged again with the restored text, which equals
                // LastNum and stops at the equality check below. For example, with LastNum "5",
                // typing "5a" fails TryParse, "5" is restored, and the second pass returns without
                // marking a change.
                this.CoefficientCount.Text = LastNum;
                return;
            }
            // A lone "-" fails TryParse and is rolled back above. "-3" parses and is rolled back
            // here, while "0" is kept and refused only by TorqueRegist_Click.
            if(val < 0)
            {
                this.CoefficientCount.Text = LastNum;
                return;
            }
            // Re-entry with unchanged text, as after a rollback or when InitControl reloads the
            // same count, does not mark a change.
            if(this.CoefficientCount.Text == LastNum)
            {
                return;
            }
            LastNum = this.CoefficientCount.Text;
            CountChange = true;
            ButtonImageSet();
        }

        /// <summary>
        /// 初期状態設定処理
        /// </summary>
        /// <remarks>
        /// 表示時、システムファイルから読み取った各値のセットと
        /// 各コントロールの初期化を行う
        /// </remarks>
        private void InitControl()
        {
            // 装置名称
            this.MeasureSettingValue.Text = ParentWindow.SysFile.Equip_Name;

            //言語設定
            if (ParentWindow.SysFile.Language == Global.LANGUAGE.JAPANESE)
            {
                // A language other than JAPANESE or ENGLISH leaves the combo's previous selection
                // in place.
                this.LanguageSettingCombo.SelectedIndex = 0;
            }
            else if (ParentWindow.SysFile.Language == Global.LANGUAGE.ENGLISH)
            {
                this.LanguageSettingCombo.SelectedIndex = 1;
            }
            //トルクチェッカ単位設定
            TorquUnitSettingValue.SelectedIndex = (int)ParentWindow.SysFile.TorquUnit;
            // Builds the same label text as TorquUnitCombo_SelectionChanged, here from the saved
            // unit, so the label is right even when the unit selection did not change.
            TorquRangeSettingText.Content = LanData.GetWindowText("RANGE_SETTING") + string.Format(" ({0}～{1})",
                                                                  Define.TORQU_LIMIT_RANGE_STR[(int)ParentWindow.SysFile.TorquUnit, (int)Define.RANGE.LOWER],
                                                                  Define.TORQU_LIMIT_RANGE_STR[(int)ParentWindow.SysFile.TorquUnit, (int)Define.RANGE.UPPER]);

            // トルク測定範囲
            TorquRangeLowerSettingValue.Text = ParentWindow.SysFile.TorquRangeLower.ToString();
            // The stored range is written after the unit is selected, so it replaces the "0" and
            // upper limit that a unit selection change puts in the boxes.
            TorquRangeUpperSettingValue.Text = ParentWindow.SysFile.TorquRangeUpper.ToString();

            //計測方法設定
            if (ParentWindow.SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.TIME)
            {
                // Indexes 0 and 1 here must match the item order built from MEASUREMENT_METHOD in
                // the visibility handler; any other saved method leaves the selection as it was.
                this.MeasurementMethodCombo.SelectedIndex = 0;
            }
            else if (ParentWindow.SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.SIGNAL)
            {
                this.MeasurementMethodCombo.SelectedIndex = 1;
            }

            // 係数回数
            CoefficientCount.Text = ParentWindow.SysFile.Measure_Count.ToString();
            // Keeps LastNum equal to the loaded count, so the text filter rolls invalid typing
            // back to this value.
            LastNum = this.CoefficientCount.Text;

            // 出力情報
            if (ParentWindow.SysFile.History_Output == true)
            {
                // The enable states are set directly from the saved setting, matching what
                // RadioEnable_Checked sets for each radio state.
                RadioEnable.IsChecked = true;
                HistoryPath.IsEnabled = true;
                PathSelect.IsEnabled = true;

            }
            else
            {
                RadioDisable.IsChecked = true;
                HistoryPath.IsEnabled = false;
                PathSelect.IsEnabled = false;
            }
            // The path is restored even when output is disabled, so enabling output again shows
            // the last saved folder.
            HistoryPath.Text = ParentWindow.SysFile.History_Output_Path;

            // 更新ボタン情報のセット
            MeasureChange = false;
            // All six flags are cleared after every input is filled, because the assignments above
            // may run change handlers. This way, freshly loaded values never show as pending.
            LanguageChange = false;
            CountChange = false;
            OutChange = false;
            TorquRangeChange = false;
            MeasurementMethodChange = false;
            // With every flag false, this shows all register buttons and the back button in their
            // normal images.
            ButtonImageSet();
        }

        /// <summary>
        /// 更新ボタンセット処理
        /// </summary>
        /// <remarks>
        /// 変更があると各ボタン内の図を変更し、
        /// ひとつでも変更があると戻るボタン内の図も変更する
        /// </remarks>
        private void ButtonImageSet()
        {
            // Until the first display setup finishes, any call clears all six flags, so nothing
            // shows as pending during that setup.
            if (IsInit == true)
            {
                MeasureChange = false;
                LanguageChange = false;
                CountChange = false;
                OutChange = false;
                TorquRangeChange = false;
                MeasurementMethodChange = false;
            }

            // Records whether any group is pending; after all six register images are set, it
            // picks the back button image.
            bool changeCheck = false;
            if (MeasureChange == true)
            {
                changeCheck = true;
                // Each group switches between comp_mini_change.png while pending and comp_mini.png
                // otherwise.
                this.MeasureRegistImage.Source = Global.GetImage(@"../Resources/comp_mini_change.png");
            }
            else
            {
                this.MeasureRegistImage.Source = Global.GetImage(@"../Resources/comp_mini.png");
            }
            if (LanguageChange == true)
            {
                changeCheck = true;
                this.RegistImage.Source = Global.GetImage(@"../Resources/comp_mini_change.png");
            }
            else
            {
                this.RegistImage.Source = Global.GetImage(@"../Resources/comp_mini.png");
            }
            if (CountChange == true)
            {
                changeCheck = true;
                this.TorqueRegistImage.Source = Global.GetImage(@"../Resources/comp_mini_change.png");
            }
            else
            {
                this.TorqueRegistImage.Source = Global.GetImage(@"../Resources/comp_mini.png");
            }
            if (OutChange == true)
            {
                changeCheck = true;
                this.HistoryRegistImage.Source = Global.GetImage(@"../Resources/comp_mini_change.png");
            }
            else
            {
                this.HistoryRegistImage.Source = Global.GetImage(@"../Resources/comp_mini.png");
            }
            if (TorquRangeChange == true)
            {
                changeCheck = true;
                this.TorquRangeSettingImage.Source = Global.GetImage(@"../Resources/comp_mini_change.png");
            }
            else
            {
                this.TorquRangeSettingImage.Source = Global.GetImage(@"../Resources/comp_mini.png");
            }
            if (MeasurementMethodChange == true)
            {
                changeCheck = true;
                this.MeasurementMethodRegistImage.Source = Global.GetImage(@"../Resources/comp_mini_change.png");
            }
            else
            {
                this.MeasurementMethodRegistImage.Source = Global.GetImage(@"../Resources/comp_mini.png");
            }
            // For example, with only OutChange true, the history button and back button get their
            // change images while the other five register buttons keep the normal image.
            if (changeCheck == true)
            {
                this.BackImage.Source = Global.GetImage(@"../Resources/back_mini_change.png");
            }
            else
            {
                this.BackImage.Source = Global.GetImage(@"../Resources/back_mini.png");
            }
        }

    }
}
