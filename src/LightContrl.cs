/*
 * Builds ASCII command frames for networked LED light controllers and sends them over TCP
 * connections kept per IP address. MainControl.Connect opens a TcpComm.TcpClient, stores it in
 * ClientHt under the IP text and starts a background thread that sends a heartbeat every minute
 * for as long as that same client stays stored; DisConnect closes and removes it. Each command
 * method looks the client up by IP and concatenates the device address, a command byte from
 * Change20, a mode character, usually "ML", its hex-encoded fields and a two-character LRC, then
 * hands the bytes to the client, which frames, sends and reads the reply. LightType, LightOneType
 * and LightParagraph only carry values that LED_By_One, LED_By_light and LED_By_Paragraph encode.
 * Client events and lookup failures reach callers through the retrunInfo event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LightContrl.TcpComm;
namespace LightContrl
{
    /// <summary>
    /// 亮灯信号协议
    /// </summary>
    public class LightType
    {
        #region 亮灯信号协议一定集合图案
        ///<summary>
        /// 亮灯信号协议一定集合图案
        /// 0 = 0-F（16段）所有LED熄灭
        /// A = A-F（16段）所有LED点亮
        /// 1 = 0-F（16段）1个LED点亮
        /// 2 = 0-F（16段）2个LED点亮
        /// 3 = 0-F（16段）3个LED点亮
        /// 4 = 0-F（16段）4个LED点亮
        /// 5 = 0-F（16段）5个LED点亮
        /// 6 = 0-F（16段）6个LED点亮
        /// 7 = 10-F（16段）10个LED点亮
        /// 8 = 20-F（16段）20个LED点亮
        /// 9 = 09-F（16段）50个LED点亮，每隔1个亮1个，亮1个灭1个
        /// B = 0B-F（16段）50个LED点亮，每隔1个亮1个，亮1个灭1个
        /// C = 0C-F（16段）100个LED点亮，每隔1个亮2个，亮2个灭2个
        /// D = 0D-F（16段）200个LED点亮，每隔1个亮4个，亮4个灭4个
        /// E = 0E-F（16段）400个LED点亮，每隔1个亮8个，亮8个灭8个
        /// </summary>
        #endregion
        private int x1Nu = 0;
        /// <summary>
        /// LED_By_One reads the sixteen int properties of this class in the order X1, Y1, X2, Y2.
        /// In each group the Nu value becomes two hex digits, the BeganNu and EndNu values three
        /// each and the lightColor value one, so the defaults (0, 0, 1, 0) encode as "000000010".
        /// Values wider than their digit count are not cut: 300 as a Nu gives "12C" and lengthens
        /// the frame by one character.
        /// </summary>
        public int X1Nu
        {
            get { return x1Nu; }
            set { x1Nu = value; }
        }
        private int x1BeganNu = 0;
        /// <summary>
        /// Written as three hex digits, so 0 to 4095 fit without widening the frame; 100 becomes
        /// "064".
        /// </summary>
        public int X1BeganNu
        {
            get { return x1BeganNu; }
            set { x1BeganNu = value; }
        }
        private int x1EndNu = 1;
        /// <summary>
        /// Defaults to 1, unlike the Nu and BeganNu fields, so a group left untouched still sends
        /// an end number of "001".
        /// </summary>
        public int X1EndNu
        {
            get { return x1EndNu; }
            set { x1EndNu = value; }
        }
        private int y1Nu = 0;
        public int Y1Nu
        {
            get { return y1Nu; }
            set { y1Nu = value; }
        }
        private int y1BeganNu = 0;
        public int Y1BeganNu
        {
            get { return y1BeganNu; }
            set { y1BeganNu = value; }
        }
        private int y1EndNu = 1;
        public int Y1EndNu
        {
            get { return y1EndNu; }
            set { y1EndNu = value; }
        }
        private int x2Nu = 0;
        public int X2Nu
        {
            get { return x2Nu; }
            set { x2Nu = value; }
        }
        private int x2BeganNu = 0;
        public int X2BeganNu
        {
            get { return x2BeganNu; }
            set { x2BeganNu = value; }
        }
        private int x2EndNu = 1;
        public int X2EndNu
        {
            get { return x2EndNu; }
            set { x2EndNu = value; }
        }
        private int y2Nu = 0;
        public int Y2Nu
        {
            get { return y2Nu; }
            set { y2Nu = value; }
        }
        private int y2BeganNu = 0;
        public int Y2BeganNu
        {
            get { return y2BeganNu; }
            set { y2BeganNu = value; }
        }
        private int y2EndNu = 1;
        public int Y2EndNu
        {
            get { return y2EndNu; }
            set { y2EndNu = value; }
        }

        /// <summary>
        /// Each color is written as one hex digit, so only 0 to 15 keep the frame layout; 7 becomes
        /// "7" and 12 becomes "C".
        /// </summary>
        private int x1lightColor = 0;
        public int X1lightColor
        {
            get { return x1lightColor; }
            set { x1lightColor = value; }
        }
        private int x2lightColor = 0;
        public int X2lightColor
        {
            get { return x2lightColor; }
            set { x2lightColor = value; }
        }
        private int y1lightColor = 0;
        public int Y1lightColor
        {
            get { return y1lightColor; }
            set { y1lightColor = value; }
        }
        private int y2lightColor = 0;
        public int Y2lightColor
        {
            get { return y2lightColor; }
            set { y2lightColor = value; }
        }
    }
    /// <summary>
    /// 亮灯信号协议逐点指定图案
    /// </summary>
    public class LightOneType
    {
        #region 亮灯信号协议逐点指定图案
        /// <summary>
        /// 亮灯信号协议逐点指定图案
        /// 数据格式：ASCII字符“1entnumber(短信地址)(区域号)ML（起始地址）1（点亮路数）[路号][栈内第几个LED][颜色][亮度]”，其中ML为MarLin协议头。
        /// 格式定义如下：
        /// 点亮路数：点亮路数，十六进数格式，范围是0~F
        /// 区域号：范围0—9，0代表所有区域响应协议
        /// 路号：路号以十六进百分制计，取值范围在0~A9（0~169），十六进，每四路辖一个通用电源。
        /// 栈内第几个LED：取值范围在0000~C9FF（最大栈深3071），十六进制，下同，最大栈深3071为黑色（数值0）。
        /// 颜色：命令中颜色具体定义如下：
        ///    黑-0，
        ///    红-1，
        ///    绿-2，
        ///    黄-3(=红+绿)，
        ///    蓝-4，
        ///    紫-5(=红+蓝)，
        ///    青-6(=绿+蓝)，
        ///    白-7(=红+绿+蓝)。
        /// 亮度：范围0-F，十六进格式，0F代表全亮，06代表亮度为06，以此类推。
        /// Example:
        /// ASCII："19020ML1100480038110101010101010101010202$CR”
        ///   “19020”为短信网关地址
        ///   “ML”为MarLin协议头、
        ///   “11”为“十六进”表示点亮路数为 1 路;
        ///   “00”是路号，“十六进”表示第 0 路，第一个通用单元;
        ///   “10”是第0栈的第1个LED，“十六进”表示第 1行第 0列;
        ///   “1”是颜色值，“1”表示点亮1路单元的第16位LED红色;
        ///   “1”是亮度值，表示亮度为15级亮度;
        /// </summary>
        #endregion
        private int wayNu=0;
        /// <summary>
        /// 路号：（0-169）
        /// </summary>
        public int WayNu
        {
            // LED_By_light writes this value as two uppercase hex digits, e.g. 3 as "03" and 169
            // as "A9"; wider values add digits instead of being cut.
            get { return wayNu; }
            set { wayNu = value; }
        }
        private string lightNu;
        /// <summary>
        /// 路号：（具体点）
        /// </summary>
        public string LightNu
        {
            // LED_By_light splits this on commas and sends each piece, parsed as decimal, as four
            // hex digits, so "16,17" becomes "00100011"; the number of pieces also counts toward
            // the 900 limit. It starts null, and left null the Split call in LED_By_light throws
            // NullReferenceException.
            get { return lightNu; }
            set { lightNu = value; }
        }
        private string lightColor = "0";
        /// <summary>
        /// 颜色：（1-8）
        /// </summary>
        public string LightColor
        {
            // Parsed as a decimal number and sent as one hex digit: the default "0" gives "0" and
            // "10" gives "A"; text that is not a number makes Convert.ToInt64 throw
            // FormatException.
            get { return lightColor; }
            set { lightColor = value; }
        }
        private string brightness = "9";
        /// <summary>
        /// 亮度(0-F)
        /// </summary>
        public string Brightness
        {
            // Handled like LightColor: the default "9" is sent as "9" and "15" as "F".
            get { return brightness; }
            set { brightness = value; }
        }
    }
    /// <summary>
    /// 亮灯信号协议逐段图案
    /// </summary>
    public class LightParagraph
    {
        #region 亮灯信号协议逐段图案
        /// <summary>
        /// 亮灯信号协议逐段图案
        /// 数据格式：ASCII字符“ 1entnumber(短信地址)(区域号)ML（起始地址）2（点亮路数）[路号][栈起始号][栈终止号][颜色][亮度]...[(段数)]”，其中ML为MarLin协议头。
        /// 格式定义如下：
        /// 区域号：范围0—9，0代表所有区域响应协议
        /// 点亮路数：点亮路数，范围是0~169，十六进
        /// 路号：路号以十六进百分制计，取值范围在0~A9（0~169），十六进，每四路对应一处通用待视、通用单元。
        /// 栈开始号：取值范围在 0000~C9FF（最大 3071），下同。
        /// 栈结束号：取值范围在 0000~C9FF（最大 3071），下同。
        /// 颜色：命令中颜色具体定义如下：
        /// 黑-0，
        /// 红-1，
        /// 绿-2，
        /// 黄-3(=红+绿)，
        /// 蓝-4，
        /// 紫-5(=红+蓝)，
        /// 青-6(=绿+蓝)，
        /// 白-7(=红+绿+蓝)。
        /// 亮度：范围0-F，十六进格式，0F代表为全亮，06代表亮度为06，以此类推。
        /// 段数：栈数数量，范围0000-C9FF（最大3071）
        /// 
        /// Example:
        /// ASCII："19020ML2110100200110320011$CR”

        /// “19020”为短信网关地址
        /// “ML”为MarLin协议头、
        /// “1”为“十六进”表示点亮路数为 1 路;
        /// “10”是路号，“十六进”表示第 0 路一个通用单元;
        /// “0001”是第0 栈开始灯的编号, “十六进”表示
        ///  “11”为第 0 栈结束灯的编号, “十六进”表示
        ///  “02”是颜色值，“十六进”表示红色
        ///  “03”是亮度，“十六进”表示最大亮度
        ///  “0002”是栈长度 表示有 2 个点

        /// </summary>
        #endregion
        private int wayNu=0;
        /// <summary>
        /// 路号：（0-169）
        /// </summary>
        public int WayNu
        {
            // LED_By_Paragraph sends this as two hex digits, the same way LightOneType.WayNu is
            // sent.
            get { return wayNu; }
            set { wayNu = value; }
        }
        private string lightBeganNu;
        /// <summary>
        /// 路号：（起始点）
        /// </summary>
        public string LightBeganNu
        {
            // Must be non-empty decimal digits or LED_By_Paragraph returns false; it is sent as
            // four hex digits, e.g. "100" as "0064". It starts null, and the regex check throws
            // ArgumentNullException on a null value.
            get { return lightBeganNu; }
            set { lightBeganNu = value; }
        }
        private string lightendNu;
        /// <summary>
        /// 路号：（结束点点）
        /// </summary>
        public string LightEndNu
        {
            // Same rules as LightBeganNu; for example "3071" is sent as "0BFF".
            get { return lightendNu; }
            set { lightendNu = value; }
        }
        private string lightColor;
        /// <summary>
        /// 颜色：（1-8）
        /// </summary>
        public string LightColor
        {
            // Unlike LightOneType, this starts null, and Convert.ToInt64 turns a null string into
            // 0, so an unset color is sent as "0".
            get { return lightColor; }
            set { lightColor = value; }
        }
        private string brightness;
        /// <summary>
        /// 亮度(0-F)
        /// </summary>
        public string Brightness
        {
            // An unset brightness also becomes "0" through the same null-to-zero conversion; "15"
            // is sent as "F".
            get { return brightness; }
            set { brightness = value; }
        }
    }
    /// <summary>
    /// 亮灯信号协议
    /// </summary>
    public class MainControl
    {
        #region 返回信息
        /// <summary>
        /// Raised with the IP text, a state string and a message. Most command methods raise it
        /// with state "-1" when the IP has no stored client, and events of each client created in
        /// Connect are passed on through it until DisConnect detaches the handler.
        /// </summary>
        public event RetrunInfo retrunInfo;
        public delegate void RetrunInfo(string ipAddress, string state, string info);
        #endregion
        /// <summary>
        /// Maps IP address text to its connected TcpComm.TcpClient. Every command method looks the
        /// client up here, and each heartbeat loop compares its own client with the entry to know
        /// when to stop. Keys are compared as text, so two spellings of one address are separate
        /// entries.
        /// </summary>
        private Hashtable ClientHt = new Hashtable();
        private int sleeptime = 100;
        private bool isWatch = true;
        private LightContrl.Rs232Comm.Rs232BySerialPort rs232;
        private byte[] s;
        /// <summary>
        /// The heartbeat thread started by the latest Connect; each heartbeat loop runs while its
        /// own client is the one ClientHt holds for its address.
        /// </summary>
        Thread XT;
        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool Connect(string ipAddress, int port, int timeout)
        {
            // A second Connect for an address already in the table returns false and raises no
            // event, leaving the existing client and its heartbeat in place.
            if (!ClientHt.ContainsKey(ipAddress))
            {
                TcpComm.TcpClient tc = new TcpComm.TcpClient();
                // Events from the client are forwarded through TcpClient_returnInfo so callers
                // only subscribe to this class; a failed OpenConnect reports through it too.
                tc.retrunInfo += new TcpComm.TcpClient.RetrunInfo(TcpClient_returnInfo);
                // On failure the client has already raised its error through the forwarded event,
                // and it is dropped without being stored.
                bool bl = tc.OpenConnect(ipAddress, port, timeout);
                // The 250 ms pause runs whether or not the connection succeeded.
                Thread.Sleep(250);
                if (bl)
                {
                    // The client is in ClientHt before the heartbeat thread looks for it.
                    ClientHt.Add(ipAddress, tc);
                    XT = new Thread(new ParameterizedThreadStart(XTCMD));
                    // As a background thread, the heartbeat loop does not keep the process alive
                    // while it sleeps.
                    XT.IsBackground = true;
                    XT.Start(ipAddress);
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


        #region 串口
        public event LightContrl.Rs232Comm.SeriaPort_Common.SeriaStateInfo SeriaCallback;
        #endregion
        /// <summary>
        /// 断开连接
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool DisConnect(string ipAddress, int port)
        {

            // An unknown address returns false without raising an event.
            if (ClientHt.ContainsKey(ipAddress))
            {
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                bool bl = tc.CloseConnect();
                Thread.Sleep(250);
                if (bl)
                {
                    // Removing a delegate built from the same target and method detaches the
                    // handler added in Connect, since delegate removal compares by target and
                    // method.
                    tc.retrunInfo -= new TcpComm.TcpClient.RetrunInfo(TcpClient_returnInfo);
                    // This ends only this address's heartbeat loop, at its next one-minute check.
                    ClientHt.Remove(ipAddress);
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

        /// <summary>
        /// Passes client events straight through; with no subscriber the null-conditional call does
        /// nothing.
        /// </summary>
        private void TcpClient_returnInfo(string ipAddress, string state, string info)
        {
            retrunInfo?.Invoke(ipAddress, state, info);
        }
        /// <summary>
        /// 在面板上的逐个LED点亮
        /// 协议版本号：2012-8-3
        /// 数据头：ML
        /// 命令：A
        /// 成功还回OK 失败 返回 ER
        /// </summary>
        /// <param name="ipAddress">ip地址</param>
        /// <param name="Address">地址</param>
        /// <param name="wronginfo">失败信息</param>
        /// <param name="color">颜色</param>
        /// <returns></returns>
        public bool LED_ON(string ipAddress, string Address, ref string wronginfo, string showtype = "3", string waynu = "0", string color = "7")
        {//Example: ASCII："91900ML703011B "$CR" (3路灯 点亮颜色7)
            // Frame layout: Address, Change20("04") = byte 36, the character "0", "ML", showtype
            // as given, waynu as two hex digits, color as given, then the LRC of everything before
            // it. showtype and color are copied as text without checks, so their length sets the
            // frame length.
            if (ClientHt.ContainsKey(ipAddress))
            {
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                //-------------------------------
                byte[] low20 = Change20("04");
                //-------------------
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Encoding.ASCII.GetBytes("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);

                smallbyte = Encoding.ASCII.GetBytes(showtype);
                bigbyte = CopyToBig(bigbyte, smallbyte);

                // waynu is parsed as decimal, so "10" becomes "0A"; non-numeric text throws
                // FormatException, which this method lets through to the caller.
                string str16 = Convert.ToInt64(waynu).ToString("X").PadLeft(2, '0');
                byte[] waynst = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, waynst);


                smallbyte = Encoding.ASCII.GetBytes(color);
                bigbyte = CopyToBig(bigbyte, smallbyte);


                // The LRC covers every byte built so far, address included; TcpClient then wraps
                // the whole array in 0x02 and 0x03.
                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                // True only when the device reply contains "OK"; otherwise wronginfo holds "no
                // return", "wrong return" or an exception message.
                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送
                return bl;
            }
            else
            {
                // An address with no stored client is reported with state "-1" and nothing is
                // sent.
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return false;
            }
        }
        /// <summary>
        /// 在面板上的逐个LED熄灭
        /// 协议版本号：2012-8-3
        /// 数据头：ML
        /// 命令：B
        /// 成功还回OK 失败 返回 ER
        /// </summary>
        /// <param name="ipAddress">ip地址</param>
        /// <param name="Address">地址</param>
        /// <param name="wronginfo">失败信息</param>
        /// <returns></returns>
        public bool LED_OFF(string ipAddress, string Address, ref string wronginfo, string waynu = "0")
        {
            // Same layout as LED_ON without the showtype and color fields and with command byte
            // Change20("05") = 37; waynu "3" gives a frame of Address, 37, "0", "ML", "03" and the
            // LRC.
            if (ClientHt.ContainsKey(ipAddress))
            {
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                //-------------------------------
                byte[] low20 = Change20("05");
                //-------------------
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Encoding.ASCII.GetBytes("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);

                string str16 = Convert.ToInt64(waynu).ToString("X").PadLeft(2, '0');
                byte[] waynst = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, waynst);

                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送
                return bl;
            }
            else
            {
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return false;
            }
        }
        /// <summary>
        /// 亮灯信号协议一定集合图案
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="Address">地址 例 19160</param>
        /// <param name="lightType">集合体协议类</param>
        /// <param name="wronginfo">返回信息</param>
        /// <returns>true:点亮成功  false:点亮失败</returns>
        public bool LED_By_One(string ipAddress, string Address, LightType lightType, ref string wronginfo)
        {
            // Header: Address, Change20("4A") = byte 106, then Change20("0") = byte 32 where
            // LED_ON uses the character "0", then "ML" and the mode "0"; four groups of nine
            // characters follow.
            if (ClientHt.ContainsKey(ipAddress))
            {
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                //-------------------------------
                byte[] low20 = Change20("4A");
                //-------------------
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Change20("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                //----------------------------
                smallbyte = Encoding.ASCII.GetBytes("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);

                //路号
                string str16 = Convert.ToInt64(lightType.X1Nu).ToString("X").PadLeft(2, '0');
                byte[] wayNutype = Encoding.ASCII.GetBytes(str16);
                //起始点
                str16 = Convert.ToInt64(lightType.X1BeganNu).ToString("X").PadLeft(3, '0');
                byte[] beganNutype = Encoding.ASCII.GetBytes(str16);
                // 结束点
                str16 = Convert.ToInt64(lightType.X1EndNu).ToString("X").PadLeft(3, '0');
                byte[] endNutype = Encoding.ASCII.GetBytes(str16);
                //颜色
                str16 = Convert.ToInt64(lightType.X1lightColor).ToString("X").PadLeft(1, '0');
                byte[] lightcol = Encoding.ASCII.GetBytes(str16);

                bigbyte = CopyToBig(bigbyte, wayNutype);
                bigbyte = CopyToBig(bigbyte, beganNutype);
                bigbyte = CopyToBig(bigbyte, endNutype);
                bigbyte = CopyToBig(bigbyte, lightcol);
                //----y1
                //路号
                str16 = Convert.ToInt64(lightType.Y1Nu).ToString("X").PadLeft(2, '0');
                wayNutype = Encoding.ASCII.GetBytes(str16);
                //起始点
                str16 = Convert.ToInt64(lightType.Y1BeganNu).ToString("X").PadLeft(3, '0');
                beganNutype = Encoding.ASCII.GetBytes(str16);
                // 结束点
                str16 = Convert.ToInt64(lightType.Y1EndNu).ToString("X").PadLeft(3, '0');
                endNutype = Encoding.ASCII.GetBytes(str16);

                //颜色
                str16 = Convert.ToInt64(lightType.Y1lightColor).ToString("X").PadLeft(1, '0');
                lightcol = Encoding.ASCII.GetBytes(str16);


                bigbyte = CopyToBig(bigbyte, wayNutype);
                bigbyte = CopyToBig(bigbyte, beganNutype);
                bigbyte = CopyToBig(bigbyte, endNutype);
                bigbyte = CopyToBig(bigbyte, lightcol);

                //------------------x2------
                //路号
                str16 = Convert.ToInt64(lightType.X2Nu).ToString("X").PadLeft(2, '0');
                wayNutype = Encoding.ASCII.GetBytes(str16);
                //起始点
                str16 = Convert.ToInt64(lightType.X2BeganNu).ToString("X").PadLeft(3, '0');
                beganNutype = Encoding.ASCII.GetBytes(str16);
                // 结束点
                str16 = Convert.ToInt64(lightType.X2EndNu).ToString("X").PadLeft(3, '0');
                endNutype = Encoding.ASCII.GetBytes(str16);
                //颜色
                str16 = Convert.ToInt64(lightType.X2lightColor).ToString("X").PadLeft(1, '0');
                lightcol = Encoding.ASCII.GetBytes(str16);


                bigbyte = CopyToBig(bigbyte, wayNutype);
                bigbyte = CopyToBig(bigbyte, beganNutype);
                bigbyte = CopyToBig(bigbyte, endNutype);
                bigbyte = CopyToBig(bigbyte, lightcol);

                //路号
                str16 = Convert.ToInt64(lightType.Y2Nu).ToString("X").PadLeft(2, '0');
                wayNutype = Encoding.ASCII.GetBytes(str16);
                //起始点
                str16 = Convert.ToInt64(lightType.Y2BeganNu).ToString("X").PadLeft(3, '0');
                beganNutype = Encoding.ASCII.GetBytes(str16);
                // 结束点
                str16 = Convert.ToInt64(lightType.Y2EndNu).ToString("X").PadLeft(3, '0');
                endNutype = Encoding.ASCII.GetBytes(str16);
                //颜色
                str16 = Convert.ToInt64(lightType.Y2lightColor).ToString("X").PadLeft(1, '0');
                lightcol = Encoding.ASCII.GetBytes(str16);

                bigbyte = CopyToBig(bigbyte, wayNutype);
                bigbyte = CopyToBig(bigbyte, beganNutype);
                bigbyte = CopyToBig(bigbyte, endNutype);
                bigbyte = CopyToBig(bigbyte, lightcol);

                // The LRC covers the header and all four groups.
                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送

                return bl;
            }
            else
            {
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return false;
            }
        }
        /// <summary>
        /// 亮灯信号协议逐点指定图案
        /// </summary>
        /// <param name="ipAddress">亮灯设备IP地址</param>
        /// <param name="Address">地址 例 19204</param>
        /// <param name="lightOneTypes">逐点协议类</param>
        /// <param name="wronginfo">返回信息</param>
        /// <returns>true:点亮成功  false:点亮失败</returns>
        public bool LED_By_light(string ipAddress, string Address, List<LightOneType> lightOneTypes, ref string wronginfo)
        {
            if (ClientHt.ContainsKey(ipAddress))
            {
                // The first pass counts LED numbers over all items before any other check, e.g.
                // "1,2,3" and "4" make 4; more than 900 returns false with no event and nothing
                // sent.
                int count = 0;
                foreach (LightOneType lot in lightOneTypes)
                {
                    // A null LightNu throws NullReferenceException here, before any frame is
                    // built.
                    string[] nust = lot.LightNu.Split(',');
                    count += nust.Length;
                }
                if (count > 900)//最大点亮900 8字节一组 头数据固定为9字节 8*900+9
                {
                    return false;
                }
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                //-------------------------------
                byte[] low20 = Change20("4A");
                //-------------------
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Change20("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                // Mode "1" follows the same Address, 106, 32, "ML" header that LED_By_One uses.
                smallbyte = Encoding.ASCII.GetBytes("1");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                foreach (LightOneType lot in lightOneTypes)
                {
                    // The pattern admits empty text and empty pieces such as "3,,5"; those pass
                    // this check, and Convert.ToInt64 then throws FormatException on the empty
                    // piece. A failing item ends the call with false even after earlier items were
                    // encoded, so nothing is sent.
                    Regex reg = new Regex(@"^[0-9,]*$");
                    if (!reg.Match(lot.LightNu).Success)
                    {
                        return false;
                    }

                    // Per item: way (2 hex), each LED number (4 hex), color (1 hex), brightness (1
                    // hex), that item's LED count (4 hex) and a newline.
                    string str16 = Convert.ToInt64(lot.WayNu).ToString("X").PadLeft(2, '0');
                    byte[] waynst = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, waynst);
                    string[] nust = lot.LightNu.Split(',');
                    int len = 0;
                    foreach (string nus in nust)
                    {
                        len++;
                        // Worked example: WayNu 3, LightNu "16,17", LightColor "1" and Brightness
                        // "15" give "03", "0010", "0011", "1", "F", "0002" and "\n".
                        str16 = Convert.ToInt64(nus).ToString("X").PadLeft(4, '0');
                        waynst = Encoding.ASCII.GetBytes(str16);
                        bigbyte = CopyToBig(bigbyte, waynst);
                    }
                    str16 = Convert.ToInt64(lot.LightColor).ToString("X").PadLeft(1, '0');
                    smallbyte = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, smallbyte);

                    str16 = Convert.ToInt64(lot.Brightness).ToString("X").PadLeft(1, '0');
                    smallbyte = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, smallbyte);

                    //加上长度
                    str16 = len.ToString("X").PadLeft(4, '0');
                    smallbyte = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, smallbyte);

                    //结尾
                    smallbyte = Encoding.ASCII.GetBytes("\n");
                    bigbyte = CopyToBig(bigbyte, smallbyte);
                }
                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送
                return bl;
            }
            else
            {
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return false;
            }
        }
        /// <summary>
        /// 亮灯信号协议逐段图案
        /// </summary>
        /// <param name="ipAddress">亮灯设备IP地址</param>
        /// <param name="Address">地址 例 19204</param>
        /// <param name="lightParagraph">逐段协议类</param>
        /// <param name="wronginfo">返回信息</param>
        /// <returns>true:点亮成功  false:点亮失败</returns>
        public bool LED_By_Paragraph(string ipAddress, string Address, List<LightParagraph> lightParagraph, ref string wronginfo)
        {
            if (ClientHt.ContainsKey(ipAddress))
            {
                // The limit applies to the number of LightParagraph items, not to the LEDs they
                // span; more than 900 returns false with no event.
                if (lightParagraph.Count > 900)//最大点亮900 8字节一组 头数据固定为9字节 8*900+9                
                {
                    return false;
                }
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                //-------------------------------
                byte[] low20 = Change20("4A");
                //-------------------
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Change20("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                // Mode "2" marks the per-segment pattern after the same header that LED_By_light
                // uses.
                smallbyte = Encoding.ASCII.GetBytes("2");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                string str16;
                byte[] waynst;
                foreach (LightParagraph lot in lightParagraph)
                {
                    // Each start and end number must be digits only, else the call gives false.
                    Regex reg = new Regex(@"^[0-9]+$");
                    // Regex.Match throws ArgumentNullException when either number is still null.
                    if (!reg.Match(lot.LightBeganNu).Success || !reg.Match(lot.LightEndNu).Success)
                    {
                        return false;
                    }

                    // Each segment is 12 characters: way (2 hex), start (4 hex), end (4 hex),
                    // color (1 hex), brightness (1 hex); WayNu 0, start "1", end "17", color "2"
                    // and brightness "3" give "00" "0001" "0011" "2" "3".
                    str16 = Convert.ToInt64(lot.WayNu).ToString("X").PadLeft(2, '0');
                    waynst = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, waynst);
                    str16 = Convert.ToInt64(lot.LightBeganNu).ToString("X").PadLeft(4, '0');
                    waynst = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, waynst);
                    str16 = Convert.ToInt64(lot.LightEndNu).ToString("X").PadLeft(4, '0');
                    waynst = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, waynst);
                    str16 = Convert.ToInt64(lot.LightColor).ToString("X").PadLeft(1, '0');
                    smallbyte = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, smallbyte);
                    str16 = Convert.ToInt64(lot.Brightness).ToString("X").PadLeft(1, '0');
                    smallbyte = Encoding.ASCII.GetBytes(str16);
                    bigbyte = CopyToBig(bigbyte, smallbyte);
                }
                //加上长度
                str16 = lightParagraph.Count.ToString("X").PadLeft(4, '0');
                smallbyte = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, smallbyte);
                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送

                return bl;
            }
            else
            {
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return false;
            }
        }
        /// <summary>
        /// 设置面板
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="Address">设备地址</param>
        /// <param name="rowcount">亮灯灯带数量</param>
        /// <param name="rowlightcount">每根亮灯灯带的LED数量</param>
        /// <param name="collightcount">每根导光灯带的LED数量</param>
        /// <param name="colcount">导光灯带数量</param>
        /// <param name="wronginfo"></param>
        /// <returns></returns>
        public bool LED_Config(string ipAddress, string Address, int rowcount, int rowlightcount, int colcount, int collightcount, ref string wronginfo)
        {
            if (ClientHt.ContainsKey(ipAddress))
            {
                // Example: 4 strips of 500 LEDs and 2 of 400 give 2800, under the limit. A total
                // of 3000 or more, or more than 18 strips together, returns false without an
                // event.
                int TCount = rowcount * rowlightcount + colcount * collightcount;
                if (TCount >= 3000)
                {
                    return false;
                }
                else if (rowcount + colcount > 18)
                {
                    return false;
                }
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                //-------------------------------
                byte[] low20 = Change20("06");
                //-------------------
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Change20("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);

                // Fields: rowcount (2 hex), rowlightcount (3 hex), colcount (2 hex), collightcount
                // (3 hex); the counts in the example above encode as "04" "1F4" "02" "190".
                string str16 = Convert.ToInt64(rowcount).ToString("X").PadLeft(2, '0');
                byte[] srt16byte = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, srt16byte);


                str16 = Convert.ToInt64(rowlightcount).ToString("X").PadLeft(3, '0');
                srt16byte = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, srt16byte);

                str16 = Convert.ToInt64(colcount).ToString("X").PadLeft(2, '0');
                srt16byte = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, srt16byte);

                str16 = Convert.ToInt64(collightcount).ToString("X").PadLeft(3, '0');
                // Encoding.Default and ASCII give the same bytes for hex digits, so this field is
                // encoded like the others.
                srt16byte = Encoding.Default.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, srt16byte);


                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送
                // The call returns only after a further 250 ms pause following the reply.
                Thread.Sleep(250);
                return bl;
            }
            else
            {
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return false;
            }
        }
        /// <summary>
        /// 设置路灯
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="Address">设备地址</param>
        /// <param name="waycount">路数</param>
        /// <param name="waylightcount">每路的LED数量</param>
        /// <param name="wronginfo"></param>
        /// <returns></returns>
        public bool LED_Way_Config(string ipAddress, string Address, int waycount, int waylightcount, ref string wronginfo)
        {
            if (ClientHt.ContainsKey(ipAddress))
            {
                // Here a total of exactly 3000 LEDs passes, while LED_Config rejects 3000; more
                // than 18 ways also returns false.
                int TCount = waycount * waylightcount;
                if (TCount > 3000)
                {
                    return false;
                }
                else if (waycount > 18)
                {
                    return false;
                }
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                //-------------------------------
                byte[] low20 = Change20("06");
                //-------------------
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Change20("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("1");
                bigbyte = CopyToBig(bigbyte, smallbyte);


                // waycount is two hex digits and waylightcount four, so 6 ways of 500 LEDs give
                // "06" "01F4".
                string str16 = Convert.ToInt64(waycount).ToString("X").PadLeft(2, '0');
                byte[] srt16byte = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, srt16byte);


                str16 = Convert.ToInt64(waylightcount).ToString("X").PadLeft(4, '0');
                srt16byte = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, srt16byte);


                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送
                Thread.Sleep(250);
                return bl;
            }
            else
            {
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return false;
            }
        }
        //实时开关灯指定路
        public bool Light_OFFON(string ipAddress, string Address, string offon, string lightIndex, ref string wronginfo)
        {
            // An unknown address returns false without raising retrunInfo, unlike the LED_
            // methods.
            if (ClientHt.ContainsKey(ipAddress))
            {

                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];

                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);

                // This frame has no "ML" and no "0" character: Address, Change20("2A") = byte 74,
                // Change20("0") = byte 32, lightIndex as two hex digits, offon as one hex digit,
                // then the LRC. lightIndex "5" with offon "1" gives "05" "1".
                byte[] low20 = Change20("2A");
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                low20 = Change20("0");
                bigbyte = CopyToBig(bigbyte, low20);

                string str16 = Convert.ToInt64(lightIndex).ToString("X").PadLeft(2, '0');
                byte[] srt16byte = Encoding.ASCII.GetBytes(str16);
                bigbyte = CopyToBig(bigbyte, srt16byte);

                // offon is parsed as decimal: "1" becomes "1" and "10" becomes "A".
                low20 = Encoding.ASCII.GetBytes(Convert.ToInt64(offon).ToString("X").PadLeft(1, '0'));

                bigbyte = CopyToBig(bigbyte, low20);

                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                bool bl = tc.SentServerInfo(bigbyte, ref wronginfo);//16进制发送

                return bl;
            }
            return false;
        }

        /// <summary>
        /// 返回亮灯信息
        /// </summary>
        /// <param name="Address"></param>
        /// <returns></returns>
        public string Get_SN(string ipAddress, string Address)
        {
            // Frame: Address, Change20("1C") = byte 60, "0", "ML" and the LRC. The reply text is
            // returned as received, or an empty string when no client is stored, the send fails or
            // nothing comes back.
            if (ClientHt.ContainsKey(ipAddress))
            {
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                byte[] low20 = Change20("1C");
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Encoding.ASCII.GetBytes("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);
                smallbyte = Encoding.ASCII.GetBytes("ML");
                bigbyte = CopyToBig(bigbyte, smallbyte);

                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                // SentRecServerInfo does not look for "OK", so any reply text, an error reply
                // included, is returned to the caller.
                string str = tc.SentRecServerInfo(bigbyte);//16进制发送
                Thread.Sleep(250);
                return str;
            }
            else
            {
                TcpClient_returnInfo(ipAddress, "-1", "wrong ipaddress");
                return string.Empty;
            }
        }
        /// <summary>
        /// 确认信号
        /// </summary>
        /// <param name="Address"></param>
        /// <returns></returns>
        public bool CheckState(string ipAddress, string Address)
        {
            // Frame: Address, Change20("1") = byte 33, "0" and the LRC, with no "ML". Any
            // non-empty reply counts as true, whatever it says; an unknown address returns false
            // with no event.
            if (ClientHt.ContainsKey(ipAddress))
            {
                byte[] Addressbyte = Encoding.ASCII.GetBytes(Address);
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                byte[] low20 = Change20("1");
                byte[] bigbyte = CopyToBig(Addressbyte, low20);
                byte[] smallbyte = Encoding.ASCII.GetBytes("0");
                bigbyte = CopyToBig(bigbyte, smallbyte);


                byte[] lrcbyte = LRC(bigbyte);
                bigbyte = CopyToBig(bigbyte, lrcbyte);

                string str = tc.SentRecServerInfo(bigbyte);//16进制发送
                Thread.Sleep(250);
                if (str != string.Empty)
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
        /// <summary>
        /// 心跳 一分钟发送一次
        /// </summary>
        /// <param name="ip"></param>
        private void XTCMD(object ip)
        {
            // Runs on the thread started by Connect, with the IP text as its argument.
            string ipAddress = ip.ToString();
            if (ClientHt.ContainsKey(ipAddress))
            {
                TcpComm.TcpClient tc = (TcpComm.TcpClient)ClientHt[ipAddress];
                // Hashtable returns null for a missing key, and this comparison is by reference,
                // so the loop ends after DisConnect removes the entry or after a new client is
                // stored under the same address; either is noticed only when the minute's sleep
                // ends.
                while (ClientHt[ipAddress] == tc)
                {
                    // The heartbeat is the text "EPOST" wrapped by TcpClient in 0x02 and 0x03,
                    // with no address, command byte or LRC, and no reply is read.
                    byte[] smallbyte = Encoding.ASCII.GetBytes("EPOST");
                    tc.SentServerXTInfo(smallbyte);
                    Thread.Sleep(60 * 1000);//1分钟
                }
            }
        }
        #region internal utility
        /// <summary>
        /// 连接 小的字节自动解析数据 到大的数据上
        /// </summary>
        /// <param name="bBig"></param>
        /// <param name="bSmall"></param>
        /// <returns></returns>
        private byte[] CopyToBig(byte[] bBig, byte[] bSmall)
        {
            // Returns a new array of bBig followed by bSmall, e.g. {1,2} and {3} give {1,2,3}; the
            // inputs are left unchanged. Each field appended to a frame allocates and copies the
            // whole frame again.
            byte[] btest = new byte[bBig.Length + bSmall.Length];
            Buffer.BlockCopy(bBig, 0, btest, 0, bBig.Length);
            Buffer.BlockCopy(bSmall, 0, btest, bBig.Length, bSmall.Length);
            return btest;
        }
        /// <summary>
        /// Ascii X+20 转换
        /// </summary>
        /// <param name="string_data"></param>
        /// <returns></returns>
        private byte[] Change20(string string_data)
        {
            // The text is read as hex and 32 is added to give one byte: "04" gives 36, "4A" gives
            // 106 and "0" gives 32. Hex values above DF exceed 255, and Convert.ToByte then throws
            // OverflowException.
            return new Byte[] { Convert.ToByte(Convert.ToInt32(string_data, 16) + 32) };
        }
        /// <summary>
        /// LRC（纵向冗余校验码）
        /// 结果取反加1
        /// </summary>
        /// <param name="string_data"></param>
        /// <returns></returns>
        private byte[] LRC(byte[] string_data)
        {
            // lrc is the plain sum of all bytes; the result is 256 minus that sum in hex, keeping
            // only the last two characters when longer.
            int lrc = 0;
            string temp = string.Empty;
            foreach (byte item in string_data)
            {
                lrc += item;
            }
            // Example: a sum of 99 gives 157, "9D". A sum above 256 makes the value negative, and
            // int hex formatting gives eight two's-complement digits: a sum of 744 gives
            // "FFFFFD18", cut to "18". A sum of 0 gives "100", cut to "00"; a result from 0 to 15
            // stays a single digit, so a sum of 250 gives "6".
            temp = ((0xFF - lrc) + 1).ToString("X");
            if (temp.Length > 2)
            {
                temp = temp.Substring(temp.Length - 2, 2);
            }
            // The hex digits become one byte each and end the frame as its last one or two
            // characters.
            return Encoding.Default.GetBytes(temp);
        }
        /// <summary>
        /// ascii转换为十进制编码字符串
        /// </summary>
        /// <param name="string_data">字符串</param>
        /// <returns></returns>
        private string Str2ASCII(string string_data)
        {
            // Concatenates each character's decimal byte value, so "AB" gives "6566"; characters
            // outside ASCII become "63" through the encoder's '?' replacement, and empty input
            // returns null because nothing is appended.
            byte[] byteArray = Encoding.ASCII.GetBytes(string_data);
            string strResult = null;
            for (int i = 0; i < byteArray.Length; ++i)
            {
                int val = byteArray[i];
                strResult += Convert.ToString(val);
            }
            return strResult;
        }
        #endregion
    }

}
