using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Configuration.Utils
{
	public static class ComputerUtils
	{
		/// <summary>
		/// The first IPv4 address of an interface that is up and is not the loopback; the loopback
		/// address when the machine has no other.
		/// </summary>
		public static string LocalIp4Address
		{
			get
			{
				var address = NetworkInterface.GetAllNetworkInterfaces()
					.Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					.SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
					.Select(unicast => unicast.Address)
					.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip));

				return (address ?? IPAddress.Loopback).ToString();
			}
		}
	}
}
