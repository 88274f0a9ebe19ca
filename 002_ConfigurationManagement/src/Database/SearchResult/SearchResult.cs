/*
 * Row shape for one stored search result; Dapper maps the SearchResults columns onto these
 * properties by name when rows are read back.
 */
using System;
using JetBrains.Annotations;

namespace Configuration.Management.Database.SearchResult
{
    [UsedImplicitly]
    public class SearchResult
    {
        public Int64 Id { get; set; }
        public string Line { get; set; }
        public string AgentName { get; set; }
        public string AgentId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Host { get; set; }
        public string Operation { get; set; }
        public string User { get; set; }
        public string ObjectType { get; set; }
        public string Path { get; set; }
        public string NewPath { get; set; }
        public string UncPath { get; set; }
        public string UncNewPath { get; set; }
        public string ClientIp { get; set; }
        public string IOType { get; set; }
        public string ShareName { get; set; }
        public string Protocol { get; set; }
        public string ProtocolVersion { get; set; }
    }
}
