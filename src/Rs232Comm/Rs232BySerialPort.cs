/*
 * Drives a serial link to light-controller devices. AddComIndex opens the port with the given
 * settings, or closes it if it is already open, and hooks a receive handler. That handler waits
 * until a reply stops growing, drops its first and last byte and passes the rest to the callback
 * stored at open time. The ModbusComunication_* methods each write a short fixed-length frame: a
 * lead byte, a one-byte address, data bytes and a one-byte additive checksum. IsClosing,
 * IsListening and a lock on the instance keep the receive thread, ClosePort and reopening in step.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace LightContrl.Rs232Comm
{
    /// <summary>
    /// 依靠串口读写
    /// </summary>
    public class Rs232BySerialPort
    {
        private SerialPort Com_SerialPort;
        /// <summary>
        /// It is volatile because AddComIndex spins on it from another thread; the receive handler
        /// sets it before reading and clears it in its finally block.
        /// </summary>
        private volatile bool IsListening = false;//是否正在处理接收到的串口数据
        /// <summary>
        /// It is cleared only after Open succeeds, so a port reopened after a close delivers data
        /// again.
        /// </summary>
        private bool IsClosing = false;//是否正在关闭串口，阻止再次处理接收数据
        private Rs232BySerialPort.DGShowMsg dgShowMsg;
        public delegate void DGShowMsg(byte[] strMsg);

        public event ConnectState CallbackInfo;
        public delegate void ConnectState(string info);

        /// <summary>
        /// 打开串口方法，返回是否成功打开
        /// </summary>
        /// <param name="dgShowMsg">接收数据的回调</param>
        /// <param name="portName">串口名称</param>
        /// <param name="boudRate">波特率</param>
        /// <param name="dataBit">数据位</param>
        /// <param name="stopBit">停止位</param>
        /// <returns></returns>
        public bool AddComIndex(DGShowMsg dgShowMsg, string portName, int boudRate = 9600, int dataBit = 8, int stopBit = 1)
        {
            // When the port is already open, this raises IsClosing, spins until no read is in
            // progress and closes the port.
            string strState = string.Empty;
            try
            {
                this.dgShowMsg = dgShowMsg;
                if (Com_SerialPort != null && Com_SerialPort.IsOpen)//如果串口已经打开
                {
                    this.IsClosing = true;
                    while (this.IsListening)
                    {
                    }
                    // ClosePort sets IsClosing again and closes under the instance lock, so a read
                    // still inside that lock finishes before Close runs.
                    this.ClosePort();
                    strState = string.Format("串口{0}关闭成功!", portName);
                }
                else//如果串口没有打开
                {
                    //根据提供的串口信息创建串口
                    Com_SerialPort = new SerialPort();
                    // An empty name opens no port and gives false.
                    if (portName != "")
                    {
                        Com_SerialPort.PortName = portName;
                        Com_SerialPort.BaudRate = boudRate;
                        Com_SerialPort.Parity = System.IO.Ports.Parity.None;//不设置奇偶检验
                        Com_SerialPort.DataBits = dataBit;
                        // The int is cast straight to the StopBits enum, so 1 gives One and 2
                        // gives Two; SerialPort rejects StopBits.None, and that exception lands in
                        // the catch.
                        Com_SerialPort.StopBits = (StopBits)stopBit;
                        // Open throws for a bad name or a missing or busy port; the catch then
                        // returns false and CallbackInfo is not raised.
                        Com_SerialPort.Open();                              //尝试打开串口
                        this.IsClosing = false;
                        Com_SerialPort.ReceivedBytesThreshold = 1;//触发数据接收事件每次接收的字节数
                        strState = string.Format("串口{0}打开成功!", portName);
                    }
                    else
                    {
                        return false;
                    }
                }
                string[] ArrayComPortsNames = null;
                ArrayComPortsNames = SerialPort.GetPortNames();
                Array.Sort(ArrayComPortsNames);
                Com_SerialPort.NewLine = "\r\n";
                Com_SerialPort.RtsEnable = true;//打开串口后置位
                //实现DataReceived事件委托（接收串口数据）
                Com_SerialPort.DataReceived += new SerialDataReceivedEventHandler(Com_SerialPort_DataReceived);
                CallbackInfo?.Invoke(strState);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The instance lock lets one handler read at a time; a handler that gets the lock after
        /// another has drained the buffer returns at the BytesToRead check.
        /// </summary>
        private void Com_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (this.IsClosing) return;//如果正在关闭，忽略操作，直接返回，尽快的完成串口监听线程的一次循环
            try
            {

                lock (this)
                {
                    // ClosePort sets IsClosing before it takes this lock, so no closed port is read.
                    if (this.IsClosing || Com_SerialPort.BytesToRead <= 0)
                        return;

                    // The 5 ms waits let the rest of a reply arrive: BytesToRead is sampled again
                    // until no byte has come in the last 5 ms. At 9600 baud with 10 bits per byte,
                    // a byte arrives about every 1 ms while a reply is being sent.
                    Thread.Sleep(5);
                    this.IsListening = true;//set flag
                    int n = Com_SerialPort.BytesToRead;//先记录下来，避免某种原因，人为的原因，操作几次之间时间长，缓存不一致
                    Thread.Sleep(5);
                    // When a 5 ms wait brings no new byte, n holds the whole reply length; a
                    // sender with no 5 ms gap keeps this loop running.
                    while (Com_SerialPort.BytesToRead > n)
                    {
                        n = Com_SerialPort.BytesToRead;
                        Thread.Sleep(5);
                    }
                    byte[] buf = new byte[n];//声明一个临时数组存储当前来的串口数据
                    Com_SerialPort.Read(buf, 0, n);//读取缓冲数据
                    // A reply of n bytes gives n - 2 bytes to the callback: five bytes b0..b4 give
                    // b1..b3. Exactly two bytes give an empty array, and a single byte is read and
                    // discarded with no callback.
                    if (buf.Length >= 2)
                    {
                        byte[] buf2 = new byte[n - 2];
                        for (int buf2Index = 1; buf2Index < n - 1; buf2Index++)
                        {
                            buf2[buf2Index - 1] = buf[buf2Index];
                        }
                        // The callback runs on the receive thread while the instance lock is held,
                        // so ClosePort waits until it returns.
                        dgShowMsg(buf2);
                    }
                }
            }
            finally
            {
                // This runs on the early returns inside the try and on exceptions, so the spin in
                // AddComIndex ends once a read is over.
                this.IsListening = false; //reset flag               
            }

        }
        /// <summary>
        /// 发送数据函数进行串口发送
        /// </summary>
        /// <param name="strCmd">发送内容</param>
        public void SendCommand(string strCmd)
        {
            //创建匹配的正则对象
            System.Text.RegularExpressions.MatchCollection mc = Regex.Matches(strCmd, "(?i)[\\da-f]{2}");
            //定义存储的列表，类型为字节类型
            List<Byte> lt = new List<byte>();
            //遍历字符串
            foreach (System.Text.RegularExpressions.Match m in mc)
            {
                //转换字符串，提取的数据类型为16进制 返回字节存入列表
                lt.Add(byte.Parse(m.Value, System.Globalization.NumberStyles.HexNumber));
            }
            // The regex takes each pair of hex digits in either case and skips everything else, so
            // "01 0A" gives 0x01 and 0x0A, and a lone digit is left out. The checksum is the byte
            // sum cut to its low byte: 0x01 + 0x0A = 11, so 0x0B is appended. There is no try
            // here, so a Write failure reaches the caller.
            int sum = 0;
            foreach (int ln in lt)
            {
                // The modulo only bounds the running sum, and the low byte is what is sent: 0xFF +
                // 0x02 = 257 gives 0x01.
                sum = (sum + ln) % 65535;//校验码
            }
            lt.Add((byte)(sum & 0x00ff));
            //串口发送
            Com_SerialPort.Write(lt.ToArray(), 0, lt.Count);
        }
        /// <summary>
        /// The bytes are framed by CopyToBig and written with no checksum; as in the text overload,
        /// an exception from Write reaches the caller.
        /// </summary>
        public void SendCommand(byte[] byteCmd)
        {
            byteCmd = CopyToBig(byteCmd);
            Com_SerialPort.Write(byteCmd, 0, byteCmd.Length);
        }

        /// <summary>
        /// A new array two bytes longer is built: {0x41, 0x42} becomes {0x02, 0x41, 0x42, 0x03},
        /// and an empty array gives {0x02, 0x03}.
        /// </summary>
        private byte[] CopyToBig(byte[] data)
        {
            //在数据前加0x02，数据后加0x03
            byte[] bytesC = new byte[data.Length + 2];
            byte[] initByesC = new byte[] { 0x02 };

            System.Buffer.BlockCopy(initByesC, 0, bytesC, 0, initByesC.Length);

            System.Buffer.BlockCopy(data, 0, bytesC, initByesC.Length, data.Length);

            byte[] endBytesC = new byte[] { 0x03 };
            System.Buffer.BlockCopy(endBytesC, 0, bytesC, data.Length + 1, endBytesC.Length);
            return bytesC;
        }

        /// <summary>
        /// 打开隧道终端串口消息
        /// </summary>
        /// <param name="address_pre">设备地址</param>
        /// <param name="BOX1">统一灯环点亮状态前8位</param>
        /// <param name="BOX2">统一灯环点亮状态后8位</param>
        public bool ModbusComunication_Tunnel_Install(int address_pre, int BOX1, int BOX2)
        {
            try
            {
                // The frame is 0xFE, address, BOX1, BOX2, checksum. For address 1, BOX1 0x12 and
                // BOX2 0x34 the sum is 254 + 1 + 18 + 52 = 325 = 0x145, so the last byte is 0x45;
                // the loop also adds the still-zero checksum slot.
                byte[] ADU_Array = new byte[5];
                ADU_Array[0] = 0xFE;
                // The address must be 0..255. Larger or negative values overflow in
                // Convert.ToByte, and the catch returns false.
                ADU_Array[1] = Convert.ToByte(address_pre);
                // The cast keeps only the low byte, so 300 is sent as 44 instead of failing as the
                // address would.
                ADU_Array[2] = ((byte)BOX1);
                ADU_Array[3] = ((byte)BOX2);
                int sum = 0;
                foreach (int ln in ADU_Array)
                {
                    sum = (sum + ln) % 65535;//校验码
                }
                ADU_Array[4] = (byte)(sum & 0x00ff);
                //串口发送
                Com_SerialPort.Write(ADU_Array, 0, ADU_Array.Length);
                // The array length is fixed, so this check passes whenever Write returned; a
                // failed Write ends in the catch.
                if (ADU_Array.Length >= 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// 隧道灯轮询
        /// </summary>
        /// <param name="address_pre">地址</param>
        /// <param name="Tunnel_state">状态：00 指示灯归零;11 自检;01 显示灯;AA 自检返回01 显示灯返回</param>
        public bool ModbusComunication_Tunnel_Polling(int address_pre, int Tunnel_state)
        {
            try
            {
                // The frame is 0xFF, address, state, checksum. For address 2 and state 0x11 the
                // sum is 255 + 2 + 17 = 274 = 0x112, so 0x12 is sent last.
                byte[] ADU_Array = new byte[4];
                ADU_Array[0] = 0xFF;
                ADU_Array[1] = Convert.ToByte(address_pre);
                ADU_Array[2] = ((byte)Tunnel_state);
                int sum = 0;
                foreach (int ln in ADU_Array)
                {
                    sum = (sum + ln) % 65535;//校验码
                }
                ADU_Array[3] = (byte)(sum & 0x00ff);
                //串口发送
                Com_SerialPort.Write(ADU_Array, 0, ADU_Array.Length);
                if (ADU_Array.Length >= 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// ModbusComunication_Location_Install（灯环位移亮度安装，发送的数据）
        /// </summary>
        /// <param name="address_pre">地址</param>
        /// <param name="light_brightness">亮度</param>
        /// <param name="scintillation_frequency">闪烁频率</param>
        public bool ModbusComunication_Location_Install(int address_pre, int light_brightness, int scintillation_frequency)
        {
            try
            {
                byte[] ADU_Array = new byte[5];
                ADU_Array[0] = 0xFE;
                ADU_Array[1] = Convert.ToByte(address_pre);
                ADU_Array[2] = (byte)light_brightness;
                ADU_Array[3] = (byte)scintillation_frequency;
                int sum = 0;
                foreach (int ln in ADU_Array)
                {
                    sum = (sum + ln) % 65535;//校验码
                }
                ADU_Array[4] = (byte)(sum & 0x00ff);
                //串口发送
                Com_SerialPort.Write(ADU_Array, 0, ADU_Array.Length);
                if (ADU_Array.Length >= 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// ModbusComunication_Location_Polling（灯环位移轮询，发送的数据）
        /// </summary>
        /// <param name="address_pre">地址</param>
        /// <param name="LED1">灯环1状态（二进制位）</param>
        /// <param name="LED2">灯环2状态（二进制位）</param>
        /// <param name="LED3">灯环3状态（二进制位）</param>
        /// <param name="LED4">灯环4状态（二进制位）</param>
        public bool ModbusComunication_Location_Polling(int address_pre, List<int> LED1, List<int> LED2, List<int> LED3, List<int> LED4)
        {
            try
            {
                byte[] ADU_Array = new byte[7];
                ADU_Array[0] = 0xFC;
                ADU_Array[1] = Convert.ToByte(address_pre);
                // Each list is joined digit by digit and parsed as binary: {1,0,1,0,0,0,0,1} gives
                // "10100001" = 161 = 0xA1. Digits other than 0 and 1 make the parse throw, and
                // values above 255 overflow Convert.ToByte; both give false.
                ADU_Array[2] = Convert.ToByte(Convert.ToInt32(listToStr(LED1), 2));
                ADU_Array[3] = Convert.ToByte(Convert.ToInt32(listToStr(LED2), 2));
                ADU_Array[4] = Convert.ToByte(Convert.ToInt32(listToStr(LED3), 2));
                ADU_Array[5] = Convert.ToByte(Convert.ToInt32(listToStr(LED4), 2));
                int sum = 0;
                foreach (int ln in ADU_Array)
                {
                    sum = (sum + ln) % 65535;//校验码
                }
                ADU_Array[6] = (byte)(sum & 0x00ff);
                //串口发送
                Com_SerialPort.Write(ADU_Array, 0, ADU_Array.Length);
                if (ADU_Array.Length >= 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// 设备状态轮询
        /// </summary>
        /// <param name="address_pre">地址</param>
        public bool ModbusComunication_device_state_Polling(int address_pre)
        {
            try
            {
                // The frame is 0xfb, address, checksum. For address 5 the sum is 251 + 5 = 256,
                // whose low byte is 0x00.
                byte[] ADU_Array = new byte[3];
                ADU_Array[0] = 0xfb;
                ADU_Array[1] = Convert.ToByte(address_pre);
                int sum = 0;
                foreach (int ln in ADU_Array)
                {
                    sum = (sum + ln) % 65535;//校验码
                }
                ADU_Array[2] = (byte)(sum & 0x00ff);
                //串口发送
                Com_SerialPort.Write(ADU_Array, 0, ADU_Array.Length);
                if (ADU_Array.Length >= 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// 将BOX1 转为二进制
        /// </summary>
        /// <param name="list">List类型的参数</param>
        /// <returns></returns>
        public static string bianma(List<Int32> list)
        {
            // The joined digit text is encoded, not its numeric value. Each character becomes two
            // UTF-16 little-endian bytes, and each byte becomes eight bits: {1,0} gives "10", then
            // 0x31 0x00 0x30 0x00, then a 32-character result.
            string BoxState = string.Empty;
            for (int i = 0; i < list.Count; i++)
            {
                BoxState = BoxState + list[i].ToString();
            }

            byte[] data = Encoding.Unicode.GetBytes(BoxState);
            StringBuilder result = new StringBuilder(data.Length * 8);
            foreach (byte b in data)
            {
                result.Append(Convert.ToString(b, 2).PadLeft(8, '0'));
            }
            return result.ToString();

        }
        //BOX1
        public string listToStr(List<int> list)
        {
            // The decimal text of each element is joined with no separator, so {1,0,1} and {10,1}
            // both give "101".
            string strList = string.Empty;
            for (int i = 0; i < list.Count; i++)
            {
                strList = strList + list[i].ToString();
            }
            return strList;
        }
        //BOX2
        public string setInt(List<int> list)
        {
            // The digits are parsed as binary and printed in binary again, which drops leading
            // zeros: {0,1,1} gives "011", then 3, then "11".
            string bitlstr = "";
            for (int i = 0; i < list.Count; i++)
            {
                bitlstr += list[i].ToString();
            }
            return Convert.ToString(Convert.ToInt32(bitlstr, 2), 2);
        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        /// <returns></returns>
        public bool ClosePort()
        {
            try
            {
                // The receive handler reads under this same lock, so Close waits for a read in
                // progress and for its callback to return.
                this.IsClosing = true;
                lock (this)
                {
                    Com_SerialPort.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
