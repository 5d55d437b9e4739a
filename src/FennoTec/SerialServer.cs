/*
 * Runs a serial request and reply loop for derived classes. Init builds and opens the port and
 * clears its buffers, and only then starts a background thread. That thread polls for bytes and
 * gathers one message until the delimiter, a fixed size or a one-second timeout ends it. It passes
 * a complete message to the abstract ComServer and writes back any reply. Errors on the thread are
 * stored in lastExcept and handled by closing and reopening the port; Term sets endFlag, waits for
 * the thread to finish and then closes the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace FennoTec
{
    /// <summary>
    /// シリアル ベースクラス
    /// </summary>
    public abstract class SerialServer
    {
        /// <summary>
        /// Null until Init(portName, ...) builds it; BufferClear and Close catch the exception this
        /// causes if they are called earlier.
        /// </summary>
        protected SerialPort port;
        /// <summary>
        /// When useDelimiter is set, Proc compares the last Delimiter.Count received bytes against
        /// this list.
        /// </summary>
        protected List<byte> delimiter = new List<byte>();
        protected bool useDelimiter;
        /// <summary>
        /// Message size that ends a read; 0 turns the size check off.
        /// </summary>
        protected int recvSize;

        protected Thread serTh;         // シリアルスレッド
        protected Exception lastExcept; // 最後に発生した例外 
        /// <summary>
        /// Read by the receive thread at the top of each outer pass, so a message being gathered,
        /// and its reply, finish before the flag is seen.
        /// </summary>
        protected bool endFlag;         // 終了フラグ
        /// <summary>
        /// Set by Proc as its last step; Term waits on it after Join.
        /// </summary>
        protected AutoResetEvent threadEndEvent;  // スレッド終了イベント

        public bool UseDelimiter
        {
            get
            {
                return useDelimiter;
            }
            set
            {
                useDelimiter = value;
            }
        }
        public List<byte> Delimiter
        {
            get
            {
                return delimiter;
            }
            set
            {
                // Replacing the list takes effect at the next byte Proc checks, since the thread
                // reads the field each time.
                delimiter = value;
            }
        }
        public int RecvSize
        {
            get
            {
                return recvSize;
            }
            set
            {
                recvSize = value;
            }
        }
        public Exception LastExcept
        {
            get
            {
                return lastExcept;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SerialServer()
        {
            threadEndEvent = new AutoResetEvent(false);
        }

        public bool Init(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            try
            {
                // The SerialPort constructor throws for invalid settings; that failure is stored
                // and no thread starts.
                port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                // ShieldTF PC（Windows7）とのつなぎがおかしいためDTR、RTSを設定しておく
                port.DtrEnable = true;
                port.RtsEnable = true;
            }
            catch (Exception e)
            {
                lastExcept = e;
                return false;
            }

            // The thread is created only after the port has opened and both buffers were cleared,
            // so Proc does not see input from before Init.
            if (Init())
            {
                // 受信スレッド処理を開始
                serTh = new Thread(new ThreadStart(Proc));
                // endFlag is cleared before Start, so a flag left set by an earlier Term does not
                // stop the new thread at once.
                endFlag = false;
                serTh.Start();
                return true;
            }

            return false;
        }

        public void Term()
        {
            // 受信スレッドを停止する
            endFlag = true;
            if (serTh != null)
            {
                // Join returns once Proc leaves its loop; Proc sets the event just before that, so
                // WaitOne then returns at once.
                serTh.Join();
                threadEndEvent.WaitOne();
            }

            // ポート関連Close
            Close();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected bool Init()
        {
            try
            {
                port.Open();
                // A successful open clears lastExcept, so after Proc recovers through Reset,
                // LastExcept no longer shows the error that caused it.
                lastExcept = null;
            }
            catch (Exception e)
            {
                lastExcept = e;
                return false;
            }

            // Opening counts as success only if both buffers could also be cleared.
            return BufferClear();
        }

        /// <summary>
        /// バッファークリア
        /// </summary>
        public bool BufferClear()
        {
            try
            {
                port.DiscardOutBuffer();
                port.DiscardInBuffer();
            }
            catch (Exception e)
            {
                lastExcept = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// リセット
        /// </summary>
        private bool Reset()
        {
            // Used by Proc after a read or write error; reopening also empties both buffers, so
            // any bytes left from the failed message are dropped.
            Close();

            return Init();
        }

        /// <summary>
        /// クローズ
        /// </summary>
        public bool Close()
        {
            try
            {
                port.Close();
            }
            catch (Exception e)
            {
                lastExcept = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// メインスレッド処理
        /// </summary>
        private void Proc()
        {
            byte[] comSndData;
            List<byte> comRcvData = new List<byte>();
            MemoryStream unComRcvData;
            Stopwatch st = new Stopwatch();

            while (true)
            {
                if (endFlag)
                {
                    // 終了要求
                    break;
                }

                try
                {
                    // Idle wait: with no bytes pending, the thread sleeps 10 ms and checks endFlag
                    // again.
                    if (port.BytesToRead == 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    unComRcvData = new MemoryStream();
                    // Each message starts with an empty window, so no byte of an earlier message
                    // is kept or counted toward its delimiter.
                    comRcvData.Clear();

                    // データ受信
                    st.Reset();
                    // The one-second limit runs from the first byte of the message, not from the
                    // latest byte.
                    st.Start();
                    while (true)
                    {
                        // A timed-out message is dropped whole. With neither a delimiter nor
                        // recvSize set, this is the only way a message ends, so ComServer is not
                        // called.
                        if (st.ElapsedMilliseconds > 1000)
                        {
                            // 受信終わり
                            unComRcvData = null;
                            break;
                        }

                        if (port.BytesToRead == 0)
                        {
                            Thread.Sleep(10);
                            continue;
                        }

                        comRcvData.Add((byte)port.ReadByte());
                        // Keeping Capacity one above Length before each write makes the internal
                        // array exactly as long as the data, so GetBuffer below returns an array
                        // without an unused tail.
                        unComRcvData.Capacity = (int)(unComRcvData.Length + 1);
                        unComRcvData.WriteByte(comRcvData[comRcvData.Count - 1]);

                        if (useDelimiter)
                        {
                            // Trims the window to the delimiter length. For example, with
                            // delimiter {3, 4} and bytes 1, 3, 4 received, the window ends as {3,
                            // 4} and the message ends. An empty delimiter empties the window on
                            // each byte, and two empty lists compare equal, so every byte becomes
                            // its own message.
                            while (comRcvData.Count > delimiter.Count)
                            {
                                comRcvData.RemoveAt(0);
                            }
                            if (comRcvData.SequenceEqual(delimiter))
                            {
                                // 受信終わり
                                break;
                            }
                        }

                        // Checked after the delimiter, so whichever condition is met first ends
                        // the message; recvSize 0 never matches here.
                        if ((recvSize != 0) && (recvSize == unComRcvData.Length))
                        {
                            // 受信終わり
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any read error drops the message being gathered and reopens the port; the
                    // loop then carries on with the next pass.
                    lastExcept = e;
                    Reset();
                    unComRcvData = null;
                }

                if (unComRcvData != null)
                {
                    if (unComRcvData.Length != 0)
                    {
                        ComServer(unComRcvData.GetBuffer(), out comSndData);
                        // A null reply means nothing is sent back for this message.
                        if (comSndData != null)
                        {
                            try
                            {
                                port.Write(comSndData, 0, comSndData.GetLength(0));
                            }
                            catch (Exception e)
                            {
                                lastExcept = e;
                                Reset();
                            }
                        }
                    }
                }
            } // while

            threadEndEvent.Set();
        } // method Proc


        /// <summary>
        /// 派生クラスの入出力処理
        /// </summary>
        /// <param name="rcvData">入力データ（受信データ）</param>
        /// <param name="sndData">出力データ（送信データ）</param>
        protected abstract void ComServer(byte[] rcvData, out byte[] sndData);
    }
}
