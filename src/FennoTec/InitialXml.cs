/*
 * Base for settings loaders: Init loads the XML file beside the assembly of the concrete settings
 * class and passes the document to the derived Load, which can read values with GetText.
 */
using System;
using System.IO;
using System.Xml;

namespace FennoTec
{
    /// <summary>
    /// 設定クラスのアセンブリと同名の XML ファイル（拡張子 .xml）を読み込む基底クラス
    /// </summary>
    public abstract class InitialXml
    {
        /// <summary>
        /// true：ファイル自体が読めない、false：値の異常
        /// </summary>
        public bool ErrMsg { get; set; }

        /// <summary>
        /// 設定ファイル読み込み
        /// </summary>
        public bool Init()
        {
            // Set before loading so that a missing or unparsable file returns false with ErrMsg
            // still true; clearing it for value errors is left to Load.
            ErrMsg = true;
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.Load(Path.ChangeExtension(GetType().Assembly.Location, ".xml"));
            }
            catch (Exception)
            {
                return false;
            }
            return Load(xml);
        }

        protected abstract bool Load(XmlDocument xml);

        /// <summary>
        /// SYSTEM/section/key のテキストを取得する。ノードが無ければ例外
        /// </summary>
        protected string GetText(XmlDocument xml, string section, string key)
        {
            XmlNode node = xml.SelectSingleNode(string.Format("SYSTEM/{0}/{1}", section, key));
            if (node == null)
            {
                throw new XmlException(string.Format("SYSTEM/{0}/{1} が存在しません。", section, key));
            }
            return node.InnerText;
        }
    }
}
