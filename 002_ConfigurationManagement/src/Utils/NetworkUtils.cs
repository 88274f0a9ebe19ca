using System.Linq;
using System.Net.NetworkInformation;

namespace Configuration.Utils
{
    public static class NetworkUtils
    {
        /// <summary>
        /// True when some program of this machine listens on the TCP port.
        /// </summary>
        public static bool IsTcpPortOccupied(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port);
        }
    }
}
