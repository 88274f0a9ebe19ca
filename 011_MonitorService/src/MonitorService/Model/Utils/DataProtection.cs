using System;
using System.Security.Cryptography;
using System.Text;
using NLog;
using Dalsanor.Common;

namespace MonitorService.Model.Utils
{
  public static class DataProtection
  {
    // If the data to be protected is to be encrypted, prepend it with this prefix in order to distinguish it from plaintext (see IsPasswordEncrypted function).
    private const string _prefix = "sbenc:";

    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    public static bool IsPasswordEncrypted(string password)
    {
      return password != null && password.StartsWith(_prefix);
    }

    /// <summary>
    /// Null is stored as an encrypted empty string. LocalMachine scope lets any account on this
    /// machine decrypt, but no other machine.
    /// </summary>
    public static string Protect(string value)
    {
      value = value ?? string.Empty;
      try
      {
        byte[] returnValue = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine);
        // The prefix lets Unprotect tell encrypted values from plaintext ones, which pass through
        // unchanged.
        return _prefix + Convert.ToBase64String(returnValue);
      }
      catch (Exception ex)
      {
        throw new CryptographicException("Cannot encrypt password. {0}".FormatWith(ex.Message), ex);
      }
    }

    public static string Unprotect(string value)
    {
      // Get the secured string and decode and decrypt it.
      if (value.IsNullOrEmpty())
      {
        return String.Empty;
      }
      // Values without the prefix are treated as plaintext and returned as is.
      if (!IsPasswordEncrypted(value))
      {
        return value;
      }
      // Malformed base64 or data protected on another machine fails below and is rethrown as
      // CryptographicException after logging.
      string encodedValue = value.Substring(_prefix.Length);
      try
      {
        // Encoded => Encrypted Bytes
        byte[] encryptedBytes = Convert.FromBase64String(encodedValue);

        // Encrypted Bytes => Bytes
        byte[] unencryptedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.LocalMachine);

        // Return the result
        return Encoding.UTF8.GetString(unencryptedBytes);
      }
      catch (Exception ex)
      {
        Log.ErrorException("Cannot decrypt password.", ex);
        throw new CryptographicException("Cannot decrypt password. {0}".FormatWith(ex.Message), ex);
      }
    }
  }
}
