using System.Collections.Generic;

namespace MeasurementManager
{
    class ComPort : FennoTec.SerialServer
    {
        /// <summary>
        /// Filled by the serial receive callback and drained by the owning thread's Proc. There is
        /// no lock between the two.
        /// </summary>
        public List<byte[]> DataList = new List<byte[]>();
        protected override void ComServer(byte[] rcvData, out byte[] sndData)
        {

            // Nothing is sent back to the device.
            sndData = null;

            //受信データをリストに格納
            DataList.Add(rcvData);

        }
    }
}
