/*
 * Keeps one IPv4 TCP socket to a light controller and sends command bytes wrapped as 0x02,
 * payload, 0x03. OpenConnect connects, sets the receive timeout and stores the address, port and
 * timeout that Reconnect reuses. SentServerInfo and SentRecServerInfo send one frame and take a
 * single Receive of at most 1024 bytes as the reply through ReadServerInfo, which first probes the
 * link and reconnects when it looks dropped; SentServerXTInfo sends without reading. The connect
 * and send methods catch exceptions and report them as false, empty strings or the retrunInfo
 * event.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LightContrl.TcpComm
{
    internal class TcpClient
    {
        /// <summary>
        /// The socket is created with the object; Reconnect closes it and opens a new one. After
        /// CloseConnect, OpenConnect calls on this same instance throw ObjectDisposedException, which
        /// OpenConnect catches and reports as a failure.
        /// </summary>
        private Socket clientsSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        #region 返回信息
        public event RetrunInfo retrunInfo;
        public delegate void RetrunInfo(string ipAddress, string state, string info);
        #endregion
        /// <summary>
        /// Set only by a successful OpenConnect; Reconnect reuses all three, and SentServerXTInfo
        /// reports errors under _ipAddress, which is null until then.
        /// </summary>
        string _ipAddress;
        int _port;
        int _timeout;
        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="iPAddress"></param>
        /// <param name="port"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool OpenConnect(string iPAddress, int port, int timeout)
        {
            try
            {
                clientsSocket.Connect(new IPEndPoint(IPAddress.Parse(iPAddress), port));
                // ReceiveTimeout is in milliseconds and bounds later Receive calls, not this
                // Connect; a value of 0 lets Receive wait without limit.
                clientsSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
                System.Threading.Thread.Sleep(250);
                this._ipAddress = iPAddress;
                this._port = port;
                this._timeout = timeout;
                return true;
            }
            catch (Exception ex)
            {
                // Errors such as an unparsable address or a refused connection are reported with
                // state "-1" and the exception message.
                SentRetrunInfo(iPAddress, "-1", ex.Message);
                return false;
            }

        }

        private void SentRetrunInfo(string ipAddress, string state, string info)
        {
            retrunInfo?.Invoke(ipAddress, state, info);
        }


        private string ReadServerInfo()
        {
            try
            {
                if (clientsSocket == null)
                {
                    OpenConnect(_ipAddress, _port, _timeout);
                }
                else if (!clientsSocket.Connected)
                {
                    // Connected reflects only the last completed operation, so IsSocketConnected
                    // probes before Reconnect is tried; the Receive below runs whatever Reconnect
                    // returns.
                    if (!IsSocketConnected())
                        Reconnect();
                }

                byte[] serverMSG = new byte[1024];
                // Receive blocks until data arrives or the timeout passes, which throws and gives
                // null; a closed peer gives 0 bytes and so an empty string. Bytes beyond 1024, or
                // arriving later, stay for the next read.
                int receiveLength = clientsSocket.Receive(serverMSG);
                string str = Encoding.ASCII.GetString(serverMSG, 0, receiveLength);
                return str;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Sends zero bytes in non-blocking mode: success or WouldBlock counts as connected and any
        /// other SocketException as not, and the blocking mode is restored in finally. Other
        /// exceptions, such as on a disposed socket, reach the catch in ReadServerInfo.
        /// </summary>
        bool IsSocketConnected()
        {
            bool connectState = true;
            bool blockingState = clientsSocket.Blocking;
            try
            {
                byte[] tmp = new byte[1];
                clientsSocket.Blocking = false;
                clientsSocket.Send(tmp, 0, SocketFlags.None);
                connectState = true;
            }
            catch (SocketException e)
            {
                if (e.NativeErrorCode.Equals((int)SocketError.WouldBlock))
                {
                    connectState = true;
                }
                else
                {
                    connectState = false;
                }
            }
            finally
            {
                clientsSocket.Blocking = blockingState;
            }
            return connectState;
        }
        bool Reconnect()
        {
            // Shutdown on a socket that is no longer connected can throw; ReadServerInfo catches
            // that and returns null. A closed socket cannot connect again, so a new one is made.
            clientsSocket.Shutdown(SocketShutdown.Both);
            clientsSocket.Disconnect(true);
            clientsSocket.Close();
            clientsSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            return OpenConnect(_ipAddress, _port, _timeout);
        }
        /// <summary>
        /// 发数据
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="wronginfo"></param>
        /// <returns></returns>
        public bool SentServerInfo(byte[] msg, ref string wronginfo)
        {
            try
            {
                byte[] bOut = CopyToBig(msg);
                clientsSocket.Send(bOut);
                bool reBool = false;
                string strInfo = ReadServerInfo();
                // null means the reply read failed, for example by timeout.
                if (strInfo == null)
                {
                    wronginfo = "no return";
                    return false;
                }
                // A reply containing "OK" anywhere counts as success.
                if (strInfo.Contains("OK"))
                {
                    reBool = true;
                }
                else
                {
                    wronginfo = "wrong return";
                }
                return reBool;
            }
            catch (Exception ex)
            {
                wronginfo = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 发数据指定设备返回SN
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string SentRecServerInfo(byte[] msg)
        {
            try
            {
                byte[] bOut = CopyToBig(msg);
                clientsSocket.Send(bOut);
                string strInfo = ReadServerInfo();
                if (strInfo == null)
                {
                    return string.Empty;
                }
                return strInfo;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 发送XT
        /// </summary>
        /// <param name="msg"></param>
        public void SentServerXTInfo(byte[] msg)
        {
            // It runs on the heartbeat thread, so a send on a dropped link is reported, not thrown.
            try
            {
                byte[] bOut = CopyToBig(msg);
                clientsSocket.Send(bOut);
            }
            catch (Exception ex)
            {
                SentRetrunInfo(_ipAddress, "-1", ex.Message);
            }
        }
        private byte[] CopyToBig(byte[] data)
        {
            // Example: payload {0x41, 0x42} becomes {0x02, 0x41, 0x42, 0x03}.
            byte[] btest = new byte[data.Length + 2];

            byte[] btestsmall = new byte[] { 0x02 };
            Buffer.BlockCopy(btestsmall, 0, btest, 0, btestsmall.Length);

            Buffer.BlockCopy(data, 0, btest, btestsmall.Length, data.Length);

            btestsmall = new byte[] { 0x03 };
            Buffer.BlockCopy(btestsmall, 0, btest, data.Length + 1, btestsmall.Length);

            return btest;
        }

        public bool CloseConnect()
        {
            // Close disposes the socket; this always returns true, and later sends on this
            // instance throw ObjectDisposedException, which the send methods catch.
            clientsSocket.Close();
            return true;
        }
    }

}
