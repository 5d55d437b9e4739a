/*
 * Shows the threshold settings of every channel in ParentWindow.SysFile in a grid, and lets the
 * user edit one channel's torque coefficient, torque limits and screw limits, where the screw
 * limits are a time or a signal count depending on the measurement method. Each time the tab
 * becomes visible, it applies the language texts once, switches the screw labels to the current
 * method, and rebuilds the grid through InitControl. Clicking a row copies that row's cell texts
 * into the edit boxes while GridSelected is set, so the TextChanged handlers take them as a
 * baseline and not as edits. After that, each handler compares its box's number with a remembered
 * Last* string to set ThresChange, which picks the button images and causes the confirmation on
 * Back. The register button checks every field in ThresholdUpDate and CheckThreshold, stores the
 * values in the channel, saves the system file, writes the logs and redraws that row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MeasurementManager
{
    /// <summary>
    /// ThresholdControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ThresholdControl : UserControl
    {
        /// <summary>
        /// Must be assigned before the control is first shown; it supplies SysFile, the log writers
        /// and the mode switch.
        /// </summary>
        public MainWindow ParentWindow;
        /// <summary>
        /// Must be assigned before the first show, because every label and message text is read
        /// through it.
        /// </summary>
        public LanguageSetting LanData;
        /// <summary>
        /// True until the first show, so the language texts are applied only once.
        /// </summary>
        private bool IsInit;

        /// <summary>
        /// Holds one row per channel, rebuilt on each show; element CHNO-1 matches
        /// SysFile.Channel[CHNO-1].
        /// </summary>
        private List<GridData> DataList;
        /// <summary>
        /// Set when an edit box gets a value that differs in number from its remembered text. It is
        /// cleared on init, on a successful register, on a confirmed Back, and whenever
        /// TextSetCheck refuses an edit.
        /// </summary>
        private bool ThresChange;
        /// <summary>
        /// True only while a selected row is being copied into the edit boxes.
        /// </summary>
        private bool GridSelected;

        public ThresholdControl()
        {
            InitializeComponent();

            // IsInit starts true so that the first show runs the language setup.
            IsInit = true;
            ThresChange = false;
            GridSelected = false;
        }

        /// <summary>
        /// タブ選択時コールされる
        /// </summary>
        private void UserControl_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // IsVisibleChanged also fires when the tab is hidden; only the show path reloads. Any
            // edits that were not saved are thrown away on the next show.
            if ( Visibility == Visibility.Visible )
            {
                // 画面初期化
                if ( IsInit )
                {
                    LanData.Target = Global.MODE.THRESHOLD;

                    // 語学設定
                    WorkChannel.Content = LanData.GetWindowText( "WORK_CHANNEL" );
                    TorqueCoefficient.Content = LanData.GetWindowText( "TORQUE_MEASURE" );
                    TorqueUpperText.Content = LanData.GetWindowText( "UPPER" );
                    ScrewUpperText.Content = LanData.GetWindowText( "UPPER" );
                    TorqueLowerText.Content = LanData.GetWindowText( "LOWER" );
                    ScrewLowerText.Content = LanData.GetWindowText( "LOWER" );
                    WorkChannelHeader.Content = LanData.GetWindowText( "WORK_CHANNEL" );
                    MeasureHeader.Content = LanData.GetWindowText( "TORQUE_MEASURE" );
                    TorqueDayHeader.Content = LanData.GetWindowText( "MEASURE_DATETIME" );
                    TorqueTitleHeader.Content = LanData.GetWindowText( "TORQUE_TITLE" );
                    TorqueUpperHeader.Content = LanData.GetWindowText( "TORQUE_UPPER" );
                    TorqueLowerHeader.Content = LanData.GetWindowText( "TORQUE_LOWER" );
                    ScrewUpperHeader.Content = LanData.GetWindowText( "SCREW_UPPER" );
                    ScrewLowerHeader.Content = LanData.GetWindowText( "SCREW_LOWER" );
                    BackButton.ToolTip = LanData.GetTooltipText( "BACK_BUTTON", "MODE_0" );
                    CheckButton.ToolTip = LanData.GetTooltipText( "REGISTER_BUTTON", "" );

                    IsInit = false;
                }

                // 判定方法で表示を切替える
                ScrewUpperValue.MaxLength = (int)ParentWindow.SelectByMeasurementMethod( 4, 5 );
                ScrewLowerValue.MaxLength = (int)ParentWindow.SelectByMeasurementMethod( 4, 5 );
                ScrewThreshold.Content = ParentWindow.SelectByMeasurementMethod( LanData.GetWindowText( "SCREW_TIME" ),
                                                                                 LanData.GetWindowText( "SCREW_SIGNAL" ) );
                ScrewTitleHeader.Content = ParentWindow.SelectByMeasurementMethod( LanData.GetWindowText( "SCREW_TITLE_TIME" ),
                                                                                   LanData.GetWindowText( "SCREW_TITLE_SIGNAL" ) );
                // 画面初期化
                InitControl();
            }
        }

        /// <summary>
        /// 戻るボタンクリック
        /// </summary>
        private void BackButton_Click( object sender, RoutedEventArgs e )
        {
            // 情報が変更されていたらその旨を通知して終了する
            if ( ThresChange )
            {
                // Cancel is the default answer; choosing it returns at once and keeps the user on
                // this tab with the edits untouched.
                if ( MessageBox.Show( LanData.GetMessageText( "UPDATE_QUESTION", MessageBoxImage.Question ),
                                     LanData.GetMessageCaption( MessageBoxImage.Question ),
                                     MessageBoxButton.OKCancel, MessageBoxImage.Question,
                                     MessageBoxResult.Cancel ) == MessageBoxResult.Cancel )
                {
                    return;
                }

                // On OK the edits are dropped: the flag and the button images go back to the
                // unchanged state before the mode switch.
                ThresChange = false;
                ButtonImageSet();
            }

            // モニター画面に戻る
            ParentWindow.UpdateType( Global.MODE.MONITOR );
        }

        /// <summary>
        /// 行選択イベント
        /// </summary>
        private void MeasureDataGrid_SelectedCellsChanged( object sender, SelectedCellsChangedEventArgs e )
        {
            // Gridからデータを移す際に引っかかるのを防ぐ
            GridSelected = true;

            // 行選択されていた場合
            if ( ThresholdDataGrid.SelectedItem != null )
            {
                // 制御を行う
                WorkChannelValue.Text = ((TextBlock)ThresholdDataGrid.Columns[0].GetCellContent( ThresholdDataGrid.SelectedItem )).Text;
                // This line and those around it read the cells by position, so the grid columns
                // must stay in this order: channel, coefficient, date, torque upper, torque lower,
                // screw upper, screw lower. Each cell must also show its content as a TextBlock,
                // or the cast fails.
                TorqueCoefficientValue.Text = ((TextBlock)ThresholdDataGrid.Columns[1].GetCellContent( ThresholdDataGrid.SelectedItem )).Text;
                FigureTime.Content = ((TextBlock)ThresholdDataGrid.Columns[2].GetCellContent( ThresholdDataGrid.SelectedItem )).Text;
                TorqueUpperValue.Text = ((TextBlock)ThresholdDataGrid.Columns[3].GetCellContent( ThresholdDataGrid.SelectedItem )).Text;
                TorqueLowerValue.Text = ((TextBlock)ThresholdDataGrid.Columns[4].GetCellContent( ThresholdDataGrid.SelectedItem )).Text;
                ScrewUpperValue.Text = ((TextBlock)ThresholdDataGrid.Columns[5].GetCellContent( ThresholdDataGrid.SelectedItem )).Text;
                ScrewLowerValue.Text = ((TextBlock)ThresholdDataGrid.Columns[6].GetCellContent( ThresholdDataGrid.SelectedItem )).Text;
                // The channel box now holds a value, so the edit boxes are enabled and their
                // labels coloured.
                SetTextbox();
            }
            // The flag is cleared only after every box has been filled. Each TextChanged raised by
            // the copies above therefore saw TextSetCheck return false, stored the copied text as
            // its Last value and left ThresChange false.
            GridSelected = false;
        }

        /// <summary>
        /// 登録ボタンクリック
        /// </summary>
        private void CheckButton_Click( object sender, RoutedEventArgs e )
        {
            // 値が変更されていない場合は無視する
            if ( !ThresChange )
            {
                // Nothing is checked or saved unless some box has actually changed.
                return;
            }

            int CHNO;
            // The channel box holds text such as "CH3". TrimStart removes the leading 'C' and 'H'
            // characters, leaving "3", so CHNO is 3 and the channel used is Channel[2].
            if ( int.TryParse( WorkChannelValue.Text.TrimStart( new char[] { 'C', 'H' } ), out CHNO ) )
            {
                // ThresholdUpDate writes into the channel only when every field passes. When a
                // field fails, it has already shown the warning and returned false, and
                // ThresChange stays set so the user can correct the value and register again.
                if ( !ThresholdUpDate( ParentWindow.SysFile.Channel[CHNO - 1] ) )
                {
                    return;
                }

                // The values that were just stored are read back to build the log text.
                Channel CH = ParentWindow.SysFile.Channel[CHNO - 1];
                string BufData = String.Format( "CH:{0} トルク換算係数：{1} 出力トルク判定値：{2}～{3} 時間／回転信号判定値：{4}～{5}",
                                                CHNO, CH.coefficient, CH.torque_lower, CH.torque_upper, CH.time_lower, CH.time_upper );

                // 判定値更新ボタンクリックログ書込
                ParentWindow.CommandLogWrite( "判定値更新ボタンクリック", BufData );

                // 判定値をシステムファイルに保存する
                string ErrorMes;
                // If the save fails, the early return leaves ThresChange set, so the buttons still
                // show the changed state and register can be tried again. The new values stay in
                // the channel object in memory.
                if ( !ParentWindow.SysFile.Write( out ErrorMes ) )
                {
                    MessageBox.Show( LanData.GetMessageText( "SAVE_THRES_ERROR", MessageBoxImage.Error ),
                                     LanData.GetMessageCaption( MessageBoxImage.Error ),
                                     MessageBoxButton.OK, MessageBoxImage.Error );

                    // 判定値更新失敗ログ書込
                    ParentWindow.ErrorLogWrite( "判定値更新失敗", ErrorMes );
                    return;
                }

                // 判定値更新成功ログ書込
                ParentWindow.SuccesLogWrite( "判定値更新成功", "成功" );
                // Only the edited channel's row is rebuilt. ItemsSource is then reset to null and
                // back because a List<T> raises no change notifications, so the grid would not
                // otherwise read the list again.
                DataList[CHNO - 1] = new GridData( CHNO, CH, ParentWindow.SysFile.MesurementMethod );
                ThresholdDataGrid.ItemsSource = null;
                ThresholdDataGrid.ItemsSource = DataList;
            }

            // After a successful save, the flag and the images go back to the unchanged state.
            ThresChange = false;
            ButtonImageSet();
        }

        /// <summary>
        /// トルク換算係数 テキスト変更
        /// </summary>
        private void TorqueCoefficientValue_TextChanged( object sender, TextChangedEventArgs e )
        {
            // テキストボックスが無い場合は無視する
            if ( !TextSetCheck() )
            {
                // While TextSetCheck is false, whether because no row has been chosen or because a
                // row is being copied in, the text is taken as the new baseline and no change is
                // recorded.
                LastCoefficient = TorqueCoefficientValue.Text;
                ThresChange = false;
                ButtonImageSet();
                return;
            }

            // テキストボックスの値がdoubleか調べる
            double now = 0;
            // Empty text counts as 0. Text that is not a number, such as "1.2a", is replaced by
            // LastCoefficient; setting Text raises this handler again with the old text, which
            // then compares equal and changes nothing.
            if ( TorqueCoefficientValue.Text != "" && !double.TryParse( TorqueCoefficientValue.Text, out now ) )
            {
                // doubleじゃない場合は値を戻して終了する
                TorqueCoefficientValue.Text = LastCoefficient;
                ButtonImageSet();
                return;
            }

            // 記憶していた値がdoubleか調べる
            double last = 0;
            // When the remembered text cannot be read as a number, there is nothing to compare
            // with, so the new text simply becomes the baseline and the flag is not set.
            if ( LastCoefficient != "" && !double.TryParse( LastCoefficient, out last ) )
            {
                // doubleじゃない場合は記憶して終了する
                LastCoefficient = TorqueCoefficientValue.Text;
                ButtonImageSet();
                return;
            }

            // 新しい値と古い値を比較する
            if ( now != last )
            {
                // 値を記憶して変更判定をONにする
                LastCoefficient = TorqueCoefficientValue.Text;
                // The comparison is by number, so changing "1.0" to "1.00", or "" to "0", sets no
                // flag. The flag is never cleared here: with Last "2", typing "3" sets it and Last
                // becomes "3"; typing "2" again still differs from "3", so it stays set.
                ThresChange = true;
            }

            // The images are refreshed on every path, including the ones that return early above.
            ButtonImageSet();
        }

        /// <summary>
        /// トルク出力上限判定値 テキスト変更
        /// </summary>
        private void TorqueUpperValue_TextChanged( object sender, TextChangedEventArgs e )
        {
            // テキストボックスが無い場合は無視する
            if ( !TextSetCheck() )
            {
                // Uses the same baseline, parse and compare steps as the coefficient handler,
                // tracked in LastTorqueUpper.
                LastTorqueUpper = TorqueUpperValue.Text;
                ThresChange = false;
                ButtonImageSet();
                return;
            }

            // テキストボックスの値がdoubleか調べる
            double now = 0;
            // double.TryParse here uses the current culture's number format.
            if ( TorqueUpperValue.Text != "" && !double.TryParse( TorqueUpperValue.Text, out now ) )
            {
                // doubleじゃない場合は値を戻して終了する
                TorqueUpperValue.Text = LastTorqueUpper;
                ButtonImageSet();
                return;
            }

            // 記憶していた値がdoubleか調べる
            double last = 0;
            // When the remembered upper text is not a number, the new text becomes the baseline
            // without setting the flag.
            if ( LastTorqueUpper != "" && !double.TryParse( LastTorqueUpper, out last ) )
            {
                // doubleじゃない場合は記憶して終了する
                LastTorqueUpper = TorqueUpperValue.Text;
                ButtonImageSet();
                return;
            }

            // 新しい値と古い値を比較する
            if ( now != last )
            {
                // 値を記憶して変更判定をONにする
                LastTorqueUpper = TorqueUpperValue.Text;
                // Only a change in number counts. This handler does not compare the limit with the
                // lower limit; ThresholdUpDate does that on register.
                ThresChange = true;
            }

            ButtonImageSet();
        }

        /// <summary>
        /// トルク出力下限判定値 テキスト変更
        /// </summary>
        private void TorqueLowerValue_TextChanged( object sender, TextChangedEventArgs e )
        {
            // テキストボックスが無い場合は無視する
            if ( !TextSetCheck() )
            {
                // Uses the same scheme, tracked in LastTorqueLower. A refused edit here also
                // clears ThresChange, even if another box had set it.
                LastTorqueLower = TorqueLowerValue.Text;
                ThresChange = false;
                ButtonImageSet();
                return;
            }

            // テキストボックスの値がdoubleか調べる
            double now = 0;
            // Non-numeric text is replaced by the last accepted lower value.
            if ( TorqueLowerValue.Text != "" && !double.TryParse( TorqueLowerValue.Text, out now ) )
            {
                // doubleじゃない場合は値を戻して終了する
                TorqueLowerValue.Text = LastTorqueLower;
                ButtonImageSet();
                return;
            }

            // 記憶していた値がdoubleか調べる
            double last = 0;
            if ( LastTorqueLower != "" && !double.TryParse( LastTorqueLower, out last ) )
            {
                // doubleじゃない場合は記憶して終了する
                LastTorqueLower = TorqueLowerValue.Text;
                ButtonImageSet();
                return;
            }

            // 新しい値と古い値を比較する
            if ( now != last )
            {
                // 値を記憶して変更判定をONにする
                LastTorqueLower = TorqueLowerValue.Text;
                // The flag is set once the number differs from the remembered lower value.
                ThresChange = true;
            }

            ButtonImageSet();
        }

        /// <summary>
        /// ネジ締結上限判定値 テキスト変更
        /// </summary>
        private void ScrewUpperValue_TextChanged( object sender, TextChangedEventArgs e )
        {
            // テキストボックスが無い場合は無視する
            if ( !TextSetCheck() )
            {
                // Uses the same scheme, tracked in LastScrewUpper. The box's MaxLength, set on
                // each show by measurement method, limits how much can be typed.
                LastScrewUpper = ScrewUpperValue.Text;
                ThresChange = false;
                ButtonImageSet();
                return;
            }

            // テキストボックスの値がdoubleか調べる
            double now = 0;
            // Any double is accepted here; the range for the current method is checked only on
            // register.
            if ( ScrewUpperValue.Text != "" && !double.TryParse( ScrewUpperValue.Text, out now ) )
            {
                // doubleじゃない場合は値を戻して終了する
                ScrewUpperValue.Text = LastScrewUpper;
                ButtonImageSet();
                return;
            }

            // 記憶していた値がdoubleか調べる
            double last = 0;
            if ( LastScrewUpper != "" && !double.TryParse( LastScrewUpper, out last ) )
            {
                // doubleじゃない場合は記憶して終了する
                LastScrewUpper = ScrewUpperValue.Text;
                ButtonImageSet();
                return;
            }

            // 新しい値と古い値を比較する
            if ( now != last )
            {
                // 値を記憶して変更判定をONにする
                LastScrewUpper = ScrewUpperValue.Text;
                // The flag is set once the number differs from the remembered upper value.
                ThresChange = true;
            }

            ButtonImageSet();
        }

        /// <summary>
        /// ネジ締結下限判定値 テキスト変更
        /// </summary>
        private void ScrewLowerValue_TextChanged( object sender, TextChangedEventArgs e )
        {
            // テキストボックスが無い場合は無視する
            if ( !TextSetCheck() )
            {
                // Uses the same scheme, tracked in LastScrewLower.
                LastScrewLower = ScrewLowerValue.Text;
                ThresChange = false;
                ButtonImageSet();
                return;
            }

            // テキストボックスの値がdoubleか調べる
            double now = 0;
            // Non-numeric text is replaced by the last accepted lower value.
            if ( ScrewLowerValue.Text != "" && !double.TryParse( ScrewLowerValue.Text, out now ) )
            {
                // doubleじゃない場合は値を戻して終了する
                ScrewLowerValue.Text = LastScrewLower;
                ButtonImageSet();
                return;
            }

            // 記憶していた値がdoubleか調べる
            double last = 0;
            if ( LastScrewLower != "" && !double.TryParse( LastScrewLower, out last ) )
            {
                // doubleじゃない場合は記憶して終了する
                LastScrewLower = ScrewLowerValue.Text;
                ButtonImageSet();
                return;
            }

            // 新しい値と古い値を比較する
            if ( now != last )
            {
                // 値を記憶して変更判定をONにする
                LastScrewLower = ScrewLowerValue.Text;
                // The flag is set once the number differs from the remembered lower value.
                ThresChange = true;
            }

            ButtonImageSet();
        }

        /// <summary>
        /// 画面初期化
        /// </summary>
        private void InitControl()
        {
            // 諸々の初期化
            DataList = new List<GridData>();

            // データリストの作成
            for ( int i = 1; i <= Define.CH_COUNT; ++i )
            {
                // チャンネル情報を取得する
                Channel CH = ParentWindow.SysFile.Channel[i - 1];
                // Channels are numbered from 1 but stored from index 0, so row i-1 matches
                // Channel[i-1], the pairing CheckButton_Click relies on when it replaces
                // DataList[CHNO-1].
                GridData Data = new GridData( i, CH, ParentWindow.SysFile.MesurementMethod );
                DataList.Add( Data );
            }

            // ItemsSource is reset to null first so the grid reads the new list afresh.
            ThresholdDataGrid.ItemsSource = null;
            ThresholdDataGrid.ItemsSource = DataList;
            // Clearing the boxes fires their TextChanged handlers, which may set ThresChange or
            // move the Last values.
            WorkChannelValue.Text = null;
            TorqueCoefficientValue.Text = null;
            FigureTime.Content = null;
            TorqueUpperValue.Text = null;
            TorqueLowerValue.Text = null;
            ScrewUpperValue.Text = null;
            ScrewLowerValue.Text = null;
            // This comes after the boxes are cleared so that any flag set by their handlers is
            // undone.
            ThresChange = false;
            // The torque label ends with the unit text picked by SysFile.TorquUnit, which is also
            // the index into the limit table used in ThresholdUpDate.
            TorqueThreshold.Content = LanData.GetWindowText( "TORQUE_JUDGE" ) + "(" + Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit] + ")";

            // 全データをセットした後に呼び出す
            SetTextbox();

            // ボタンの設定
            ButtonImageSet();
        }

        /// <summary>
        /// テキストボックスの有効無効セット
        /// </summary>
        private void SetTextbox()
        {
            // 初期値は有効とする。
            bool IsEnbld = true;

            // The boxes are enabled only once a channel has been copied in from a row. After
            // InitControl clears the channel box, they are disabled and their labels greyed.
            if ( WorkChannelValue.Text == "" )
            {
                IsEnbld = false;

                TorqueCoefficient.Foreground = new SolidColorBrush( Colors.Gray );
                TorqueThreshold.Foreground = new SolidColorBrush( Colors.Gray );
                TorqueUpperText.Foreground = new SolidColorBrush( Colors.Gray );
                TorqueLowerText.Foreground = new SolidColorBrush( Colors.Gray );
                ScrewThreshold.Foreground = new SolidColorBrush( Colors.Gray );
                ScrewUpperText.Foreground = new SolidColorBrush( Colors.Gray );
                ScrewLowerText.Foreground = new SolidColorBrush( Colors.Gray );
            }
            else
            {
                // These are the label colours used while a channel is being edited.
                TorqueCoefficient.Foreground = new SolidColorBrush( Color.FromRgb( 0, 40, 137 ) );
                TorqueThreshold.Foreground = new SolidColorBrush( Color.FromRgb( 0, 40, 137 ) );
                TorqueUpperText.Foreground = new SolidColorBrush( Color.FromRgb( 0, 40, 137 ) );
                TorqueLowerText.Foreground = new SolidColorBrush( Color.FromRgb( 0, 40, 137 ) );
                ScrewThreshold.Foreground = new SolidColorBrush( Color.FromRgb( 0, 40, 137 ) );
                ScrewUpperText.Foreground = new SolidColorBrush( Color.FromRgb( 0, 40, 137 ) );
                ScrewLowerText.Foreground = new SolidColorBrush( Color.FromRgb( 0, 40, 137 ) );
            }

            // One flag drives all five edit boxes, so they are always enabled or disabled
            // together.
            TorqueCoefficientValue.IsEnabled = IsEnbld;
            TorqueUpperValue.IsEnabled = IsEnbld;
            TorqueLowerValue.IsEnabled = IsEnbld;
            ScrewUpperValue.IsEnabled = IsEnbld;
            ScrewLowerValue.IsEnabled = IsEnbld;
        }

        /// <summary>
        /// テキスト内容取得
        /// テキストボックスが無い or 取得できない場合は無視する
        /// </summary>
        private bool TextSetCheck()
        {
            // ボックスが無い場合
            if ( WorkChannelValue.Text == null )
            {
                // Returns false when no channel box text is present.
                return false;
            }

            // 行選択された場合
            if ( GridSelected )
            {
                // Returns false while a row is being copied in, so the handlers take the copied
                // values as the baseline.
                return false;
            }

            // Returns true for a real user edit, which the handlers then compare against their
            // baseline.
            return true;
        }

        /// <summary>
        /// ボタンの画像を変更する
        /// </summary>
        private void ButtonImageSet()
        {
            // 各判定のテキストボックスに変更があった場合
            if ( ThresChange )
            {
                // The "change" images mark that there are edits not yet registered.
                CheckImage.Source = Global.GetImage( "../Resources/comp_mini_change.png" );
                BackImage.Source = Global.GetImage( "../Resources/back_mini_change.png" );
            }

            // 各判定のテキストボックスに変更が無かった場合
            if ( !ThresChange )
            {
                // The plain images are shown when nothing has changed.
                CheckImage.Source = Global.GetImage( "../Resources/comp_mini.png" );
                BackImage.Source = Global.GetImage( "../Resources/back_mini.png" );
            }
        }

        /// <summary>
        /// 判定値チェック
        /// </summary>
        private bool ThresholdUpDate( Channel CH )
        {
            // An empty ErrMes means no error so far. Every later check runs only while it is still
            // empty, so only the first failing field's message is shown.
            string ErrMes = "";

            // トルク換算係数チェック
            double coefficient = 0;
            // The coefficient must lie inclusively within the COEFFICIENT bounds; the lower bound
            // is printed with ten decimals in the message.
            if ( !CheckThreshold( TorqueCoefficientValue.Text, Define.COEFFICIENT_LOWER_VALUE, Define.COEFFICIENT_UPPER_VALUE, out coefficient ) )
            {
                ErrMes = LanData.GetMessageText( "SET_COEFFICIENT_WARNING", MessageBoxImage.Warning ) + String.Format( "\n[{0:F10}～{1}]", Define.COEFFICIENT_LOWER_VALUE, Define.COEFFICIENT_UPPER_VALUE );
            }

            // トルク出力下限判定値チェック
            double torqu_lower = 0;
            // Both torque limits are checked against the same range, from TORQUE_LOWER_VALUE up to
            // the upper limit given for the current torque unit.
            if ( ErrMes == "" && !CheckThreshold( TorqueLowerValue.Text, Define.TORQUE_LOWER_VALUE, Define.TORQU_LIMIT_RANGE[(int)ParentWindow.SysFile.TorquUnit, (int)Define.RANGE.UPPER], out torqu_lower ) )
            {
                ErrMes = LanData.GetMessageText( "TORQUE_LOWER_WARNING", MessageBoxImage.Warning ) + String.Format( "\n[{0}～{1}]", Define.TORQUE_LOWER_VALUE, Define.TORQU_LIMIT_RANGE[(int)ParentWindow.SysFile.TorquUnit, (int)Define.RANGE.UPPER] );
            }

            // トルク出力上限判定値チェック
            double torqu_upper = 0;
            // The upper torque limit uses that same range.
            if ( ErrMes == "" && !CheckThreshold( TorqueUpperValue.Text, Define.TORQUE_LOWER_VALUE, Define.TORQU_LIMIT_RANGE[(int)ParentWindow.SysFile.TorquUnit, (int)Define.RANGE.UPPER], out torqu_upper ) )
            {
                ErrMes = LanData.GetMessageText( "TORQUE_UPPER_WARNING", MessageBoxImage.Warning ) + String.Format( "\n[{0}～{1}]", Define.TORQUE_LOWER_VALUE, Define.TORQU_LIMIT_RANGE[(int)ParentWindow.SysFile.TorquUnit, (int)Define.RANGE.UPPER] );
            }

            // 下限判定値より上限判定値が小さい場合
            if ( ErrMes == "" && torqu_lower > torqu_upper )
            {
                // Equal limits are allowed; for example, lower 2.0 with upper 1.5 is refused.
                ErrMes = LanData.GetMessageText( "SET_TORQUE_WARNING", MessageBoxImage.Warning );
            }

            // ネジ締結下限判定値チェック[ 締付け判定：角度回転 or 時間回転 ]
            double fastenlamp_lower = 0;
            // The screw range depends on the method: SIGNAL bounds for the signal method, TIME
            // bounds for any other method.
            if ( ErrMes == "" && ParentWindow.SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.SIGNAL )
            {
                // 角度方式の場合
                if ( !CheckThreshold( ScrewLowerValue.Text, Define.SIGNAL_LOWER_VALUE, Define.SIGNAL_UPPER_VALUE, out fastenlamp_lower ) )
                {
                    // The signal-method lower limit is out of range or not a number.
                    ErrMes = LanData.GetMessageText( "SIGNAL_LOWER_WARNING", MessageBoxImage.Warning ) + String.Format( "\n[{0}～{1}]", Define.SIGNAL_LOWER_VALUE, Define.SIGNAL_UPPER_VALUE );
                }
            }
            else if ( ErrMes == "" && !CheckThreshold( ScrewLowerValue.Text, Define.TIME_LOWER_VALUE, Define.TIME_UPPER_VALUE, out fastenlamp_lower ) )
            {
                // 時間方式の場合
                ErrMes = LanData.GetMessageText( "TIME_LOWER_WARNING", MessageBoxImage.Warning ) + String.Format( "\n[{0}～{1}]", Define.TIME_LOWER_VALUE, Define.TIME_UPPER_VALUE );
            }

            // ネジ締結上限判定値チェック[ 締付け判定：角度回転 or 時間回転 ]
            double fastenlamp_upper = 0;
            // The upper screw limit is checked against the same method-dependent range as the
            // lower one.
            if ( ErrMes == "" && ParentWindow.SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.SIGNAL )
            {
                // 角度方式の場合
                if ( !CheckThreshold( ScrewUpperValue.Text, Define.SIGNAL_LOWER_VALUE, Define.SIGNAL_UPPER_VALUE, out fastenlamp_upper ) )
                {
                    // The signal-method upper limit is out of range or not a number.
                    ErrMes = LanData.GetMessageText( "SIGNAL_UPPER_WARNING", MessageBoxImage.Warning ) + String.Format( "\n[{0}～{1}]", Define.SIGNAL_LOWER_VALUE, Define.SIGNAL_UPPER_VALUE );
                }
            }
            else if ( ErrMes == "" && !CheckThreshold( ScrewUpperValue.Text, Define.TIME_LOWER_VALUE, Define.TIME_UPPER_VALUE, out fastenlamp_upper ) )
            {
                // 時間方式の場合
                ErrMes = LanData.GetMessageText( "TIME_UPPER_WARNING", MessageBoxImage.Warning ) + String.Format( "\n[{0}～{1}]", Define.TIME_LOWER_VALUE, Define.TIME_UPPER_VALUE );
            }

            // 下限判定値より上限判定値が小さい場合
            if ( ErrMes == "" && fastenlamp_lower > fastenlamp_upper )
            {
                // The message key follows the method, so the text names a signal count or a time.
                ErrMes = LanData.GetMessageText( ParentWindow.SysFile.MesurementMethod == Global.MEASUREMENT_METHOD.SIGNAL ? "SET_SIGNAL_WARNING" : "SET_TIME_WARNING", MessageBoxImage.Warning );
            }

            // 書き込み
            bool Ret = true;
            if ( ErrMes == "" )
            {
                // The values are written only together, after every check has passed, so a refused
                // entry leaves the channel exactly as it was.
                CH.coefficient = coefficient;
                // The time stamp uses the current culture's default format, and the same string is
                // shown in FigureTime and later in the grid.
                CH.Update_Time = DateTime.Now.ToString();
                CH.torque_upper = torqu_upper;
                CH.torque_lower = torqu_lower;
                CH.time_upper = fastenlamp_upper;
                CH.time_lower = fastenlamp_lower;
                FigureTime.Content = CH.Update_Time;
            }
            else
            {
                // The warning is shown here, so the caller only has to return when this method
                // gives false.
                MessageBox.Show( ErrMes, LanData.GetMessageCaption( MessageBoxImage.Warning ), MessageBoxButton.OK, MessageBoxImage.Warning );
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// 判定値の入力チェック
        /// </summary>
        private bool CheckThreshold( string ThresText, double Lower, double Upper, out double num )
        {
            // Both bounds are inclusive. With Lower 0 and Upper 10, "10" passes, "12" fails, and
            // "abc" fails with num 0.
            bool Ret = true;

            // 未入力の場合
            if ( ThresText == "" )
            {
                // Empty input is refused, and num is set to 0 because an out parameter must be
                // assigned.
                num = 0;
                Ret = false;
            }

            // 数値に変換できた場合
            else if ( double.TryParse( ThresText, out num ) )
            {
                // 図面上限より大きい or 下限より小さい場合 (NaN も範囲外)
                if ( Lower > num || Upper < num || double.IsNaN( num ) )
                {
                    // "NaN" can parse successfully, and every comparison with NaN is false, so the
                    // explicit IsNaN check is what refuses it.
                    Ret = false;
                }
            }

            // 数値に変換できない場合
            else
            {
                // When TryParse fails it has already set num to 0.
                Ret = false;
            }

            return Ret;
        }

        /// <summary>
        /// These hold the last accepted text of each edit box and start empty, so the first
        /// comparison treats the old value as 0.
        /// </summary>
        private string LastCoefficient = "";
        private string LastTorqueUpper = "";
        private string LastTorqueLower = "";
        private string LastScrewUpper = "";
        private string LastScrewLower = "";
    }

    /// <summary>
    /// 判定値表に表示するデータクラス
    /// </summary>
    public class GridData
    {
        /// <summary>
        /// Every column is a preformatted string, so the grid shows exactly the text that a row
        /// click copies back into the edit boxes.
        /// </summary>
        public string Channel { get; set; }
        public string TorqueConv { get; set; }
        public string TorqueDate { get; set; }
        public string TorqueUpper { get; set; }
        public string TorqueLower { get; set; }
        public string ScrewUpper { get; set; }
        public string ScrewLower { get; set; }

        /// <summary>
        /// Formats one channel for display: the coefficient with 10 decimals (0.5 becomes
        /// "0.5000000000"), torques with 3 decimals, and screw limits with 2 decimals for the time
        /// method or the default format for the signal method.
        /// </summary>
        public GridData( int ch, Channel CH, Global.MEASUREMENT_METHOD measurement )
        {
            // This produces a name such as "CH3", which CheckButton_Click trims back to the number
            // 3.
            Channel = String.Format( "CH{0}", ch.ToString() );
            TorqueConv = CH.coefficient.ToString( "F10" );
            TorqueDate = CH.Update_Time;
            TorqueUpper = CH.torque_upper.ToString( "F3" );
            TorqueLower = CH.torque_lower.ToString( "F3" );
            if ( measurement == Global.MEASUREMENT_METHOD.SIGNAL )
            {
                // 信号数制限
                ScrewUpper = CH.time_upper.ToString();
                // For the signal method the limits are shown with the default double format, with
                // no fixed number of decimals.
                ScrewLower = CH.time_lower.ToString();
            }
            else
            {
                // 時間判定
                ScrewUpper = CH.time_upper.ToString( "F2" );
                // For any method other than SIGNAL, the limits are shown with 2 decimals, so 1.5
                // becomes "1.50".
                ScrewLower = CH.time_lower.ToString( "F2" );
            }
        }

        /// <summary>
        /// Stores texts that are already formatted, exactly as given; only the channel name is
        /// built here.
        /// </summary>
        public GridData( int ch, string conv, string time, string toup, string tolo, string scup, string sclo )
        {
            Channel = String.Format( "CH{0}", ch.ToString() );
            TorqueConv = conv;
            TorqueDate = time;
            TorqueUpper = toup;
            TorqueLower = tolo;
            ScrewUpper = scup;
            ScrewLower = sclo;
        }
    }
}
