/*
 * Small network helpers: a reachability check by ICMP ping and a lookup of this machine's first
 * non-loopback IPv4 address.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BIMS_GlobalHelper.GHelper_NetBase
{
    public static class NetBaseHelper
    {
        /// <summary>
        /// Ping 指定地址，timeout 为超时毫秒数
        /// </summary>
        public static bool PingIP(string ip, int timeout)
        {
            // Any exception, such as an unresolvable host name, is logged and reported as
            // unreachable; every non-Success reply status also returns false.
            try
            {
                using (Ping ping = new Ping())
                    return ping.Send(ip, timeout).Status == IPStatus.Success;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Ping {0} 失败：{1}", ip, ex);
                return false;
            }
        }

        /// <summary>
        /// 本机的IPv4地址
        /// </summary>
        public static string SeekIPV4()
        {
            // Takes the first match in DNS order, so with several adapters the result depends on
            // that order; First throws InvalidOperationException when none exists.
            return Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)).ToString();
        }
    }
}
