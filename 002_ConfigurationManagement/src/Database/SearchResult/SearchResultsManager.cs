/*
 * Process-wide registry that shares one SearchResults instance per project path.
 * CreateSearchResult returns the existing instance or opens a new one under the default
 * search-results folder, taking a reference for the caller either way. DeleteSearchResult disposes
 * the instance and drops it from the registry. All access to the dictionary is serialized on one
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Management.Database.Utils;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Performance;

namespace Configuration.Management.Database.SearchResult
{
    public class SearchResultsManager
    {
        private static readonly object _sync = new object();
        /// <summary>
        /// Keyed by the project path exactly as passed in; the default string comparer is ordinal,
        /// so paths that differ only in case get separate entries.
        /// </summary>
        private static readonly Dictionary<string,SearchResults> _dbs = new Dictionary<string, SearchResults>();
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly Profiler Profiler = ProfilerManager.GetCurrentClassProfiler();

        /// <summary>
        /// Returns a copy, so callers can enumerate it while other threads add or remove databases.
        /// </summary>
        public static List<string> DbFiles()
        {
            lock (_sync)
            {
                return _dbs.Select(i => i.Value.FilePath).ToList();
            }
        }

        public static SearchResults CreateSearchResult(string projectFilePath)
        {
            using (var p = Profiler.Measure("CreateSearchResult"))
            {
                lock (_sync)
                {
                    SearchResults results;
                    if (_dbs.TryGetValue(projectFilePath, out results))
                    {
                        results.AddRef();
                        return results;
                    }
                    results = new SearchResults(GetSearchResultFilePathFromProjectPath(projectFilePath));
                    _dbs[projectFilePath] = results;
                    results.AddRef();
                    return results;
                }
            }
        }

        public static void DeleteSearchResult(string projectFilePath)
        {
            using (var p = Profiler.Measure("DeleteSearchResult"))
            {
                lock (_sync)
                {
                    SearchResults results;
                    if (_dbs.TryGetValue(projectFilePath, out results))
                    {
                        // Disposes once no matter how many references callers took; a later
                        // CreateSearchResult for the same path opens a new instance.
                        results.Dispose();
                        _dbs.Remove(projectFilePath);
                    }
                }
            }
        }

        private static string GetSearchResultFilePathFromProjectPath(string projectFilePath)
        {
            Arg.IsNotNullOrEmpty(projectFilePath, nameof(projectFilePath));
            // Combining an absolute project path would make Path.Combine return it as is, so only
            // its file name is used; "C:\p\a.proj" becomes "a.fmSearchResult" in the folder.
            var resultPath = System.IO.Path.ChangeExtension(projectFilePath, ".fmSearchResult");
            if (System.IO.Path.IsPathRooted(resultPath))
                resultPath = System.IO.Path.GetFileName(resultPath);
            // Environment variable references in the combined path are expanded as the last step.
            return Environment.ExpandEnvironmentVariables(System.IO.Path.Combine(
                Branding.Strings.DefaultSearchResultsFolder,
                resultPath));
        }
    }
}
