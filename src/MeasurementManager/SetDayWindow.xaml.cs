/*
 * Dialog for choosing a search period as a from and a to date and time, each made of a DatePicker
 * date, an hour combo (0–23) and a minute combo (0, 15, 30 or 45). The constructor takes the
 * initial range and sizes the window to fixed fractions of the given height and width.
 * Window_Loaded fills the combos, selects the items matching the initial times and shows the
 * dates. OK builds both DateTimes and accepts them only when the start is before the end, storing
 * them in m_FromDay and m_ToDay with DialogResult true; Cancel leaves them at the initial values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MeasurementManager
{
    /// <summary>
    /// SetDayWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SetDayWindow : Window
    {
        #region フィールド

        /// <summary>
        /// Holds zeros until Window_Loaded fills it with 0–23.
        /// </summary>
        private int[] Hour = new int[24];
        /// <summary>
        /// Only these minutes can be chosen, so any stored time is shown rounded into this list by
        /// SetCombo.
        /// </summary>
        private int[] Minutes = new int[] { 0,15,30,45 };
        LanguageSetting LanData;

        /// <summary>
        /// These texts are restored when a date field is left blank; they keep the constructor
        /// values and are never updated afterwards.
        /// </summary>
        private string LastFromDayText;
        private string LastToDayText;

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// 検索開始日時
        /// </summary>
        public DateTime m_FromDay;

        /// <summary>
        /// 検索終了日時
        /// </summary>
        public DateTime m_ToDay;

        #endregion プロパティ

        #region メソッド

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fromday">情報開始日時</param>
        /// <param name="today">情報終了日時</param>
        public SetDayWindow(LanguageSetting landata, DateTime fromday, DateTime today, double Height, double Width)
        {
            InitializeComponent();

            m_FromDay = fromday;
            m_ToDay = today;
            LastFromDayText = fromday.ToString();
            LastToDayText = today.ToString();
            // Equal minimum and maximum fix the size, at 40% of the given height and 80% of the
            // given width; a height of 1000 gives 400.
            this.MinHeight = Height * 0.4;
            this.MaxHeight = Height * 0.4;
            this.MinWidth = Width * 0.8;
            this.MaxWidth = Width * 0.8;

            LanData = landata;
        }

        #endregion コンストラクタ

        #region イベント処理

        #region ウィンドウLoaded

        /// <summary>
        /// Loadedイベント ウィンドウ表示時
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 24; ++i)
            {
                Hour[i] = i;
            }

            FromHours.ItemsSource = Hour;
            FromMin.ItemsSource = Minutes;
            ToHours.ItemsSource = Hour;
            ToMin.ItemsSource = Minutes;
            // The ItemsSource assignments must come before SetCombo, which looks up values in
            // Items.
            Period_Setting.Content = this.LanData.GetWindowText("PERIOD_SETTING");

            //Combo初期設定
            SetCombo();

            //入力欄初期設定
            FromDay.Text = m_FromDay.ToString();
            ToDay.Text = m_ToDay.ToString();

        }

        #endregion ウィンドウLoaded

        #region 検索日時初期化ボタン

        /// <summary>
        /// Clickイベント 情報期間設定_本日にボタン
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void ToDayButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets the start to today and the end to Define.ADD_DAY days later, and selecting the
            // first hour and minute items resets both times to 00:00.
            DateTime today = DateTime.Now;
            FromDay.Text = today.ToString();
            ToDay.Text = today.AddDays(Define.ADD_DAY).ToString();
            FromHours.SelectedIndex = 0;
            FromMin.SelectedIndex = 0;
            ToHours.SelectedIndex = 0;
            ToMin.SelectedIndex = 0;
        }

        #endregion  検索日時初期化ボタン

        #region OKボタン押下

        /// <summary>
        /// Clickイベント OKボタン押下
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the date part of each picker is used; hour and minute come from the combos and
            // seconds are zero, so 9 and 30 give 09:30:00 on the chosen day.
            DateTime fromday = FromDay.SelectedDate.Value;
            int fromhour = int.Parse(FromHours.SelectedValue.ToString());
            int frommin = int.Parse(FromMin.SelectedValue.ToString());
            DateTime From = new DateTime(fromday.Year, fromday.Month, fromday.Day, fromhour, frommin, 0, 0);

            DateTime todaySelect = ToDay.SelectedDate.Value;
            int tohour = int.Parse(ToHours.SelectedValue.ToString());
            int tomin = int.Parse(ToMin.SelectedValue.ToString());
            DateTime To = new DateTime(todaySelect.Year, todaySelect.Month, todaySelect.Day, tohour, tomin, 0, 0);

            // Equal start and end times are rejected too; the warning shows both values and the
            // dialog stays open.
            if (From >= To)
            {
                MessageBox.Show(String.Format("{0}\n[{1} ～ {2}]", LanData.GetMessageText("SET_PERIOD_WARNING", MessageBoxImage.Exclamation), From.ToString("f"), To.ToString("f")), LanData.GetMessageCaption(MessageBoxImage.Exclamation), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The result fields change only after validation, so the caller sees either the new
            // valid range or the initial values.
            m_FromDay = From;
            m_ToDay = To;
            this.DialogResult = true;
            this.Close();
        }

        #endregion OKボタン押下

        #region キャンセルボタン押下

        /// <summary>
        /// Clickイベント キャンセルボタン押下
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion キャンセルボタン押下

        #region 情報開始日時DatePickerフォーカス

        /// <summary>
        /// 情報開始日時Datepickerフォーカス外れた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FromDay_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only empty text triggers the warning and the restore of the constructor-time date;
            // other text is left to the DatePicker.
            if (FromDay.Text == "")
            {
                MessageBox.Show(LanData.GetMessageText("SET_PERIOD_WARNING", MessageBoxImage.Exclamation), LanData.GetMessageCaption(MessageBoxImage.Exclamation), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                FromDay.Text = LastFromDayText;
            }
        }

        #endregion 情報開始日時DatePickerフォーカス

        #region 情報終了日時DatePickerフォーカス

        /// <summary>
        /// 情報終了日時DatePickerフォーカス外れた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToDay_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ToDay.Text == "")
            {
                MessageBox.Show(LanData.GetMessageText("SET_PERIOD_WARNING", MessageBoxImage.Exclamation), LanData.GetMessageCaption(MessageBoxImage.Exclamation), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ToDay.Text = LastToDayText;
            }
        }
        #endregion 情報終了日時DatePickerフォーカス

        #endregion イベント処理

        #region プライベートメソッド

        #region Combo初期設定

        /// <summary>
        /// Combo初期設定
        /// </summary>
        private void SetCombo()
        {
            // from 時
            int from_hour = m_FromDay.Hour;
            // IndexOf compares the boxed int with each item, so an hour from 0–23 is always found.
            // A minute such as 20 is not in the list and falls back to index 0, showing :00.
            int from_hour_index = this.FromHours.Items.IndexOf(from_hour);
            if (from_hour_index == -1)
            {
                from_hour_index = 0;
            }

            // from 分
            int from_min = m_FromDay.Minute;
            int from_min_index = this.FromMin.Items.IndexOf(from_min);
            if (from_min_index == -1)
            {
                from_min_index = 0;
            }

            // to 時
            int to_hour = m_ToDay.Hour;
            int to_hour_index = this.ToHours.Items.IndexOf(to_hour);
            if (to_hour_index == -1)
            {
                to_hour_index = 0;
            }

            // to 分
            int to_min = m_ToDay.Minute;
            int to_min_index = this.ToMin.Items.IndexOf(to_min);
            if (to_min_index == -1)
            {
                to_min_index = 0;
            }

            // アイテム未選択設定
            this.FromHours.SelectedIndex = from_hour_index;
            this.FromMin.SelectedIndex = from_min_index;
            this.ToHours.SelectedIndex = to_hour_index;
            this.ToMin.SelectedIndex = to_min_index;
        }

        #endregion Combo初期設定

        #region 接続先Combo取得処理

        /// <summary>
        /// 接続先Combo取得処理
        /// </summary>
        /// <param name="ComboBox">取得するコンボボックス</param>
        /// <param name="SetText">現在設定されている文字</param>
        /// <returns></returns>
        private int SetComboData(ComboBox ComboBox, string SetText)
        {
            return 0;
        }

        #endregion 接続先Combo取得処理

        #region コンボアイテム取得

        /// <summary>
        /// コンボアイテム取得
        /// </summary>
        /// <param name="Index">引数</param>
        /// <returns>コンボアイテム</returns>
        private string GetComboData(int Index)
        {
            return "";
        }

        #endregion コンボアイテム取得

        #endregion プライベートメソッド

        #endregion メソッド
    }
}
