using System;

namespace Dalsanor.Common
{
	/// <summary>
	/// Flags identifying the target registry system. The possible values are:
	/// </summary>
	public enum RegistryView
	{
		/// <summary>
		/// Refers to the default view, where the system uses the registry namespace that corresponds to the executing process.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Refers to a 64-bit registry view.
		/// </summary>
		Registry64 = 0x100, // KEY_WOW64_64KEY=0x0100 [WinNT.h]
		/// <summary>
		/// Refers to a 32-bit registry view.
		/// </summary>
		Registry32 = 0x200, // KEY_WOW64_32KEY=0x0200 [WinNT.h]
	}
}
