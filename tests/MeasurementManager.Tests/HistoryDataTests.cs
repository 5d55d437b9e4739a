/*
 * Checks that HistoryData keeps the stamp it is given and that List.Sort puts rows newest first.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MeasurementManager.Tests
{
    public class HistoryDataTests
    {
        static HistoryData Row(string stamp) => new HistoryData(stamp, "3", "1.234", "Nm", "OK", "0.50", "TIME", "OK", "OK");

        [Fact]
        public void RowKeepsStampAndSortsNewestFirst()
        {
            Assert.Equal("2026/12/14 03:04:05.123", Row("2026/12/14 03:04:05.123").DateTime);

            // The stamps straddle midnight and two of them differ by one millisecond, so the order
            // depends on both the date and the milliseconds.
            var rows = new List<HistoryData> { Row("2026/12/13 23:59:59.999"), Row("2026/12/14 00:00:00.001"), Row("2026/12/14 00:00:00.000") };
            rows.Sort();
            Assert.Equal(new[] { "2026/12/14 00:00:00.001", "2026/12/14 00:00:00.000", "2026/12/13 23:59:59.999" }, rows.Select(r => r.DateTime));
        }
    }
}
