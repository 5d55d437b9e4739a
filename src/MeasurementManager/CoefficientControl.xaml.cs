/*
 * Collects paired torque and current readings for one channel into a fixed-size table and derives
 * average values and a torque conversion coefficient from them. It can store that coefficient in
 * the parent window's system settings or export the table as CSV. Readings arrive either through
 * ValueSet, which sends torque and current module data to the first row still missing that value,
 * or through manual edits confirmed with the check button. Each change to the list is followed by
 * CoefficientCalcu, which recomputes the results and, through RegistButtonImageSet and
 * ButtonImageSet, updates the button images and the CheckChange and UploadChange flags that decide
 * whether registering or going back asks for confirmation. InitControl rebuilds the list from the
 * configured measurement count each time the control becomes visible, so ParentWindow and LanData
 * must be assigned before it is first shown.
 */
namespace MeasurementManager
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;
   using System.IO;
   using System.Xml.Serialization;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Documents;
   using System.Windows.Input;
   using System.Windows.Media;
   using System.Windows.Shapes;
   using System.Text.RegularExpressions;
   using System.Windows.Forms;

   public partial class CoefficientControl : System.Windows.Controls.UserControl
   {
      /// <summary>親ウィンドウ保持変数</summary>
      public MainWindow ParentWindow;

      /// <summary>言語データ</summary>
      public LanguageSetting LanData;

      /// <summary>画面初期化判定</summary>
      private bool IsInit;

      /// <summary>フラグ判定データリスト</summary>
      private List<MeasureData> Dataes;

      /// <summary>検索機能有効フラグ</summary>
      private bool CheckChange;

      /// <summary>アップロード機能有効フラグ</summary>
      private bool UploadChange;

      /// <summary>自動アップロード判定フラグ</summary>
      private bool UploadNoWarning;

      /// <summary>測定リスト選択フラグ</summary>
      private bool GridSelect;

      /// <summary>測定残り回数</summary>
      private int MeasureCount;

      /// <summary>トルク測定部の最新の値</summary>
      private string LastTorqueText = "";

      /// <summary>電流測定部の最新の値</summary>
      private string LastCurrentText = "";

      /// <summary>コンストラクター</summary>
      public CoefficientControl()
      {
         // IsInit stays true until the control first becomes visible, so the label, tooltip and
         // image texts are loaded only once.
         InitializeComponent();

         // 初期化判定フラグON
         IsInit = true;
      }

      /// <summary>画面内容変更時のイベント処理</summary>
      private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // The handler also fires when the control is hidden, but only the change to Visible does
         // anything. Each such change rebuilds the list through InitControl, so earlier
         // measurements are discarded when leaving and returning.
         if (Visibility == System.Windows.Visibility.Visible)
         {
            // 初回表示時の処理
            if (IsInit == true)
            {
               // 言語データ設定
               LanData.Target = Global.MODE.COEFFICIENT;

               // ラベル設定
               WorkChannel.Content = LanData.GetWindowText("WORK_CHANNEL");
               MeasureDateTime.Content = LanData.GetWindowText("MEASURE_TIME");
               TorqueChecker.Content = LanData.GetWindowText("TORQUE_SCORE");
               UnitOutPut.Content = LanData.GetWindowText("CURRENT_SCORE");

               // 件数
               CountHeader.Header = LanData.GetWindowText("MEASURE_COUNT");
               CountText.Content = LanData.GetWindowText("MEASURE_COUNT");

               // トルク
               TorqueHeader.Header = LanData.GetWindowText("TORQUE_MEASURE");
               TorqueValueText.Content = LanData.GetWindowText("TORQUE_MEASURE");

               // 電流
               CurrentHeader.Header = LanData.GetWindowText("CURRENT_MEASURE");
               CurrentValueText.Content = LanData.GetWindowText("CURRENT_MEASURE");

               TextAverage.Content = LanData.GetWindowText("AVERAGE");
               TorqueCoefficientText.Content = LanData.GetWindowText("TORQUE_COEFFICIENT");

               // チップヘルプ
               BackButton.ToolTip = LanData.GetTooltipText("BACK_BUTTON", "MODE_0");  // 固定
               CheckButton.ToolTip = LanData.GetTooltipText("REGISTER_BUTTON", "");     // 検出追加
               CoefficientRegistButton.ToolTip = LanData.GetTooltipText("UPDATE_BUTTON", ""); // 管理処理
               DeleteButton.ToolTip = LanData.GetTooltipText("DELETE_BUTTON", "");      // 削除
               SaveButton.ToolTip = LanData.GetTooltipText("SAVE_BUTTON", "");          // 取り出し

               // イメージ設定
               SaveImage.Source = Global.GetImage("../Resources/download2_mini.png");       // 取り出し
               DeleteImage.Source = Global.GetImage("../Resources/clear_mini.png");   // 取消
               ResetImage.Source = Global.GetImage("../Resources/all_clear.png");     // 一括取消
            }

            // 初期化判定フラグOFF
            IsInit = false;

            // 画面初期化
            InitControl();
         }
      }

      /// <summary>戻るボタン押下後のイベント処理</summary>
      private void BackButton_Click(object sender, RoutedEventArgs e)
      {
         // 言語データ設定
         LanData.Target = Global.MODE.COEFFICIENT;

         // The confirmation is shown only when a channel is known, the coefficient label holds a
         // parseable number and UploadChange marks the computed value as not yet registered. A
         // label of "OF" or an empty label skips the question and leaves at once.
         int ch;
         double coefficient;
         if (ChannelNum.Content != null &&
             int.TryParse(ChannelNum.Content.ToString(), out ch) == true &&
             TorqueCoefficientValue.Content != null &&
             double.TryParse(TorqueCoefficientValue.Content.ToString(), out coefficient) == true &&
             UploadChange == true)
         {
            MessageBoxResult result = System.Windows.MessageBox.Show(string.Format("CH[{0}] {1}[{2}]\n{3}",
               ch, LanData.GetWindowText("TORQUE_COEFFICIENT"), TorqueCoefficientValue.Content, LanData.GetMessageText("UPDATE_QUESTION", MessageBoxImage.Question)),
               LanData.GetMessageCaption(MessageBoxImage.Question), MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            // Cancel keeps the user on this screen; OK leaves without registering the coefficient.
            if (result == MessageBoxResult.Cancel)
            {
               return;
            }
         }

         // モニタ画面へ移動
         ParentWindow.UpdateType(Global.MODE.MONITOR);
      }

      /// <summary>測定リスト選択変更時のイベント処理</summary>
      private void MeasureDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
      {
         // Disable時は処理を行わない
         if (MeasureDataGrid.ItemsSource == null)
         {
            // The grid is refreshed by setting ItemsSource to null and back; while it is null this
            // handler returns without touching the edit boxes.
            return;
         }

         // 選択行の判定幅取得
         int row = MeasureDataGrid.SelectedIndex;
         // With no selection the edit boxes are cleared and disabled.
         if (row == -1)
         {
            SetTextbox(false);
            return;
         }

         // A row can be edited only after a current reading has fixed the channel, and only if the
         // row above is complete, so rows are filled top to bottom. Row 0 has no row above and is
         // editable as soon as the channel is set.
         if (ChannelNum.Content == null ||
             (row > 0 && (Dataes[row - 1].TorqueValue == "" || Dataes[row - 1].CurrentValue == "")))
         {
            SetTextbox(false);
            return;
         }

         // 判定幅の値を画面に表示
         SetTextbox(true, Dataes[row].Count,
                          Dataes[row].TorqueValue,
                          Dataes[row].CurrentValue);
      }

      /// <summary>設定ボタン押下時のイベント処理</summary>
      private void CheckButton_Click(object sender, RoutedEventArgs e)
      {
         // データなし
         if (ChannelNum.Content == null)
         {
            // Manual edits need the channel that the first accepted current reading sets.
            return;
         }

         // 件数
         int count;
         // CountValue holds the 1-based row number loaded from the grid and selects the row to
         // overwrite below.
         if (int.TryParse(CountValue.Text, out count) == false)
         {
            return;
         }

         // トルク
         if (TorqueValue.Text != "")
         {
            // Torque must parse as a double within -99.999 to 99.999 inclusive; an empty box is
            // accepted and clears the torque of that row.
            double value;
            // 文字判定
            if (double.TryParse(TorqueValue.Text, out value) == false)
            {
               System.Windows.MessageBox.Show(string.Format("{0}\n[{1}～{2}]",
                 LanData.GetMessageText("SET_TORQUE_WARNING", MessageBoxImage.Exclamation),
                 -99.999, 99.999),
                 LanData.GetMessageCaption(MessageBoxImage.Exclamation),
                 MessageBoxButton.OK, MessageBoxImage.Exclamation);
               return;
            }
            // 範囲外判定
            if (value < -99.999
             || value > 99.999)
            {
               System.Windows.MessageBox.Show(string.Format("{0}\n[{1}～{2}]",
                 LanData.GetMessageText("SET_TORQUE_WARNING", MessageBoxImage.Exclamation),
                 -99.999, 99.999),
                 LanData.GetMessageCaption(MessageBoxImage.Exclamation),
                 MessageBoxButton.OK, MessageBoxImage.Exclamation);
               return;
            }
         }

         // 電流
         if (CurrentValue.Text != "")
         {
            // Current must be an integer within the Define bounds inclusive; an empty box is
            // likewise accepted and clears the value.
            int value;
            // 文字判定
            if (int.TryParse(CurrentValue.Text, out value) == false)
            {
               System.Windows.MessageBox.Show(string.Format("{0}\n[{1}～{2}]",
                 LanData.GetMessageText("SET_CURRENT_WARNING", MessageBoxImage.Exclamation),
                 Define.CURRENT_LOWER_VALUE, Define.CURRENT_UPPER_VALUE),
                 LanData.GetMessageCaption(MessageBoxImage.Exclamation),
                 MessageBoxButton.OK, MessageBoxImage.Exclamation);
               return;
            }
            // 範囲外判定
            if (value < Define.CURRENT_LOWER_VALUE
             || value > Define.CURRENT_UPPER_VALUE)
            {
               System.Windows.MessageBox.Show(string.Format("{0}\n[{1}～{2}]",
                 LanData.GetMessageText("SET_CURRENT_WARNING", MessageBoxImage.Exclamation),
                 Define.CURRENT_LOWER_VALUE, Define.CURRENT_UPPER_VALUE),
                 LanData.GetMessageCaption(MessageBoxImage.Exclamation),
                 MessageBoxButton.OK, MessageBoxImage.Exclamation);
               return;
            }
         }

         // リストに反映
         Dataes[count - 1] = new MeasureData(count.ToString(), TorqueValue.Text, CurrentValue.Text);

         // グリッドに反映
         MeasureDataGrid.ItemsSource = null;
         // Reassigning the same list forces the grid to redraw, since a plain List raises no
         // change notifications.
         MeasureDataGrid.ItemsSource = Dataes;
         DateTimeNum.Content = System.DateTime.Now.ToString();

         // 検索機能無効
         CheckChange = false;
         // Passing false recomputes the results without the count-reached message, which appears
         // only for readings received through ValueSet.
         CoefficientCalcu(false);
      }

      /// <summary>測定データ取り込みボタン押下時のイベント処理</summary>
      private void SaveButton_Click(object sender, RoutedEventArgs e)
      {
         // 全データの取得
         List<MeasureData> Datalist = (List<MeasureData>)MeasureDataGrid.ItemsSource;

         // まだ、一つも登録されていない
         if (Datalist.Count <= 0 || Datalist[0].CurrentValue == "" || Datalist[0].TorqueValue == "")
         {
            // Export needs at least the first row to hold both values; rows further down may still
            // be empty.
            System.Windows.MessageBox.Show(LanData.GetMessageText("NOT_DATA_WARNING", MessageBoxImage.Exclamation),
               LanData.GetMessageCaption(MessageBoxImage.Exclamation),
               MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return;
         }

         // ダイアログ表示
         SaveFileDialog dialog = new SaveFileDialog();
         dialog.FileName = string.Format("{0}.csv", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
         // The starting folder follows the process's current directory, which RestoreDirectory
         // keeps unchanged after the dialog.
         dialog.InitialDirectory = string.Format("{0}\\Data", Directory.GetCurrentDirectory());
         dialog.Filter = "csvファイル(*.csv)|*.csv";
         dialog.RestoreDirectory = true;

         // OK判定
         if (dialog.ShowDialog() == DialogResult.OK)
         {
            // 判定データをファイルに保存
            WriteFile(dialog.FileName, Datalist);
         }
      }

      /// <summary>データ行削除ボタン押下時のイベント処理</summary>
      private void DeleteButton_Click(object sender, RoutedEventArgs e)
      {
         // 件数
         int count;
         // CountValue is the 1-based number of the selected row; without a valid number nothing is
         // deleted.
         if (int.TryParse(CountValue.Text, out count) == false)
         {
            return;
         }
         MessageBoxResult result = System.Windows.MessageBox.Show(LanData.GetMessageText("DELETE_QUESTION", MessageBoxImage.Question),
            LanData.GetMessageCaption(MessageBoxImage.Question),
            MessageBoxButton.OKCancel, MessageBoxImage.Question);
         if (result == MessageBoxResult.Cancel)
         {
            return;
         }

         // Rows below the deleted one move up one place until the last row is reached or a row
         // with neither value is found. Only the values move; each row keeps its own Count label.
         // Example with 5 rows where rows 1 to 3 are filled and row 2 is deleted: row 3 is copied
         // into row 2, the next row is empty so the loop stops, and row 3 becomes an empty row
         // numbered 3. Deleting the last row skips the loop.
         while (count != MeasureCount && (Dataes[count].TorqueValue != "" || Dataes[count].CurrentValue != ""))
         {
            // 上のデータにコピー
            Dataes[count - 1].TorqueValue = Dataes[count].TorqueValue;
            Dataes[count - 1].CurrentValue = Dataes[count].CurrentValue;
            count++;
         }
         // 最終行も削除対象
         Dataes[count - 1] = new MeasureData(count.ToString(), "", "");

         // ListにDataを反映してグリッドを更新
         MeasureDataGrid.ItemsSource = null;
         MeasureDataGrid.ItemsSource = Dataes;
         // Clearing the boxes runs the TextChanged handlers with empty text, which clears
         // CheckChange.
         CountValue.Text = "";
         CurrentValue.Text = "";
         TorqueValue.Text = "";

         // 自動登録取消
         UploadNoWarning = false;
         // UploadNoWarning is cleared so that registering asks for confirmation again, unless the
         // recalculation finds the target count reached once more.
         CoefficientCalcu(false);
      }

      /// <summary>全データ削除ボタン押下時のイベント処理</summary>
      private void ResetButton_Click(object sender, RoutedEventArgs e)
      {
         // Cancel is the default button. Confirming rebuilds the empty list and clears all
         // results, all flags and the locked channel.
         MessageBoxResult result = System.Windows.MessageBox.Show(LanData.GetMessageText("RESET_QUESTION", MessageBoxImage.Question),
            LanData.GetMessageCaption(MessageBoxImage.Question),
            MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
         if (result == MessageBoxResult.Cancel)
         {
            return;
         }

         // 画面初期化
         InitControl();
      }

      /// <summary>トルク換算係数登録ボタン押下時のイベント処理</summary>
      private void CoefficientRegistButton_Click(object sender, RoutedEventArgs e)
      {
         // データ更新可能であるか
         if (UploadChange == false)
         {
            // UploadChange is true only while a newly computed result is waiting to be registered;
            // RegistButtonImageSet sets and clears it.
            return;
         }

         // チャンネルチェック
         int ch;
         // The channel number is 1-based and selects SysFile.Channel[ch - 1].
         if (ChannelNum.Content == null ||
             int.TryParse(ChannelNum.Content.ToString(), out ch) == false)
         {
            return;
         }

         // トルク換算係数必須項目チェック
         double coefficient;
         // A label of "OF" or an empty label does not parse, so nothing is registered in those
         // cases.
         if (TorqueCoefficientValue.Content == null ||
             double.TryParse(TorqueCoefficientValue.Content.ToString(), out coefficient) == false)
         {
            return;
         }

         // 注意喚起
         if (UploadNoWarning == false)
         {
            // The question is skipped once UploadNoWarning is set. That happens when the counted
            // rows reach the configured count, or when the configured count is Define.DEF_COUNT.
            MessageBoxResult result = System.Windows.MessageBox.Show(LanData.GetMessageText("SAVE_COEFFICIENT_QUESTION", MessageBoxImage.Question),
               LanData.GetMessageCaption(MessageBoxImage.Question),
               MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.Cancel)
            {
               return;
            }
         }

         // SystemFileに値を更新
         ParentWindow.SysFile.Channel[ch - 1].coefficient = coefficient;
         // The in-memory channel settings change before the file write, so they keep the new
         // coefficient even if the write below fails.
         ParentWindow.SysFile.Channel[ch - 1].Update_Time = System.DateTime.Now.ToString();

         // コマンドログ
         var log = string.Format("CH:{0} トルク換算係数：{1}", ch, coefficient);
         ParentWindow.CommandLogWrite("トルク換算係数更新", log);

         // ファイルに即書き込み
         string error;
         // SysFile.Write saves the settings right away and passes the failure reason back through
         // error.
         if (ParentWindow.SysFile.Write(out error) == false)
         {
            System.Windows.MessageBox.Show(LanData.GetMessageText("SAVE_COEFFICIENT_ERROR", MessageBoxImage.Error),
               LanData.GetMessageCaption(MessageBoxImage.Error),
               MessageBoxButton.OK, MessageBoxImage.Error);
            // エラーログ
            var logError = string.Format("CH:{0} 原因:{1}", ch, error);
            ParentWindow.ErrorLogWrite("トルク換算係数更新失敗", logError);
            return;
         }

         // 正常
         System.Windows.MessageBox.Show(LanData.GetMessageText("SAVE_COEFFICIENT_SUBMIT", MessageBoxImage.Information),
            LanData.GetMessageCaption(MessageBoxImage.Information),
            MessageBoxButton.OK, MessageBoxImage.Information);
         ParentWindow.SuccesLogWrite("トルク換算係数更新", "成功");
         // Clearing UploadChange resets the button images, so going back no longer asks about an
         // unregistered value.
         RegistButtonImageSet(false);
      }

      /// <summary>電流測定値変更時のイベント処理</summary>
      private void CurrentValue_TextChanged(object sender, TextChangedEventArgs e)
      {
         // GridSelect is true while SetTextbox loads a row, so the loaded text only becomes the
         // new baseline and does not count as a user edit.
         if (GridSelect == true)
         {
            // GRID変更操作
            LastCurrentText = CurrentValue.Text;
            CheckChange = false;
         }
         else
         {
            if (CurrentValue.Text == "")
            {
               // textbox空白
               LastCurrentText = CurrentValue.Text;
               CheckChange = false;
            }
            else
            {
               int i = 0;
               // Text that is not an integer, including a lone minus sign, is replaced by the last
               // accepted text. That assignment runs this handler again with text that is either
               // empty or equal to the baseline, so the second pass changes nothing.
               if (int.TryParse(CurrentValue.Text, out i) == false)
               {
                  // 数字以外入力変更
                  CurrentValue.Text = LastCurrentText;
               }
               else
               {
                  // 数字入力変更
                  double j = 0;
                  // The new value is compared as a number with the baseline, and an empty baseline
                  // counts as 0. Example: with baseline 12, typing 123 gives 123 != 12, so 123
                  // becomes the baseline and CheckChange is set. Changing 12 to 012 gives equal
                  // numbers and nothing changes.
                  if (LastCurrentText == "" ||
                      double.TryParse(LastCurrentText, out j) == true)
                  {
                     if (i != j)
                     {
                        // Without a channel the edit becomes the baseline but is not flagged,
                        // because the check button ignores edits until a channel is known.
                        if (ChannelNum.Content == null)
                        {
                           LastCurrentText = CurrentValue.Text;
                        }
                        else
                        {
                           LastCurrentText = CurrentValue.Text;
                           CheckChange = true;
                        }
                     }
                  }
               }
            }
         }
         // The check and back button images follow CheckChange.
         ButtonImageSet();
      }

      /// <summary>トルク測定値変更時のイベント処理</summary>
      private void TorqueValue_TextChanged(object sender, TextChangedEventArgs e)
      {
         // Follows the same rules as the current handler, but parses a double, so decimals such as
         // 1.5 are accepted.
         if (GridSelect == true)
         {
            // グリッドの呼び出し
            LastTorqueText = TorqueValue.Text;
            CheckChange = false;
         }
         else
         {
            if (TorqueValue.Text == "")
            {
               // textbox空白
               LastTorqueText = TorqueValue.Text;
               CheckChange = false;
            }
            else
            {
               double i = 0;
               // Text that double.TryParse rejects, such as a lone minus sign or a lone decimal
               // point, is reverted to the last accepted text.
               if (double.TryParse(TorqueValue.Text, out i) == false)
               {
                  // 数字以外入力変更
                  TorqueValue.Text = LastTorqueText;
               }
               else
               {
                  // 数字入力変更
                  double j = 0;
                  if (LastTorqueText == "" ||
                      double.TryParse(LastTorqueText, out j) == true)
                  {
                     if (i != j)
                     {
                        if (ChannelNum.Content == null)
                        {
                           LastTorqueText = TorqueValue.Text;
                        }
                        else
                        {
                           LastTorqueText = TorqueValue.Text;
                           CheckChange = true;
                        }
                     }
                  }
               }
            }
         }
         ButtonImageSet();
      }

      /// <summary>測定値設定処理</summary>
      /// <param name="obj">受信データ</param>
      public void ValueSet(object obj)
      {
         // row receives the grid row written by the setter and is used to scroll to and select it.
         // Data of any other type writes nothing but still refreshes the grid with row 0 selected.
         int row = 0;
         // 異なるモジュールデータの受信時判定
         if (obj is TorqueModuleData)
         {
            // A rejected reading (wrong unit or channel, out of range, table full or out of order)
            // returns before the grid and the results are updated.
            if (TorqueDataSet((TorqueModuleData)obj, out row) == false)
            {
               return;
            }
         }
         else if (obj is CurrentModuleData)
         {
            if (CurrentDataSet((CurrentModuleData)obj, out row) == false)
            {
               return;
            }
         }

         // Listに値を反映してグリッドを更新
         MeasureDataGrid.ItemsSource = null;
         MeasureDataGrid.ItemsSource = Dataes;
         DateTimeNum.Content = System.DateTime.Now.ToString();
         MeasureDataGrid.ScrollIntoView(Dataes[row]);
         // Selecting the written row lets the selection handler load it into the edit boxes. The
         // recalculation that follows passes true, so reaching the configured count shows a
         // message.
         MeasureDataGrid.SelectedIndex = row;

         // 平均値計算
         CoefficientCalcu(true);
      }

      /// <summary>トルクデータ設定</summary>
      /// <param name="Data">トルク入力データ</param>
      /// <param name="row">測定リスト行</param>
      /// <returns>true:成功, false:失敗 </returns>
      private bool TorqueDataSet(TorqueModuleData Data, out int row)
      {
         // The raw reading is first shown in black; each rejection below replaces it with an ERROR
         // text in red.
         row = 0;

         // 入力データ表示
         SolidColorBrush myBrush = new SolidColorBrush(Colors.Black);
         CheckerTime.Content = System.DateTime.Now.ToString();
         CheckerData.Content = Data.GetStrData();
         CheckerData.Foreground = myBrush;

         // 単位判定
         if (Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit] != Data.Unit)
         {
            // The unit text of the reading must equal the unit selected in the system settings.
            CheckerData.Content = string.Format("ERROR {0} SetUnit[{1}] DataUnit[{2}]",
            Data.GetStrData(), Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit], Data.Unit);
            myBrush = new SolidColorBrush(Colors.Red);
            CheckerData.Foreground = myBrush;
            return false;
         }

         // 範囲内判定
         if (Data.Value < ParentWindow.SysFile.TorquRangeLower ||
            ParentWindow.SysFile.TorquRangeUpper < Data.Value)
         {
            // Values outside TorquRangeLower to TorquRangeUpper are rejected; values equal to
            // either bound are allowed.
            CheckerData.Content = string.Format("ERROR {0} SetLower[{1}] SetUpper[{2}] DataValue[{3}]", 
               Data.GetStrData(), ParentWindow.SysFile.TorquRangeLower, ParentWindow.SysFile.TorquRangeUpper, Data.Value);
            myBrush = new SolidColorBrush(Colors.Red);
            CheckerData.Foreground = myBrush;
            return false;
         }

         // Gridの登録位置(連続入力判定)
         while (Dataes[row].TorqueValue != "")
         {
            // The target is the first row without torque. If every row up to Measure_Count already
            // has one, the table is full and the reading is dropped.
            row++;
            if (ParentWindow.SysFile.Measure_Count <= row)
            {
               return false;
            }
         }

         // 直前電流値なし
         if (row != 0 && Dataes[row - 1].CurrentValue == "")
         {
            // Torque may go into a row only when the row above already has its current, so torque
            // and current stay at most one row apart. Example: with row 0 complete and row 1
            // holding only current, the torque goes into row 1. With row 0 holding only torque,
            // the next torque would target row 1 and is rejected.
            return false;
         }

         // 入力データ反映
         Dataes[row].TorqueValue = Data.ValueText;

         return true;
      }

      /// <summary>電流データ設定</summary>
      /// <param name="Data">電流入力データ</param>
      /// <param name="row">測定リスト行</param>
      /// <returns>true:成功, false:失敗 </returns>
      private bool CurrentDataSet(CurrentModuleData Data, out int row)
      {
         row = 0;

         // 入力データ表示
         UnitTime.Content = System.DateTime.Now.ToString();
         SolidColorBrush myBrush = new SolidColorBrush(Colors.Black);
         UnitData.Content = Data.GetStrData();
         UnitData.Foreground = myBrush;

         // チャンネル判定
         if (ChannelNum.Content != null &&
            Data.CH.ToString() != ChannelNum.Content.ToString())
         {
            // Once a channel is set, readings from any other channel are rejected; the first
            // accepted current reading sets it.
            UnitData.Content = string.Format("ERROR\u3000{0} SetCH[{1}] DataCH[{2}]", 
               Data.GetStrData(), ChannelNum.Content, Data.CH);
            myBrush = new SolidColorBrush(Colors.Red);
            UnitData.Foreground = myBrush;
            return false;
         }

         // Gridの登録位置(連続入力判定)
         while (Dataes[row].CurrentValue != "")
         {
            // The row search mirrors the torque setter: it takes the first row without current and
            // rejects the reading when the table is full or the row above has no torque.
            row++;
            if (ParentWindow.SysFile.Measure_Count <= row)
            {
               return false;
            }
         }
         // 直前トルク値なし
         if (row != 0 && Dataes[row - 1].TorqueValue == "")
         {
            return false;
         }

         // 入力データ反映
         Dataes[row].CurrentValue = Data.AD.ToString();

         // チャンネル設定
         ChannelNum.Content = Data.CH;

         // ChannelNum now holds the channel, which enables manual editing and the channel check
         // for later readings.
         return true;
      }

      /// <summary>判定幅をテキストボックスに値を入れる処理。</summary>
      /// <param name="Enable">Textboxの有効の有無</param>
      /// <param name="count">データ番号</param>
      /// <param name="torque">トルク判定幅</param>
      /// <param name="current">電流判定幅</param>
      private void SetTextbox(bool Enable, string count = null, string torque = null, string current = null)
      {
         // GridSelect is raised around the text assignments so the TextChanged handlers treat them
         // as loaded values rather than edits; it is lowered again at the end.
         GridSelect = true;

         // Any missing value also clears the boxes, but IsEnabled below still follows Enable.
         if (Enable == false || count == null || torque == null || current == null)
         {
            // 値空白化
            CountText.Foreground = new SolidColorBrush(Colors.Gray);
            CountValue.Text = "";
            TorqueValueText.Foreground = new SolidColorBrush(Colors.Gray);
            TorqueValue.Text = "";
            CurrentValueText.Foreground = new SolidColorBrush(Colors.Gray);
            CurrentValue.Text = "";
            TorqueUnitText.Foreground = new SolidColorBrush(Colors.Gray);
         }
         else
         {
            // 値設定
            CountText.Foreground = new SolidColorBrush(Color.FromRgb(0, 40, 137));
            CountValue.Text = count;
            TorqueValueText.Foreground = new SolidColorBrush(Color.FromRgb(0, 40, 137));
            TorqueValue.Text = torque;
            CurrentValueText.Foreground = new SolidColorBrush(Color.FromRgb(0, 40, 137));
            CurrentValue.Text = current;
            TorqueUnitText.Foreground = new SolidColorBrush(Color.FromRgb(0, 40, 137));
         }

         CountValue.IsEnabled = Enable;
         TorqueValue.IsEnabled = Enable;
         CurrentValue.IsEnabled = Enable;

         GridSelect = false;
      }

      /// <summary>平均値、ト換算係数計算</summary>
      /// <param name="mode">true:自動登録  false:表登録</param>
      private void CoefficientCalcu(bool mode)
      {
         double currentBase = default(double);      // 電流値
         double currentValue = default(double);     // 電流値
         double currentAve = default(double);       // 電流平均
         double torqueSum = default(double);        // トルクの合計値
         double torqueValue = default(double);      // トルク値
         double torqueAve = default(double);        // トルク平均
         double TorqueCoefficient = default(double);// トルク換算係数
         int count = 0;                             // 計算回数

         // 登録された測定数分
         for (int i = 0; i < ParentWindow.SysFile.Measure_Count; i++)
         {
            // 未登録データがあれば終了
            if (Dataes[i].CurrentValue == "" || Dataes[i].TorqueValue == "")
            {
               // The scan stops at the first row missing either value, so rows after a gap are
               // never counted.
               break;
            }

            // 数値判定
            if (double.TryParse(Dataes[i].CurrentValue, out currentValue) &&
                double.TryParse(Dataes[i].TorqueValue, out torqueValue) &&
                currentValue != 0 && torqueValue != 0)
            {
               // 絶対値を求める
               if (currentValue < 0)
               {
                  // Rows whose values fail to parse or are zero are skipped without stopping the
                  // scan. The remaining rows contribute absolute values, so negative readings
                  // still give a positive ratio.
                  currentValue *= -1;
               }
               if (torqueValue < 0)
               {
                  torqueValue *= -1;
               }

               // 集計用に計算
               currentBase += currentValue;
               torqueSum += torqueValue;
               // The coefficient is the mean of the per-row torque/current ratios, not the ratio
               // of the averages. Example: rows (torque 1, current 100) and (torque 2, current
               // 400) give ratios 0.01 and 0.005 and a coefficient of 0.0075. The averages 1.5 and
               // 250 would instead give 0.006.
               TorqueCoefficient += (torqueValue / currentValue);
               count++;
            }
         }

         // 計算用データ有無
         if (count != 0)
         {
            // 電流
            currentAve = Math.Round(currentBase / count, 3, MidpointRounding.AwayFromZero); // 小数点以下3桁に四捨五入
            CurrentAverage.Content = currentAve.ToString();

            // トルク
            torqueAve = Global.TruncateTorque(torqueSum / count, ParentWindow.SysFile.TorquUnit); // 単位の桁数で切り捨て
            TorqueAverage.Content = torqueAve.ToString("F3");

            // 換算係数ゲイン
            double tmpCoefficient = Math.Round(TorqueCoefficient / count, 10, MidpointRounding.AwayFromZero); // 小数点以下10桁に四捨五入
            // Above 999.999 the label shows "OF", and a zero mean leaves it empty. Neither text
            // parses as a number, so registration and the leave prompt ignore them even though
            // UploadChange is still set at the end.
            if (tmpCoefficient > 999.999)
            {
               TorqueCoefficientValue.Content = "OF";
            }
            else if (tmpCoefficient == 0)
            {
               TorqueCoefficientValue.Content = "";
            }
            else
            {
               TorqueCoefficientValue.Content = tmpCoefficient.ToString("F10");

               // 測定回数到達判定(測定回数指定が99の場合は常に対象)
               int ch;
               // The count-reached check needs a channel. When MeasureCount equals
               // Define.DEF_COUNT, each valid coefficient sets UploadNoWarning without a message.
               // Otherwise UploadNoWarning is set when the counted rows equal MeasureCount, and
               // the message appears only for readings from ValueSet (mode true).
               if (ChannelNum.Content != null &&
                  int.TryParse(ChannelNum.Content.ToString(), out ch) == true)
               {
                  if ((MeasureCount == Define.DEF_COUNT) || (count == MeasureCount))
                  {
                     // 測定回数指定が99以外の場合のみ通知
                     if (MeasureCount != Define.DEF_COUNT)
                     {
                        // 自動登録判定
                         if (mode == true)
                        {
                           System.Windows.MessageBox.Show(ParentWindow, LanData.GetMessageText("NUMBER_OF_TIMES_REACHED", MessageBoxImage.Information),
                              LanData.GetMessageCaption(MessageBoxImage.Information),
                              MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                     }
                     UploadNoWarning = true;
                  }
               }
            }
         }
         else
         {
            // With no usable row all results are cleared and UploadChange is reset. On both paths
            // RegistButtonImageSet runs after ButtonImageSet and sets the back image from its own
            // argument, so the final back image depends only on UploadChange.
            CurrentAverage.Content = "";
            TorqueAverage.Content = "";
            TorqueCoefficientValue.Content = "";

            // 判定ボタンの画像変更
            ButtonImageSet();

            // トルク換算係数登録ボタンの画像変更
            RegistButtonImageSet(false);
            return;
         }

         // 判定ボタンの画像変更
         ButtonImageSet();

         // トルク換算係数登録ボタンの画像変更
         RegistButtonImageSet(true);
      }

      /// <summary>判定ボタンの画像変更</summary>
      private void ButtonImageSet()
      {
         // The back image is marked when there is an unconfirmed edit (CheckChange) or an
         // unregistered result (UploadChange); the check image follows CheckChange alone.
         bool backChange = false;

         if (CheckChange)
         {
            backChange = true;
            CheckImage.Source = Global.GetImage("../Resources/comp_mini_change.png");
         }
         else
         {
            CheckImage.Source = Global.GetImage("../Resources/comp_mini.png");
         }
         if (UploadChange)
         {
            backChange = true;
         }
         if (backChange)
         {
            BackImage.Source = Global.GetImage("../Resources/back_mini_change.png");
         }
         else
         {
            BackImage.Source = Global.GetImage("../Resources/back_mini.png");
         }
      }

      /// <summary>トルク換算係数登録ボタンの画像設定</summary>
      /// <param name="mode">true:変化あり　false:変化なし</param>
      private void RegistButtonImageSet(bool mode)
      {
         // Besides setting the images, this sets UploadChange, which gates registration and the
         // leave prompt.
         if (mode)
         {
            UploadChange = true;
            CoefficientRegistImage.Source = Global.GetImage("../Resources/upload_mini_change.png");
            BackImage.Source = Global.GetImage("../Resources/back_mini_change.png");
         }
         else
         {
            UploadChange = false;
            CoefficientRegistImage.Source = Global.GetImage("../Resources/upload_mini.png");
            BackImage.Source = Global.GetImage("../Resources/back_mini.png");
         }
      }

      /// <summary>画面初期化</summary>
      private void InitControl()
      {
         // The measurement count is read again from the system settings on each initialization, so
         // the table size follows the current setting.
         MeasureCount = ParentWindow.SysFile.Measure_Count;

         // グリッドの初期化
         Dataes = new List<MeasureData>();
         // Rows are numbered from 1; CheckButton and DeleteButton use that number minus one as the
         // list index.
         for (int i = 1; i <= MeasureCount; i++)
         {
            var data = new MeasureData(i.ToString(), "", "");
            Dataes.Add(data);
         }
         MeasureDataGrid.ItemsSource = Dataes;
         TorqueAverage.Content = "";
         CurrentAverage.Content = "";
         TorqueCoefficientValue.Content = "";
         DateTimeNum.Content = "";
         CheckerTime.Content = "";
         CheckerData.Content = "";
         UnitTime.Content = "";
         UnitData.Content = "";
         // Clearing ChannelNum unlocks the channel, so the next current reading may come from any
         // channel, and it disables manual edits until then.
         ChannelNum.Content = null;

         SetTextbox(false);

         // 各ボタンの画像初期化
         CheckChange = false;
         UploadChange = false;
         UploadNoWarning = false;
         // ButtonImageSet reads the flags that were just reset, so the images show the unchanged
         // state.
         ButtonImageSet();
         RegistButtonImageSet(false);
         // The unit label uses the same unit table as the unit check in TorqueDataSet.
         TorqueUnitText.Content = Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit];
      }

      private void TorqueValue_TextInput(object sender, TextCompositionEventArgs e)
      {
         System.Windows.MessageBox.Show("通過");
      }

      #region ファイル出力
      /// <summary>CSVファイルへ書き込む処理。</summary>
      /// <param name="Path">ファイルパス</param>
      /// <param name="DataList">リストデータ</param>
      private void WriteFile(string Path, List<MeasureData> DataList)
      {
         FileStream fileStream = null;
         // コマンドログ
         ParentWindow.CommandLogWrite("トルク換算数測定リスト保存ボタンクリック", Path);

         try
         {
            // ファイル作成
            fileStream = new System.IO.FileStream(Path, System.IO.FileMode.Create);

            // FileMode.Create replaces an existing file, and a StreamWriter with Encoding.UTF8
            // writes a byte order mark before the text.
            using (StreamWriter writeStream = new System.IO.StreamWriter(fileStream, Encoding.UTF8))
            {
               // ヘッダ作成
               var title = CreateHeader(ParentWindow.Lanfile);

               // ヘッダ出力
               var titleStr = string.Join(",", title);
               writeStream.WriteLine(titleStr);
               // One header line is followed by one line per row; empty rows are written as empty
               // fields.
               foreach (var data in DataList)
               {
                  var Detail = new string[]{
                        data.Count,
                        data.TorqueValue,
                        data.CurrentValue,
                     };
                  string DetailStr = string.Join(",", Detail);
                  writeStream.WriteLine(DetailStr);
               }
            }
            // The success message and log run only after the writer is disposed without an
            // exception; any failure while opening or writing goes to the catch block.
            System.Windows.MessageBox.Show(string.Format("{0}\n[{1}]",
               LanData.GetMessageText("FILE_OUTPUT_INFO", MessageBoxImage.Information), Path),
               LanData.GetMessageCaption(MessageBoxImage.Information),
               MessageBoxButton.OK, MessageBoxImage.Information);
            // 正常終了ログ
            ParentWindow.SuccesLogWrite("トルク換算数測定リスト保存完了", "成功");
         }
         catch (Exception ex)
         {
            System.Windows.MessageBox.Show(LanData.GetMessageText("SAVE_HISTORY_ERROR", MessageBoxImage.Error),
               LanData.GetMessageCaption(MessageBoxImage.Error),
               MessageBoxButton.OK, MessageBoxImage.Error);
            // エラーログ
            ParentWindow.ErrorLogWrite("トルク換算数測定リスト保存失敗", ex.Message);
         }
         finally
         {
            if (fileStream != null)
            {
               fileStream.Close();
            }
         }
      }

      /// <summary>画面情報からヘッダーを作る</summary>
      /// <param name="LanData">利用言語データ </param>
      /// <returns>出力ヘッダ用リスト</returns>
      private string[] CreateHeader(LanguageSetting LanData)
      {
         // The texts are read through this.LanData, the control's own field, and the torque header
         // adds the configured unit in parentheses.
         string num = this.LanData.GetWindowText("MEASURE_COUNT");
         string torque = this.LanData.GetWindowText("TORQUE_MEASURE") + "(" + Global.TORQU_UNIT_STR[(int)ParentWindow.SysFile.TorquUnit] + ")";
         string current = this.LanData.GetWindowText("CURRENT_MEASURE");

         var titles = new[]{
                    num,
                    torque,
                    current,
                 };

         // Label texts may span lines. Each CRLF is removed outright, then the text is trimmed and
         // every other whitespace run becomes one space. Example: "Torque\r\nValue" becomes
         // "TorqueValue", while "Torque \n Value" becomes "Torque Value".
         for (int i = 0; i < titles.Length; i++)
         {
            // "\r\n"削除
            string title = titles[i].Replace("\r\n", "");
            // 空白に置き換え
            Regex reg = new Regex("\\s+");
            titles[i] = reg.Replace(title.Trim(), " ");
         }

         return titles;
      }
      #endregion ファイル出力
   }
}
