/*
 * Edits and saves two sets of connection settings held in the parent window's SysFile. The first
 * is the current-detection unit link, which is either a serial port or an Ethernet server or
 * client address. The second is a separate serial link to the torque checker. On first show the
 * labels and fixed combo lists are filled once, and on every show InitControl copies the stored
 * settings into the controls and clears both change flags. Edit handlers set CurrentChange or
 * TorqueChange, and ButtonImageSetting turns those flags into highlighted register and back
 * buttons. Each register button validates the controls, copies them into SysFile, writes it and
 * logs the result; on success it also calls the parent's DelEvent and clears its flag.
 */
using System;
using System.Windows.Controls;

using System.Net;

namespace MeasurementManager
{
    /// <summary>
    /// ConnectionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ConnectionControl : UserControl
    {
        /// <summary>
        /// Owning window, used here for SysFile, Lanfile, logging and mode switching. It must be
        /// assigned before the control is first shown, because the first visibility change and
        /// InitControl read from it.
        /// </summary>
        public MainWindow ParentWindow;
        /// <summary>
        /// Source of labels, tooltips, message texts and the localized parity names. It must also
        /// be assigned before first display, since the first visibility change and ComboDataSetting
        /// call it.
        /// </summary>
        public LanguageSetting LanData;
        /// <summary>
        /// True until the control first becomes visible. It guards the one-time label and combo
        /// list setup.
        /// </summary>
        private bool IsInit;
        /// <summary>
        /// Marks unsaved edits to the current-detection unit's serial or Ethernet settings. It is
        /// cleared on load and after a successful register, and it drives the button images and the
        /// confirmation on leaving.
        /// </summary>
        private bool CurrentChange;
        /// <summary>
        /// Same role as CurrentChange, but only for the torque checker's serial settings.
        /// </summary>
        private bool TorqueChange;

        /// <summary>
        /// Last text of the port box that was either empty or parsed as an int. It is used to undo
        /// a keystroke that makes the text non-numeric.
        /// </summary>
        private string LastPortText;
        //*************************************************************************
        // 機　能： コントロール初期化
        //*************************************************************************
        public ConnectionControl()
        {
            InitializeComponent();
            // Nothing is read from LanData or ParentWindow here; all loading waits for the first
            // visibility change.
            IsInit = true;
            CurrentChange = false;
            TorqueChange = false;

            LastPortText = "";
        }
        //*************************************************************************
        // 機　能： 表示更新処理
        // 引　数： sender		：デフォルト値
        // 　　　　 e			：デフォルト値
        // 戻り値： なし
        //*************************************************************************
        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // This handler also runs when the control is hidden, but only the show path does
            // anything. Every later show runs InitControl, which replaces anything left in the
            // controls with the stored settings.
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                //初回処理
                if (IsInit)
                {
                    // The target mode is set ahead of every text lookup in this block.
                    LanData.Target = Global.MODE.CONNECTION;
                    RadioCom.Content = LanData.GetWindowText("RS232C");
                    RadioEthernet.Content = LanData.GetWindowText("ETHERNET");
                    CurrentUnitText.Content = LanData.GetWindowText("CURRENT_UNIT");
                    TorqueChecker.Content = LanData.GetWindowText("TORQUE_CHECKER");
                    ComPort.Content = LanData.GetWindowText("CONNECT_PORT");
                    TorquePort.Content = LanData.GetWindowText("CONNECT_PORT");
                    ComRate.Content = LanData.GetWindowText("BAUD_RATE");
                    TorqueRate.Content = LanData.GetWindowText("BAUD_RATE");
                    ComDataBit.Content = LanData.GetWindowText("DATA_BIT");
                    TorqueDataBit.Content = LanData.GetWindowText("DATA_BIT");
                    ComParity.Content = LanData.GetWindowText("PARITY");
                    TorqueParity.Content = LanData.GetWindowText("PARITY");
                    ComStopBit.Content = LanData.GetWindowText("STOP_BIT");
                    TorqueStopBit.Content = LanData.GetWindowText("STOP_BIT");

                    RadioHost.Content = LanData.GetWindowText("SERVER");
                    RadioClient.Content = LanData.GetWindowText("CLIENT");

                    BackButton.ToolTip = LanData.GetTooltipText("BACK_BUTTON", "MODE_0");
                    RegistButton.ToolTip = LanData.GetTooltipText("REGISTER_BUTTON", "");
                    TorqueRegistButton.ToolTip = LanData.GetTooltipText("REGISTER_BUTTON", "");

                    //コンボボックスの内容設定。
                    ComboDataSetting();

                    // Cleared only after the lists are filled. ComboDataSetting appends items, so
                    // running it on a second show would add every entry again.
                    IsInit = false;
                }
                //表示更新
                InitControl();
            }
        }
        //*************************************************************************
        // 機　能： 戻るボタンイベント
        // 引　数： sender		：デフォルト値
        // 　　　　 e			：デフォルト値
        // 戻り値： なし
        //*************************************************************************
        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Confirmation is asked only when either panel has unsaved edits; with none, the
            // control goes straight back.
            if (TorqueChange || CurrentChange)
            {
                // Cancel is both the default result and the choice to stay; it returns with the
                // edits and flags left as they are. OK discards the edits without saving, so
                // SysFile keeps its old values and InitControl reloads them on the next show.
                if (System.Windows.MessageBox.Show(LanData.GetMessageText("UPDATE_QUESTION", System.Windows.MessageBoxImage.Question), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Question),
                    System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Cancel) == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
                // The flags are cleared so the button images revert before the mode changes.
                TorqueChange = false;
                CurrentChange = false;
                ButtonImageSetting();
            }
            ParentWindow.UpdateType(Global.MODE.MONITOR);
        }
        //*************************************************************************
        // 機　能： トルクチェッカ接続設定ボタンイベント
        // 引　数： sender		：デフォルト値
        // 　　　　 e			：デフォルト値
        // 戻り値： なし
        //*************************************************************************
        private void TorqueRegistButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Combo entries are display text, so the unit suffix is stripped before parsing. For
            // example, "9600bps" trimmed of trailing b, p and s gives "9600", and "8bit" trimmed
            // of b, i and t gives "8". A selection is needed in each combo, which InitControl
            // provides by always setting an index of 0 or more.
            ParentWindow.SysFile.TorqueCon.Com_No = ComboTorquePort.SelectedItem.ToString();
            string buf = ComboTorqueRate.SelectedItem.ToString().TrimEnd(new char[] { 'b', 'p', 's' });
            ParentWindow.SysFile.TorqueCon.Baud_Rate = int.Parse(buf);
            buf = ComboTorqueDataBit.SelectedItem.ToString().TrimEnd(new char[] { 'b', 'i', 't' });
            ParentWindow.SysFile.TorqueCon.Data_Length = int.Parse(buf);
            // Parity is mapped back from its localized name by TexttoParity.
            ParentWindow.SysFile.TorqueCon.Parity = TexttoParity(ComboTorqueParity.SelectedItem.ToString());
            buf = ComboTorqueStopBit.SelectedItem.ToString().TrimEnd(new char[] { 'b', 'i', 't' });
            ParentWindow.SysFile.TorqueCon.Stop_Bit = int.Parse(buf);

            // The log line is built from the values just stored, so it shows the parsed numbers
            // rather than the combo text.
            Connection Con = ParentWindow.SysFile.TorqueCon;
            string log_str = string.Format("COM:{0} BaudRete:{1} DataBit:{2} Parity:{3} StopBit:{4}",
                Con.Com_No, Con.Baud_Rate, Con.Data_Length, Con.Parity, Con.Stop_Bit);
            ParentWindow.CommandLogWrite("トルクチェッカ接続設定更新ボタンクリック", log_str);

            //書込み処理
            string ErrText;
            // On failure, the values assigned above stay in SysFile in memory, but TorqueChange
            // stays set, so the buttons keep showing unsaved edits.
            if (!ParentWindow.SysFile.Write(out ErrText))
            {
                System.Windows.MessageBox.Show(LanData.GetMessageText("SAVE_TORQUE_ERROR", System.Windows.MessageBoxImage.Error), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Error),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                ParentWindow.ErrorLogWrite("トルクチェッカ接続設定更新失敗", ErrText);

                return;
            }
            // Reached only after a successful write. Logging, the parent notification and the flag
            // reset then happen in that order.
            ParentWindow.SuccesLogWrite("トルクチェッカ接続設定更新", "成功");

            //通信設定破棄を親に命令
            ParentWindow.DelEvent();

            //値の変更なし。
            TorqueChange = false;
            //ボタン色変更処理。
            ButtonImageSetting();
        }
        //*************************************************************************
        // 機　能： 接続設定ボタンイベント
        // 引　数： sender		：デフォルト値
        // 　　　　 e			：デフォルト値
        // 戻り値： なし
        //*************************************************************************
        private void RegistButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // If neither connection radio is checked, no setting is changed, and the log and write
            // below still run with this empty detail.
            string log_str = "";
            //どの接続か判定
            if (RadioCom.IsChecked == true)
            {//シリアル
                //ラジオボタンチェック変更
                ParentWindow.SysFile.ConnectionMode = AppSetting.CONNECT_MODE.RS232C;

                // Same suffix stripping as in the torque checker handler, this time into
                // CurrentConnection values.
                ParentWindow.SysFile.CurrentCon.Com_No = ComboComPort.SelectedItem.ToString();
                string buf = ComboComRate.SelectedItem.ToString().TrimEnd(new char[] { 'b', 'p', 's' });
                ParentWindow.SysFile.CurrentCon.Baud_Rate = int.Parse(buf);
                buf = ComboComDataBit.SelectedItem.ToString().TrimEnd(new char[] { 'b', 'i', 't' });
                ParentWindow.SysFile.CurrentCon.Data_Length = int.Parse(buf);
                ParentWindow.SysFile.CurrentCon.Parity = TexttoParity(ComboComParity.SelectedItem.ToString());
                buf = ComboComStopBit.SelectedItem.ToString().TrimEnd(new char[] { 'b', 'i', 't' });
                ParentWindow.SysFile.CurrentCon.Stop_Bit = int.Parse(buf);

                // The stop bit is logged from buf, which at this point holds the trimmed stop-bit
                // text, for example "1" for "1bit".
                log_str = string.Format("接続モード:RS232C COM:{0} BaudRate:{1} DataBit:{2} Parity:{3} StopBit:{4}",
                    ParentWindow.SysFile.CurrentCon.Com_No, ParentWindow.SysFile.CurrentCon.Baud_Rate, ParentWindow.SysFile.CurrentCon.Data_Length,
                    ParentWindow.SysFile.CurrentCon.Parity, buf);
            }
            else if (RadioEthernet.IsChecked == true)
            {
                // With Ethernet checked but neither sub-radio checked, nothing is validated or
                // assigned. RadioEthernet_Checked normally prevents that state by selecting the
                // server option.
                if (RadioClient.IsChecked == true)
                {//クライアント
                    //入力値精査
                    if (IPValue.Text == "")
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_DESTINATION_IP_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    IPAddress tmp_address;
                    // IPAddress.TryParse accepts IPv4 and IPv6 text. The parsed address is thrown
                    // away, and the box text itself is what gets stored.
                    if (!IPAddress.TryParse(IPValue.Text, out tmp_address))
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_DESTINATION_IP_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    if (PortValue.Text == "")
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_DESTINATION_PORT_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    int tmp_port;
                    if (!int.TryParse(PortValue.Text, out tmp_port))
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_DESTINATION_PORT_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    // The range is inclusive at both ends. Any failing check above returns before
                    // ConnectionMode or any address value is touched, so SysFile keeps its
                    // previous settings.
                    if (tmp_port < Define.PORT_LOWER_VALUE || tmp_port > Define.PORT_UPPER_VALUE)
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_DESTINATION_PORT_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }

                    //ラジオボタンチェック変更
                    ParentWindow.SysFile.ConnectionMode = AppSetting.CONNECT_MODE.E_CLIENT;

                    //IPとポート番号更新
                    ParentWindow.SysFile.E_Client_IP = IPValue.Text;
                    // The same text already passed int.TryParse and the range check above.
                    ParentWindow.SysFile.E_Client_Port = int.Parse(PortValue.Text);

                    // Both values are logged as the raw text from the boxes.
                    log_str = string.Format("接続モード:Ethernet/Client IP:{0} Port:{1}", IPValue.Text, PortValue.Text);
                }
                else if (RadioHost.IsChecked == true)
                {//サーバー
                    //入力値精査
                    if (IPValue.Text == "")
                    {
                        // The server path runs the same five checks in the same order, using the
                        // standby-address warnings. It writes only the E_Host fields, leaving the
                        // E_Client values untouched.
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_STANDBY_IP_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    IPAddress tmp_address;
                    if (!IPAddress.TryParse(IPValue.Text, out tmp_address))
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_STANDBY_IP_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    if (PortValue.Text == "")
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_STANDBY_PORT_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    int tmp_port;
                    if (!int.TryParse(PortValue.Text, out tmp_port))
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_STANDBY_PORT_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    if (tmp_port < Define.PORT_LOWER_VALUE || tmp_port > Define.PORT_UPPER_VALUE)
                    {
                        System.Windows.MessageBox.Show(LanData.GetMessageText("SET_STANDBY_PORT_WARNING", System.Windows.MessageBoxImage.Warning), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Warning),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }

                    //ラジオボタンチェック変更
                    ParentWindow.SysFile.ConnectionMode = AppSetting.CONNECT_MODE.E_HOST;

                    //IPとポート番号更新
                    ParentWindow.SysFile.E_Host_IP = IPValue.Text;
                    ParentWindow.SysFile.E_Host_Port = int.Parse(PortValue.Text);

                    log_str = string.Format("接続モード:Ethernet/Server IP:{0} Port:{1}", IPValue.Text, PortValue.Text);
                }
            }
            // The click is logged before the write, so it is recorded even when saving fails.
            ParentWindow.CommandLogWrite("電流検出ユニット接続設定更新ボタンクリック", log_str);

            //書込み処理
            string ErrText;
            // On failure CurrentChange stays set, while ConnectionMode and the serial or address
            // values assigned above remain in SysFile in memory.
            if (!ParentWindow.SysFile.Write(out ErrText))
            {
                System.Windows.MessageBox.Show(LanData.GetMessageText("SAVE_CURRENT_ERROR", System.Windows.MessageBoxImage.Error), LanData.GetMessageCaption(System.Windows.MessageBoxImage.Error),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                ParentWindow.ErrorLogWrite("電流検出ユニット接続設定更新失敗", ErrText);

                return;
            }
            ParentWindow.SuccesLogWrite("電流検出ユニット接続設定更新", "成功");

            //通信設定破棄を親に命令
            ParentWindow.DelEvent();

            //値の変更なし。
            CurrentChange = false;
            //ボタン色変更処理。
            ButtonImageSetting();
        }
        /// <summary>
        /// Also fires when ButtonTextSetting fills the box from stored values, so loading sets
        /// CurrentChange; InitControl clears it again afterwards.
        /// </summary>
        private void IPValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            CurrentChange = true;
            ButtonImageSetting();
        }

        /// <summary>
        /// Reverting Text raises this handler again, and on that nested call the restored text
        /// parses and is saved as LastPortText. For example, "80" followed by typing "a" gives
        /// "80a", which fails to parse and becomes "80" again. An empty box is accepted and caught
        /// when registering. Text such as "-1" parses and is left to the range check.
        /// </summary>
        private void PortValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            int tmp;
            if (PortValue.Text != "")
            {
                if (!int.TryParse(PortValue.Text, out tmp))
                {
                    PortValue.Text = LastPortText;
                }
            }
            LastPortText = PortValue.Text;
            CurrentChange = true;
            ButtonImageSetting();
        }
        //*************************************************************************
        // 機　能： 画面内容更新
        // 引　数： なし
        // 戻り値： なし
        //*************************************************************************
        private void InitControl()
        {
            // Combo selections and radio states are set first, then enable states, then the IP and
            // port boxes for whichever sub-radio the stored mode checked.
            ComboDataSelect(ParentWindow.SysFile.CurrentCon, ParentWindow.SysFile.TorqueCon);
            RadioSelect(ParentWindow.SysFile);
            ComboEnableSet();
            ButtonTextSetting();
            // Cleared after all the updates above, because their change events would otherwise
            // leave both panels marked as edited.
            TorqueChange = false;
            CurrentChange = false;
            ButtonImageSetting();
        }
        //*************************************************************************
        // 機　能： 選択設定
        // 引　数： 
        // 戻り値： なし
        //*************************************************************************
        private void RadioCom_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // RadioSelect without an argument only recomputes the Ethernet-related enable states
            // from the radios as they stand.
            CurrentChange = true;
            RadioSelect();
            ComboEnableSet();
            ButtonImageSetting();
        }
        private void RadioEthernet_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CurrentChange = true;
            // Switching to Ethernet with no sub-mode chosen selects the server option. That raises
            // RadioHost_Checked, which loads the stored server IP and port.
            if ((RadioHost.IsChecked == false) && (RadioClient.IsChecked == false))
            {
                RadioHost.IsChecked = true;
            }

            RadioSelect();
            ComboEnableSet();
            ButtonImageSetting();
        }
        //*************************************************************************
        // 機　能： サーバー、クライアント
        // 引　数： 
        // 戻り値： なし
        //*************************************************************************
        private void RadioHost_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Switching between server and client reloads the boxes with that mode's stored IP and
            // port, so text typed for the other mode and not registered is lost.
            ButtonTextSetting();
            CurrentChange = true;
            ButtonImageSetting();
        }

        private void RadioClient_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ButtonTextSetting();
            CurrentChange = true;
            ButtonImageSetting();
        }
        /// <summary>
        /// The only handler in this control that sets TorqueChange.
        /// </summary>
        private void TorquePort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TorqueChange = true;
            ButtonImageSetting();
        }
        /// <summary>
        /// Shared selection handler that marks the current-detection unit settings as edited.
        /// </summary>
        private void Current_SettingChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentChange = true;
            ButtonImageSetting();
        }
        //*************************************************************************
        // 機　能： ボタンテキスト設定
        // 引　数： なし
        // 戻り値： なし
        //*************************************************************************
        private void ButtonTextSetting()
        {
            // One key object is reused for every lookup into Lanfile.WindowText; only ContlorID
            // changes between them.
            TextKey Key = new TextKey(Global.MODE.CONNECTION, "", TextKey.TEXT.TEXT, "");

            if (RadioHost.IsChecked == true)
            {
                Key.ContlorID = "STANDBY_IP";
                IPText.Content = ParentWindow.Lanfile.WindowText[Key];
                IPValue.Text = ParentWindow.SysFile.E_Host_IP;
                Key.ContlorID = "STANDBY_PORT";
                PortText.Content = ParentWindow.Lanfile.WindowText[Key];
                PortValue.Text = ParentWindow.SysFile.E_Host_Port.ToString();
            }
            else if (RadioClient.IsChecked == true)
            {
                Key.ContlorID = "CONNECTION_IP";
                IPText.Content = ParentWindow.Lanfile.WindowText[Key];
                IPValue.Text = ParentWindow.SysFile.E_Client_IP;
                Key.ContlorID = "CONNECTION_PORT";
                PortText.Content = ParentWindow.Lanfile.WindowText[Key];
                PortValue.Text = ParentWindow.SysFile.E_Client_Port.ToString();
            }
            else
            {
                // With neither sub-radio checked, the server labels and stored server values are
                // shown, the same as in the first branch.
                Key.ContlorID = "STANDBY_IP";
                IPText.Content = ParentWindow.Lanfile.WindowText[Key];
                IPValue.Text = ParentWindow.SysFile.E_Host_IP;
                Key.ContlorID = "STANDBY_PORT";
                PortText.Content = ParentWindow.Lanfile.WindowText[Key];
                PortValue.Text = ParentWindow.SysFile.E_Host_Port.ToString();
            }
        }
        //*************************************************************************
        // 機　能： ボタン画像設定
        // 引　数： なし
        // 戻り値： なし
        //*************************************************************************
        private void ButtonImageSetting()
        {
            // Each register image reflects its own flag, and the back image is highlighted when
            // either flag is set. For example, with only TorqueChange true, the register image is
            // plain while the torque register and back images use the change versions.
            bool IsChangeColor = false;
            //値が変わっているかどうか。
            if (CurrentChange)
            {
                RegistImage.Source = Global.GetImage("../Resources/comp_mini_change.png");
                IsChangeColor = true;
            }
            else
            {
                RegistImage.Source = Global.GetImage("../Resources/comp_mini.png");
            }
            if (TorqueChange)
            {
                TorqueRegistImage.Source = Global.GetImage("../Resources/comp_mini_change.png");
                IsChangeColor = true;
            }
            else
            {
                TorqueRegistImage.Source = Global.GetImage("../Resources/comp_mini.png");
            }
            //戻るボタンの色。
            if (IsChangeColor)
            {
                BackImage.Source = Global.GetImage("../Resources/back_mini_change.png");
            }
            else
            {
                BackImage.Source = Global.GetImage("../Resources/back_mini.png");
            }
        }
        //*************************************************************************
        // 機　能： コンボボックスイネーブル設定
        // 引　数： なし
        // 戻り値： なし
        //*************************************************************************
        private void ComboEnableSet()
        {
            bool IsEnable;
            // Only the current unit's serial combos follow the connection type. Ethernet disables
            // them, and any other state, including no choice, enables them. The torque checker's
            // combos are never disabled here.
            if (RadioEthernet.IsChecked == true)
            {
                IsEnable = false;
            }
            else
            {
                IsEnable = true;
            }
            ComboComPort.IsEnabled = IsEnable;
            ComboComRate.IsEnabled = IsEnable;
            ComboComDataBit.IsEnabled = IsEnable;
            ComboComParity.IsEnabled = IsEnable;
            ComboComStopBit.IsEnabled = IsEnable;
        }
        //*************************************************************************
        // 機　能： ラジオボタン設定
        // 引　数： SysData		：システムファイル
        // 戻り値： なし
        //*************************************************************************
        private void RadioSelect(AppSetting SysData = null)
        {
            // With settings passed in, the stored mode decides the radios; with null, as from the
            // Checked handlers, only the enable states below are recomputed.
            if (SysData != null)
            {
                switch (SysData.ConnectionMode)
                {
                    case AppSetting.CONNECT_MODE.RS232C:
                        // For RS232C the Ethernet sub-choice is preset to server, so the disabled
                        // IP and port boxes then show the server values. Setting IsChecked raises
                        // the Checked handlers, which mark CurrentChange and call back into this
                        // method with null.
                        RadioCom.IsChecked = true;
                        RadioHost.IsChecked = true;
                        RadioClient.IsChecked = false;
                        break;
                    case AppSetting.CONNECT_MODE.E_HOST:
                        // A stored mode other than these three cases leaves the radios as they
                        // were.
                        RadioEthernet.IsChecked = true;
                        RadioHost.IsChecked = true;
                        break;
                    case AppSetting.CONNECT_MODE.E_CLIENT:
                        RadioEthernet.IsChecked = true;
                        RadioClient.IsChecked = true;
                        break;
                }
            }

            //有効化
            RadioHost.IsEnabled = (bool)RadioEthernet.IsChecked;
            // The server/client choice and the IP and port boxes are usable only while Ethernet is
            // checked.
            RadioClient.IsEnabled = (bool)RadioEthernet.IsChecked;
            IPValue.IsEnabled = (bool)RadioEthernet.IsChecked;
            PortValue.IsEnabled = (bool)RadioEthernet.IsChecked;
        }
        //*************************************************************************
        // 機　能： コンボボックスの項目を設定する。
        // 引　数： なし
        // 戻り値： なし
        //*************************************************************************
        private void ComboDataSetting()
        {
            // Both port lists get the same names, one per number from COM_LOWER to COM_UPPER
            // inclusive. As a result, an index means the same port in either list.
            for (int i = Define.COM_LOWER; i <= Define.COM_UPPER; i++)
            {
                string comport = "COM" + i.ToString();
                ComboComPort.Items.Add(comport);
                ComboTorquePort.Items.Add(comport);
            }
            // The register handlers trim these unit suffixes off, and ComboDataSelect rebuilds
            // them with string.Format, so both sides must keep the same format. A stored value not
            // listed here cannot be selected and falls back to the first entry.
            string[] ComboRateItem = { "75bps", "110bps", "300bps", "1200bps", "2400bps", "4800bps", "9600bps", "19200bps", "38400bps", "57600bps", "115200bps" };
            foreach (string Rate in ComboRateItem)
            {
                ComboComRate.Items.Add(Rate);
                ComboTorqueRate.Items.Add(Rate);
            }
            string[] ComboDataItem = { "7bit", "8bit" };
            foreach (string DataBit in ComboDataItem)
            {
                ComboComDataBit.Items.Add(DataBit);
                ComboTorqueDataBit.Items.Add(DataBit);
            }
            // Parity entries are localized names, so TexttoParity and ParitytoText must compare
            // against the same GetWindowText results. The order also puts the NONE name first,
            // which makes it the fallback entry.
            string[] ComboParityItem = { LanData.GetWindowText("NONE"), LanData.GetWindowText("ODD"), LanData.GetWindowText("EVEN") };
            foreach (string Parity in ComboParityItem)
            {
                ComboComParity.Items.Add(Parity);
                ComboTorqueParity.Items.Add(Parity);
            }
            string[] ComboStopItem = { "1bit", "2bit" };
            foreach (string StopBit in ComboStopItem)
            {
                ComboComStopBit.Items.Add(StopBit);
                ComboTorqueStopBit.Items.Add(StopBit);
            }
        }
        //*************************************************************************
        // 機　能： コンボボックスの Selected Index を設定する。
        // 引　数： ComPort		：電流検出ユニットの接続設定
        // 　　　　 TorquePort	：トルクチェッカの接続設定
        // 戻り値： なし
        //*************************************************************************
        private void ComboDataSelect(Connection ComPort, Connection TorquePort)
        {
            //Com Port
            int INDEX = ComboComPort.Items.IndexOf(ComPort.Com_No);
            // A port name not found in the list falls back to index 0, the first COM name.
            if (INDEX == -1)
            {
                INDEX = 0;
            }
            ComboComPort.SelectedIndex = INDEX;

            //Combo Rate
            string buf = string.Format("{0}bps", ComPort.Baud_Rate);
            INDEX = ComboComRate.Items.IndexOf(buf);
            // If the saved value has no matching text, IndexOf gives -1, and the first entry is
            // selected instead, as for the port.
            ComboComRate.SelectedIndex = Math.Max(INDEX, 0);

            //Combo DataBit
            buf = string.Format("{0}bit", ComPort.Data_Length);
            // For example, Data_Length 8 gives "8bit", found at index 1. A value of 6 gives
            // "6bit", which is not listed, so index 0 ("7bit") is selected.
            INDEX = ComboComDataBit.Items.IndexOf(buf);
            ComboComDataBit.SelectedIndex = Math.Max(INDEX, 0);

            //Combo Parity
            buf = ParitytoText(ComPort.Parity);
            INDEX = ComboComParity.Items.IndexOf(buf);
            // An empty string from ParitytoText matches no entry, so the first entry, the NONE
            // name, is selected.
            ComboComParity.SelectedIndex = Math.Max(INDEX, 0);

            //Combo StopBit
            buf = string.Format("{0}bit", ComPort.Stop_Bit);
            INDEX = ComboComStopBit.Items.IndexOf(buf);
            ComboComStopBit.SelectedIndex = Math.Max(INDEX, 0);

            //Com Port Torque
            INDEX = ComboComPort.Items.IndexOf(TorquePort.Com_No);
            // The torque port is looked up in ComboComPort's items. Both lists come from the same
            // loop, so the index is valid for ComboTorquePort too.
            if (INDEX == -1)
            {
                INDEX = 0;
            }
            ComboTorquePort.SelectedIndex = INDEX;

            //Combo Rate
            buf = string.Format("{0}bps", TorquePort.Baud_Rate);
            // The torque checker's remaining combos follow the same format-and-fallback pattern as
            // the current unit's.
            INDEX = ComboTorqueRate.Items.IndexOf(buf);
            ComboTorqueRate.SelectedIndex = Math.Max(INDEX, 0);

            //Combo DataBit
            buf = string.Format("{0}bit", TorquePort.Data_Length);
            INDEX = ComboTorqueDataBit.Items.IndexOf(buf);
            ComboTorqueDataBit.SelectedIndex = Math.Max(INDEX, 0);

            //Combo Parity
            buf = ParitytoText(TorquePort.Parity);
            INDEX = ComboTorqueParity.Items.IndexOf(buf);
            ComboTorqueParity.SelectedIndex = Math.Max(INDEX, 0);

            //Combo StopBit
            buf = string.Format("{0}bit", TorquePort.Stop_Bit);
            INDEX = ComboTorqueStopBit.Items.IndexOf(buf);
            ComboTorqueStopBit.SelectedIndex = Math.Max(INDEX, 0);
        }
        //*************************************************************************
        // 機　能： Parityを文字列に変換
        // 引　数： parity		：パリティ
        // 戻り値： パリティの表示文字列
        //*************************************************************************
        private string ParitytoText(AppSetting.PARITY parity)
        {
            // A parity value other than the three cases returns an empty string, which
            // ComboDataSelect treats as not found.
            string buf = "";
            switch (parity)
            {
                case AppSetting.PARITY.NONE:
                    buf = LanData.GetWindowText("NONE");
                    break;
                case AppSetting.PARITY.ODD:
                    buf = LanData.GetWindowText("ODD");
                    break;
                case AppSetting.PARITY.EVEN:
                    buf = LanData.GetWindowText("EVEN");
                    break;
            }
            return buf;
        }
        //*************************************************************************
        // 機　能： 文字列をParityに変換
        // 引　数： SelectText	：選択された文字列
        // 戻り値： パリティ
        //*************************************************************************
        private AppSetting.PARITY TexttoParity(string SelectText)
        {
            // Names are compared in the order NONE, ODD, EVEN; text that matches none of the three
            // localized names returns NONE.
            AppSetting.PARITY buf = AppSetting.PARITY.NONE;
            if (SelectText == LanData.GetWindowText("NONE"))
            {
                buf = AppSetting.PARITY.NONE;
            }
            else if (SelectText == LanData.GetWindowText("ODD"))
            {
                buf = AppSetting.PARITY.ODD;
            }
            else if (SelectText == LanData.GetWindowText("EVEN"))
            {
                buf = AppSetting.PARITY.EVEN;
            }
            return buf;
        }
    }
}
