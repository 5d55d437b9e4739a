/*
 * Stores one measurement's count, torque and current as text, and normalizes the two values once,
 * in the constructor. Parsable values are reformatted and anything else is kept as given.
 */
namespace MeasurementManager
{
    public class MeasureData
    {
        public string Count { get; set; }

        public string TorqueValue { get; set; }

        public string CurrentValue { get; set; }

        public MeasureData(string count, string torkvalue = "", string currentvalue = "")
        {
            this.Count = count;
            if (torkvalue!="")
            {
                double dtorq;
                // A torque that parses as a double is stored with three decimals, so "1.5" becomes
                // "1.500".
                if (double.TryParse(torkvalue, out dtorq))
                {
                    this.TorqueValue = dtorq.ToString("F3");
                }
                else
                {
                    this.TorqueValue = torkvalue;
                }
            }
            else
            {
                this.TorqueValue = torkvalue;
            }
            if (currentvalue!="")
            {
                int icur;
                // A current that parses as an int is stored without leading zeros, so "007"
                // becomes "7". Decimal text fails the parse and is kept unchanged.
                if (int.TryParse(currentvalue,out icur))
                {
                    this.CurrentValue = icur.ToString();
                }
                else
                {
                    this.CurrentValue = currentvalue;
                }
            }
            else
            {
                this.CurrentValue = currentvalue;
            }
        }
    }
}
