/*
 * Row shape Dapper fills for user lists: an id plus the user's identifier, SID and name.
 */
using System;
using JetBrains.Annotations;

namespace Configuration.Management.Database.SearchResult
{
    [UsedImplicitly]
    public class User
    {
        public Int64 Id { get; set; }
        public string UserId { get; set; }
        public string UserSid { get; set; }
        public string UserName { get; set; }
    }
}
