using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace IBM.Selnetec.Interop
{
	/// <summary>
	/// Represents a cluster.
	/// </summary>
	public class Cluster : IDisposable
	{
		/// <summary>
		/// The three arrays hold objects this Cluster created, and Dispose disposes every entry in
		/// them.
		/// </summary>
		private ClusterHandle handle;
		private ClusterNode[] nodes;
		private ClusterGroup[] groups;
		private ClusterResource[] resources;

		private string clusterName;
		private bool disposed = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="Cluster"/> class.
		/// </summary>
		/// <param name="_clusterName">Name of the cluster.</param>
		public Cluster(string _clusterName)
		{
			clusterName = _clusterName;
			// The arrays start empty, never null, so Dispose and the Get methods can loop over
			// them before any enumeration has run.
			nodes = new ClusterNode[0];
			groups = new ClusterGroup[0];
			resources = new ClusterResource[0];
			handle = Win32.OpenCluster(clusterName);
			// 1008 is tolerated, so a missing cluster leaves an invalid handle instead of
			// throwing. Exists then reports false, and later calls fail on that handle.
			if (handle.IsInvalid && Marshal.GetLastWin32Error() != 1008) // ERROR_CLUSTER_NODE_NOT_FOUND
				throw new Win32Exception();
		}

		~Cluster()
		{
			Dispose(false);
		}

		internal ClusterHandle Handle
		{
			get
			{
				return handle;
			}
		}

		/// <summary>
		/// Gets the state of the cluster node.
		/// </summary>
		/// <value>The state of the cluster node.</value>
		/// <exception cref="Win32Exception"/>
		public static NodeClusterState State(string _nodeName)
		{
			NodeClusterState state;
			uint success = Win32.GetNodeClusterState(_nodeName, out state);
			// GetNodeClusterState returns its error code directly rather than through the
			// last-error value.
			if (success != 0) // ERROR_SUCCESS
				throw new Win32Exception((int)success);

			return state;
		}

		/// <summary>
		/// Gets a value indicating whether this cluster exists.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the cluster exists; otherwise, <c>false</c>.
		/// </value>
		public bool Exists
		{
			get
			{
				return handle.IsValid;
			}
		}

		/// <summary>
		/// Gets the name of the cluster.
		/// </summary>
		/// <value>The name of the cluster.</value>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public string Name
		{
			get
			{
				return GetClusterName();
			}
		}
		
		/// <summary>
		/// Gets the cluster nodes.
		/// </summary>
		/// <value>The cluster nodes.</value>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterNode[] Nodes
		{
			get
			{
				return GetClusterNodes();
			}
		}

		/// <summary>
		/// Gets the cluster groups.
		/// </summary>
		/// <value>The cluster groups.</value>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterGroup[] Groups
		{
			get
			{
				return GetClusterGroups();
			}
		}

		/// <summary>
		/// Gets the cluster resources.
		/// </summary>
		/// <value>The cluster resources.</value>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterResource[] Resources
		{
			get
			{
				return GetClusterResources();
			}
		}

		/// <summary>
		/// Creates a new cluster group. The group is created in the offline state in its preferred owner.
		/// </summary>
		/// <param name="_name">Group name.</param>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterGroup CreateGroup(string _name)
		{
			if (disposed)
				throw new ObjectDisposedException("Cluster");

			ClusterGroupHandle groupHandle = Win32.CreateClusterGroup(handle, _name);
			if (groupHandle.IsInvalid)
				throw new Win32Exception();

			ClusterGroup group = new ClusterGroup(this, groupHandle, _name);
			TrackObject(group);

			return group;
		}

		/// <summary>
		/// Opens the existing cluster group.
		/// </summary>
		/// <param name="_name">Group name.</param>
		/// <exception cref="ObjectDisposedException"/>
		/// <exception cref="Win32Exception"/>
		public ClusterGroup OpenGroup(string _name)
		{
			if (disposed)
				throw new ObjectDisposedException("Cluster");

			ClusterGroupHandle groupHandle = Win32.OpenClusterGroup(handle, _name);
			if (groupHandle.IsInvalid)
				throw new Win32Exception();

			ClusterGroup group = new ClusterGroup(this, groupHandle, _name);
			TrackObject(group);

			return group;
		}

		/// <summary>
		/// Terminates the connection to the cluster.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Terminates the connection to the cluster.
		/// Implements IDisposable.Dispose.
		/// </summary>
		/// <remarks>
		/// Calling Dispose allows the resources used by this <c>Cluster</c> object to be
		/// recaptured. Otherwise, they will remain allocated until garbage collection
		/// occurs.
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// Tracks a newly created cluster group object. Since cluster groups are tied with
		// a cluster, the group will be automatically disposed when we Dispose() the cluster.
		internal void TrackObject(ClusterGroup group)
		{
			ClusterGroup[] temp = new ClusterGroup[groups.Length + 1];
			int i = 0;
			for (; i < groups.Length; i++)
				temp[i] = groups[i];

			temp[i] = group;

			groups = temp;
		}

		// Same as TrackObject(ClusterGroup) but for ClusterResource.
		internal void TrackObject(ClusterResource resource)
		{
			ClusterResource[] temp = new ClusterResource[resources.Length + 1];
			int i = 0;
			for (; i < resources.Length; i++)
				temp[i] = resources[i];

			temp[i] = resource;

			resources = temp;
		}

		private ClusterNode[] GetClusterNodes()
		{
			if (disposed)
				throw new ObjectDisposedException("Cluster");

			ClusterEnumHandle enumHandle = Win32.ClusterOpenEnum(handle, ClusterEnum.Node);
			if (enumHandle.IsValid)
			{
				using (enumHandle)
				{
					// Objects from the previous Nodes read are disposed before rebuilding, so any
					// array a caller kept from an earlier read now holds disposed nodes.
					for (int i = 0; i < nodes.Length; i++)
						nodes[i].Dispose();

					int count = (int)Win32.ClusterGetEnumCount(enumHandle);
					nodes = new ClusterNode[count];
					try
					{
						for (int i = 0; i < nodes.Length; i++)
						{
							ClusterEnum getType;
							uint stringLength = 0, success;
							// With a zero-capacity buffer and a length of 0, the first call is a
							// length probe that must return 234. Any other result is raised.
							StringBuilder sb = new StringBuilder((int)stringLength);

							// Get required string length
							success = Win32.ClusterEnum(enumHandle, (uint)i, out getType, sb, ref stringLength);
							if (success == 234) // ERROR_MORE_DATA
							{
								// getType==ClusterEnum.Node 
								stringLength += 2; // accomodate tailing \0
								sb = new StringBuilder((int)stringLength);
								success = Win32.ClusterEnum(enumHandle, (uint)i, out getType, sb, ref stringLength);
								if (success == 0) // ERROR_SUCCESS
								{
									nodes[i] = new ClusterNode(this, sb.ToString().TrimEnd('\0'));
								}
								else
									throw new Win32Exception((int)success);
							}
							else
								throw new Win32Exception((int)success);
						}
					}
					catch (Exception)
					{
						// On failure the partly filled array is disposed and replaced with an
						// empty one. This keeps the rule that tracked arrays never hold null
						// entries, since Dispose does not check for null.
						for (int i = 0; i < nodes.Length; i++)
						{
							if (nodes[i] != null)
								nodes[i].Dispose();
						}

						nodes = new ClusterNode[0];

						throw;
					}
				}
			}
			else
				throw new Win32Exception();

			// note that when this object is Disposed we still destroy cluster nodes
			// since we created them.
			return nodes;
		}

		private ClusterGroup[] GetClusterGroups()
		{
			if (disposed)
				throw new ObjectDisposedException("Cluster");

			ClusterEnumHandle enumHandle = Win32.ClusterOpenEnum(handle, ClusterEnum.Group);
			if (enumHandle.IsValid)
			{
				using (enumHandle)
				{
					// This also disposes groups returned earlier by CreateGroup and OpenGroup,
					// because TrackObject put them in the same array.
					for (int i = 0; i < groups.Length; i++)
						groups[i].Dispose();

					int count = (int)Win32.ClusterGetEnumCount(enumHandle);
					groups = new ClusterGroup[count];
					try
					{
						for (int i = 0; i < groups.Length; i++)
						{
							ClusterEnum getType;
							uint stringLength = 0, success;
							StringBuilder sb = new StringBuilder((int)stringLength);

							// Get required string length
							success = Win32.ClusterEnum(enumHandle, (uint)i, out getType, sb, ref stringLength);
							if (success == 234) // ERROR_MORE_DATA
							{
								// getType==ClusterEnum.Group 
								stringLength += 2; // accomodate tailing \0
								sb = new StringBuilder((int)stringLength);
								success = Win32.ClusterEnum(enumHandle, (uint)i, out getType, sb, ref stringLength);
								if (success == 0) // ERROR_SUCCESS
								{
									groups[i] = new ClusterGroup(this, sb.ToString().TrimEnd('\0'));
								}
								else
									throw new Win32Exception((int)success);
							}
							else
								throw new Win32Exception((int)success);
						}
					}
					catch (Exception)
					{
						for (int i = 0; i < groups.Length; i++)
						{
							if (groups[i] != null)
								groups[i].Dispose();
						}

						groups = new ClusterGroup[0];

						throw;
					}
				}
			}
			else
				throw new Win32Exception();

			// note that when this object is Disposed we still destroy cluster groups
			// since we created them.
			return groups;
		}

		private ClusterResource[] GetClusterResources()
		{
			if (disposed)
				throw new ObjectDisposedException("Cluster");

			ClusterEnumHandle enumHandle = Win32.ClusterOpenEnum(handle, ClusterEnum.Resource);
			if (enumHandle.IsValid)
			{
				using (enumHandle)
				{
					// This also disposes resources returned by ClusterGroup.CreateResource and
					// OpenResource, because they are tracked in this same array.
					for (int i = 0; i < resources.Length; i++)
						resources[i].Dispose();

					int count = (int)Win32.ClusterGetEnumCount(enumHandle);
					resources = new ClusterResource[count];
					try
					{
						for (int i = 0; i < resources.Length; i++)
						{
							ClusterEnum getType;
							uint stringLength = 0, success;
							StringBuilder sb = new StringBuilder((int)stringLength);

							// Get required string length
							success = Win32.ClusterEnum(enumHandle, (uint)i, out getType, sb, ref stringLength);
							if (success == 234) // ERROR_MORE_DATA
							{
								// getType==ClusterEnum.Resource 
								stringLength += 2; // accomodate tailing \0
								sb = new StringBuilder((int)stringLength);
								success = Win32.ClusterEnum(enumHandle, (uint)i, out getType, sb, ref stringLength);
								if (success == 0) // ERROR_SUCCESS
								{
									resources[i] = new ClusterResource(this, sb.ToString().TrimEnd('\0'));
								}
								else
									throw new Win32Exception((int)success);
							}
							else
								throw new Win32Exception((int)success);
						}
					}
					catch (Exception)
					{
						for (int i = 0; i < resources.Length; i++)
						{
							if (resources[i] != null)
								resources[i].Dispose();
						}

						resources = new ClusterResource[0];

						throw;
					}
				}
			}
			else
				throw new Win32Exception();

			// note that when this object is Disposed we still destroy cluster resources
			// since we created them.
			return resources;
		}

		private string GetClusterName()
		{
			if (disposed)
				throw new ObjectDisposedException("Cluster");

			StringBuilder nameBuffer;
			uint nameBufferSize = 0;

			// Gets buffer size first
			nameBuffer = new StringBuilder((int)nameBufferSize);
			// This first call only probes for the name length, and 234 is the expected answer. Any
			// other result, including success, is raised.
			uint success = Win32.GetClusterInformation(handle, nameBuffer, ref nameBufferSize, null);
			if (success == 234) // ERROR_MORE_DATA if buffer is too small
			{
				// Pull the trick that the required trailing \0 is included in the reported length
				nameBufferSize += 2;
				// For a reported length of 7, the second buffer gets capacity 9. TrimEnd then
				// drops any \0 left in the text.
				nameBuffer = new StringBuilder((int)nameBufferSize);
				success = Win32.GetClusterInformation(handle, nameBuffer, ref nameBufferSize, null);
				if (success != 0) // ERROR_SUCCESS
					throw new Win32Exception((int)success);
			}
			else
				throw new Win32Exception((int)success);

			return nameBuffer.ToString().TrimEnd('\0'); // remove trailing \0
		}

		private void Dispose(bool managed)
		{
			// Child handles are closed in the order resources, groups, nodes, and only then the
			// cluster handle they were opened from. The finalizer path touches none of them, since
			// each child has its own finalizer.
			if (!disposed)
			{
				if (managed)
				{
					// First, Dispose objects that we created.
					for (int i = 0; i < resources.Length; i++)
						resources[i].Dispose();

					for (int i = 0; i < groups.Length; i++)
						groups[i].Dispose();

					for (int i = 0; i < nodes.Length; i++)
						nodes[i].Dispose();

					// Finally, close the cluster
					if (handle.IsValid)
						handle.Dispose();
				}

				disposed = true;
			}
		}
	}
}
