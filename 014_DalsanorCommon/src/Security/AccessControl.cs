using System;
using System.Security.Permissions;

namespace Dalsanor.Common.Security
{
	/// <summary>
	/// Access rights based on access tokens.
	/// </summary>
	[Flags]
	public enum AccessTokeAccessRights : uint
	{
		AssignPrimary = 0x00000001,
		Duplicate = 0x00000002,
		Impersonate = 0x00000004,
		Query = 0x00000008,
		QuerySource = 0x00000010,
		AdjustPrivileges = 0x00000020,
		AdjustGroups = 0x00000040,
		AdjustDefault = 0x00000080,
		AdjustSessionId = 0x00000100,

		/// <summary>
		/// Every token-specific right from 0x1 to 0x100 combined with
		/// StandardAccessRights.Required.
		/// </summary>
		AllAccess = ((uint)StandardAccessRights.Required |
			AssignPrimary |
			Duplicate |
			Impersonate |
			Query |
			QuerySource |
			AdjustPrivileges |
			AdjustGroups |
			AdjustDefault |
			AdjustSessionId),

		/// <summary>
		/// Because StandardAccessRights.Read, Write and Execute all equal ReadControl, Read, Write
		/// and Execute here each add ReadControl (0x20000) to their token bits.
		/// </summary>
		Read = ((uint)StandardAccessRights.Read |
			Query),

		Write = ((uint)StandardAccessRights.Write |
			AdjustPrivileges |
			AdjustGroups |
			AdjustDefault),

		/// <summary>
		/// Holds ReadControl alone, 0x00020000.
		/// </summary>
		Execute = ((uint)StandardAccessRights.Execute),
	}

	/// <summary>
	/// Provides access mask type bits commonly used in access control.
	/// </summary>
	[Flags]
	public enum StandardAccessRights : uint
	{
		/// <summary>
		/// The right to delete the object.
		/// </summary>
		Delete = 0x00010000,
		
		/// <summary>
		/// The right to read the information in the object's security descriptor.
		/// </summary>
		ReadControl = 0x00020000,
		
		/// <summary>
		/// The right to modify the discretionary access control list (ACL) of the object.
		/// </summary>
		WriteDAC = 0x00040000,
		
		/// <summary>
		/// The right to change the owner in the object's security descriptor.
		/// </summary>
		WriteOwner = 0x00080000,
		
		/// <summary>
		/// The right to use the object for synchronization.
		/// </summary>
		/// <remarks>This value is not supported by the File, Thread, Process, or Access Token objects.
		/// Use the <see cref="StandardAccessRights.Read"/>, <see cref="StandardAccessRights.Write"/>,
		/// or <see cref="StandardAccessRights.Execute"/> value instead.</remarks>
		Synchronize = 0x00100000,

		/// <summary>
		/// Combines DELETE, READ_CONTROL, WRITE_DAC, and WRITE_OWNER access.
		/// </summary>
		Required = (Delete | 
				ReadControl | 
				WriteDAC | 
				WriteOwner),

		/// <summary>
		/// Combines the <see cref="StandardAccessRights.ReadControl"/>, <see cref="AccessTokeAccessRights.Query"/>
		/// flags.
		/// </summary>
		/// <remarks>Note that for historical reasons, the value of this
		/// constant is the same as <see cref="StandardAccessRights.ReadControl"/>.</remarks>
		Read = ReadControl,

		/// <summary>
		/// Combines the <see cref="StandardAccessRights.ReadControl"/>, <see cref="AccessTokeAccessRights.AdjustPrivileges"/>,
		/// <see cref="AccessTokeAccessRights.AdjustGroups"/>, and <see cref="AccessTokeAccessRights.AdjustDefault"/>
		/// flags.
		/// </summary>
		/// <remarks>Note that for historical reasons, the value of this
		/// constant is the same as <see cref="StandardAccessRights.ReadControl"/>.</remarks>
		Write = ReadControl,

		/// <summary>
		/// Same value as ReadControl, like Read and Write; Execute alone carries no separate bit.
		/// </summary>
		Execute = ReadControl,

		/// <summary>
		/// Combines DELETE, READ_CONTROL, WRITE_DAC, WRITE_OWNER, and SYNCHRONIZE access.
		/// </summary>
		All = 0x001F0000,
	}
}
