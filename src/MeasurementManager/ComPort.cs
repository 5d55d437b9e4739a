using System.Collections.Generic;

namespace MeasurementManager
{
    class ComPort : FennoTec.SerialServer
    {
        /// <summary>
        /// Filled by the serial receive callback and drained by the owning thread's Proc through
        /// TakeDataList. Both take DataLock.
        /// </summary>
        private List<byte[]> DataList = new List<byte[]>();
        private readonly object DataLock = new object();
        protected override void ComServer(byte[] rcvData, out byte[] sndData)
        {

            // Nothing is sent back to the device.
            sndData = null;

            //受信データをリストに格納
            lock (DataLock)
            {
                DataList.Add(rcvData);
            }

        }

        /// <summary>
        /// 受信済みデータを取り出し、以後の受信は新しいリストに格納する
        /// </summary>
        public List<byte[]> TakeDataList()
        {
            lock (DataLock)
            {
                List<byte[]> ret = DataList;
                DataList = new List<byte[]>();
                return ret;
            }
        }
    }
}
