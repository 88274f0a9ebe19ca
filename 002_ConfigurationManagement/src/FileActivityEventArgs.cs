/*
 * Carries one file activity event and the agent it came from. When built from a search result, it
 * parses the result line, leaving Event null if parsing fails. It also makes an Agent from the
 * result's id and name with null credentials.
 */
using System;
using Configuration.Management.Database.SearchResult;
using MonitorService.Model;

namespace Configuration.Management
{
    public class FileActivityEventArgs : EventArgs
    {
        #region Construction

        public FileActivityEventArgs()
        {
        }

        public FileActivityEventArgs(SearchResult res)
        {
            FileActivityEvent fileActivityEvent;
            if (FileActivityEvent.TryParse(res.Line, out fileActivityEvent))
            {
                Event = fileActivityEvent;
            }
            Agent = new Agent(res.AgentId, res.AgentName, null);
        }

        #endregion

        #region Properties

        public Agent                Agent { get; set; }
        public FileActivityEvent    Event { get; set; }

        #endregion
    }
}
