/*
 * Turns a search's line-by-line progress into throttled callbacks that carry a 0–100 percentage
 * and the batch of matching lines found since the last call. Started estimates each file's line
 * count from its size. FileStarted, LineProcessed and FileCompleted must then follow the files in
 * that same order, and Completed forces a final 100% report. Matches wait in a list until a report
 * sends them and clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ConfigurationAgent.Model;
using NLog;
using Dalsanor.Common;

namespace ConfigurationAgent.Search
{
	internal class ProgressReporter
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Unforced reports go out only after more than this many milliseconds since the last
		/// report, or once more than MaxQueuedLines matches are waiting.
		/// </summary>
		private static readonly long MinIntervalBetweenReportsMsec = Config.Get("Searcher.QueueLinesForMsec", 500);
		private static readonly long MaxQueuedLines = Config.Get("Searcher.MaxQueuedLines", 100);
		private static readonly long AverageLineSizeInTsv = Config.Get("Searcher.AverageLineSizeInTsv", 228);
		private static readonly long AverageLineSizeInZip = Config.Get("Searcher.AverageLineSizeInZip", 14);

		private readonly Action<byte, string[]> _progressCallback;
		private readonly List<string> _foundLines = new List<string>();
		private readonly Stopwatch _lastReportTime = Stopwatch.StartNew();

		private long _totalLines;
		private long _totalProcessedLines;
		private long _linesProcessed;
		private List<long> _linesPerFile;
		private int _totalPercent;

		public ProgressReporter(Action<byte, string[]> progressCallback)
		{
			_progressCallback = progressCallback;
		}

		public string LastReportedLine { get; private set; }

		public void Started(List<LogFileInfo> logFiles)
		{
			// Each estimate is byte length over an average line size, so a 22,800-byte plain file
			// counts as 22,800/228 = 100 lines, and any file shorter than Search.SmallFileSize
			// counts as 10. FileCompleted consumes this list from the front.
			_linesPerFile = logFiles
				.Select(
					logFile => new
					{
						logFile,
						estimatedLineCount = logFile.FileInfo.Length < Config.Get("Search.SmallFileSize", 1024)
							? 10
							: logFile.IsZipFile
								? logFile.FileInfo.Length/AverageLineSizeInZip
								: logFile.FileInfo.Length/AverageLineSizeInTsv
					})
				.Select(c => c.estimatedLineCount)
				.ToList();

			// At least 1, so the percentage never divides by zero, even when there are no files.
			_totalLines = Math.Max(_linesPerFile.Sum(), 1);
			_totalProcessedLines = 0;
			_linesProcessed = 0;

			_foundLines.Clear();
			LastReportedLine = null;

			_totalPercent = 0;

			Report(true);
		}

		public void Completed()
		{
			_totalProcessedLines = _totalLines;
			_linesProcessed = 0;
			_totalPercent = 100;

			Report(true);
		}

		public void FileStarted()
		{
			_linesProcessed = 0;
		}

		public void FileCompleted()
		{
			if (_linesPerFile.Count > 0)
			{
				Log.Debug("Completed searching the file. Actual lines: {0}. Estimated lines: {1}.", _linesProcessed, _linesPerFile[0]);
				// The estimate is added, not the actual count, so the running total stays in the
				// same units as _totalLines.
				_totalProcessedLines += _linesPerFile[0];
				_linesPerFile.RemoveAt(0);
			}
			_linesProcessed = 0;
			UpdateCompletionPercent();

			Report(true);
		}

		public void LineFound(string line)
		{
			_foundLines.Add(line);

			Report();
		}

		public void LineProcessed()
		{
			_linesProcessed++;

			if (_linesProcessed%100 == 0)
			{
				UpdateCompletionPercent();
			}
		}

		private void UpdateCompletionPercent()
		{
			// Lines beyond the current file's estimate are not counted. With 30,000 of 100,000
			// estimated lines done and 5,000 lines read in a file estimated at 4,000, the result
			// is (30,000+4,000)/100,000 = 34%.
			var estimatedLines = _linesPerFile.Count > 0
				? Math.Min(_linesProcessed, _linesPerFile[0])
				: 0;
			var percent = Math.Min(100, (int) (100.0*(_totalProcessedLines + estimatedLines)/_totalLines));
			if (_totalPercent != percent)
			{
				_totalPercent = percent;
				Report();
			}
		}

		private void Report(bool force = false)
		{
			if (!force && _lastReportTime.ElapsedMilliseconds <= MinIntervalBetweenReportsMsec && _foundLines.Count <= MaxQueuedLines)
			{
				return;
			}

			// The percent never exceeds 100, so the checked byte cast cannot overflow. The
			// callback receives a new array, and the queue is then cleared.
			_progressCallback(checked((byte) _totalPercent), _foundLines.ToArray());
			if (_foundLines.Count > 0)
			{
				Log.Debug("Reported {0} found events.", _foundLines.Count);
				LastReportedLine = _foundLines[_foundLines.Count - 1];
				_foundLines.Clear();
			}
			_lastReportTime.Restart();
		}
	}
}
