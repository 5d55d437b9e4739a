/*
 * Holds the equipment, torque-checker, current-measurement and per-channel settings. The
 * constructor sets defaults, Load reads them from an XmlDocument, and Write saves them to an XML
 * file. Write builds a SYSTEM root holding PARAM, TORQUE_CHECKER, CURRENT_MEASURE (with nested
 * RS232C, E_HOST and E_CLIENT) and one CHANNEL_nn element per channel, and Load reads the same
 * section and key names back. Load fills the existing Connection and Channel objects rather than
 * creating them, so it relies on the constructor having built them first. Connection carries
 * serial-port parameters with value equality, and Channel carries one channel's coefficient,
 * update time and torque and time bounds.
 */
using System;
using System.IO;
using System.Reflection;
using FennoTec;
using System.Xml;

namespace MeasurementManager
{
    /// <summary>
    /// Settings are plain auto-properties with no validation. Within this class, ErrorText is set
    /// only by Load when reading fails.
    /// </summary>
    public class AppSetting : InitialXml, ICloneable
    {
        public string Equip_Name
        {
            get;
            set;
        }

        public bool History_Output
        {
            get;
            set;
        }

        public string History_Output_Path
        {
            get;
            set;
        }

        public int Measure_Count
        {
            get;
            set;
        }

        public Global.LANGUAGE Language
        {
            get;
            set;
        }

        public Global.TORQU_UNIT TorquUnit
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor takes the default for the upper bound from the Define.TORQU_LIMIT_RANGE
        /// row for TorquUnit, while the lower bound starts at 0.
        /// </summary>
        public double TorquRangeLower
        {
            get;
            set;
        }

        public double TorquRangeUpper
        {
            get;
            set;
        }

        public Global.MEASUREMENT_METHOD MesurementMethod
        {
            get;
            set;
        }

        /// <summary>
        /// TorqueCon is built with Connection(true) and CurrentCon with Connection(false), so they
        /// start with different port, stop-bit and baud-rate defaults; Load overwrites their
        /// properties in place.
        /// </summary>
        public Connection TorqueCon
        {
            get;
            set;
        }
        /// <summary>
        /// All three sets of current-measurement parameters (RS232C, E_HOST, E_CLIENT) are kept and
        /// written whatever this mode is.
        /// </summary>
        public CONNECT_MODE ConnectionMode
        {
            get;
            set;
        }
        public Connection CurrentCon
        {
            get;
            set;
        }
        public string E_Host_IP
        {
            get;
            set;
        }
        public int E_Host_Port
        {
            get;
            set;
        }
        public string E_Client_IP
        {
            get;
            set;
        }
        public int E_Client_Port
        {
            get;
            set;
        }
        /// <summary>
        /// Holds Define.CH_COUNT entries; index i maps to the element CHANNEL_nn with nn = i + 1
        /// padded to two digits, so index 0 is CHANNEL_01.
        /// </summary>
        public Channel[] Channel
        {
            get;
            set;
        }
        public string ErrorText
        {
            get;
            private set;
        }
        /// <summary>
        /// Sets defaults so an instance is usable without a file. TorquUnit and MesurementMethod
        /// must be assigned before TorquRangeUpper and the channel loop, because both index Define
        /// tables by those enum values.
        /// </summary>
        public AppSetting()
        {
            this.Equip_Name = "新規追加機器";
            this.History_Output = false;
            this.History_Output_Path = "";
            this.Measure_Count = Define.DEF_COUNT;
            this.TorqueCon = new Connection(true);
            this.Language = Global.LANGUAGE.JAPANESE;
            this.CurrentCon = new Connection(false);
            this.ConnectionMode =  CONNECT_MODE.RS232C;
            this.E_Client_IP = "192.168.210.2";
            this.E_Client_Port = 1024;
            this.E_Host_IP = "192.168.210.1";
            this.E_Host_Port = 51001;
            this.Channel = new Channel[Define.CH_COUNT];
            this.TorquUnit = Global.TORQU_UNIT.NM;
            this.TorquRangeLower = 0;
            this.TorquRangeUpper = Define.TORQU_LIMIT_RANGE[(int)this.TorquUnit, (int)Define.RANGE.UPPER];
            this.MesurementMethod = Global.MEASUREMENT_METHOD.TIME;
            
            // Every slot is filled here because Load and ClearChannelDataMeasureMethod write into
            // existing Channel objects instead of creating them.
            for (int i = 0; i < Define.CH_COUNT; i++)
            {
                this.Channel[i] = new Channel(this.TorquUnit, this.MesurementMethod);
            }
        }

        /// <summary>
        /// Reads keys in a fixed order and stops at the first lookup or conversion that throws. The
        /// catch records the message in ErrorText and returns false; fields assigned before the
        /// failure keep their new values and the rest keep their previous ones. Enum text is
        /// upper-cased before Enum.Parse, so a stored rs232c still matches RS232C.
        /// </summary>
        protected override bool Load(XmlDocument xml)
        {
            bool ret = true;

            try
            {
                this.Equip_Name = GetText(xml, "PARAM", "EQUIP_NAME");
                // Convert.ToBoolean accepts the True or False text that bool.ToString produces
                // when Write saves this value.
                this.History_Output = Convert.ToBoolean(GetText(xml, "PARAM", "HISTORY_OUTPUT"));
                this.History_Output_Path = GetText(xml, "PARAM", "HISTORY_OUTPUT_PATH");
                this.Measure_Count = Convert.ToInt32(GetText(xml, "PARAM", "MEASURE_COUNT"));
                this.Language = (Global.LANGUAGE)Enum.Parse(typeof(Global.LANGUAGE), GetText(xml, "PARAM", "LANGUAGE").ToUpperInvariant());
                this.TorquUnit = (Global.TORQU_UNIT)Enum.Parse(typeof(Global.TORQU_UNIT), GetText(xml, "PARAM", "TORQU_UNIT").ToUpperInvariant());
                this.TorquRangeLower = Convert.ToDouble(GetText(xml, "PARAM", "TORQU_RANGE_LOWER"));
                this.TorquRangeUpper = Convert.ToDouble(GetText(xml, "PARAM", "TORQU_RANGE_UPPER"));
                this.MesurementMethod = (Global.MEASUREMENT_METHOD)Enum.Parse(typeof(Global.MEASUREMENT_METHOD), GetText(xml, "PARAM", "MEASUREMENT_METHOD").ToUpperInvariant());

                this.TorqueCon.Com_No = GetText(xml, "TORQUE_CHECKER", "COM_NO");
                this.TorqueCon.Data_Length = Convert.ToInt32(GetText(xml, "TORQUE_CHECKER", "DATA_LENGTH"));
                this.TorqueCon.Parity = (PARITY)Enum.Parse(typeof(PARITY), GetText(xml, "TORQUE_CHECKER", "PARITY").ToUpperInvariant());
                this.TorqueCon.Stop_Bit = Convert.ToInt32(GetText(xml, "TORQUE_CHECKER", "STOP_BIT"));
                this.TorqueCon.Baud_Rate = Convert.ToInt32(GetText(xml, "TORQUE_CHECKER", "BAUD_RATE"));

                // The slash paths under CURRENT_MEASURE follow the child elements that CreateRoot
                // nests there.
                this.ConnectionMode = (CONNECT_MODE)Enum.Parse(typeof(CONNECT_MODE), GetText(xml, "CURRENT_MEASURE", "MODE").ToUpperInvariant());
                this.CurrentCon.Com_No = GetText(xml, "CURRENT_MEASURE/RS232C", "COM_NO");
                this.CurrentCon.Data_Length = Convert.ToInt32(GetText(xml, "CURRENT_MEASURE/RS232C", "DATA_LENGTH"));
                this.CurrentCon.Parity = (PARITY)Enum.Parse(typeof(PARITY), GetText(xml, "CURRENT_MEASURE/RS232C", "PARITY").ToUpperInvariant());
                this.CurrentCon.Stop_Bit = Convert.ToInt32(GetText(xml, "CURRENT_MEASURE/RS232C", "STOP_BIT"));
                this.CurrentCon.Baud_Rate = Convert.ToInt32(GetText(xml, "CURRENT_MEASURE/RS232C", "BAUD_RATE"));
                this.E_Host_IP = GetText(xml, "CURRENT_MEASURE/E_HOST", "IP");
                this.E_Host_Port = int.Parse(GetText(xml, "CURRENT_MEASURE/E_HOST", "PORT"));
                this.E_Client_IP = GetText(xml, "CURRENT_MEASURE/E_CLIENT", "IP");
                this.E_Client_Port = int.Parse(GetText(xml, "CURRENT_MEASURE/E_CLIENT", "PORT"));

                // Channels are read under the same CHANNEL_nn names CreateRoot writes, e.g. i = 4
                // reads CHANNEL_05, and the values go into the existing Channel objects.
                for (int i = 0; i < Define.CH_COUNT; i++)
                {
                    this.Channel[i].coefficient = Convert.ToDouble(GetText(xml, string.Format("CHANNEL_{0:00}",(i + 1)), "COEFFICIENT"));
                    this.Channel[i].Update_Time = GetText(xml, string.Format("CHANNEL_{0:00}", (i + 1)), "UPDATE_TIME");
                    this.Channel[i].torque_lower = Convert.ToDouble(GetText(xml, string.Format("CHANNEL_{0:00}", (i + 1)), "TORQUE_LOWER"));
                    this.Channel[i].torque_upper = Convert.ToDouble(GetText(xml, string.Format("CHANNEL_{0:00}", (i + 1)), "TORQUE_UPPER"));
                    this.Channel[i].time_lower = Convert.ToDouble(GetText(xml, string.Format("CHANNEL_{0:00}", (i + 1)), "TIME_LOWER"));
                    this.Channel[i].time_upper = Convert.ToDouble(GetText(xml, string.Format("CHANNEL_{0:00}", (i + 1)), "TIME_UPPER"));
                }
            }
            catch (Exception ex)
            {
                this.ErrMsg = false;
                this.ErrorText = ex.Message;
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Builds the whole document in memory and calls Save only after every section is built.
        /// Any exception, including one from Save, is returned through Errortext with a false
        /// result.
        /// </summary>
        public bool Write(out string Errortext)
        {
            bool ret = true;

            Errortext = "";

            try
            {
                XmlDocument file = new XmlDocument();
                // The declaration is appended to the document before the root, so it is written as
                // the first node and declares UTF-8.
                XmlDeclaration decl = file.CreateXmlDeclaration("1.0", "UTF-8", null);

                XmlElement root = file.CreateElement("SYSTEM");
                root.AppendChild(CreateRoot(file, "PARAM"));
                root.AppendChild(CreateRoot(file, "TORQUE_CHECKER"));
                root.AppendChild(CreateRoot(file, "CURRENT_MEASURE"));
                for(int i = 0; i < Define.CH_COUNT; i++)
                {
                    root.AppendChild(CreateRoot(file, "CHANNEL", i));
                }

                file.AppendChild(decl);
                file.AppendChild(root);

                // The file takes the path of the executing assembly's first module with the
                // extension changed, e.g. MeasurementManager.exe becomes MeasurementManager.xml in
                // the same folder.
                string filepath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                filepath = Path.ChangeExtension(filepath, ".xml");
                file.Save(filepath);
            }
            catch (Exception ex)
            {
                Errortext = ex.Message;
                ret = false;
            }

            return ret;
        }
        /// <summary>
        /// Returns one section element filled from the current properties. The switch matches on
        /// the NodeName argument, so CHANNEL uses the renamed element and index i, while an unknown
        /// name yields an empty element. Key names here must stay identical to those Load reads.
        /// </summary>
        private XmlElement CreateRoot(XmlDocument file, string NodeName, int i = 0)
        {
            XmlElement Element = file.CreateElement(NodeName);

            // For channels the element created above is replaced, so i = 0 gives CHANNEL_01 and i
            // = 11 gives CHANNEL_12; the other sections ignore i.
            if (NodeName == "CHANNEL")
            {
                Element = file.CreateElement(string.Format("CHANNEL_{0:00}", (i + 1)));
            }

            switch (NodeName)
            {
                case "PARAM":
                    AddItem(file, Element, "EQUIP_NAME", Equip_Name);
                    AddItem(file, Element, "HISTORY_OUTPUT", History_Output);
                    AddItem(file, Element, "HISTORY_OUTPUT_PATH", History_Output_Path);
                    AddItem(file, Element, "MEASURE_COUNT", Measure_Count);
                    AddItem(file, Element, "LANGUAGE", Language);
                    AddItem(file, Element, "TORQU_UNIT", TorquUnit);
                    AddItem(file, Element, "TORQU_RANGE_LOWER", TorquRangeLower);
                    AddItem(file, Element, "TORQU_RANGE_UPPER", TorquRangeUpper);
                    AddItem(file, Element, "MEASUREMENT_METHOD", MesurementMethod);
                    break;
                case "TORQUE_CHECKER":
                    AddItem(file, Element, "COM_NO", TorqueCon.Com_No);
                    AddItem(file, Element, "DATA_LENGTH", TorqueCon.Data_Length);
                    AddItem(file, Element, "PARITY", TorqueCon.Parity);
                    AddItem(file, Element, "STOP_BIT", TorqueCon.Stop_Bit);
                    AddItem(file, Element, "BAUD_RATE", TorqueCon.Baud_Rate);
                    break;
                case "CURRENT_MEASURE":
                    AddItem(file, Element, "MODE", ConnectionMode);
                    // RS232C, E_HOST and E_CLIENT become child elements of CURRENT_MEASURE, the
                    // nesting that Load's slash paths expect.
                    XmlElement RS232C = file.CreateElement("RS232C");
                    AddItem(file, RS232C, "COM_NO", CurrentCon.Com_No);
                    AddItem(file, RS232C, "DATA_LENGTH", CurrentCon.Data_Length);
                    AddItem(file, RS232C, "PARITY", CurrentCon.Parity);
                    AddItem(file, RS232C, "STOP_BIT", CurrentCon.Stop_Bit);
                    AddItem(file, RS232C, "BAUD_RATE", CurrentCon.Baud_Rate);
                    Element.AppendChild(RS232C);
                    XmlElement EHost = file.CreateElement("E_HOST");
                    AddItem(file, EHost, "IP", E_Host_IP);
                    AddItem(file, EHost, "PORT", E_Host_Port);
                    Element.AppendChild(EHost);
                    XmlElement EClient = file.CreateElement("E_CLIENT");
                    AddItem(file, EClient, "IP", E_Client_IP);
                    AddItem(file, EClient, "PORT", E_Client_Port);
                    Element.AppendChild(EClient);
                    break;
                case "CHANNEL":
                    AddItem(file, Element, "COEFFICIENT", this.Channel[i].coefficient);
                    AddItem(file, Element, "UPDATE_TIME", this.Channel[i].Update_Time);
                    AddItem(file, Element, "TORQUE_LOWER", this.Channel[i].torque_lower);
                    AddItem(file, Element, "TORQUE_UPPER", this.Channel[i].torque_upper);
                    AddItem(file, Element, "TIME_LOWER", this.Channel[i].time_lower);
                    AddItem(file, Element, "TIME_UPPER", this.Channel[i].time_upper);
                    break;
            }

            return Element;
        }

        /// <summary>
        /// Writes one key element whose text is Value.ToString(): enums as their member names,
        /// bools as True or False, numbers in the current culture. A null Value throws, which
        /// Write's catch turns into a false result.
        /// </summary>
        private void AddItem(XmlDocument file, XmlElement Node, string Key, object Value)
        {
            XmlElement KeyElement = file.CreateElement(Key);
            KeyElement.InnerText = Value.ToString();
            Node.AppendChild(KeyElement);
        }

        /// <summary>
        /// Replaces every Channel with a new one built from the current TorquUnit and
        /// MesurementMethod. This discards coefficients, update times and all bounds, and the
        /// default upper bounds then follow the current unit and method.
        /// </summary>
        public void ClearChannelData()
        {
            for (int i = 0; i < Define.CH_COUNT; i++)
            {
                this.Channel[i] = new Channel(this.TorquUnit,this.MesurementMethod);
            }
        }

        /// <summary>
        /// Resets only each channel's time bounds: 0 and the Define.MEASUREMENT_LIMIT_RANGE upper
        /// value for the current MesurementMethod. The coefficient, update time and torque bounds
        /// are kept.
        /// </summary>
        public void ClearChannelDataMeasureMethod()
        {
            for (int i = 0; i < Define.CH_COUNT; i++)
            {
                this.Channel[i].time_lower = 0;
                this.Channel[i].time_upper = Define.MEASUREMENT_LIMIT_RANGE[(int)this.MesurementMethod, (int)Define.RANGE.UPPER] ;
            }
        }
        /// <summary>
        /// MemberwiseClone copies the fields one by one, so the clone refers to the same TorqueCon,
        /// CurrentCon and Channel array as the original, and a channel changed through either
        /// instance is seen by both.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Written to and parsed from the MODE key by member name, so renaming a member stops older
        /// files from loading.
        /// </summary>
        public enum CONNECT_MODE
        {
            RS232C ,
            E_HOST,
            E_CLIENT
        }

        /// <summary>
        /// Stored by member name in each PARITY key and upper-cased before parsing, like
        /// CONNECT_MODE.
        /// </summary>
        public enum PARITY
        {
            NONE,
            ODD,
            EVEN
        }
    }
    
    public class Connection : ICloneable
    {
        public string Com_No
        {
            get;
            set;
        }
        public int Data_Length
        {
            get;
            set;
        }
        public AppSetting.PARITY Parity
        {
            get;
            set;
        }
        public int Stop_Bit
        {
            get;
            set;
        }
        public int Baud_Rate
        {
            get;
            set;
        }
        /// <summary>
        /// Exactly one branch runs. True gives COM2, 2 stop bits and 19200 baud; false gives COM1,
        /// 1 stop bit and 9600 baud. Both use 8 data bits and no parity.
        /// </summary>
        public Connection(bool isTorque)
        {
            this.Data_Length = 8;
            this.Parity = AppSetting.PARITY.NONE;

            if (isTorque)
            {
                this.Com_No = "COM2";
                this.Stop_Bit = 2;
                this.Baud_Rate = 19200;
            }

            if (!isTorque)
            {
                this.Com_No = "COM1";
                this.Stop_Bit = 1;
                this.Baud_Rate = 9600;
            }
        }
        /// <summary>
        /// XORs the hashes of the same five fields Equals compares, so equal connections get equal
        /// hash codes; Com_No must not be null here.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Com_No.GetHashCode()
                ^ this.Data_Length.GetHashCode()
                ^ this.Parity.GetHashCode()
                ^ this.Stop_Bit.GetHashCode()
                ^ this.Baud_Rate.GetHashCode();
        }

        /// <summary>
        /// Value equality on all five port parameters; a null or non-Connection argument gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Connection Param = obj as Connection;

            if (Param == null)
            {
                return false;
            }

            return this.Com_No == Param.Com_No
                && this.Data_Length == Param.Data_Length
                && this.Parity == Param.Parity
                && this.Stop_Bit == Param.Stop_Bit
                && this.Baud_Rate == Param.Baud_Rate;
        }

        /// <summary>
        /// All fields are strings or value types, so later property changes on the copy do not
        /// affect the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Every property here is read by Load and written by CreateRoot under a CHANNEL_nn key.
    /// </summary>
    public class Channel
    {
        public double coefficient
        {
            get;
            set;
        }
        public string Update_Time
        {
            get;
            set;
        }
        public double torque_lower
        {
            get;
            set;
        }
        public double torque_upper
        {
            get;
            set;
        }
        public double time_lower
        {
            get;
            set;
        }
        public double time_upper
        {
            get;
            set;
        }
        /// <summary>
        /// Fixed defaults that do not depend on unit or method; AppSetting itself uses the other
        /// constructor.
        /// </summary>
        public Channel()
        {
            this.coefficient = 9.99;
            this.Update_Time = "";
            this.torque_lower = 0;
            this.torque_upper = 99;
            this.time_lower = 0;
            this.time_upper = 9.99;
        }
        /// <summary>
        /// Takes the upper torque and time bounds from the Define limit tables at the rows for unit
        /// and measurement, so these defaults change with the chosen unit and method.
        /// </summary>
        public Channel(Global.TORQU_UNIT unit,Global.MEASUREMENT_METHOD measurement)
        {
            this.coefficient = 9.99;
            this.Update_Time = "";
            this.torque_lower = 0;
            this.torque_upper = Define.TORQU_LIMIT_RANGE[(int)unit, (int)Define.RANGE.UPPER];
            this.time_lower = 0;
            this.time_upper = Define.MEASUREMENT_LIMIT_RANGE[(int)measurement, (int)Define.RANGE.UPPER];
        }
    }
}
