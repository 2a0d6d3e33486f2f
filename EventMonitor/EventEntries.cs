namespace SymeLia.EventMonitor
{
    /// <summary>
    /// The captured event log entry that <see cref="EventEntryReady"/> hands on to be forwarded.
    /// </summary>
    internal class EventEntries
    {
    }
}
