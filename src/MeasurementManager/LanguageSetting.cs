/*
 * Loads, for one language, the window texts, tooltips and message-box texts of every screen from
 * LanguageSetting.xml, and serves them by screen and ID. Init opens the file and hands the parsed
 * document to Load. Load builds one key per known string and looks each up through SetText,
 * SetMessage or SetCaption, which follow an XPath into the LANGUAGE tree. Each result goes into
 * WindowText or MessageBox. A lookup that fails stores an empty string, clears ErrMsg and
 * overwrites ErrorText, and Load carries on and reports the flag at the end. Afterwards callers
 * set Target to a screen's mode and call the Get methods, which build matching keys and return a
 * fixed placeholder when a key is absent. Clone gives copies that share the dictionaries but keep
 * their own Target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;

namespace MeasurementManager
{
    /// <summary>
    /// Holds one language's strings in two dictionaries, keyed by TextKey and MessageKey. It is
    /// filled by Init and then read through the Get methods, with Target choosing the screen for
    /// every lookup except captions.
    /// </summary>
    public class LanguageSetting : ICloneable
    {
        /// <summary>
        /// True until any SetText, SetMessage or SetCaption lookup fails. Nothing in this class
        /// sets it back to true after the constructor, and Load returns it, so a single missing XML
        /// entry makes the load report false even though every other entry was stored.
        /// </summary>
        private bool errMsg;
        public bool ErrMsg { get => errMsg; set => errMsg = value; }

        /// <summary>MessageBoxの表示文言</summary>
        public Dictionary<MessageKey, string> MessageBox { get; set; }
        /// <summary>ウィンドウの表示文言</summary>
        public Dictionary<TextKey, string> WindowText { get; set; }
        /// <summary>表示設定</summary>
        public Global.MODE Target { get; set; }
        /// <summary>エラーメッセージ</summary>
        public string ErrorText { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LanguageSetting()
        {
            // Starts true so that Load reports success unless some lookup clears it.
            ErrMsg = true;
            // Inside this class the name MessageBox binds to this property, not to the WPF
            // System.Windows.MessageBox class, so every MessageBox.Add in Load adds to this
            // dictionary.
            MessageBox = new Dictionary<MessageKey, string>();
            // Both dictionaries start empty, and Load only adds to them; nothing here removes or
            // clears entries.
            WindowText = new Dictionary<TextKey, string>();
        }

        #region XMLロード

        /// <summary>
        /// XMLロード
        /// </summary>
        /// <returns></returns>
        public bool Init(Global.LANGUAGE language)
        {
            // The file is looked for in the process's current working directory, which need not be
            // the folder holding the executable. The joining backslash assumes Windows path
            // separators.
            string XmlPath = Directory.GetCurrentDirectory();
            XmlPath += "\\" + "LanguageSetting.xml";

            XmlDocument Xmlreader = new XmlDocument();
            // When the file is missing, Init returns false without touching ErrorText, so
            // ErrorText keeps whatever it held before (null on a fresh instance).
            if (File.Exists(XmlPath))
            {
                try
                {
                    // Malformed XML makes XmlDocument.Load throw XmlException, and read errors
                    // throw IO exceptions; both reach the catch below.
                    Xmlreader.Load(XmlPath);

                    // Load returns ErrMsg, so false here means at least one lookup failed.
                    // WindowText and MessageBox are still populated, with empty strings for the
                    // failed entries.
                    if (Load(Xmlreader, language) == false)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    // Load catches every exception itself, so this handler in practice covers
                    // reading and parsing the file.
                    ErrorText = e.Message;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// テキストをXMLから取得
        /// </summary>
        /// <param name="xml">XML</param>
        /// <param name="key">登録キー</param>
        /// <returns></returns>
        public string SetText(XmlDocument xml, Global.LANGUAGE language, TextKey key)
        {
            string xpath = "";

            try
            {
                // An empty Mode gives a five-step path. A non-empty Mode adds a sixth step between
                // ContlorID and Target. string.Format writes each argument with its ToString,
                // which for an enum is the member name, so the XML element names must match those
                // names exactly, including the language level.
                if (key.Mode == "")
                {
                    xpath = string.Format("LANGUAGE/{0}/{1}/{2}/{3}", key.ScreenID, key.ContlorID, key.Target, language);
                }
                else
                {
                    xpath = string.Format("LANGUAGE/{0}/{1}/{2}/{3}/{4}", key.ScreenID, key.ContlorID, key.Mode, key.Target, language);
                }

                // The path is relative to the document node, so LANGUAGE must be the root element.
                // SelectSingleNode returns the first match or null. A null throws
                // NullReferenceException on InnerText, and that exception is how a missing entry
                // reaches the catch. InnerText joins all text beneath the node.
                return xml.SelectSingleNode(xpath).InnerText;
            }
            catch (Exception)
            {
                // Failure is recorded rather than thrown. ErrMsg goes false for good, and
                // ErrorText is overwritten each time, so after Load it names only the last key
                // that failed.
                ErrMsg = false;
                ErrorText = string.Format("スクリーンID:<{0}> メッセージキー:<{1}> モード:<{2}>が存在しません。", key.ScreenID, key.ContlorID, key.Mode);
            }

            // Load stores this empty string for a missing entry, so a Get method later returns an
            // empty string for that key rather than its placeholder.
            return "";
        }

        /// <summary>
        /// メッセージをXMLから取得
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string SetMessage(XmlDocument xml, Global.LANGUAGE language, MessageKey key)
        {
            string xpath = "";

            try
            {
                // Message texts sit under a fixed MESSAGE_BOX element below the screen. For
                // example, the COEFFICIENT key UPDATE_QUESTION resolves to
                // LANGUAGE/{ScreenID}/MESSAGE_BOX/UPDATE_QUESTION/{language}. The key's image and
                // BOX kind play no part in the path.
                xpath = string.Format("LANGUAGE/{0}/MESSAGE_BOX/{1}/{2}", key.ScreenID, key.MessageID, language);

                // A missing node takes the same null-to-exception route as in SetText and ends in
                // the catch below.
                return xml.SelectSingleNode(xpath).InnerText;
            }
            catch (Exception)
            {
                ErrMsg = false;
                ErrorText = string.Format("スクリーンID:<{0}> メッセージキー:<{1}> モード:<{2}>が存在しません。", key.ScreenID, key.MessageID, key.Mode);
            }

            return "";
        }

        /// <summary>
        /// メッセージキャプションをXMLから取得
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string SetCaption(XmlDocument xml, Global.LANGUAGE language, MessageKey key)
        {
            string xpath = "";

            try
            {
                // Captions have no MESSAGE_BOX level. The ASTERISK caption key built in Load
                // resolves to LANGUAGE/{ScreenID}/ASTERISK/{language}, with ScreenID taken from
                // the caption key.
                xpath = string.Format("LANGUAGE/{0}/{1}/{2}", key.ScreenID, key.MessageID, language);

                return xml.SelectSingleNode(xpath).InnerText;
            }
            catch (Exception)
            {
                ErrMsg = false;
                ErrorText = string.Format("スクリーンID:<{0}> メッセージキー:<{1}> モード:<{2}>が存在しません。", key.ScreenID, key.MessageID, key.Mode);
            }

            return "";
        }

        /// <summary>
        /// Registers every known string from a fixed list: four captions, then each screen's window
        /// texts, tooltips and messages. Each entry is looked up as it is built and added straight
        /// away, so the dictionaries hold exactly the keys listed here, with missing XML nodes
        /// present as empty strings. Any exception that escapes a step, for example Dictionary.Add
        /// meeting a key it already holds, skips all later registrations.
        /// </summary>
        protected bool Load(XmlDocument xml, Global.LANGUAGE language)
        {
            try
            {
                // Caption keys use the upper-case name of the MessageBoxImage as their ID.
                // GetMessageCaption maps each image back to the ID given here, so the ID string
                // and the image must stay paired.
                MessageKey key = new MessageKey(Global.MODE.MESSAGE_CAPTION, "ASTERISK", MessageBoxImage.Asterisk, MessageKey.BOX.CAPTION);
                MessageBox.Add(key, SetCaption(xml, language, key));

                key = new MessageKey(Global.MODE.MESSAGE_CAPTION, "HAND", MessageBoxImage.Hand, MessageKey.BOX.CAPTION);
                MessageBox.Add(key, SetCaption(xml, language, key));

                key = new MessageKey(Global.MODE.MESSAGE_CAPTION, "WARNING", MessageBoxImage.Warning, MessageKey.BOX.CAPTION);
                MessageBox.Add(key, SetCaption(xml, language, key));

                key = new MessageKey(Global.MODE.MESSAGE_CAPTION, "QUESTION", MessageBoxImage.Question, MessageKey.BOX.CAPTION);
                // Error and Stop share Hand's value, Information shares Asterisk's, and
                // Exclamation shares Warning's. With these four keys, every MessageBoxImage except
                // None has a caption entry.
                MessageBox.Add(key, SetCaption(xml, language, key));

                #region メインウィンドウ
                // The local is named like its type. C# still resolves TextKey.TEXT below to the
                // nested type, because the lookup through a same-named variable falls back to the
                // type.
                TextKey TextKey = new TextKey();

                // Registers six title strings, MODE_0 through MODE_5, all with the ID TITLE and
                // differing only in the last constructor argument as i runs from 0 to 5.
                for (int i = 0; i < 6; i++)
                {
                    TextKey = new TextKey(Global.MODE.MAIN, "TITLE", TextKey.TEXT.TEXT, string.Format("MODE_{0}", i));
                    WindowText.Add(TextKey, SetText(xml, language, TextKey));
                }

                // Each message key carries the image it will be shown with. GetMessageText builds
                // its key from the ID and the image it is given, so callers must use the same
                // pairing, here Question for APP_FIN_QUESTION.
                key = new MessageKey(Global.MODE.MAIN, "APP_FIN_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));

                key = new MessageKey(Global.MODE.MAIN, "THRED_START_FAILED", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                #endregion

                #region 測定ウィンドウ
                // Plain window texts get an empty last argument, the same form GetWindowText
                // builds for its lookups.
                TextKey = new TextKey(Global.MODE.MONITOR, "WORK_CHANNEL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.MONITOR, "OUTPUT_TORQUE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.MONITOR, "SCREW_TIME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.MONITOR, "SCREW_SIGNAL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.MONITOR, "JUDGE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // Tooltips are built with TextKey.TEXT.TOOLTIP and are read through
                // GetTooltipText, not GetWindowText.
                TextKey = new TextKey(Global.MODE.MONITOR, "COEFFICIENT_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.MONITOR, "THRESHOLD_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.MONITOR, "CONNECTION_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.MONITOR, "SYSTEM_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.MONITOR, "HISTORY_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // Monitor messages pair FILE_OUTPUT_ERROR with Error and NOT_CHANNEL_SETTING with
                // Warning; GetMessageText callers must pass those images.
                key = new MessageKey(Global.MODE.MONITOR, "FILE_OUTPUT_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));

                key = new MessageKey(Global.MODE.MONITOR, "NOT_CHANNEL_SETTING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));

                #endregion

                #region 設定値管理ウィンドウ
                // The same ID, such as WORK_CHANNEL, is registered once per screen. Each copy is
                // built with its own mode and so reads its own node under that screen in the XML.
                TextKey = new TextKey(Global.MODE.COEFFICIENT, "WORK_CHANNEL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "MEASURE_TIME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "MEASURE_COUNT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "TORQUE_MEASURE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "CURRENT_MEASURE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "AVERAGE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "TORQUE_SCORE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "CURRENT_SCORE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.COEFFICIENT, "TORQUE_COEFFICIENT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // BACK_BUTTON is registered with MODE_0 here, as it is for THRESHOLD, CONNECTION
                // and HISTORY, so GetTooltipText needs Mode "MODE_0" to find it. SYSTEM registers
                // its BACK_BUTTON with an empty value instead.
                TextKey = new TextKey(Global.MODE.COEFFICIENT, "BACK_BUTTON", TextKey.TEXT.TOOLTIP, "MODE_0");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.COEFFICIENT, "REGISTER_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.COEFFICIENT, "SAVE_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.COEFFICIENT, "UPDATE_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.COEFFICIENT, "DELETE_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // Several IDs here, such as UPDATE_QUESTION, NOT_DATA_WARNING and
                // SAVE_HISTORY_ERROR, recur on other screens. Each is built with its own mode and
                // image.
                key = new MessageKey(Global.MODE.COEFFICIENT, "UPDATE_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "DELETE_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "RESET_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "SET_TORQUE_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "SET_CURRENT_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "SAVE_COEFFICIENT_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "NUMBER_OF_TIMES_REACHED", MessageBoxImage.Asterisk, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "SAVE_COEFFICIENT_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "SAVE_COEFFICIENT_SUBMIT", MessageBoxImage.Asterisk, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "NOT_DATA_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "FILE_OUTPUT_INFO", MessageBoxImage.Asterisk, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.COEFFICIENT, "SAVE_HISTORY_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                #endregion

                #region 閾値管理ウィンドウ
                // Threshold-screen texts, all plain with an empty last argument, so each is read
                // back through GetWindowText.
                TextKey = new TextKey(Global.MODE.THRESHOLD, "WORK_CHANNEL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "TORQUE_MEASURE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "TORQUE_JUDGE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "UPPER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "LOWER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "SCREW_TIME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "SCREW_SIGNAL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "MEASURE_DATETIME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "TORQUE_TITLE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "TORQUE_UPPER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "TORQUE_LOWER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "SCREW_TITLE_TIME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "SCREW_TITLE_SIGNAL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "SCREW_UPPER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "SCREW_LOWER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "BACK_BUTTON", TextKey.TEXT.TOOLTIP, "MODE_0");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.THRESHOLD, "REGISTER_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // Threshold warnings come in upper, lower and set triples for torque, time and
                // signal, all paired with MessageBoxImage.Warning. The save failure is paired with
                // Error.
                key = new MessageKey(Global.MODE.THRESHOLD, "UPDATE_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "SET_COEFFICIENT_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "TORQUE_UPPER_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "TORQUE_LOWER_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "SET_TORQUE_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "TIME_UPPER_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "TIME_LOWER_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "SET_TIME_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "SIGNAL_UPPER_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "SIGNAL_LOWER_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "SET_SIGNAL_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.THRESHOLD, "SAVE_THRES_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                #endregion

                #region 接続設定ウィンドウ
                // Connection texts cover both the RS232C and the Ethernet settings; every one is a
                // plain text with an empty last argument.
                TextKey = new TextKey(Global.MODE.CONNECTION, "RS232C", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "ETHERNET", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "SERVER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "CLIENT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "CONNECT_PORT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "BAUD_RATE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "DATA_BIT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "PARITY", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "STOP_BIT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "CONNECTION_IP", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "CONNECTION_PORT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "STANDBY_IP", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "STANDBY_PORT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "TORQUE_CHECKER", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "CURRENT_UNIT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // NONE, ODD and EVEN are each read as a separate text, one per choice; HISTORY
                // registers its own NONE further down.
                TextKey = new TextKey(Global.MODE.CONNECTION, "NONE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "ODD", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.CONNECTION, "EVEN", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // Same split as the other screens: BACK_BUTTON with MODE_0, REGISTER_BUTTON with
                // an empty value.
                TextKey = new TextKey(Global.MODE.CONNECTION, "BACK_BUTTON", TextKey.TEXT.TOOLTIP, "MODE_0");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.CONNECTION, "REGISTER_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));


                // Connection messages. The four warnings use Warning and the two save failures use
                // Error, which GetMessageText callers must match.
                key = new MessageKey(Global.MODE.CONNECTION, "UPDATE_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.CONNECTION, "SET_STANDBY_IP_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.CONNECTION, "SET_STANDBY_PORT_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.CONNECTION, "SET_DESTINATION_IP_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.CONNECTION, "SET_DESTINATION_PORT_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.CONNECTION, "SAVE_CURRENT_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.CONNECTION, "SAVE_TORQUE_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                #endregion

                #region システム設定ウィンドウ
                // System-screen texts, all plain with an empty last argument.
                TextKey = new TextKey(Global.MODE.SYSTEM, "EQUIP_NAME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "LANGUAGE_SETTING", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml,  language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "COEFFICIENT_COUNT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "AUTO_OUTPUT_SETTING", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "AUTO_OUTPUT_NOTICE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "AUTO_OUTPUT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "OUTPUT_PATH", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "UNIT_SETTING", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "RANGE_SETTING", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "RANGE_MESSAGE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "MEASUREMENT_METHOD", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "MEASUREMENT_METHOD_MESSAGE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // Unlike the other screens' back buttons, this one has an empty last argument, so
                // GetTooltipText finds it with its default Mode.
                TextKey = new TextKey(Global.MODE.SYSTEM, "BACK_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.SYSTEM, "REGISTER_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                key = new MessageKey(Global.MODE.SYSTEM, "UPDATE_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "LANGUAGE_UPDATE_QUESTION", MessageBoxImage.Question, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "LANGUAGE_UPDATE_INFO", MessageBoxImage.Asterisk, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "NOT_EQUIPNAME_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SET_COEFFICIENT_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SET_PATH_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SAVE_EQUIPNAME_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SAVE_COEFFICIENT_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SAVE_LANGUAGE_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SAVE_MEASUREMENT_METHOD_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SAVE_PATH_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                // IDs are used verbatim as XML element names, so SET_TORQU_WARNING,
                // SET_TORQU_UNIT_SETTING and SAVE_TORQU_ERROR need XML elements spelled exactly
                // the same way.
                key = new MessageKey(Global.MODE.SYSTEM, "SET_TORQU_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SET_TORQU_UNIT_SETTING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SET_MEASUREMENT_METHOD", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.SYSTEM, "SAVE_TORQU_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                #endregion

                #region 履歴ウィンドウ
                // History-screen texts, plain with an empty last argument.
                TextKey = new TextKey(Global.MODE.HISTORY, "DATE_TIME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "CHANNEL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "TORQUE_COEFFICIENT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "TORQUE_UNIT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "TORQUE_RESULT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "TIME", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "MEASUREMENT_METHOD", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "TIME_RESULT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "PERIOD_SETTING", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "WORK_CHANNEL", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "TOTAL_RESULT", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                TextKey = new TextKey(Global.MODE.HISTORY, "NONE", TextKey.TEXT.TEXT, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));

                // HISTORY's BACK_BUTTON again uses MODE_0; its calendar, search and download
                // tooltips use an empty value.
                TextKey = new TextKey(Global.MODE.HISTORY, "BACK_BUTTON", TextKey.TEXT.TOOLTIP, "MODE_0");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.HISTORY, "CALENDAR_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.HISTORY, "SEARCH_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));
                TextKey = new TextKey(Global.MODE.HISTORY, "DOWNLOAD_BUTTON", TextKey.TEXT.TOOLTIP, "");
                WindowText.Add(TextKey, SetText(xml, language, TextKey));


                // These are the last registrations. If every lookup up to here found its node,
                // ErrMsg is still true when Load returns.
                key = new MessageKey(Global.MODE.HISTORY, "NOT_DATA_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.HISTORY, "FILE_OUTPUT_INFO", MessageBoxImage.Asterisk, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.HISTORY, "SET_PERIOD_WARNING", MessageBoxImage.Warning, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                key = new MessageKey(Global.MODE.HISTORY, "SAVE_HISTORY_ERROR", MessageBoxImage.Error, MessageKey.BOX.TEXT);
                MessageBox.Add(key, SetMessage(xml, language, key));
                #endregion
            }
            catch (Exception e)
            {
                // Reached only when something other than a lookup throws, since the Set methods
                // catch their own exceptions. Entries after the failing one are not registered,
                // and ErrMsg is left as it was.
                ErrorText = e.Message;                    
            }
            // The value returned is the lookup flag, so it reflects lookups that failed, not
            // whether this method caught an exception.
            return ErrMsg;
        }
        #endregion

        #region メソッド

        /// <summary>
        /// Windowテキスト取得
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string GetWindowText(string ID)
        {
            // Target picks the screen, so it must be set to the caller's mode first. With Target
            // MONITOR, GetWindowText("JUDGE") builds the same key Load built for the monitor's
            // JUDGE text.
            TextKey TmpKey = new TextKey(Target, ID, TextKey.TEXT.TEXT, "");
            // The fallback is the same literal whatever language was loaded, and it is returned
            // only for keys that Load never added.
            string Result = "テキスト未設定";

            if(WindowText.ContainsKey(TmpKey))
            {
                Result = WindowText[TmpKey];
            }

            return Result;
        }

        /// <summary>
        /// ツールチップテキスト取得
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Mode"></param>
        /// <returns></returns>
        public string GetTooltipText(string ID, string Mode = "")
        {
            TextKey TmpKey = new TextKey();
            string Result = "テキスト未設定";

            // Both branches build the same key because Mode is passed through as given. An empty
            // Mode matches tooltips registered with an empty value, and "MODE_0" matches the back
            // buttons registered with it.
            if(Mode == "")
            {
                TmpKey = new TextKey(Target, ID, TextKey.TEXT.TOOLTIP, "");
            }
            else
            {
                TmpKey = new TextKey(Target, ID, TextKey.TEXT.TOOLTIP, Mode);
            }

            if (WindowText.ContainsKey(TmpKey))
            {
                Result = WindowText[TmpKey];
            }

            return Result;
        }

        /// <summary>
        /// メッセージテキスト取得
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Image"></param>
        /// <returns></returns>
        public string GetMessageText(string ID, MessageBoxImage Image)
        {
            // Target supplies the screen, and Image must be the image Load paired with this ID.
            // BOX.TEXT selects the message body rather than a caption.
            MessageKey TmpKey = new MessageKey(Target, ID, Image, MessageKey.BOX.TEXT);
            string Result = "テキスト未設定";

            if(MessageBox.ContainsKey(TmpKey))
            {
                Result = MessageBox[TmpKey];
            }

            return Result;
        }

        /// <summary>
        /// メッセージキャプションのテキスト取得
        /// </summary>
        /// <param name="Image"></param>
        /// <returns></returns>
        public string GetMessageCaption(MessageBoxImage Image)
        {
            // The ID registered in Load for the image. Error, Hand and Stop are one value, as are
            // Information and Asterisk, and Warning and Exclamation, so the enum name is not used.
            string ID = Image == MessageBoxImage.Hand ? "HAND" : Image == MessageBoxImage.Asterisk ? "ASTERISK"
                      : Image == MessageBoxImage.Warning ? "WARNING" : Image.ToString().ToUpper();
            // Captions do not depend on the screen: the key uses Global.MODE.MESSAGE_CAPTION
            // instead of Target. An image of None yields the ID NONE, which Load never registers,
            // so the placeholder comes back.
            MessageKey TmpKey = new MessageKey(Global.MODE.MESSAGE_CAPTION, ID, Image, MessageKey.BOX.CAPTION);
            string Result = "テキスト未設定";

            if (MessageBox.ContainsKey(TmpKey))
            {
                Result = MessageBox[TmpKey];
            }

            return Result;
        }

        /// <summary>
        /// 浅いコピー
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies references, so the clone and the original share the same
            // WindowText and MessageBox dictionaries. Setting Target, ErrMsg or ErrorText on one
            // leaves the other unchanged, while adding or replacing entries in either dictionary
            // shows in both.
            LanguageSetting ret = (LanguageSetting)MemberwiseClone();

            return ret;
        }

        #endregion
    }
}
