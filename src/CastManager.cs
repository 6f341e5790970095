/*
 * Receives a stream of encoded images over TCP and passes each one to the UI thread. Connect
 * starts a thread that opens the connection and then starts a second thread. That second thread
 * loops, reading a fixed-size length header and then that many frame bytes. Every frame and every
 * connection change is raised as a callback through the WPF dispatcher. Both threads and the
 * public Stop and Disconnect methods share the client and the m_stop flag, which ends the receive
 * loop.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace TalroDor
{
    public class CastManager
    {
        private TcpClient m_client = null;

        /// <summary>
        /// Written from the UI thread and the worker threads; volatile so the receive loop sees a
        /// stop request on its next check.
        /// </summary>
        private volatile bool m_stop = false;

        /// <summary>
        /// Length of the header sent before each frame; only its first four bytes are turned into
        /// the frame size.
        /// </summary>
        private const int SEND_RECEIVE_COUNT = 15;

        /// <summary>
        /// The port is fixed; only the address can change, through the constructor or SetIP.
        /// </summary>
        private int m_port = 8010;
        private string m_ip = "";

        /// <summary>
        /// tConnectToServer opens the connection, starts tImageReceiver once connected, and then
        /// ends.
        /// </summary>
        private Thread tConnectToServer;
        private Thread tImageReceiver;

        public delegate void OnConnectedEvent();
        public delegate void OnDisconnectedEvent();
        /// <summary>
        /// These callbacks are run through Dispatcher.Invoke, so they execute on the UI thread
        /// while the calling worker thread waits for them to return.
        /// </summary>
        public delegate void OnImageUpdateEvent(byte[] data);
        public OnConnectedEvent onConnected;
        public OnDisconnectedEvent onDisconnected;
        public OnImageUpdateEvent onImageUpdate;

        public CastManager(string ip)
        {
            m_ip = ip;
        }

        public void SetIP(string ip)
        {
            m_ip = ip;
        }

        public void StopServer()
        {
            if (tConnectToServer != null && tConnectToServer.IsAlive)
            {
                tConnectToServer.Abort();
            }
        }

        public void StopImageReceive()
        {
            m_stop = true;
            if (tImageReceiver != null && tImageReceiver.IsAlive)
            {
                tImageReceiver.Abort();
            }
        }

        public void Stop()
        {
            StopImageReceive();
            StopServer();
        }

        /// <summary>
        /// Creates the client on the calling thread but connects on a background thread so the UI
        /// is not blocked; a failed connection is reported through onDisconnected instead of an
        /// exception.
        /// </summary>
        public void Connect()
        {
            m_client = new TcpClient();

            tConnectToServer = new Thread(() =>
            {
                Console.WriteLine("Connecting to server...");
                try
                {
                    m_client.Connect(m_ip, m_port);
                    Console.WriteLine("Connected!");
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        onConnected?.Invoke();
                    });
                    // Cleared before the loop starts so a stop left over from an earlier session
                    // does not end the new loop at once.
                    m_stop = false;
                    imageReceiver();
                }
                catch(Exception)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        onDisconnected?.Invoke();
                    });
                }                
            });

            tConnectToServer.Start();
        }

        /// <summary>
        /// Also reached from the receiver thread after a read error, where Invoke blocks until the
        /// UI thread has run the handler.
        /// </summary>
        public void Disconnect()
        {
            Console.WriteLine("OnDisconnect!");
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                onDisconnected?.Invoke();
            });
            m_stop = true;
            // GetStream is only called while the socket still reports a connection.
            if (m_client != null && m_client.Connected)
                m_client.GetStream().Close();
            m_client?.Close();
            m_client = null;
        }

        private void imageReceiver()
        {
            tImageReceiver = new Thread(() =>
            {
                while (!m_stop)
                {
                    // A size of -1 (peer closed mid-header) makes readFrameByteArray throw, which
                    // leads to Disconnect.
                    int frameByteSize = readImageByteSize(SEND_RECEIVE_COUNT);
                    readFrameByteArray(frameByteSize);
                }
            });
            tImageReceiver.Start();
        }

        /// <summary>
        /// BitConverter uses the machine's byte order, so a header starting 00 10 00 00 gives 4096
        /// on a little-endian machine.
        /// </summary>
        private int frameByteArrayToByteLength(byte[] frameBytesLength)
        {
            return BitConverter.ToInt32(frameBytesLength, 0);
        }

        /// <summary>
        /// Keeps reading until all size bytes have arrived, because one Read may return fewer;
        /// returns -1 when the peer closes first.
        /// </summary>
        private int readImageByteSize(int size)
        {
            bool error = false;
            try
            {
                NetworkStream ns = m_client.GetStream();
                byte[] bytes = new byte[size];
                int receivedBytesLen = 0;
                do
                {
                    int bytesRead = ns.Read(bytes, receivedBytesLen, size - receivedBytesLen);
                    if (bytesRead == 0)
                    {
                        error = true;
                        break;
                    }
                    receivedBytesLen += bytesRead;
                } while (receivedBytesLen != size);

                if (error)
                    return (-1);

                return frameByteArrayToByteLength(bytes);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
                // m_stop is already true when Stop or Disconnect caused the failure, which keeps
                // onDisconnected from firing a second time.
                if (!m_stop)
                    Disconnect();
                StopImageReceive();
                return 0;
            }
        }

        /// <summary>
        /// Reads exactly size bytes in chunks into a memory stream and passes the resulting array
        /// to onImageUpdate.
        /// </summary>
        private void readFrameByteArray(int size)
        {
            bool error = false;
            try
            {
                if (size < 0)
                    throw new System.IO.InvalidDataException("Invalid frame size: " + size);

                NetworkStream ns = m_client.GetStream();
                System.IO.MemoryStream received = new System.IO.MemoryStream();
                byte[] chunk = new byte[81920];
                int receivedBytesLen = 0;
                do
                {
                    // Each read asks for no more than the bytes still owed, so the next header is
                    // never consumed; a 200000-byte frame arrives in reads of at most 81920, 81920
                    // and 38160 bytes.
                    int bytesRead = ns.Read(chunk, 0, Math.Min(chunk.Length, size - receivedBytesLen));
                    Console.WriteLine("Client received {0} bytes", receivedBytesLen);
                    if (bytesRead == 0)
                    {
                        error = true;
                        break;
                    }

                    received.Write(chunk, 0, bytesRead);
                    receivedBytesLen += bytesRead;
                } while (receivedBytesLen != size);

                byte[] imageBytes = received.ToArray();

                bool readyToReadAgain = false;
                //Send message to main thread to notify that the buffer has been received
                //and that a new package can be received
                if (!error)
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        onImageUpdate?.Invoke(imageBytes);
                        readyToReadAgain = true;
                    });

                // Invoke is synchronous, so the flag is normally set by now; the loop keeps the
                // next frame from being read before the handler has run.
                while (!error && !readyToReadAgain)
                {
                    Thread.Sleep(1);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                if (!m_stop)
                    Disconnect();
                StopImageReceive();
            }
        }
    }
}
