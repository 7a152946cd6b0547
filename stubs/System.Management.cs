// Stand-in for WMI (System.Management), which answers only on Windows: Win32_NetworkAdapterConfiguration
// gives one instance a network interface of this machine, loopback left out, through System.Net.NetworkInformation.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
	public class ManagementClass
	{
		private readonly string path;

		public ManagementClass(string path)
		{
			this.path = path;
		}

		public ManagementObjectCollection GetInstances()
		{
			if (path != "Win32_NetworkAdapterConfiguration")
				throw new ArgumentException("Invalid class " + path);
			List<ManagementObject> instances = new List<ManagementObject>();
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					continue;
				ManagementObject mo = new ManagementObject();
				mo.Properties["IPEnabled"] = nic.OperationalStatus == OperationalStatus.Up
					&& nic.GetIPProperties().UnicastAddresses.Count > 0;
				// An adapter with no hardware address gives an empty string here, where WMI gives
				// null for MacAddress.
				mo.Properties["MacAddress"] = string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
				instances.Add(mo);
			}
			return new ManagementObjectCollection(instances);
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly List<ManagementObject> instances;

		internal ManagementObjectCollection(List<ManagementObject> instances)
		{
			this.instances = instances;
		}

		public IEnumerator GetEnumerator()
		{
			return instances.GetEnumerator();
		}
	}

	public class ManagementObject : IDisposable
	{
		internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

		public object this[string propertyName]
		{
			// An unknown property name throws KeyNotFoundException in this stub, where
			// System.Management throws ManagementException.
			get { return Properties[propertyName]; }
		}

		public void Dispose()
		{
		}
	}
}
