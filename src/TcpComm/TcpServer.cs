using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LightContrl.TcpComm
{
    /// <summary>
    /// 基于Tcp/Ip协议
    /// </summary>
    public class TcpServer
    {
        //定义接收的数据全局变量
        public static string str;
        //客户端监听信息
        public static string clientwronginfo;
        //接收数据的线程
        private Thread threadWatch = null;
        //监听套接字，用于监听客户端发送过来的连接，只用来监听并不发送或者接收数据
        private Socket socketWatch = null;
        //在网络通讯的两端分别有两个SOCKET进程，一个用来传送出去一个用来接收进来，所以这些进程又叫双工传输进程，这里就是为这个而定义的
        //需要用到中转的客户端套接字，作用就是和真正的客户端打交道
        //主要是为了随时响应其它客户端，不能一直让while循环一直监听数据
        //key 是端口号  值是客户端的套接字
        private Dictionary<string, Socket> dict = new Dictionary<string, Socket>();
        //用来接收客户端的发送的数据的线程集合
        private Dictionary<string, Thread> dictThread = new Dictionary<string, Thread>();

        //从配置文件读取本机ip地址和端口，修改了不用再来编译
        private string ipaddress = ConfigurationManager.AppSettings["tcpserverip"].ToString();
        private string port = ConfigurationManager.AppSettings["tcpport"].ToString();
        public event delegateRun TcpRecInfo;
        public delegate void delegateRun(string ip, string recinfo);
        /// <summary>
        /// Binds the configured address and port, then starts the background accept thread. A bind
        /// failure returns false with the message in wronginfo. Parse errors in the configured
        /// values occur before the try and reach the caller.
        /// </summary>
        public bool BeginListen(ref string wronginfo)
        {
            //定义一个套接字监听  参数 （IP4寻址协议，流式连接，TCP协议）
            socketWatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //解析配置中的IP地址
            IPAddress ip = IPAddress.Parse(ipaddress);
            //将获取的ip地址和端口号绑定到网络节点endpoint上
            IPEndPoint point = new IPEndPoint(ip, int.Parse(port));
            //监听绑定的网络节点
            try
            {
                socketWatch.Bind(point);
            }
            catch (SocketException ex)
            {
                wronginfo = "异常：" + ex.Message;
                socketWatch.Close();
                return false;
            }

            //将套接字的监听队列长度限制为10
            socketWatch.Listen(10);
            //创建一个监听线程
            threadWatch = new Thread(WatchConnecting);

            threadWatch.IsBackground = true; //后台线程
            threadWatch.Start();
            wronginfo = "服务器启动监听成功！";
            return true;
        }

        /// <summary>
        /// 监听客户端连接的方法
        /// </summary>
        private void WatchConnecting()
        {
            //持续不断的监听客户端发过来的请求
            while (true)
            {
                Socket sokConnection = socketWatch.Accept();
                str = sokConnection.RemoteEndPoint.ToString();
                // Dictionary.Add throws if the same endpoint text is already a key, so each key
                // must be unique while its entry is present. The receive threads remove entries
                // under the same lock, so a client gone at once is removed after it is added.
                lock (dict)
                {
                    dict.Add(sokConnection.RemoteEndPoint.ToString(), sokConnection);
                    clientwronginfo = "客户端连接成功！";
                    //创建一个通讯线程
                    Thread thr = new Thread(RecMsg);
                    thr.IsBackground = true;//设置线程为后台线程
                    thr.Start(sokConnection);//启动线程
                    dictThread.Add(sokConnection.RemoteEndPoint.ToString(), thr);
                }

            }
        }

        /// <summary>
        /// 接收客户端发送的数据
        /// </summary>
        /// <param name="sokConnectionparn"></param>
        void RecMsg(object sokConnectionparn)
        {
            Socket socketSever = sokConnectionparn as Socket;
            while (true)
            {
                //定义一个缓冲区，存放信息
                byte[] arrmsgRec = new byte[1024 * 1024 * 2];
                // The -1 is only kept when Receive throws, and both catch blocks leave the loop
                // before it is read.
                int length = -1;
                //将接收到的信息存入缓冲区
                //将返回已接收到的字节数。
                try
                {
                    length = socketSever.Receive(arrmsgRec);
                }
                catch (SocketException ex)
                {
                    clientwronginfo = "异常：" + ex.Message;
                    lock (dict)
                    {
                        dict.Remove(socketSever.RemoteEndPoint.ToString());
                        dictThread.Remove(socketSever.RemoteEndPoint.ToString());
                    }
                    break;
                }
                catch (Exception ex)
                {
                    clientwronginfo = "异常：" + ex.Message;
                    lock (dict)
                    {
                        dict.Remove(socketSever.RemoteEndPoint.ToString());
                        dictThread.Remove(socketSever.RemoteEndPoint.ToString());
                    }
                    //退出循环
                    break;
                }
                //客户端已断开连接
                if (length <= 0)
                {
                    // Receive returning 0 means the peer closed the connection, so this client's
                    // entries are dropped, its socket is closed and its thread ends.
                    lock (dict)
                    {
                        dict.Remove(socketSever.RemoteEndPoint.ToString());
                        dictThread.Remove(socketSever.RemoteEndPoint.ToString());
                    }
                    break;
                }
                // A message whose first byte is zero raises no event. Only the bytes actually
                // received are decoded, not the whole 2 MB buffer.
                if (arrmsgRec[0] != 0)
                {
                    string strMsg = Encoding.UTF8.GetString(arrmsgRec, 0, length);
                    RecInfo(socketSever.RemoteEndPoint.ToString(), strMsg);
                }

            }
            socketSever.Close();
        }


        /// <summary>
        /// 接收发来的数据
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="recinfo"></param>
        public void RecInfo(string ip, string recinfo)
        {
            // This runs on the client's receive thread; with no subscriber the message is dropped.
            TcpRecInfo?.Invoke(ip, recinfo);
        }

    }
}
