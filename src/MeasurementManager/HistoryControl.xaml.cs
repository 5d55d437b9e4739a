/*
 * Shows tightening history as a filtered, sorted grid and exports the shown rows to CSV. DataSet
 * drives each refresh: FileLoad reads one daily CSV per day from FromDay to ToDay in the Data
 * folder, each row becomes a HistoryData, DataChaeck keeps rows that match the date range, channel
 * and judgement filters, and the sorted list is bound to HistoryDataGrid. The day and filter
 * dialogs update the shared fields FromDay, ToDay, TargetChannel and the three RESULT filters,
 * then call DataSet again. ParentWindow and LanData must be assigned before the control first
 * becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Forms = System.Windows.Forms;

namespace MeasurementManager
{
    /// <summary>
    /// HistoryControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HistoryControl : UserControl
    {
        /// <summary>
        /// Host window; the control uses it for mode switching, the dialog backdrop, dialog
        /// ownership, the language file and logging.
        /// </summary>
        public MainWindow ParentWindow;

        /// <summary>
        /// Text source for headers, tooltips and message boxes; it must be set before the first
        /// visibility change.
        /// </summary>
        public LanguageSetting LanData;

        /// <summary>
        /// 画面フラグ
        /// </summary>
        private bool IsInit;

        /// <summary>
        /// Inclusive lower bound, used both to pick the first daily file and to reject earlier
        /// records.
        /// </summary>
        private DateTime FromDay;

        /// <summary>
        /// Inclusive upper bound for both the last daily file and the record time.
        /// </summary>
        private DateTime ToDay;

        /// <summary>
        /// 対象CH
        /// </summary>
        private int? TargetChannel;

        /// <summary>
        /// 判定結果
        /// </summary>
        public enum RESULT
        {
            /// <summary>
            /// As a filter value, NONE means "accept any result"; in data, DataChaeck accepts a
            /// column only if its text is exactly one of these names.
            /// </summary>
            NONE,
            OK,
            NG
        }

        /// <summary>
        /// 判定結果
        /// </summary>
        private RESULT TorqueResult;

        /// <summary>
        /// 判定結果
        /// </summary>
        private RESULT TimeResult;

        /// <summary>
        /// 判定結果
        /// </summary>
        private RESULT TotalResult;

        /// <summary>
        /// Starts with the range beginning today at the Define time of day and ending
        /// Define.ADD_DAY days later, with no channel or result filter.
        /// </summary>
        public HistoryControl()
        {
            InitializeComponent();
            // Keeps the one-time text and image setup pending until the control is first shown.
            IsInit = true;
            DateTime Base_Day = DateTime.Now;
            FromDay = new DateTime(Base_Day.Year, Base_Day.Month, Base_Day.Day, Define.DEF_HOUR, Define.DEF_MIN, Define.DEF_SEC);
            ToDay = FromDay.AddDays(Define.ADD_DAY);
            TargetChannel = null;
            TorqueResult = RESULT.NONE;
            TimeResult = RESULT.NONE;
            TotalResult= RESULT.NONE;
        }

        /// <summary>
        /// Runs on every visibility change, both showing and hiding, so the history files are read
        /// again from disk each time.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if( Visibility == Visibility.Visible && IsInit )
            {
                // The mode must be set first, because the GetWindowText calls below look up text
                // for the history screen.
                LanData.Target = Global.MODE.HISTORY;
                TimeHeader.Header = LanData.GetWindowText("DATE_TIME");
                WorkChannelHeader.Header = LanData.GetWindowText("CHANNEL");
                TorqueHeader.Header = LanData.GetWindowText("TORQUE_COEFFICIENT");
                TorqueUnitHeader.Header = LanData.GetWindowText("TORQUE_UNIT");
                TorqueJudgeHeader.Header = LanData.GetWindowText("TORQUE_RESULT");
                ScrewTimeHeader.Header = LanData.GetWindowText("TIME");
                MeasurementMethodHeader.Header = LanData.GetWindowText("MEASUREMENT_METHOD");
                ScrewJudgeHeader.Header = LanData.GetWindowText("TIME_RESULT");
                TotalJudgeHeader.Header = LanData.GetWindowText("TOTAL_RESULT");

                BackButton.ToolTip = LanData.GetTooltipText("BACK_BUTTON", "MODE_0");
                DaysButton.ToolTip = LanData.GetTooltipText("CALENDAR_BUTTON", "");
                SearchButton.ToolTip = LanData.GetTooltipText("SEARCH_BUTTON", "");
                DownloadButton.ToolTip = LanData.GetTooltipText("DOWNLOAD_BUTTON", "");

                BackButtonImage.Source = Global.GetImage("../Resources/back_mini.png");
                DaysButtonImage.Source = Global.GetImage("../Resources/calendar_mini.png");
                SearchButtonImage.Source = Global.GetImage("../Resources/search_mini.png");
                DownloadButtonImage.Source = Global.GetImage("../Resources/download2_mini.png");
                // Shows the default range in the label before the first load.
                SetDayFilter();
                // From now on, later visibility changes only reload the data.
                IsInit = false;
            }
            DataSet();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.UpdateType(Global.MODE.MONITOR);
        }

        private void DaysButton_Click(object sender, RoutedEventArgs e)
        {
            // The backdrop stays visible while the modal dialog is open and is hidden again
            // whatever the dialog result.
            ParentWindow.MainWindowBack.Visibility = Visibility.Visible;
            SetDayWindow setdaywindow = new SetDayWindow(LanData, FromDay, ToDay, ParentWindow.ActualHeight, ParentWindow.ActualWidth);
            setdaywindow.Owner = ParentWindow;
            // Only an OK result replaces the range; on cancel the old range and grid stay as they
            // were.
            if (setdaywindow.ShowDialog() == true)
            {
                FromDay = setdaywindow.m_FromDay;
                ToDay = setdaywindow.m_ToDay;
                // The label is refreshed together with the data so the range it shows matches the
                // rows.
                SetDayFilter();
                DataSet();
            }
            ParentWindow.MainWindowBack.Visibility = Visibility.Hidden;

        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.MainWindowBack.Visibility = Visibility.Visible;
            SetFilterWindow setfilterwindow = new SetFilterWindow(LanData, TargetChannel, TorqueResult, TimeResult, TotalResult, ParentWindow.ActualHeight, ParentWindow.ActualWidth);
            setfilterwindow.Owner = ParentWindow;
            if (setfilterwindow.ShowDialog() == true)
            {
                TargetChannel = setfilterwindow.TargetChannel;
                TorqueResult = setfilterwindow.TorqueResult;
                TimeResult = setfilterwindow.TimeResult;
                TotalResult = setfilterwindow.TotalResult;
                // The day range does not change here, so the range label needs no refresh.
                DataSet();
            }
            ParentWindow.MainWindowBack.Visibility = Visibility.Hidden;
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing shown there is nothing to export, so a warning appears and no file
            // dialog opens.
            if (HistoryDataGrid.Items.Count == 0)
            {
                MessageBox.Show(LanData.GetMessageText("NOT_DATA_WARNING", MessageBoxImage.Warning), LanData.GetMessageCaption(MessageBoxImage.Warning), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The cast holds because DataSet always binds a List<HistoryData>, so the export is
            // exactly the filtered, sorted rows on screen.
            List<HistoryData> list = (List<HistoryData>)HistoryDataGrid.ItemsSource;
            Forms.SaveFileDialog sfd = new Forms.SaveFileDialog();
            // Suggests a timestamp name so repeated exports do not clash by default.
            sfd.FileName = string.Format("{0}.csv", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // Opens in the same Data folder that FileLoad reads from.
            sfd.InitialDirectory = string.Format(@"{0}\Data", Directory.GetCurrentDirectory());
            sfd.Filter = "csvファイル(*.csv)|*.csv";
            // 保存後もカレントフォルダを戻し、Data フォルダの場所を変えない
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                WriteFile(sfd.FileName, list);
            }
        }

        private void SetDayFilter()
        {
            // Shown to minute precision, though records are compared against the full DateTime
            // values.
            FilterDay.Content = string.Format("{0}  ～  {1}", FromDay.ToString("yyyy/MM/dd HH:mm"), ToDay.ToString("yyyy/MM/dd HH:mm"));
        }

        private void DataSet()
        {
            // 履歴ファイルを読み込んでデータセットに渡す
            List<string[]> InData = FileLoad();

            List<HistoryData> ReturnData = new List<HistoryData>();

            foreach (string[] Lines in InData)
            {
                // Rows with too few fields are skipped; fields past index 8 are ignored.
                if (Lines.Length < Define.HISTORY_DATA_COUNT)
                {
                    continue;
                }
                HistoryData TempData = new HistoryData(Lines[0], Lines[1], Lines[2], Lines[3], Lines[4], Lines[5], Lines[6], Lines[7], Lines[8]);

                // Rows with a malformed stamp, channel or judgement are dropped here too, not only
                // rows outside the filters.
                if(DataChaeck(TempData))
                {
                    ReturnData.Add(TempData);
                }

            }
            // HistoryData.CompareTo reverses its operands, so the list ends up in descending order
            // of its date-time text.
            ReturnData.Sort();
            // Clearing first makes the grid release the old list before it binds the new one.
            HistoryDataGrid.ItemsSource = null;
            HistoryDataGrid.ItemsSource = ReturnData;
        }

        private List<string[]> FileLoad()
        {
            List<string[]> ReturnData = new List<string[]>();
            try
            {
                // Days are walked as yyyyMMdd integers. Across a month end the loop also visits
                // numbers that are not real days (day 32 onward), but those match no file and are
                // skipped.
                int FromDayRange = int.Parse(FromDay.ToString("yyyyMMdd"));
                int ToDayRange = int.Parse(ToDay.ToString("yyyyMMdd"));

                for (int i = FromDayRange; i <= ToDayRange; i++)
                {                    
                    // One file per day, named by that day's number, under the process's current
                    // directory.
                    string file = string.Format(@"{0}\Data\TighteningHistory_{1}.csv", Directory.GetCurrentDirectory(), i);
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    using (StreamReader streamReader = new StreamReader(file))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            // A plain comma split with no quote handling; short rows are filtered
                            // out later in DataSet.
                            string[] Words = streamReader.ReadLine().Split(',');
                            ReturnData.Add(Words);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return ReturnData;
        }

        /// <summary>
        /// CSV出力時のヘッダ作成用
        /// </summary>
        private string[] CreateHeader(LanguageSetting LanData)
        {
            // The labels come straight from the host's language file; one key object is reused by
            // changing only its control ID. A missing entry throws, and WriteFile's catch reports
            // it as a save error.
            TextKey tmp_Key = new TextKey(Global.MODE.HISTORY, "CHANNEL", TextKey.TEXT.TEXT, "");
            string tmp_Channel = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "TORQUE_COEFFICIENT";
            string tmp_TorqueCoefficient = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "TORQUE_UNIT";
            string tmp_TorqueUnit = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "TORQUE_RESULT";
            string tmp_TorqueResult = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "TIME";
            string tmp_Time = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "MEASUREMENT_METHOD";
            string tmp_MeasurementMethod = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "TIME_RESULT";
            string tmp_TimeResult = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "TOTAL_RESULT";
            string tmp_TotalResult = ParentWindow.Lanfile.WindowText[tmp_Key];
            tmp_Key.ContlorID = "DATE_TIME";
            string tmp_DateTime = ParentWindow.Lanfile.WindowText[tmp_Key];

            // Date-time is first here but last in the lookups above; this array order is the
            // column order that counts.
            string[] tmp = new string[] { tmp_DateTime, tmp_Channel, tmp_TorqueCoefficient, tmp_TorqueUnit, tmp_TorqueResult, tmp_Time, tmp_MeasurementMethod, tmp_TimeResult, tmp_TotalResult };
            Regex rgx = new Regex(@"\s+");
            // Line breaks are removed, the text is trimmed and each whitespace run becomes a
            // single space, so a label like "Torque\r\n  Result" becomes "Torque Result" and stays
            // one CSV line.
            for (int i = 0; i < tmp.Length; i++)
            {
                string tmp2 = tmp[i].Replace("\r\n", "");
                tmp[i] = rgx.Replace(tmp2.Trim(), " ");
            }

            return tmp;
        }

        /// <summary>
        /// Overwrites Path with a UTF-8 CSV made of a header line and one line per record, then
        /// reports success or failure in a message box and the log.
        /// </summary>
        private void WriteFile(string Path, List<HistoryData> DataList)
        {
            FileStream fs = null;

            // The click is logged before the attempt, whatever the result.
            ParentWindow.CommandLogWrite("締付け履歴ファイルダウンロードボタンクリック", Path);

            try
            {
                // FileMode.Create truncates an existing file with the chosen name.
                fs = new FileStream(Path, FileMode.Create);

                // Disposing the writer flushes it and closes fs, so the success message below only
                // appears once the file is complete.
                using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                {
                    string[] Header = CreateHeader(ParentWindow.Lanfile);
                    string line = string.Join(",", Header);
                    writer.WriteLine(line);

                    foreach( HistoryData Data in DataList )
                    {
                        // Day and Time are written as one column through the DateTime property,
                        // matching the header's first cell.
                        string[] write_con = new string[] { Data.DateTime, Data.Channel, Data.TorqueValue, Data.TorqueUnit, Data.TorqueJudge, Data.TimeValue, Data.MeasuementMethod, Data.TimeJudge, Data.Judge };
                        string line2 = string.Join(",", write_con);
                        writer.WriteLine(line2);
                    }
                }
                MessageBox.Show(string.Format("{0}\n[{1}]", LanData.GetMessageText("FILE_OUTPUT_INFO", MessageBoxImage.Information), Path), LanData.GetMessageCaption(MessageBoxImage.Information), MessageBoxButton.OK, MessageBoxImage.Information);
                ParentWindow.SuccesLogWrite("締付け履歴ファイルダウンロード", "成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show(LanData.GetMessageText("SAVE_HISTORY_ERROR", MessageBoxImage.Error), LanData.GetMessageCaption(MessageBoxImage.Error), MessageBoxButton.OK, MessageBoxImage.Error);
                ParentWindow.ErrorLogWrite("締付け履歴ファイルダウンロード失敗", ex.Message);
            }
            finally
            {
                // Covers failures after fs is opened but before the writer takes it over.
                if (fs != null)
                {
                    fs.Close();
                }
            }

        }

        /// <summary>
        /// 対象の履歴を含めるかチェック
        /// </summary>
        private bool DataChaeck(HistoryData Data)
        {
            bool RET = true;
            // CH条件
            int Channel = 0;
            // A null Channel also catches rows whose stamp had the wrong length, since the
            // HistoryData constructor then leaves every property null.
            if( Data.Channel == null || !int.TryParse(Data.Channel.TrimStart(new char[] { 'C', 'H' }), out Channel) )
            {
                RET = false;
            }
            else
            {
                if (TargetChannel != null)
                {
                    if (Channel != TargetChannel)
                    {
                        return false;
                    }
                }
                DateTime FromTime = FromDay;
                DateTime ToTime = ToDay;
                DateTime TargetTime;
                // 日付
                if ( !DateTime.TryParse(Data.DateTime, out TargetTime) )
                {
                    RET = false;
                }
                else
                {
                    if (TargetTime < FromTime || TargetTime > ToTime)
                    {
                        RET = false;
                    }
                    // トルク判定
                    else if ( !Enum.IsDefined(typeof(RESULT), Data.TorqueJudge) )
                    {
                        RET = false;
                    }
                    else if (TorqueResult != RESULT.NONE && TorqueResult != (RESULT)Enum.Parse(typeof(RESULT), Data.TorqueJudge) )
                    {
                        RET = false;
                    }
                    // 時間判定
                    else if (!Enum.IsDefined(typeof(RESULT), Data.TimeJudge))
                    {
                        RET = false;
                    }
                    else if (TimeResult != RESULT.NONE && TimeResult != (RESULT)Enum.Parse(typeof(RESULT), Data.TimeJudge))
                    {
                        RET = false;
                    }
                    // 最終判定
                    else if (!Enum.IsDefined(typeof(RESULT), Data.Judge))
                    {
                        RET = false;
                    }
                    else if (TotalResult != RESULT.NONE && TotalResult != (RESULT)Enum.Parse(typeof(RESULT), Data.Judge))
                    {
                        RET = false;
                    }
                }
            }
            return RET;
        }
    }

    /// <summary>
    /// One history row kept as display text; the grid and the CSV export read its properties.
    /// </summary>
    public class HistoryData : IComparable
    {
        /// <summary>
        /// Rejoins the stamp split by the constructor; the value is what DataChaeck parses and
        /// CompareTo orders by.
        /// </summary>
        public string DateTime { get { return string.Format("{0} {1}", Day, Time); } }
        public string Day { get; set; }
        public string Time { get; set; }
        public string Channel { get; set; }
        public string TorqueValue { get; set; }
        public string TorqueUnit { get; set; }
        public string TorqueJudge { get; set; }
        public string TimeValue { get; set; }
        public string MeasuementMethod { get; set; }
        public string TimeJudge { get; set; }
        public string Judge { get; set; }

        public HistoryData(string datetime, string channel, string torquevalue, string torqueunit, string torquejudge, string timevalue, string measuementmethod, string timejudge, string judge)
        {
            // A stamp of any other length leaves every property null, and DataChaeck then rejects
            // the row.
            if (datetime.Length != Define.DATETIME_LENGTH)
            {
                return;
            }

            Day = datetime.Substring(0, 10);
            // Day is the first 10 characters and Time the 12 after the separator at index 10, so
            // the DateTime property rejoins them into the original stamp.
            Time = datetime.Substring(11, 12);
            Channel = channel;
            TorqueValue = torquevalue;
            TorqueUnit = torqueunit;
            TorqueJudge = torquejudge;
            TimeValue = timevalue;
            MeasuementMethod = measuementmethod;
            TimeJudge = timejudge;
            Judge = judge;
        }

        public int CompareTo(object obj)
        {
            // A null argument sorts before any record.
            if (obj == null)
            {
                return 1;
            }

            if (GetType() != obj.GetType())
            {
                throw new ArgumentException("別の型とは比較できません。", "obj");
            }

            HistoryData Target = (HistoryData)obj;

            // The comparison is reversed (the other record against this one), which gives a
            // descending sort by the date-time text.
            return Target.DateTime.CompareTo(DateTime);
        }
    }
}
