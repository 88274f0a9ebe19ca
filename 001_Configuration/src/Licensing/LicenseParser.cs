/*
 * Turns license file bytes into a LicenseInfo. After a fixed 1024-byte header come a separator
 * line, the customer id, and one encrypted "name = value" line per parameter. The AES key and IV
 * are derived from the customer id with PBKDF2.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Dalsanor.Common;


namespace Configuration.Licensing
{
	internal static class LicenseParser
	{
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
		private static readonly byte[] Pbkdf2Salt = Encoding.ASCII.GetBytes("<PBKDF2_SALT>");
		private const int Pbkdf2Iterations = 9040;
		private const string SeparatorLine = "------------------------------";



		public static LicenseInfo Parse(byte[] fileContent)
		{
			const int header_size = 1024;
			const int separator_size = 30; // bytes

			// The content must exceed the header plus the 30-character separator, so it needs at
			// least 1055 bytes.
			if (fileContent.Length <= header_size + separator_size) // bytes
			{
				Log.Error("License file is too small: {0}", fileContent.Length);
				return new LicenseInfo(LicenseState.Corrupted);
			}

			// Only '\r' separates lines and blank lines are dropped; a '\n' stays part of the
			// following line.
			var lines = Encoding.UTF8.GetString(fileContent, header_size, fileContent.Length - header_size).Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

			if (lines.Length < 2 || lines.First() != SeparatorLine || lines[1].IsNullOrEmpty())
			{
				Log.Error("License file does not contain a separator or a customer ID. Lines: {0}", lines.Length);
				return new LicenseInfo(LicenseState.Corrupted);
			}

			string customer_id = lines[1];
			using (var key_deriver = new Rfc2898DeriveBytes(customer_id, Pbkdf2Salt) {IterationCount = Pbkdf2Iterations})
			using (var aes = new AesCryptoServiceProvider())
			{
				aes.Key = key_deriver.GetBytes(32);
				// Successive GetBytes calls continue the same PBKDF2 output, so the key is bytes
				// 0-31 and the IV bytes 32-47.
				aes.IV = key_deriver.GetBytes(16);

				// A line without " = " or a repeated name throws here, and ReadLicenseFile reports
				// that as Corrupted.
				var parameters = lines.Skip(2).Select(line => DecryptString(aes, line)).Select(line => line.TrimEnd(new char[]{'\0'})).Select(line => line.Split(new[] {" = "}, StringSplitOptions.None)).ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());

				return new LicenseInfo(LicenseState.Valid, customer_id, parameters);
			}
		}


		/// <summary>
		/// 暗号化された文字列を復号化する
		/// </summary>
		private static string DecryptString(AesCryptoServiceProvider aes, string cipherText)
		{
			using (var stream = new MemoryStream())
			{
				using (var cs = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Write))
				{
					var bytes = Convert.FromBase64String(cipherText);
					cs.Write(bytes, 0, bytes.Length);
					// Closing flushes the final block and strips padding before the buffer is
					// read; the plaintext is UTF-16.
					cs.Close();
					return Encoding.Unicode.GetString(stream.ToArray());
				}
			}
		}
	}
}
