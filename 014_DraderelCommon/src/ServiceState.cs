namespace Draderel.Common
{
    /// <summary>
    /// Service controller states
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// Unknown and NotFound are local markers below the numeric service states, which start at
        /// Stopped = 1.
        /// </summary>
        Unknown = -1, // The state cannot be (has not been) retrieved.
        // The upper-case names are the same states as the callers spell them; no state name is stored or printed.
        NOT_FOUND = NotFound,
        NotFound = 0, // The service is not known on the host server.
        STOPPED = Stopped,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PAUSE_PENDING = PausePending,
        PausedPending = PausePending,
        PausePending = 6,
        PAUSED = Paused,
        Paused = 7,
        STOP_PENDING = StopPending,
    }
}
