namespace Dalsanor.Common.Security
{
	/// <summary>
	/// Provides security impersonation level values.
	/// </summary>
	public enum SecurityImpersonationLevel
	{
		/// <summary>
		/// The server process cannot obtain identification information about the
		/// client, and it cannot impersonate the client.
		/// </summary>
		Anonymous,

		/// <summary>
		/// The server process can obtain information about the client, such as security
		/// identifiers and privileges, but it cannot impersonate the client. This is
		/// useful for servers that export their own objects, for example, database products
		/// that export tables and views. Using the retrieved client-security information,
		/// the server can make access-validation decisions without being able to use
		/// other services that are using the client's security context.
		/// </summary>
		Identification,

		/// <summary>
		/// The server process can impersonate the client's security context on its local
		/// system. The server cannot impersonate the client on remote systems.
		/// </summary>
		Impersonation,

		/// <summary>
		/// The server process can impersonate the client's security context on remote
		/// systems.
		/// </summary>
		Delegation
	}

	/// <summary>
	/// Type of access token.
	/// </summary>
	public enum TokenType
	{
		/// <summary>
		/// Primary access token.
		/// </summary>
		Primary = 1,
		/// <summary>
		/// Impersonation access token.
		/// </summary>
		Impersonation,
	}

	/// <summary>
	/// Logon Type.
	/// </summary>
	public enum LogonType : uint
	{
		/// <summary>
		/// Numbering starts at 2 and skips 6, so Network through Service are 3 to 5 and
		/// NetworkCleartext and NewCredentials are 8 and 9.
		/// </summary>
		Interactive = 2,
		Network,
		Batch,
		Service,
		Unlock = 7,
		NetworkCleartext,
		NewCredentials,
	}

	/// <summary>
	/// Logon Provider.
	/// </summary>
	public enum LogonProvider : uint
	{
		/// <summary>
		/// Value 1 is skipped; WinNT40 is 2 and WinNT50 is 3.
		/// </summary>
		Default = 0x00000000,
		WinNT40 = 0x00000002,
		WinNT50 = 0x00000003,
		Virtual = 0x00000004,
	}
}
