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
        NotFound = 0, // The service is not known on the host server.
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        NOT_FOUND = NotFound,
        STOPPED = Stopped,
        STOP_PENDING = StopPending,
        PAUSED = Paused,
        PAUSE_PENDING = PausePending,
        PausedPending = PausePending,
    }
}
