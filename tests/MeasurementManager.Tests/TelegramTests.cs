/*
 * Unit tests for CurrentModuleData and TorqueModuleData.ConvertData. They cover the values parsed
 * from valid telegrams, their text forms, and the error texts set when a telegram is rejected.
 * Current-module telegrams get their checksum and CR LF from TcpReceiveTests.Telegram.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace MeasurementManager.Tests
{
    public class TelegramTests
    {
        static CurrentModuleData Convert(string body, Global.MEASUREMENT_METHOD method, bool expected)
        {
            var data = new CurrentModuleData();
            Assert.Equal(expected, data.ConvertData(TcpReceiveTests.Telegram(body), method));
            return data;
        }

        [Fact]
        public void CurrentTelegramTimeTakesFourDigitsSignalFive()
        {
            // With TIME the time field is four digits, and TimeText shows it divided by 1000 to
            // two decimals: 1234 gives "1.23".
            var time = Convert("CH30:9999-1234,", Global.MEASUREMENT_METHOD.TIME, true);
            Assert.Equal(new[] { 30, 9999, 1234 }, new[] { time.CH, time.AD, time.Time });
            Assert.Equal("1.23", time.TimeText);

            var half = Convert("CH1:0-1005,", Global.MEASUREMENT_METHOD.TIME, true);
            // 1005 must give 1.01, so the half-way case rounds up in both the text and
            // GetConvertedTime.
            Assert.Equal("1.01", half.TimeText);
            Assert.Equal(1.01, half.GetConvertedTime());

            // With SIGNAL a five-digit value is accepted, and GetConvertedTime returns it
            // unscaled.
            var signal = Convert("CH1:0-12345,", Global.MEASUREMENT_METHOD.SIGNAL, true);
            Assert.Equal(12345, signal.Time);
            Assert.Equal(12345, signal.GetConvertedTime());

            // The same five digits fail under TIME, and SupposesData names the comma expected
            // there.
            var tooLong = Convert("CH1:0-12345,", Global.MEASUREMENT_METHOD.TIME, false);
            Assert.Equal("正常な場合の受信データ：コンマ(,)", tooLong.SupposesData);
        }

        [Fact]
        public void CurrentTelegramErrorsNameTheFault()
        {
            byte[] wrongSum = TcpReceiveTests.Telegram("CH2:100-200,");
            // The last three bytes are checksum, CR and LF, so this changes only the checksum.
            wrongSum[wrongSum.Length - 3]++;
            var data = new CurrentModuleData();
            Assert.False(data.ConvertData(wrongSum, Global.MEASUREMENT_METHOD.TIME));
            Assert.StartsWith("CheckSum異常", data.SupposesData);

            Assert.Equal("CH範囲外", Convert("CH31:100-200,", Global.MEASUREMENT_METHOD.TIME, false).SupposesData);
            Assert.Equal("CH範囲外", Convert("CH00:100-200,", Global.MEASUREMENT_METHOD.TIME, false).SupposesData);

            data = new CurrentModuleData();
            // The bare body, without checksum and CR LF, is rejected for its length.
            Assert.False(data.ConvertData(Encoding.ASCII.GetBytes("CH2:100-200,"), Global.MEASUREMENT_METHOD.TIME));
            Assert.Equal("電文長異常", data.SupposesData);
        }

        /// <summary>トルクチェッカの 21 バイト電文</summary>
        static byte[] TorqueFrame(string sign, string number, string unit)
        {
            // Frame layout: six header bytes, sign, a five-character number, a space, 0x0F, the
            // unit padded to six characters, and 0x0D, 21 bytes in all.
            var frame = new byte[] { 0x18, 0x20, 0x20, 0x20, 0x0E, 0x20 }.ToList();
            frame.AddRange(Encoding.ASCII.GetBytes(sign + number + " "));
            frame.Add(0x0F);
            frame.AddRange(Encoding.ASCII.GetBytes(unit.PadRight(6)));
            frame.Add(0x0D);
            return frame.ToArray();
        }

        [Fact]
        public void TorqueFrameGivesSignedValueAndUnit()
        {
            var plus = new TorqueModuleData();
            Assert.True(plus.ConvertData(TorqueFrame("+", " 1.25", "N*m")));
            Assert.Equal(1.25, plus.Value);
            Assert.Equal("Nm", plus.Unit);

            // 小数点がコンマの地域設定でも電文のドットで読む
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so the parse must not follow the
            // current culture; finally restores the culture for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var minus = new TorqueModuleData();
                Assert.True(minus.ConvertData(TorqueFrame("-", "12.50", "kgf*cm")));
                Assert.Equal(-12.5, minus.Value);
                Assert.Equal("kgf・cm", minus.Unit);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TorqueFrameErrors()
        {
            var data = new TorqueModuleData();
            // Take(20) drops the final 0x0D, one byte short of the 21.
            Assert.False(data.ConvertData(TorqueFrame("+", " 1.25", "N*m").Take(20).ToArray()));
            Assert.Equal("電文長異常", data.SupposesData);

            Assert.False(data.ConvertData(new byte[0]));
            Assert.Equal("電文長異常", data.SupposesData);

            // "Nm" is not an accepted unit, and the message echoes the six-character field as
            // received.
            Assert.False(data.ConvertData(TorqueFrame("+", " 1.25", "Nm")));
            Assert.Equal("15", data.LastErrorPoint);
            Assert.Equal("受信データ(文字変換後)：[Nm    ]", data.LastErrorMsg);
        }
    }
}
