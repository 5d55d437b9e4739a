/*
 * Parses one fixed-length frame received from the torque device into a signed reading and a unit,
 * and keeps the last good reading. ConvertData stores the raw buffer and skips bytes before the
 * start marker. It then checks each position in frame order, stops at the first mismatch and sets
 * LastErrorPoint, SupposesData and LastErrorMsg. Value, ValueText and Unit expose the result, and
 * GetHexData and GetStrData render the last raw buffer for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;

namespace MeasurementManager
{
    class TorqueModuleData :CommandBasic
    {
        /// <summary>
        /// The last byte array passed to ConvertData, untrimmed, whether or not it parsed; null
        /// until the first such call.
        /// </summary>
        private byte[] RecvByte;
        
        /// <summary>
        /// Only a fully validated frame updates this, so after a failed ConvertData, Value still
        /// returns the previous good reading (0 before any).
        /// </summary>
        private double value { get; set; }

        public double Value
        {
            get { return value; }
        }
        public string Unit
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only on failure and not cleared on success; holds the 1-based position, or range, of
        /// the first bad byte.
        /// </summary>
        public string LastErrorPoint
        {
            get;
            private set;
        }

        public string SupposesData
        {
            get;
            private set;
        }
        public string LastErrorMsg
        {
            get; 
            private set; 
        }

        /// <summary>
        /// Formats with three decimals in the current culture, e.g. 12.5 gives 12.500.
        /// </summary>
        public string ValueText
        {
            get { return value.ToString("F3"); }
        }

        /// <summary>
        /// Each member's value is its 0-based byte offset in the frame, from CAN at 0 to CR at 20.
        /// ConvertData indexes the frame with these values, so reordering or inserting a member
        /// shifts every check.
        /// </summary>
        private enum MESSAGE
        { 
            CAN,
            SPACE1,
            SPACE2,
            SPACE3,
            SO,
            SPACE4,
            UNIT,
            NUM1,
            NUM2,
            NUM3,
            NUM4,
            NUM5,
            SPACE5,
            SI,
            N,
            ASTERISK,
            M,
            SPACE6,
            SPACE7,
            SPACE8,
            CR
        };
        
        public TorqueModuleData() :base("TorqueThread","Log") 
        {
        }

        /// <summary>
        /// Returns true only when every check passes. Each failure sets the three error properties
        /// and jumps to BREAK, the single exit, with ret still false.
        /// </summary>
        public bool ConvertData(object data)
        {
            bool ret = false;

            if (!(data is byte[]))
            {
                this.LastErrorPoint = "詳細";
                this.SupposesData = "データ型異常";
                this.LastErrorMsg = string.Format("データ型 [{0}]",data.GetType());
                goto BREAK;
            }

            // The raw array is saved before trimming, so the dumps show the bytes as received,
            // including any that come before the start marker.
            byte[] RecvData = (byte[])data;
            RecvByte = RecvData;
            List<byte> StartList = new List<byte>();
            StartList.AddRange(RecvData);

            // Drops leading bytes until the 0x18 start byte is found, so frame checks begin at the
            // start marker. After this, the frame must be exactly 0x15 = 21 bytes long, which an
            // empty frame fails as well.
            while (StartList.Count() != 0 && StartList[0] != Define.CAN)
            {
                StartList.RemoveAt(0);

                if(StartList.Count() == 0)
                {
                    // The untrimmed array is passed, so the report shows the original first byte
                    // at point 1.
                    CreateErrorText(RecvData, MESSAGE.CAN);
                    goto BREAK;
                }
            }

            RecvData = StartList.ToArray();

            // Only leading bytes are dropped, so extra trailing bytes also fail here. For example,
            // 23 bytes with the marker at offset 1 trim to 22 and report 23, 1, 22.
            if(RecvData.Length != Define.DATA_LENGTH)
            {
                this.LastErrorPoint = "詳細";
                this.SupposesData = "電文長異常";
                this.LastErrorMsg = string.Format("受信電文長:{0} 変換開始位置:{1} 実電文長:{2}", ((byte[])data).Length,((byte[])data).Length - RecvData.Length, RecvData.Length);
                goto BREAK;
            }

            // Offsets 1 to 5 must hold fixed separator and control bytes; a mismatch reports the
            // 1-based position, e.g. a wrong SO byte reports 5.
            if (RecvData[(int)MESSAGE.SPACE1] != Define.SPACE)
            {
                CreateErrorText(RecvData, MESSAGE.SPACE1);
                goto BREAK;
            }

            if (RecvData[(int)MESSAGE.SPACE2] != Define.SPACE)
            {
                CreateErrorText(RecvData, MESSAGE.SPACE2);
                goto BREAK;
            }

            if (RecvData[(int)MESSAGE.SPACE3] != Define.SPACE)
            {
                CreateErrorText(RecvData, MESSAGE.SPACE3);
                goto BREAK;
            }

            if (RecvData[(int)MESSAGE.SO] != Define.SO)
            {
                CreateErrorText(RecvData, MESSAGE.SO);
                goto BREAK;
            }

            if (RecvData[(int)MESSAGE.SPACE4] != Define.SPACE)
            {
                CreateErrorText(RecvData, MESSAGE.SPACE4);
                goto BREAK;
            }

            int sign = 0;

            // The byte at the UNIT offset (6) carries the sign of the reading; anything other than
            // PLUS or MINUS is reported at position 7.
            if (RecvData[(int)MESSAGE.UNIT] == Define.PLUS)
            {
                sign = 1;
            }
            else if (RecvData[(int)MESSAGE.UNIT] == Define.MINUS)
            {
                sign = -1;
            }
            else
            {
                CreateErrorText(RecvData, MESSAGE.UNIT);
                goto BREAK;
            }
            
            string tmp = "";

            // Each of the five numeric bytes may be a digit, a space or a dot. These checks limit
            // only the character set; the parse below decides whether the layout is a number.
            if (RecvData[(int)MESSAGE.NUM1] >= Define.ZERO && RecvData[(int)MESSAGE.NUM1] <= Define.NINE
                || RecvData[(int)MESSAGE.NUM1] == Define.SPACE || RecvData[(int)MESSAGE.NUM1] == Define.DOT)
            {
            }
            else
            {
                CreateErrorText(RecvData, MESSAGE.NUM1);
                goto BREAK;
            }

            tmp += ((char)RecvData[(int)MESSAGE.NUM1]).ToString();

            if (RecvData[(int)MESSAGE.NUM2] >= Define.ZERO && RecvData[(int)MESSAGE.NUM2] <= Define.NINE
                || RecvData[(int)MESSAGE.NUM2] == Define.SPACE || RecvData[(int)MESSAGE.NUM2] == Define.DOT)
            {
            }
            else
            {
                CreateErrorText(RecvData, MESSAGE.NUM2);
                goto BREAK;
            }

            tmp += ((char)RecvData[(int)MESSAGE.NUM2]).ToString();

            if (RecvData[(int)MESSAGE.NUM3] >= Define.ZERO && RecvData[(int)MESSAGE.NUM3] <= Define.NINE
                || RecvData[(int)MESSAGE.NUM3] == Define.SPACE || RecvData[(int)MESSAGE.NUM3] == Define.DOT)
            {
            }
            else
            {
                CreateErrorText(RecvData, MESSAGE.NUM3);
                goto BREAK;
            }

            tmp += ((char)RecvData[(int)MESSAGE.NUM3]).ToString();

            if (RecvData[(int)MESSAGE.NUM4] >= Define.ZERO && RecvData[(int)MESSAGE.NUM4] <= Define.NINE
                || RecvData[(int)MESSAGE.NUM4] == Define.SPACE || RecvData[(int)MESSAGE.NUM4] == Define.DOT)
            {
            }
            else
            {
                CreateErrorText(RecvData, MESSAGE.NUM4);
                goto BREAK;
            }

            tmp += ((char)RecvData[(int)MESSAGE.NUM4]).ToString();

            if (RecvData[(int)MESSAGE.NUM5] >= Define.ZERO && RecvData[(int)MESSAGE.NUM5] <= Define.NINE
                || RecvData[(int)MESSAGE.NUM5] == Define.SPACE || RecvData[(int)MESSAGE.NUM5] == Define.DOT)
            {
            }
            else
            {
                CreateErrorText(RecvData, MESSAGE.NUM5);
                goto BREAK;
            }

            tmp += ((char)RecvData[(int)MESSAGE.NUM5]).ToString();

            double Val;
            // Parsing the five characters can still fail, for example with two dots, so the
            // failure is reported against offsets 8 to 12. The device always sends a dot, whatever
            // the PC's regional settings.
            if(!double.TryParse(tmp, NumberStyles.Float, CultureInfo.InvariantCulture, out Val))
            {
                this.LastErrorPoint = "8～12";
                this.SupposesData = "数値変換失敗";
                this.LastErrorMsg = string.Format("受信データ：[{0}]",tmp);
                goto BREAK;
            }
            // For example, a MINUS sign with the characters " 12.5" parses to 12.5 and becomes
            // -12.5; NumberStyles.Float allows the leading space.
            Val = Val * sign;

            if (RecvData[(int)MESSAGE.SPACE5] != Define.SPACE)
            {
                CreateErrorText(RecvData, MESSAGE.SPACE5);
                goto BREAK;
            }

            if (RecvData[(int)MESSAGE.SI] != Define.SI)
            {
                CreateErrorText(RecvData, MESSAGE.SI);
                goto BREAK;
            }

            // The six bytes from offset N (14) through 19 hold the unit text. They are decoded as
            // Shift_JIS, trimmed and matched against Global.TORQU_UNIT_COMM, and a match sets Unit
            // from Global.TORQU_UNIT_STR at the same enum index.
            byte[] Byte = new byte[6];
            try
            {
                Buffer.BlockCopy(RecvData, (int)MESSAGE.N, Byte, 0, Byte.Length);
                string UnitChar = Encoding.GetEncoding("shift_jis").GetString(Byte);
                bool isExist = false;

                foreach (Global.TORQU_UNIT unit in Enum.GetValues(typeof(Global.TORQU_UNIT)))
                {
                    if (Global.TORQU_UNIT_COMM[(int)unit] == UnitChar.Trim())
                    {
                        isExist = true;
                        // Unit is assigned before the CR check, so a frame rejected only at CR
                        // still updates Unit while Value keeps its old reading.
                        this.Unit = Global.TORQU_UNIT_STR[(int)unit];
                        break;
                    }
                }

                if (!isExist)
                {
                    // Position 15 is the 1-based position of N, the first unit byte.
                    this.LastErrorPoint = 15.ToString();
                    this.SupposesData = string.Format("正常な場合の受信データ：{0}", "締付け単位");
                    this.LastErrorMsg = string.Format("受信データ(文字変換後)：[{0}]", UnitChar);
                    goto BREAK;
                }
            }
            catch
            {
                this.LastErrorPoint = 15.ToString();
                this.SupposesData = string.Format("正常な場合の受信データ：{0}", "締付け単位");
                this.LastErrorMsg = string.Format("受信データ(文字変換後)：[{0}]", BitConverter.ToString(Byte));
                goto BREAK;
            }

            if (RecvData[(int)MESSAGE.CR] != Define.CR)
            {
                CreateErrorText(RecvData, MESSAGE.CR);
                goto BREAK;
            }

            // The reading is stored only here, after the last check, so a rejected frame never
            // changes Value.
            this.value = Val;
            ret = true;

            BREAK:
            return ret;
        }

        /// <summary>
        /// The point is the offset plus 1 and the expected part is the enum name, e.g. SPACE5 at
        /// offset 12 gives point 13 and text SPACE5. The bad byte is shown cast to char.
        /// </summary>
        private void CreateErrorText(byte[] Data ,MESSAGE Index)
        {
            this.LastErrorPoint = (((int)Index) + 1).ToString();
            this.SupposesData = string.Format("正常な場合の受信データ：{0}", Index.ToString());
            this.LastErrorMsg = string.Format("受信データ(文字変換後)：[{0}]", (char)Data[(int)Index]);
        }

        /// <summary>
        /// Renders the last raw buffer as dash-separated hex pairs, e.g. bytes 0x41 and 0x0D give
        /// 41-0D; returns an empty string before any byte array was received.
        /// </summary>
        public string GetHexData()
        {
            if(this.RecvByte == null)
                return "";
            return BitConverter.ToString(this.RecvByte);
            
        }

        /// <summary>
        /// Maps each byte to the char with the same code and drops control characters, leaving the
        /// printable part of the last buffer; returns an empty string before any byte array was
        /// received.
        /// </summary>
        public string GetStrData()
        {
            string ret = "";

            try
            {
                if (this.RecvByte != null)
                {
                    StringBuilder sb = new StringBuilder(RecvByte.Length);
                    foreach (var b in RecvByte)
                    {
                        char ch = (char)b;

                        if (char.IsControl(ch))
                        {
                            continue;
                        }

                        sb.Append(ch);
                    }

                    ret = sb.ToString();
                }

                return ret;
            }
            catch (Exception)
            {

                return "Data Convert Error";
            }
        }
    }
}
