/*
 * Tracks the local network setup and checks whether ports are taken. It caches the IPv4 address,
 * mask, MAC address and interface name of the first usable Ethernet or Wi-Fi interface that has a
 * non-zero gateway. It also lists every IPv4 address on all up interfaces, and tests whether a
 * port is held by any TCP connection, TCP listener or UDP listener. NetworkListenerInit subscribes
 * to address-change events, and each event clears and rebuilds the cache. The cached dictionary is
 * shared static state, guarded by one static mutex in NetworkListenerInit, ResetNetwork and
 * GetLocalIp.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Linq;



namespace RecordServer.Utils
{
    internal class NetworkUtil : IDisposable
    {
        /// <summary>
        /// Null until built, or when no interface qualified; otherwise it holds the keys "ip",
        /// "mask", "mac" and "routes".
        /// </summary>
        static Dictionary<string, string> netInfo = null;
        /// <summary>
        /// Serializes rebuilds and reads of netInfo, because the address-change handler may run on
        /// a different thread from callers.
        /// </summary>
        static Mutex mutex = new Mutex();
        public static void NetworkListenerInit()
        {
            // Subscribing before the first build means a change during that build still queues a
            // rebuild, which waits on the mutex.
            NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
            mutex.WaitOne();
            GetNetInfo();
            mutex.ReleaseMutex();
        }
        private static void NetworkAddressChanged(object sender, EventArgs e)
        {
            ResetNetwork();
        }

        public static bool PortInUse(int port)
        {
            //获取本地计算机的网络连接和通信统计数据的信息
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            //返回本地计算机上的所有Tcp监听程序
            IPEndPoint[] ipsTcp = ipGlobalProperties.GetActiveTcpListeners();
            //返回本地计算机上的所有UDP监听程序
            IPEndPoint[] ipsUdp = ipGlobalProperties.GetActiveUdpListeners();
            //返回本地计算机上的Internet协议版本4(IPV4 传输控制协议(TCP)连接的信息。
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            foreach (TcpConnectionInformation tcpi in tcpConnInfoArray)
            {
                if (tcpi.LocalEndPoint.Port == port)
                    return true;
            }
            foreach (IPEndPoint tcpi in ipsTcp)
            {
                if (tcpi.Port == port)
                    return true;
            }
            foreach (IPEndPoint udpi in ipsUdp)
            {
                if (udpi.Port == port)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// GetNetInfo only scans when netInfo is null, so nulling it here is what forces a fresh
        /// lookup.
        /// </summary>
        public static void ResetNetwork()
        {
            mutex.WaitOne();
            if (netInfo != null)
            {
                netInfo.Clear();
                netInfo = null;
            }

            GetNetInfo();
            mutex.ReleaseMutex();
        }
        static Dictionary<string, string> GetNetInfo()
        {
            if (netInfo == null)
            {
                foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
                {
                    GatewayIPAddressInformation addr = item.GetIPProperties().GatewayAddresses.FirstOrDefault();
                    if (addr != null && !addr.Address.ToString().Equals("0.0.0.0"))
                    {
                        if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            if (item.OperationalStatus == OperationalStatus.Up)
                            {
                                foreach (var ip in item.GetIPProperties().UnicastAddresses)
                                {
                                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        netInfo = new Dictionary<string, string>();
                                        netInfo.Add("ip", ip.Address.ToString());
                                        netInfo.Add("mask", ip.IPv4Mask.ToString());
                                        // PhysicalAddress.ToString gives hex digits with no
                                        // separators.
                                        netInfo.Add("mac", item.GetPhysicalAddress().ToString());
                                        //使用网卡名称位置路由
                                        netInfo.Add("routes", item.Name);
                                        return netInfo;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return netInfo;
        }
        /// <summary>
        /// Returns null when no interface qualified.
        /// </summary>
        public static string GetLocalIp()
        {
            string ipstr = null;
            mutex.WaitOne();
            Dictionary<string, string> netInfo = GetNetInfo();
            if (netInfo != null)
                ipstr = netInfo["ip"];
            mutex.ReleaseMutex();

            return ipstr;
        }
        #region IDisposable Support
        /// <summary>
        /// Disposes the mutex that every static member of the class shares.
        /// </summary>
        public void Dispose()
        {
            if (mutex != null)
            {
                mutex.Dispose();
            }
        }
        #endregion
        /// <summary>
        /// Unlike GetNetInfo, there is no gateway or type filter and no caching or locking, so
        /// every up interface contributes its IPv4 addresses.
        /// </summary>
        public static List<string> GetAllIP()
        {
            var ip = new List<string>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up))
            {
                var properties = adapter.GetIPProperties();
                var addresses = properties.UnicastAddresses;
                if (addresses.Count > 0)
                {
                    //for each current address
                    foreach (var addr in addresses)
                    {
                        if (addr.Address.AddressFamily ==
                                AddressFamily.InterNetwork)
                        {
                            ip.Add(addr.Address.ToString());
                        }
                    }
                }
            }
            return ip;
        }
    }
}
