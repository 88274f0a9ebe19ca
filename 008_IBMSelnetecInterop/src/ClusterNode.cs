using System;
using System.Text;
using System.ComponentModel;

namespace IBM.Selnetec.Interop
{
	/// <summary>
	/// Represents a cluster node.
	/// </summary>
	public class ClusterNode : IDisposable
	{
		private Cluster cluster;
		private ClusterNodeHandle handle;
		private string nodeName;
		private bool disposed = false;

		/// <summary>
		/// Created only by Cluster.GetClusterNodes. It opens its own handle by name and throws if
		/// the node cannot be opened.
		/// </summary>
		internal ClusterNode(Cluster _cluster, string _nodeName)
		{
			cluster = _cluster;
			nodeName = _nodeName;
			handle = Win32.OpenClusterNode(cluster.Handle, nodeName);
			if (handle.IsInvalid)
				throw new Win32Exception();
		}

		~ClusterNode()
		{
			Dispose(false);
		}

		internal ClusterNodeHandle Handle
		{
			get
			{
				return handle;
			}
		}

		/// <summary>
		/// Gets the name of the cluster node.
		/// </summary>
		/// <value>The name of the cluster node.</value>
		public string Name
		{
			get
			{
				return nodeName;
			}
		}

		/// <summary>
		/// Gets the cluster node id.
		/// </summary>
		/// <value>The cluster node id.</value>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public string Id
		{
			get
			{
				return GetNodeId();
			}
		}

		/// <summary>
		/// Gets the state of this cluster node.
		/// </summary>
		/// <value>The state of this cluster node.</value>
		/// <exception cref="ObjectDisposedException"/>
		public ClusterNodeState State
		{
			get
			{
				return GetNodeState();
			}
		}

		/// <summary>
		/// Terminates the connection to the cluster node.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Terminates the connection to the cluster node.
		/// Implements IDisposable.Dispose.
		/// </summary>
		/// <remarks>
		/// Calling Dispose allows the resources used by this <c>ClusterNode</c> object to be
		/// recaptured. Otherwise, they will remain allocated until garbage collection
		/// occurs.
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private string GetNodeId()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterNode");

			StringBuilder nameBuffer;
			uint nameBufferSize = 0;

			// Gets buffer size first
			nameBuffer = new StringBuilder((int)nameBufferSize);
			// This first call only probes for the ID length, and 234 is the expected answer. Any
			// other result is raised.
			uint errorCode = Win32.GetClusterNodeId(handle, nameBuffer, ref nameBufferSize);
			if (errorCode == 234) // ERROR_MORE_DATA if buffer is too small
			{
				// Pull the trick that the required trailing \0 is included in the reported length
				nameBufferSize += 2;
				// For a reported length of 3, the second buffer gets capacity 5, and trailing \0
				// are trimmed on return.
				nameBuffer = new StringBuilder((int)nameBufferSize);
				errorCode = Win32.GetClusterNodeId(handle, nameBuffer, ref nameBufferSize);
				if (errorCode != 0) // ERROR_SUCCESS
					throw new Win32Exception((int)errorCode);
			}
			else
				throw new Win32Exception((int)errorCode);

			return nameBuffer.ToString().TrimEnd('\0'); // remove trailing \0
		}

		private ClusterNodeState GetNodeState()
		{
			if (disposed)
				throw new ObjectDisposedException("ClusterNode");

			ClusterNodeState state = Win32.GetClusterNodeState(handle);

			return state;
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
