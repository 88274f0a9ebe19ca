/*
 * Flattens a TreeList of messages into report lines, depth-first, and joins them into one text.
 */
using System;
using System.Collections.Generic;
using Dalsanor.Common.Collections.Generic;
using System.Text;

namespace Dalsanor.Common.Validation
{
    public class ValidateTextFormatter
    {
        /// <summary>
        /// Emits the node name if there is one, then its items followed by a blank separator line,
        /// then recurses into children that have messages somewhere below. E.g. a node Order with
        /// items a and b gives Order, a, b and an empty line.
        /// </summary>
        public static List<string> GetReportList(TreeList<string> inTreeList)
        {
            List<string> result = new List<string>();
            if(!string.IsNullOrEmpty(inTreeList.NodeName))
                result.Add(inTreeList.NodeName);
            if (!inTreeList.EmptyList)
            {
                foreach (string item in inTreeList)
                    result.Add(string.Format("{0}", item));
                result.Add("");
            }
            foreach (TreeList<string> subtree in inTreeList.Childs)
                if(!subtree.EmptyListInAllTree)
                    result.AddRange(GetReportList(subtree));
            return result;
        }

        public static string GetReport(TreeList<string> inTreeList)
        {
            List<string> reportparts = GetReportList(inTreeList);
            StringBuilder buf = new StringBuilder();
            foreach (string line in reportparts)
                buf.AppendLine(line);
            // TrimEnd drops the trailing separator and newline, so that example becomes three
            // lines.
            return buf.ToString().TrimEnd();
        }
    }
}
