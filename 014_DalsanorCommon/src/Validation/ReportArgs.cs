/*
 * Flag that a validated or summarized object sets to stop ValidateAndSummary from walking into its
 * members.
 */
using Dalsanor.Common.Collections.Generic;

namespace Dalsanor.Common.Validation
{
    public class ReportArgs
    {
        private bool selfCanceled = false;

        public bool SelfCanceled
        {
            get { return selfCanceled; }
            set { selfCanceled = value; }
        }
    }
}
