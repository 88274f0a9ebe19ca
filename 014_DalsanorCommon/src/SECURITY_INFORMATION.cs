/*
 * Internal bit flags naming the owner, group, DACL and SACL parts plus protection markers, meant
 * to be OR-ed together.
 */
using System;

namespace Dalsanor.Common
{
	/// <summary>
	/// For example, OWNER | DACL yields 0x5.
	/// </summary>
	[FlagsAttribute]
	internal enum SECURITY_INFORMATION : uint
	{
		OWNER_SECURITY_INFORMATION = (0x00000001),
		GROUP_SECURITY_INFORMATION = (0x00000002),
		DACL_SECURITY_INFORMATION = (0x00000004),
		SACL_SECURITY_INFORMATION = (0x00000008),

		/// <summary>
		/// These use the top four bits, apart from the low four.
		/// </summary>
		PROTECTED_DACL_SECURITY_INFORMATION = (0x80000000),
		PROTECTED_SACL_SECURITY_INFORMATION = (0x40000000),
		UNPROTECTED_DACL_SECURITY_INFORMATION = (0x20000000),
		UNPROTECTED_SACL_SECURITY_INFORMATION = (0x10000000)
	}
}
