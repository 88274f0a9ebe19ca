using System;
using System.Text;
using System.Threading;
using System.ComponentModel;

namespace IBM.Selnetec.Interop
{
	/// <summary>
	/// Represents a cluster group.
	/// </summary>
	public class ClusterGroup : IDisposable
	{
		private Cluster cluster;
		private ClusterGroupHandle handle;
		private string groupName;
		private bool disposed = false;

		// For existing group
		internal ClusterGroup(Cluster _cluster, string _groupName)
		{
			cluster = _cluster;
			groupName = _groupName;
			handle = Win32.OpenClusterGroup(cluster.Handle, groupName);
			if (handle.IsInvalid)
				throw new Win32Exception();
		}

		// For new group
		internal ClusterGroup(Cluster _cluster, ClusterGroupHandle _groupHandle, string _groupName)
		{
			cluster = _cluster;
			handle = _groupHandle;
			groupName = _groupName;
		}

		~ClusterGroup()
		{
			Dispose(false);
		}

		internal ClusterGroupHandle Handle
		{
			get
			{
				return handle;
			}
		}

		/// <summary>
		/// Gets the name of the cluster group.
		/// </summary>
		/// <value>The name of the cluster group.</value>
		public string Name
		{
			get
			{
				return groupName;
			}
		}

		/// <summary>
		/// Gets the state of the cluster group.
		/// </summary>
		/// <value>The state of the cluster group.</value>
		/// <exception cref="ObjectDisposedException"/>
		public ClusterGroupState State
		{
			get
			{
				return GetGroupState();
			}
		}

		/// <summary>
		/// Gets the cluster node that owns cluster group.
		/// </summary>
		/// <value>The cluster node that owns cluster group.</value>
		/// <exception cref="ObjectDisposedException"/>
		public string NodeName
		{
			get
			{
				return GetGroupNodeName();
			}
		}

		/// <summary>
		/// Brings cluster group online.
		/// </summary>
		/// <returns>The state of the cluster group.</returns>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterGroupState Online()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			uint success = Win32.OnlineClusterGroup(handle, new ClusterNodeHandle());
			// 997 means the operation continues in the background. The loop polls every 100 ms,
			// with no time limit, until the state leaves Pending. The returned state may be a
			// failed state rather than online.
			if (success == 997) // ERROR_IO_PENDING
			{
				while (State == ClusterGroupState.Pending)
					Thread.Sleep(100);
			}
			else if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);

			return State;
		}

		/// <summary>
		/// Brings cluster group offline.
		/// </summary>
		/// <returns>The state of the cluster group.</returns>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterGroupState Offline()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			uint success = Win32.OfflineClusterGroup(handle);
			// Same polling as Online: no time limit, and whatever state follows Pending is
			// returned.
			if (success == 997) // ERROR_IO_PENDING
			{
				while (State == ClusterGroupState.Pending)
					Thread.Sleep(100);
			}
			else if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);

			return State;
		}

		/// <summary>
		/// Moves cluster group to the specified cluster node.
		/// </summary>
		/// <returns>The state of the cluster group.</returns>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterGroupState Move(ClusterNode _node)
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			// _node must be non-null and not disposed, because its handle is read without a check.
			uint success = Win32.MoveClusterGroup(handle, _node.Handle);
			if (success == 997) // ERROR_IO_PENDING
			{
				while (State == ClusterGroupState.Pending)
					Thread.Sleep(100);
			}
			else if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);

			return State;
		}

		/// <summary>
		/// Removes the group from the cluster.
		/// </summary>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public void Delete()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			// Deleting the group does not dispose this object; the handle stays open until
			// Dispose.
			uint success = Win32.DeleteClusterGroup(handle);
			if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);
		}

		/// <summary>
		/// Creates a new cluster resource.
		/// </summary>
		/// <param name="_name">Resource name.</param>
		/// <param name="_type">Resource type.</param>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterResource CreateResource(string _name, string _type)
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			// The new resource is tracked by the owning Cluster, not by this group. It lives until
			// that Cluster is disposed or its Resources list is read again.
			ClusterResourceHandle resourceHandle = Win32.CreateClusterResource(handle, _name, _type, ClusterResourceCreate.DefaultMonitor);
			if (resourceHandle.IsInvalid)
				throw new Win32Exception();

			ClusterResource resource = new ClusterResource(cluster, resourceHandle, _name);
			cluster.TrackObject(resource);

			return resource;
		}

		/// <summary>
		/// Opens the existing cluster resource.
		/// </summary>
		/// <param name="_name">Resource name.</param>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterResource OpenResource(string _name)
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			// The resource is opened through the cluster handle, so a resource in any group can be
			// opened by name, not only one in this group.
			ClusterResourceHandle resourceHandle = Win32.OpenClusterResource(cluster.Handle, _name);
			if (resourceHandle.IsInvalid)
				throw new Win32Exception();

			ClusterResource resource = new ClusterResource(cluster, resourceHandle, _name);
			cluster.TrackObject(resource);

			return resource;
		}

		/// <summary>
		/// Terminates the connection to the cluster group.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Terminates the connection to the cluster group.
		/// Implements IDisposable.Dispose.
		/// </summary>
		/// <remarks>
		/// Calling Dispose allows the resources used by this <c>ClusterGroup</c> object to be
		/// recaptured. Otherwise, they will remain allocated until garbage collection
		/// occurs.
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private ClusterGroupState GetGroupState()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			ClusterGroupState state;
			uint nameLength = 0;
			// The buffer is null and the length is zero, so only the returned state is used.
			state = Win32.GetClusterGroupState(handle, null, ref nameLength);

			return state;
		}

		private string GetGroupNodeName()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterGroup");

			StringBuilder sb;
			uint nameLength = 0;

			// Get string length first
			sb = new StringBuilder((int)nameLength);
			Win32.GetClusterGroupState(handle, sb, ref nameLength);

			// Pull the trick that the required trailing \0 is included in the reported length
			nameLength += 2;
			// For a reported length of 5, the builder gets capacity 7.
			sb = new StringBuilder((int)nameLength);

			Win32.GetClusterGroupState(handle, sb, ref nameLength);

			return sb.ToString().TrimEnd('\0'); // remove trailing \0
		}

		private void Dispose(bool managed)
		{
			if (!disposed)
			{
				if (managed)
				{
					handle.Dispose();
				}

				disposed = true;
			}
		}
	}
}
