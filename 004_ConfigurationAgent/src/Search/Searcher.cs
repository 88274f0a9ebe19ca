/*
 * Searches log files of file-activity events for lines that match a request and passes them to a
 * progress callback, together with a cookie that lets a later request resume where this one
 * stopped. Search gathers live and archived files and narrows them by date range, path and the
 * previous cookie's time. It then reads each file line by line: ProcessLine parses and filters
 * every line, and ProcessFile returns the last line it read, which becomes that file's new
 * bookmark entry. User filters that name a group check membership in the directory or on the local
 * machine, and positive answers are cached in a process-wide cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Configuration.Model;
using Configuration.Utils;
using ConfigurationAgent.Model;
using MonitorService.Model;
using MonitorService.Model.Utils;
using WNet = MonitorService.Model.Utils.WNet;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Threading;
using Ionic.Zip;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

using Dalsanor.Common.Caching;

namespace ConfigurationAgent.Search
{
	internal class Searcher
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private readonly SearchRequest _request;
		private readonly Func<string, bool> _hostFilter;
		private readonly Func<string, bool> _pathFilter;
		private readonly Func<string, bool> _userFilter;
		private readonly Func<string, bool> _clientIpFilter;
		private readonly Func<IOType, bool> _ioTypeFilter;
		private readonly ConfigFile _configFile;
		private readonly CancellationToken _cancellationToken;
		private readonly ProgressReporter _progressReporter;

		public Searcher(SearchRequest request, ConfigFile configFile, CancellationToken cancellationToken, Action<byte, string[]> progressCallback)
		{
			_request = request;
			_configFile = configFile;
			_cancellationToken = cancellationToken;
			_progressReporter = new ProgressReporter(progressCallback);
			_hostFilter = PatternToFilter(_request.HostPattern);
			_pathFilter = PatternToFilter(_request.PathPattern);
			_userFilter = UserIdPatternToFilter(_request.UserIdPattern);
			_clientIpFilter = PatternToFilter(_request.ClientIpPattern);
			_ioTypeFilter = IOTypePatternToFilter(_request.IOTypeSet);
		}

		public string Cookie { get; private set; }
		public ulong LinesFound { get; private set; }

		public void Search()
		{
			var logs = LogFilesTraverser.Traverse(_configFile.StorageDevices).ToList();

			var logsArch = LogFilesTraverser.TraverseArchive(_configFile.AgentSettings, _configFile.StorageDevices).ToList();

			// Union removes only duplicates under LogFileInfo's own equality. The grouping below
			// then keeps the first file for each full path, compared without regard to case.
			logs = logs.Union(logsArch).ToList();
			LogFiles(logs, "files found");

			logs = logs.Where(IsInSearchPeriod).ToList();
			LogFiles(logs, "files fall into the date range");

			logs = logs.GroupBy(log => log.FileInfo.FullName, log => log, StringComparer.InvariantCultureIgnoreCase).Select(group => @group.First()).ToList();

			var oldBookmark = SearchBookmark.Deserialize(_request.RefreshCookie);
			Log.Debug("Refresh cookie: {0}", _request.RefreshCookie);
			// Files whose period ended before the previous search ran were covered by that search.
			// With no cookie, the bookmark time is DateTime.MinValue, so every file stays.
			logs = logs.Where(logFile => oldBookmark.SearchTimeUtc <= logFile.TimePeriodToUtc).ToList();


			// Non-archived files come first, then the newest first within each group.
			logs = logs.OrderBy(log => log.IsArchivedFile ? 1 : 0).ThenByDescending(log => log.TimePeriodFromUtc).ToList();

			LogFiles(logs, "files need to be searched (in this order)");

			var bookmark = new SearchBookmark { SearchTimeUtc = DateTime.UtcNow };


			// The connection is opened on the first archived file, reused for the rest and
			// disposed in the finally block.
			WNet.WNetConnection WNetCli = null;
			_progressReporter.Started(logs);
			try
			{
				foreach (var logFile in logs)
				{
					_progressReporter.FileStarted();

					if ((WNetCli == null) && (logFile.IsArchivedFile))
					{
						var username = _configFile.AgentSettings.ArchiveUserName;
						var pwd = _configFile.AgentSettings.ArchivePassword;

						WNetCli = WNet.WNetConnection.Connect(username, pwd);
					}

					var newBookmarkItem = ProcessFile(logFile, oldBookmark.FindFor(logFile));
					// Only files whose period reaches at least this search's start time get an
					// entry. A later search given this cookie drops every other file before
					// reading it.
					if (bookmark.SearchTimeUtc <= logFile.TimePeriodToUtc)
					{
						bookmark.Add(logFile, newBookmarkItem);
					}

					_progressReporter.FileCompleted();

					// Cancellation is checked after the file's bookmark is recorded, so a partly
					// read file keeps its last processed line.
					if (_cancellationToken.IsCancelled)
					{
						break;
					}
				}
			}
			finally
			{
				if (WNetCli != null)
				{
					WNetCli.Dispose();
				}

				// This runs even when exceeding MaxLines throws OperationCanceledException, so a
				// forced 100% report follows every started search. In that case Cookie is left
				// unset.
				_progressReporter.Completed();
			}

			Cookie = bookmark.Serialize();
			Log.Debug("New refresh cookie: {0}", Cookie);
		}

		private bool IsInSearchPeriod(LogFileInfo logFile)
		{
			return _request.TimeFromUtc <= logFile.TimePeriodToUtc && logFile.TimePeriodFromUtc <= _request.TimeToUtc;
		}

		private static void LogFiles(List<LogFileInfo> logFiles, string message)
		{
			Log.Debug("{0} {1}.", logFiles.Count, message);
			if (Log.IsTraceEnabled)
			{
				foreach (var logFile in logFiles)
				{
					Log.Trace("  {0}", logFile.FileInfo.FullName);
				}
			}
		}

		private BookmarkItem ProcessFile(LogFileInfo logFile, BookmarkItem startAfterBookmarkItem)
		{
			Log.Debug("Searching file {0}", logFile.FileInfo.FullName);

			try
			{
				using (var disposer = new BulkDispose())
				{
					// The wide sharing flags let the search open files that another process still
					// holds open for writing or deleting.
					var fileStream = disposer.This(File.Open(logFile.FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete));
					var stream = (Stream) fileStream;
					if (logFile.IsZipFile)
					{
						var zipInputStream = disposer.This(new ZipInputStream(fileStream, true));
						// Only the first entry of an archive is read. An empty archive throws into
						// the catch below, which logs it and returns null, so the file loses its
						// bookmark entry.
						if (zipInputStream.GetNextEntry() == null)
						{
							throw new InvalidOperationException("Archive is empty.");
						}

						stream = zipInputStream;
					}

					var streamReader = disposer.This(new StreamReader(stream, Encoding.UTF8));

					// When the device's host already matches, ProcessLine skips the host check for
					// each event.
					var hostFilterAlreadyPassed = _hostFilter(logFile.Device.Host);
					var bookmarkFilter = ConvertBookmarkToFilter(startAfterBookmarkItem);
					var newBookmarkItem = new BookmarkItem();

					var position = 0L;
					var line = streamReader.ReadLine();
					while (line != null)
					{
						// Line numbers start at 1, and the bookmark stores the number of the last
						// line processed.
						position++;

						ProcessLine(line, hostFilterAlreadyPassed, bookmarkFilter, position);

						newBookmarkItem.LastProcessedLine = line;
						newBookmarkItem.Offset = position;

						if (_cancellationToken.IsCancelled)
						{
							break;
						}

						_progressReporter.LineProcessed();
						line = streamReader.ReadLine();
					}

					return newBookmarkItem;
				}
			}
			catch (OperationCanceledException)
			{
				// Rethrown so that exceeding MaxLines stops the whole search, not just this file.
				throw;
			}
			catch (Exception e)
			{
				Log.ErrorException("Search failed on the file {0}. {1}".FormatWith(logFile.FileInfo.FullName, e.Message), e);
			}

			// Reached only after some other failure has been logged. Returning null makes Search
			// drop this file's bookmark entry.
			return null;
		}

		private void ProcessLine(string line, bool hostFilterAlreadyPassed, Func<FileActivityEvent, long, bool> bookmarkFilter, long position)
		{
			FileActivityEvent fileActivityEvent;
			// Lines that cannot be parsed are logged and skipped, and they do not count toward
			// LinesFound.
			if (!FileActivityEvent.TryParse(line, out fileActivityEvent))
			{
				Log.Warn("Failed to parse the line: {0}", line);
				return;
			}

			// Because || stops at the first failing test, the stateful bookmark filter sees only
			// events that passed the type and time checks. An event passes the operation test only
			// if every flag it carries is in the requested set.
			if (!_ioTypeFilter(fileActivityEvent.IOType) ||
			    fileActivityEvent.TimestampUtc < _request.TimeFromUtc || _request.TimeToUtc < fileActivityEvent.TimestampUtc ||
			    !bookmarkFilter(fileActivityEvent, position) ||
			    (_request.Operations & fileActivityEvent.Operation) != fileActivityEvent.Operation)
			{
				return;
			}

			// The path test passes if any one of the four path fields matches.
			if ((!hostFilterAlreadyPassed && !_hostFilter(fileActivityEvent.Host)) ||
			    (!_pathFilter(fileActivityEvent.Path) &&
			     !_pathFilter(fileActivityEvent.NewPath) &&
			     !_pathFilter(fileActivityEvent.UncPath) &&
			     !_pathFilter(fileActivityEvent.UncNewPath)) ||
			    !_userFilter(fileActivityEvent.UserId) ||
			    !_clientIpFilter(fileActivityEvent.ClientIp)
				)
			{
				return;
			}
			// With MaxLines at 10, ten matches are counted and reported, and the eleventh throws
			// before it is reported.
			if (_request.MaxLines > 0 && LinesFound >= _request.MaxLines)
			{
				throw new OperationCanceledException("Found more than {0} events matching the criteria.".FormatWith(_request.MaxLines));
			}
			LinesFound++;

			_progressReporter.LineFound(line);
		}

		private Func<FileActivityEvent, long, bool> ConvertBookmarkToFilter(BookmarkItem bookmarkItem)
		{
			// With no bookmark, or one that cannot be parsed, every event passes.
			if (bookmarkItem == null || bookmarkItem.LastProcessedLine.IsNullOrEmpty())
			{
				Log.Debug("No bookmark");
				return (_, __) => true;
			}

			FileActivityEvent bookmarkEvent;
			if (!FileActivityEvent.TryParse(bookmarkItem.LastProcessedLine, out bookmarkEvent))
			{
				Log.Error("Failed to parse a line from the bookmark: {0}", bookmarkItem.LastProcessedLine);
				return (_, __) => true;
			}

			Log.Debug("Ignoring events before {0}", bookmarkEvent);
			// The closure captures this variable, so each call returns a filter with its own
			// state. Once set, it stays true for the rest of the file.
			var seenTheEvent = false;
			// Returns false up to and including the bookmark event, which is the same event at the
			// saved offset. The first event with a later timestamp, and every event after it,
			// returns true.
			return (evnt, position) =>
			{
				if (seenTheEvent)
				{
					return true;
				}
				if (bookmarkEvent.Equals(evnt) && position == bookmarkItem.Offset ||
				    bookmarkEvent.TimestampUtc < evnt.TimestampUtc)
				{
					Log.Debug("Found bookmark event");
					seenTheEvent = true;
					// The bookmark event itself is rejected because the previous search already
					// processed it, while an event with a later timestamp is accepted.
					return bookmarkEvent.TimestampUtc < evnt.TimestampUtc;
				}
				return false;
			};
		}

		private static Func<string, bool> PatternToFilter(string value)
		{
			// Empty, "*" and ".*" accept everything, null included. Any other pattern is a
			// case-insensitive regex that may match anywhere in the value, and a null value is
			// tested as an empty string.
			if (value.IsNullOrEmpty() || value == "*" || value == ".*")
			{
				return _ => true;
			}

			var regex = new Regex(value, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			return v => regex.IsMatch(v ?? "");
		}
		
		private static Func<string, bool> UserIdPatternToFilter(string sid)
		{
			if (sid.IsNullOrEmpty() || sid == "*" || sid == ".*")
			{
				return _ => true;  //no filter
			}

			var IsGroup = false;
			string toName;
			advapi32.SID_NAME_USE snu;
			string DomainName;
			// Only a SID that resolves to an account type other than a user becomes a group check.
			// If resolution returns false, the pattern is used as a regex over user IDs.
			if (advapi32.ResolveSid(sid, out toName, out snu, out DomainName))
			{
				IsGroup = (snu != advapi32.SID_NAME_USE.SidTypeUser);
			}
			if (IsGroup)
			{//IO is performed by a domain group
				GroupHelper grpHelper = new GroupHelper(sid);
				return v => grpHelper.IsMemberOf(v);
			}

			//IO is performed by a domain user
			var regex = new Regex(sid, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			return v => regex.IsMatch(v ?? "");
		}

		private static Func<IOType, bool> IOTypePatternToFilter(IOType ioTypeSet)
		{
			// None rejects every event, and exactly the three flags together accepts any value.
			// Any other set accepts an event that shares at least one flag with it.
			if (ioTypeSet == IOType.None)
			{
				return _ => false;
			}
			if (ioTypeSet == (IOType.LocalIO|IOType.RemotePeerIO|IOType.RemoteIntraActionIO))
			{
				return _ => true;
			}
			return i => (ioTypeSet & i) != 0;
		}

		internal class GroupHelper
        {
			private readonly string groupSid;
			/// <summary>
			/// Set after the first directory query that throws. From then on, this helper checks
			/// only the local machine group.
			/// </summary>
			bool err_query_domain = false;
		 
			InMemoryCache<string, object> cache = new InMemoryCache<string, object>(100000);

			public GroupHelper(string GroupSid) 
			{
				groupSid = GroupSid;
			}
            
			public bool IsMemberOf(string UserSid)
			{
				try
				{
					// Any exception, including one from a malformed SID string, counts as not a
					// member.
					return IsInGroup(UserSid);
				}
				catch
				{
					return false;
				}
			}
			public bool IsInGroup(string userSid)
			{
				var p = new SidPair(groupSid, userSid);
				object b;
				
				// Only positive answers are cached, for 60 minutes, so non-members are looked up
				// again for every event.
				if (SearcherCache.Instance.TryGet(p, out b)) 
				{
					return true;
				}

				if (!err_query_domain)
				{					
					var userSidValue = new System.Security.Principal.SecurityIdentifier(userSid).Value;
					var groupSidValue = new System.Security.Principal.SecurityIdentifier(groupSid).Value;

					// Binds to the user's own directory object by SID and, with base scope, asks
					// whether that one object matches the membership filter for the group SID. A
					// result means the user is a member.
					var ds = new DirectorySearcher(new DirectoryEntry(string.Format("LDAP://<SID={0}>", userSidValue)));

					ds.Filter = string.Format("(memberof:1.2.840.113556.1.4.1941:=<SID={0}>)", groupSidValue);
					ds.SearchScope = SearchScope.Base;
					ds.PropertiesToLoad.Add("cn");  // smaller resultset				

					try
					{
						SearchResult sr;
						using (ds.SearchRoot)
						using (ds)
						{
							sr = ds.FindOne();
						}
						if (sr != null)
						{   //found user within group
							SearcherCache.Instance.Put(p, null, TimeSpan.FromMinutes(60));
							return true;
						}
						// A query that succeeds with no result is final. The local group check
						// runs only after a query error.
						return false;
					}
					catch (Exception)
					{
						err_query_domain = true;								
					}					
				}

				//unable to query AD ... check local host group
				if (IsCheckLocalGroup(userSid, groupSid))
				{   //found user within group
					SearcherCache.Instance.Put(p, null, TimeSpan.FromMinutes(60));
					return true;
				}

				return false;
			}

			static bool IsCheckLocalGroup(string userSid, string groupSid)
			{ //unable to query AD ... check local host group

				bool isFound = false;

				using (var pc = new PrincipalContext(ContextType.Machine))
				{
					using (var gp = GroupPrincipal.FindByIdentity(pc, IdentityType.Sid, groupSid))
					{
						if (gp != null)
						{
							// GetMembers(true) also returns members of nested groups, and SIDs are
							// compared as strings.
							foreach (var member in gp.GetMembers(true))
							{
								if (member.Sid.ToString() == userSid)
								{
									isFound = true;  //found user within group
									break;
								}
							}
						}
					}
				}  //end of using

				return isFound;
			}

		}
	}

	/// <summary>
	/// Key for the membership cache. Equality compares both SIDs separately, so ("ab","c") and
	/// ("a","bc") share the precomputed hash of the concatenation but are not equal.
	/// </summary>
	internal class SidPair
	{
		private readonly string _groupSid;
		private readonly string _userSid;
		private readonly int _hashCode;

		public SidPair(string groupSid, string userSid)
		{
			_groupSid = groupSid;
			_userSid = userSid;
			_hashCode = (_groupSid + _userSid).GetHashCode();
		}

		public string GroupSid
		{
			get { return _groupSid; }
		}

		public string UserSid
		{
			get { return _userSid; }
		}

		public override string ToString()
		{
			return string.Format("GroupSid: {0}, UserSid: {1}", _groupSid, _userSid);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is SidPair))
			{
				return false;
			}

			var pair = obj as SidPair;
			return pair._groupSid.Equals(this._groupSid) && pair._userSid.Equals(this._userSid);
		}

		public override int GetHashCode() { return _hashCode; }
	}

	/// <summary>
	/// A single cache for the whole process, holding up to 100,000 entries. A key being present
	/// means the user was found in the group, and the stored value is always null.
	/// </summary>
	internal sealed class SearcherCache : InMemoryCache<SidPair, object>
	{
		private static readonly SearcherCache instance = new SearcherCache(maxSize: 100000);

		private SearcherCache(UInt32 maxSize)
			: base(maxSize)
		{
		}

		public static SearcherCache Instance { get { return instance; } }
	}
}
