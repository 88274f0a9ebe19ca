/*
 * Defines serializable search messages. A request carries a UTC time window, text patterns,
 * operation and I/O type filters, a line cap and a refresh cookie. A cancel request names a search
 * by id with a reason. A progress report carries state, percentage, error, cookie and found lines.
 */
using System;
using MonitorService.Model;


namespace Configuration.Model
{
	[Serializable]
	public class SearchRequest
	{
		public DateTime TimeFromUtc;
		public DateTime TimeToUtc;
		public string PathPattern;
		public string HostPattern;
		public string UserIdPattern;
		public string ClientIpPattern;
		public FileOperation Operations;
		public string RefreshCookie;
		public uint MaxLines;
		public IOType IOTypeSet;

		/// <summary>
		/// Shallow, member-by-member copy of every field; assigning a field on one object later
		/// does not change the other.
		/// </summary>
		public SearchRequest Clone()
		{
			return new SearchRequest
			{
				TimeFromUtc = TimeFromUtc, TimeToUtc = TimeToUtc, PathPattern = PathPattern,
				HostPattern = HostPattern, UserIdPattern = UserIdPattern, ClientIpPattern = ClientIpPattern,
				Operations = Operations, RefreshCookie = RefreshCookie, MaxLines = MaxLines, IOTypeSet = IOTypeSet
			};
		}


		public override string ToString()
		{
			return string.Format(
				"TimeFromUtc: {0}, TimeToUtc: {1}, Path: {2}, Host: {3}, User: {4}, IP: {5}, Ops: {6}, Cookie: {7}, MaxLines: {8}, IO Types: {9}",
				TimeFromUtc, TimeToUtc, PathPattern, HostPattern, UserIdPattern, ClientIpPattern, Operations,
				RefreshCookie, MaxLines, IOTypeSet);
		}
	}


	[Serializable]
	public class SearchCancelRequest
	{
		public string SearchId;
		public string Reason;
	}


	[Serializable]
	public class SearchProgress
	{
		public string SearchId;
		public OperationState State;
		public byte ProgressPercent;
		public string ErrorMessage;
		public string Cookie;
		public string[] FoundLines;
	}
}
