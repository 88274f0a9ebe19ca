/*
 * Tracks one agent's part in a search for a bound view: state, percent done, error text and a
 * cookie. Each change raises PropertyChanged only when the value actually differs. Leaving the
 * InProgress state disposes and drops the attached SearchCallback, so its service client is closed
 * when the search ends.
 */
using Configuration.Model;
using MonitorService.Model;
using Dalsanor.Common;

namespace Configuration.Management
{
    public class AgentSearchProgress : NotifyPropertyChanged
    {
        #region Fields

        private OperationState _state;
        private byte _percentCompleted;
        private string _errorMessage;

        #endregion
        
        #region Construction

        public AgentSearchProgress(Agent agent)
        {
            Agent = agent;
        }

        #endregion

        #region Properties

        public Agent Agent { get; private set; }

        public OperationState State
        {
            get { return _state; }
            set
            {
                if (value == _state)
                    return;

                _state = value;
                // The callback is read into a local first. Any state other than InProgress
                // disposes it once and clears it, so a later state change finds nothing to
                // dispose.
                var callback = SearchCallback;
                if (value != OperationState.InProgress && callback != null)
                {
                    callback.Dispose();
                    SearchCallback = null;
                }
                RaisePropertyChanged(() => State);
            }
        }

        public byte PercentCompleted
        {
            get { return _percentCompleted; }
            set
            {
                if (value == _percentCompleted)
                    return;

                _percentCompleted = value;
                RaisePropertyChanged(() => PercentCompleted);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (value == _errorMessage)
                    return;

                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
                // HasError is derived from ErrorMessage, so its change is raised here too.
                RaisePropertyChanged(() => HasError);
            }
        }

        public bool HasError => !ErrorMessage.IsNullOrEmpty();

        public string Cookie { get; set; }

        internal SearchCallback SearchCallback { get; set; }

        #endregion
    }
}
