namespace IBM.Selnetec.Installer
{
    /// <summary>
    /// A prerequisite program the installer runs before installing: its description (shown while
    /// it runs), command line, whether it runs without a window and its timeout in milliseconds
    /// (0 or less waits without limit). An exit code other than 0 is a failure.
    /// </summary>
    public class Prerequisite
    {
        public Prerequisite(string description, string command, string arguments, bool noWindows = true, int timeout = 0)
        {
            Description = description;
            Command = command;
            Arguments = arguments;
            NoWindows = noWindows;
            Timeout = timeout;
        }

        public string Description { get; private set; }
        public string Command { get; private set; }
        public string Arguments { get; private set; }
        public bool NoWindows { get; private set; }
        public int Timeout { get; private set; }
    }
}
