/*
 * Checks the text layout of EventDataLog and that Log.LogWrite appends lines to a per-day file.
 */
using System;
using System.IO;
using System.Text;
using FennoTec;
using SysCommon;
using Xunit;

namespace MeasurementManager.Tests
{
    public class LogTests
    {
        class CountEvent : SysCommon.EventData
        {
            public override Log.LogCategory[] ToLogString() => new[] { new Log.LogCategory("カウンタ", "3"), new Log.LogCategory("CH", "1") };
        }

        [Fact]
        public void EventDataLogShowsItemsAsInLog()
        {
            // Expected layout: a timestamp with milliseconds, two spaces, a colon, two spaces,
            // then each category as [name]:value followed by one space.
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3}  :  \[カウンタ\]:3 \[CH\]:1 $", new EventDataLog(new CountEvent()).ToString());
        }

        [Fact]
        public void LogWriteAppendsLineToDailyFile()
        {
            // A new directory under the temp path means the file starts empty, so the count of two
            // lines holds only if the DEBUG entry is dropped while the ERROR and TRACE entries are
            // written.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var log = new Log { LogDir = dir, AppName = "app", ThreadName = "th" };

            log.LogWrite(Log.EM_LOGLEVEL.ERROR, new Log.LogCategory("処理", "送信"), new Log.LogCategory("CH", "3"));
            log.LogWrite(Log.EM_LOGLEVEL.DEBUG, new Log.LogCategory("出力", "されない"));
            log.LogWrite(Log.EM_LOGLEVEL.TRACE);

            // ログは <LogDir>\<日>\<app>_<thread>.tsv に追記される
            string file = Path.Combine(dir + @"\" + DateTime.Now.ToString("dd"), "app_th.tsv");
            string[] lines = File.ReadAllLines(file, Encoding.GetEncoding("shift_jis"));
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3}  :  【ERROR】 \[Function\]:", lines[0]);
            Assert.EndsWith(" [処理]:送信 [CH]:3 ", lines[0]);
            Assert.Contains("【TRACE】", lines[1]);
        }
    }
}
