/*
 * Records, for each log file, the last line a search processed and that line's number, plus when
 * the search ran, and round-trips all of it as a JSON string used as a refresh cookie. Files are
 * keyed by directory and base name with .tsv and .zip stripped, so a file and its zipped copy
 * share one entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using ConfigurationAgent.Model;
using NLog;
using Dalsanor.Common;

namespace ConfigurationAgent.Search
{
	[DataContract]
	public class BookmarkItem
	{
		[DataMember]
		public string LastProcessedLine { get; set; }
		[DataMember]
		public long Offset { get; set; }

		public bool IsEmpty { get { return LastProcessedLine.IsNullOrEmpty(); } }
	}

	[DataContract]
	internal class SearchBookmark
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger(); 

		[DataMember]
		private Dictionary<string, BookmarkItem> _items = new Dictionary<string, BookmarkItem>();

		public SearchBookmark()
		{
			SearchTimeUtc = DateTime.UtcNow;
		}

		[DataMember]
		public DateTime SearchTimeUtc { get; set; }

		public void Add(LogFileInfo logFile, BookmarkItem bookmarkItem)
		{
			Arg.IsNotNull(logFile, "logFile");

			var fileName = GetFileNameWithoutExtension(logFile);
			// Any earlier entry is removed first. A null or empty item leaves the file with no
			// entry at all, so the next search reads that file from its start.
			_items.Remove(fileName);
			if (bookmarkItem != null && !bookmarkItem.IsEmpty)
			{
				_items.Add(fileName, bookmarkItem);
			}
		}
		public BookmarkItem FindFor(LogFileInfo logFile)
		{
			Arg.IsNotNull(logFile, "logFile");

			BookmarkItem bookmarkItem = null;
			_items.TryGetValue(GetFileNameWithoutExtension(logFile), out bookmarkItem);
			return bookmarkItem;
		}

		public string Serialize()
		{
			var serializer = new DataContractJsonSerializer(typeof(SearchBookmark));
			using (var memoryStream = new MemoryStream())
			{
				serializer.WriteObject(memoryStream, this);
				// Rewind so the JSON just written can be read back as text.
				memoryStream.Position = 0;

				using (var streamReader = new StreamReader(memoryStream))
				{
					return streamReader.ReadToEnd();
				}
			}
		}

		public static SearchBookmark Deserialize(string cookie)
		{
			if (cookie.IsNullOrEmpty())
			{
				// Empty has SearchTimeUtc set to DateTime.MinValue, which is never later than a
				// file's end time, so Search drops no file for being older than the bookmark.
				return Empty;
			}

			try
			{
				using (var memoryStream = new MemoryStream())
				{
					using (var streamWriter = new StreamWriter(memoryStream))
					{
						streamWriter.Write("{0}", cookie);
						streamWriter.Flush();
						memoryStream.Position = 0;

						var serializer = new DataContractJsonSerializer(typeof(SearchBookmark));
						return (SearchBookmark)serializer.ReadObject(memoryStream);
					}
				}
			}
			catch (Exception e)
			{
				Log.ErrorException("Failed to deserialize the search cookie '{0}'.".FormatWith(cookie), e);
				throw new Exception("Failed to deserialize the search cookie '{0}'.".FormatWith(cookie), e);
			}
		}

		public static SearchBookmark Empty
		{
			get { return new SearchBookmark { SearchTimeUtc = DateTime.MinValue }; }
		}

		private string GetFileNameWithoutExtension(LogFileInfo logFile)
		{
			var fileName = logFile.FileInfo.Name;
			// Loops so that stacked extensions are all removed: C:\logs\a.tsv.zip becomes
			// C:\logs\a. The extension check ignores case.
			while (new[] { ".tsv", ".zip" }.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
			{
				fileName = Path.GetFileNameWithoutExtension(fileName);
			}
			return Path.Combine(logFile.FileInfo.DirectoryName ?? "", fileName);
		}
	}
}
