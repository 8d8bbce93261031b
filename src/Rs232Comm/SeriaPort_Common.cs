/*
 * Turns the byte-level sends of Rs232BySerialPort into blocking request/reply calls. OpenPort
 * starts a background thread that opens the port with ShowMsg as the receive callback and then
 * idles until ClosePort. Each request method takes the static lock, clears recBytes, sends its
 * frame and calls RecData, which polls recBytes until a reply is stored or 50 empty polls pass. A
 * reply comes back as one eight-character binary string per byte, which each method returns or
 * reduces to a bool or an int.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace LightContrl.Rs232Comm
{
    /// <summary>
    /// 串口通讯
    /// </summary>
    public class SeriaPort_Common
    {

        //串口方法
        private Rs232BySerialPort rs232;
        /// <summary>
        /// The lock is static, so all instances share one request/reply exchange at a time. Every
        /// request reads its reply through the single slot recBytes.
        /// </summary>
        private static object obj = new object();
        /// <summary>
        /// 串口的信息
        /// info: 使用的串口
        /// </summary>
        /// <param name="info"></param>
        public delegate void SeriaStateInfo(string info);
        public event SeriaStateInfo SeriaCallback;
        private string portName;
        /// <summary>
        /// The watch thread loops on this while the port is meant to stay open.
        /// </summary>
        private bool isWatch = true;
        private int boudRate = 9600; //波特率
        private int dataBit = 8;  //数据位
        private int stopBit = 1;  //停止位
        /// <summary>
        /// Holds the latest stripped reply from the receive handler. Each request clears it before it
        /// sends, so a late reply to an earlier request is not taken; RecData consumes it and resets
        /// it to null.
        /// </summary>
        private byte[] recBytes;

        public SeriaPort_Common()
        {
            // The status handler is hooked before any OpenPort call, so open results from the port
            // layer reach SeriaCallback.
            rs232 = new Rs232BySerialPort();
            rs232.CallbackInfo += new Rs232BySerialPort.ConnectState(Rs232_CallbackInfo);
        }



        /// <summary>
        /// 串口返回的值
        /// </summary>
        /// <param name="recinfo"></param>
        public void ShowMsg(byte[] recinfo)
        {
            // The port's receive thread calls this with the reply minus its first and last byte;
            // it overwrites any reply not yet consumed.
            recBytes = recinfo;
        }
        /// <summary>
        /// ModbusComunication_Location_Polling（灯环位移轮询，）
        /// </summary>
        /// <param name="address_pre">灯环终端的地址偏移值</param>
        /// <param name="LED1">灯环1状态</param>
        /// <param name="LED2">灯环2状态</param>
        /// <param name="LED3">灯环3状态</param>
        /// <param name="LED4">灯环4状态</param>
        public string[] ModbusComunication_Location_Polling(int address_pre, List<int> LED1, List<int> LED2, List<int> LED3, List<int> LED4)
        {
            lock (obj)
            {
                try
                {
                    recBytes = null;
                    // Null covers three cases: the frame could not be built or sent, no reply
                    // arrived in time, or an exception was thrown here.
                    if (rs232.ModbusComunication_Location_Polling(address_pre, LED1, LED2, LED3, LED4))
                    {
                        return RecData();
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }

        }
        /// <summary>
        /// ModbusComunication_device_state_Polling（设备状态查询）
        /// </summary>
        /// <param name="address_pre">单元设备的地址偏移值</param>
        public string[] ModbusComunication_device_state_Polling(int address_pre)
        {
            lock (obj)
            {
                try
                {

                    recBytes = null;
                    if (rs232.ModbusComunication_device_state_Polling(address_pre))
                    {
                        return RecData();
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }

        }
        //接收传回的数据并保存到数组中
        private string[] RecData()
        {
            // outTime counts 1 ms sleeps spent without a reply, and the 50th such poll gives up,
            // so the wait lasts at least about 50 ms plus the platform's sleep granularity.
            int outTime = 0;
            while (true)
            {
                Thread.Sleep(1);
                lock (this)
                {
                    try
                    {
                        outTime++;
                        if (recBytes == null)
                        {
                            if (outTime == 50)
                            {
                                return null;
                            }

                            continue;
                        }
                        else
                        {
                            if (recBytes.Length != 0)
                            {
                                string[] serialPortReadResult = new string[recBytes.Length];
                                for (int i = 0; i < recBytes.Length; i++)
                                {
                                    // Each byte becomes its eight-bit binary text, so 0x05 gives
                                    // "00000101".
                                    serialPortReadResult[i] = Convert.ToString(recBytes[i], 2).PadLeft(8, '0');
                                }
                                recBytes = null;
                                return serialPortReadResult;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }

       
        /// <summary>
        /// ModbusComunication_Tunnel_Install（隧道灯安装错误信息的返回）
        /// </summary>
        /// <param name="address_pre">地址偏移量</param>
        /// <param name="BOX">参数</param>
        public bool ModbusComunication_Tunnel_Install(int address_pre, int BOX)
        {
            lock (obj)
            {
                // BOX is split into a high and a low byte: 4660 (0x1234) gives BOX1 18 and BOX2
                // 52. A BOX above 65535 gives a BOX1 above 255, which the port layer's byte cast
                // cuts to its low byte.
                int BOX1 = BOX / 256;
                int BOX2 = BOX % 256;

                recBytes = null;
                if (rs232.ModbusComunication_Tunnel_Install(address_pre, BOX1, BOX2) == true)
                {
                    // Any non-empty reply counts as success; its contents are not checked.
                    string[] serialPortReadResult = RecData();
                    if (serialPortReadResult == null)
                    {
                        return false;
                    }
                    else if (serialPortReadResult.Length != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// ModbusComunication_Tunnel_Polling（隧道灯轮询）
        /// </summary>
        /// <param name="address_pre">地址</param>
        /// <param name="Tunnel_state">状态：00 指示灯归零;11 自检;01 显示灯;AA 自检返回01 显示灯返回</param>
        /// <returns></returns>
        public int ModbusComunication_Tunnel_Polling(int address_pre, int Tunnel_state)//检查指示灯状态
        {
            lock (obj)
            {

                recBytes = null;
                if (rs232.ModbusComunication_Tunnel_Polling(address_pre, Tunnel_state) == true)
                {
                    string[] serialPortReadResult = RecData();
                    if (serialPortReadResult == null)
                    {
                        return -1;
                    }
                    else
                    {
                        if (serialPortReadResult.Length > 2)
                        {
                            // Strings 1 and 2 are read as a big-endian 16-bit value, so "00000001"
                            // and "00000010" give 1 * 256 + 2 = 258. The indexes point into the
                            // stripped reply, so these are the third and fourth bytes on the wire.
                            return Convert.ToInt32(serialPortReadResult[1], 2) * 256 + Convert.ToInt32(serialPortReadResult[2], 2);
                        }
                        else
                        {
                            // A reply of at most two strings gives 0, which is kept apart from the
                            // -1 for a failed send or no reply.
                            return 0;
                        }
                    }
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// ModbusComunication_Location_Install（灯环位移安装）
        /// </summary>
        /// <param name="address_pre">灯环终端的地址偏移值</param>
        /// <param name="light_brightness">亮度</param>
        /// <param name="scintillation_frequency">闪烁频率</param>
        public bool ModbusComunication_Location_Install(int address_pre, int light_brightness, int scintillation_frequency)//（灯环位移安装）
        {
            lock (obj)
            {
                recBytes = null;
                if (rs232.ModbusComunication_Location_Install(address_pre, light_brightness, scintillation_frequency) == true)
                {
                    string[] serialPortReadResult = RecData();


                    // As with the tunnel install, any non-empty reply means true, and its bytes
                    // are not inspected.
                    if (serialPortReadResult != null && serialPortReadResult.Length != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

        }
        /// <summary>
        /// 转换进制
        /// </summary>
        private string ConvertGenericBinaryFromHexadecimal(string input, int toType)
        {
            // The input is parsed as hexadecimal and rewritten in base 2, 8 or 10, so "1F" gives
            // "11111", "37" or "31". Any other toType returns the input unchanged, and text that
            // is not hex throws.
            switch (toType)
            {
                case 2:
                    input = Convert.ToString(Convert.ToInt32(input, 16), 2);
                    break;
                case 8:
                    input = Convert.ToString(Convert.ToInt32(input, 16), 8);
                    break;
                case 10:
                    input = Convert.ToInt32(input, 16).ToString();
                    break;
            }
            return input;
        }
        /// <summary>
        /// 启动端口
        /// </summary>
        /// <param name="_portName"></param>
        /// <param name="_boudRate"></param>
        /// <param name="_dataBit"></param>
        /// <param name="_stopBit"></param>
        public void OpenPort(string _portName, int _boudRate = 9600, int _dataBit = 8, int _stopBit = 1)
        {
            // The settings are stored in fields for StartWatch to read on its own thread. OpenPort
            // returns before the port is opened, so the outcome arrives only through
            // SeriaCallback.
            portName = _portName;
            boudRate = _boudRate;
            dataBit = _dataBit;
            stopBit = _stopBit;
            //创建线程
            Thread thWatch = new Thread(StartWatch);
            //设置线程后台模式，关闭应用等时关闭线程
            thWatch.IsBackground = true;
            //启动线程，监听
            thWatch.Start();

        }

        /// <summary>
        /// 启动成功，监听读取数据
        /// </summary>
        private void StartWatch()
        {
            //打开串口
            bool b = rs232.AddComIndex(ShowMsg, portName, boudRate, dataBit, stopBit);
            // AddComIndex closes a port that is already open and still returns true, so OpenPort
            // on an open port closes it and this thread keeps waiting.
            if (!b)
            {
                // SeriaCallback receives the port name when opening fails.
                SeriaCallback?.Invoke(portName);
            }
            else
            {
                // Waits until ClosePort clears isWatch.
                while (isWatch)
                {
                    Thread.Sleep(100);
                }
            }
        }
       
        /// <summary>
        /// 串口界面状态改变
        /// </summary>
        /// <param name="info"></param>
        private void Rs232_CallbackInfo(string info)
        {
            // This runs on the thread that raised the status, which for open and close reports is
            // the watch thread.
            SeriaCallback?.Invoke(info);
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        /// <returns></returns>
        public bool ClosePort()
        {
            // Clearing isWatch lets the watch thread leave its loop and end; the port is then
            // closed through the port layer, whose result is returned.
            isWatch = false;
            return rs232.ClosePort();
        }
        
    }
}
