using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace IBM.Selnetec.Interop
{
	/// <summary>
	/// Represents a cluster resource.
	/// </summary>
	public class ClusterResource : IDisposable
	{
		private const string GenericServiceType = "Generic Service";
		private const string ServiceNameProperty = "ServiceName";

		private Cluster cluster;
		private ClusterResourceHandle handle;
		private string resourceName;
		private bool disposed = false;

		// For existing resource
		internal ClusterResource(Cluster _cluster, string _resourceName)
		{
			cluster = _cluster;
			resourceName = _resourceName;
			handle = Win32.OpenClusterResource(cluster.Handle, resourceName);
			if (handle.IsInvalid)
				throw new Win32Exception();
		}

		// For new resource
		internal ClusterResource(Cluster _cluster, ClusterResourceHandle _resourceHandle, string _resourceName)
		{
			cluster = _cluster;
			handle = _resourceHandle;
			resourceName = _resourceName;
		}

		~ClusterResource()
		{
			Dispose(false);
		}

		internal ClusterResourceHandle Handle
		{
			get
			{
				return handle;
			}
		}

		/// <summary>
		/// Gets the name of the cluster resource.
		/// </summary>
		/// <value>The name of the cluster resource.</value>
		public string Name
		{
			get
			{
				return resourceName;
			}
		}

		/// <summary>
		/// Gets the state of the cluster resource.
		/// </summary>
		/// <value>The state of the cluster resource.</value>
		/// <exception cref="ObjectDisposedException"/>
		public ClusterResourceState State
		{
			get
			{
				return GetResourceState();
			}
		}

		/// <summary>
		/// Gets the type of the cluster resource.
		/// </summary>
		/// <value>The type of the cluster resource.</value>
		/// <exception cref="ObjectDisposedException"/>
		public string Type
		{
			get
			{
				return GetResourceType();
			}
		}

		/// <summary>
		/// Gets the resource group name.
		/// </summary>
		/// <value>The resource group name.</value>
		/// <exception cref="ObjectDisposedException"/>
		public string GroupName
		{
			get
			{
				return GetGroupName();
			}
		}

		/// <summary>
		/// Gets the cluster node that owns cluster resource.
		/// </summary>
		/// <value>The cluster node that owns cluster resource.</value>
		/// <exception cref="ObjectDisposedException"/>
		public string NodeName
		{
			get
			{
				return GetNodeName();
			}
		}

		/// <summary>
		/// Gets the name of a network the resource is in. A network must be registered with the cluster.
		/// </summary>
		/// <value>The network name.</value>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public string NetworkName
		{
			get
			{
				return GetNetworkName();
			}
		}

		/// <summary>
		/// Registers a registry subkey with a generic service resource and
		/// directs the cluster service to restore the specified key from the cluster hive for the specified resource.
		/// </summary>
		/// <param name="_registryKey">Registry subkey to backup.</param>
		/// <exception cref="ObjectDisposedException"/>
		public void Checkpoint(string _registryKey)
		{
			Checkpoint(new string[] {_registryKey});
		}

		/// <summary>
		/// Same as Checkpoint(string _registryKey) but for multiple registry subkeys.
		/// </summary>
		/// <param name="_registryKeys">Registry subkeys to backup.</param>
		/// <exception cref="ObjectDisposedException"/>
		public void Checkpoint(string[] _registryKeys)
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			// Type is queried from the cluster on every call. For any type other than Generic
			// Service, the method does nothing and does not throw.
			if (Type == GenericServiceType)
			{
				// One control call is made per key, in array order.
				for (int i = 0; i < _registryKeys.Length; i++)
					Win32.ClusterResourceControl(handle, new ClusterNodeHandle(), ClusterResourceCode.AddRegistryCheckpoint, _registryKeys[i]);
			}
		}

		/// <summary>
		/// Configures service name, associated with the resource. This method is only supported for Generic Service resource.
		/// </summary>
		/// <param name="_serviceName">Generic service name.</param>
		/// <exception cref="ObjectDisposedException"/>
		public void ServiceName(string _serviceName)
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			// For any type other than Generic Service, this method does nothing and does not
			// throw.
			if (Type == GenericServiceType)
			{
				// Only the ServiceName private property is written, and it holds the single given
				// name.
				ClusterPropertyList properties = new ClusterPropertyList(new ClusterProperty[] {
																									new ClusterProperty(ServiceNameProperty, ClusterPropertySyntaxType.ListValueSz, new object[] {_serviceName})});
				Win32.ClusterResourceControl(handle, new ClusterNodeHandle(), ClusterResourceCode.SetPrivateProperties, properties);
			}
		}

		/// <summary>
		/// Brings cluster resource online.
		/// </summary>
		/// <returns>The state of the cluster resource.</returns>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterResourceState Online()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			ClusterResourceState state;
			uint success = Win32.OnlineClusterResource(handle);
			// The loop polls every 100 ms, with no time limit, while the state is Pending or
			// OnlinePending. Whatever state follows is returned, which may be a failed state.
			if (success == 997) // ERROR_IO_PENDING
			{
				state = State;
				while (state == ClusterResourceState.Pending || state == ClusterResourceState.OnlinePending)
				{
					System.Threading.Thread.Sleep(100);
					state = State;
				}
			}
			else if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);

			return State;
		}

		/// <summary>
		/// Brings cluster resource offline.
		/// </summary>
		/// <returns>The state of the cluster resource.</returns>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterResourceState Offline()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			ClusterResourceState state;
			uint success = Win32.OfflineClusterResource(handle);
			// The loop waits only through Pending and OfflinePending, with the same unlimited 100
			// ms polling.
			if (success == 997) // ERROR_IO_PENDING
			{
				state = State;
				while (state == ClusterResourceState.Pending || state == ClusterResourceState.OfflinePending)
				{
					System.Threading.Thread.Sleep(100);
					state = State;
				}
			}
			else if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);

			return State;
		}

		/// <summary>
		/// Removes the resource from the cluster. 
		/// </summary>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public void Delete()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			uint success = Win32.DeleteClusterResource(handle);
			if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);
		}

		/// <summary>
		/// Terminates the connection to the cluster resource.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Terminates the connection to the cluster resource.
		/// Implements IDisposable.Dispose.
		/// </summary>
		/// <remarks>
		/// Calling Dispose allows the resources used by this <c>ClusterResource</c> object to be
		/// recaptured. Otherwise, they will remain allocated until garbage collection
		/// occurs.
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private ClusterResourceState GetResourceState()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			ClusterResourceState state;
			uint nameLength = 0;
			uint hostNameLength = 0;

			// Both buffers are null and both lengths are zero, so only the returned state is used.
			state = Win32.GetClusterResourceState(handle, null, ref nameLength, null, ref hostNameLength);

			return state;
		}

		private string GetResourceType()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			string buffer;
			// Each read of Type makes a separate control call to the cluster.
			Win32.ClusterResourceControl(handle, new ClusterNodeHandle(), ClusterResourceCode.GetResourceType, out buffer);

			return buffer.TrimEnd('\0'); // remove trailing \0
		}

		private string GetGroupName()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			StringBuilder sb;
			uint nameLength = 0;
			uint hostNameLength = 0;

			// Get string length first
			sb = new StringBuilder((int)hostNameLength);
			// The group name comes back through the last buffer and length pair, so the node name
			// pair is left null.
			Win32.GetClusterResourceState(handle, null, ref nameLength, sb, ref hostNameLength);

			// Pull the trick that the required trailing \0 is included in the reported length
			hostNameLength += 2;
			sb = new StringBuilder((int)hostNameLength);

			Win32.GetClusterResourceState(handle, null, ref nameLength, sb, ref hostNameLength);

			return sb.ToString().TrimEnd('\0'); // remove trailing \0
		}

		private string GetNodeName()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			StringBuilder sb;
			uint nameLength = 0;
			uint hostNameLength = 0;

			// Get string length first
			sb = new StringBuilder((int)nameLength);
			// The owning node's name comes back through the first buffer and length pair, so the
			// group pair is left null.
			Win32.GetClusterResourceState(handle, sb, ref nameLength, null, ref hostNameLength);

			// Pull the trick that the required trailing \0 is included in the reported length
			nameLength += 2;
			sb = new StringBuilder((int)nameLength);

			Win32.GetClusterResourceState(handle, sb, ref nameLength, null, ref hostNameLength);

			return sb.ToString().TrimEnd('\0'); // remove trailing \0
		}

		private string GetNetworkName()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterResource");

			StringBuilder sb;
			uint nameLength = 1; // minimum value to consider there is a network name, will be reported
			// as a length we need to allocate to accommodate network name

			// Get string length first
			sb = new StringBuilder((int)nameLength);
			bool success = Win32.GetClusterResourceNetworkName(handle, sb, ref nameLength);
			// 234 is the expected result when the one-character buffer is too small. Any other
			// failure is raised.
			if (!success && Marshal.GetLastWin32Error() != 234) // ERROR_MORE_DATA
				throw new Win32Exception();

			// Pull the trick that the required trailing \0 is included in the reported length
			nameLength += 2;
			// For a reported length of 10, the second buffer gets capacity 12.
			sb = new StringBuilder((int)nameLength);

			success = Win32.GetClusterResourceNetworkName(handle, sb, ref nameLength);
			if (!success)
				throw new Win32Exception();

			return sb.ToString().TrimEnd('\0'); // remove trailing \0
		}

		private void Dispose(bool managed)
		{
			if (!disposed)
			{
				// On the finalizer path the handle is left to its own finalization.
				if (managed)
				{
					handle.Dispose();
				}

				disposed = true;
			}
		}
	}
}
