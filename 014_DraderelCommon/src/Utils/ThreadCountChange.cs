namespace Draderel.Common.Utils
{
    /// <summary>
    /// Thread count change that ProcessUtils holds back until the next check confirms it.
    /// </summary>
    public enum ThreadCountChange
    {
        None,
        Increase,
        Decrease
    }
}
