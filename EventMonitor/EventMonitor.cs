/*
 * Declares a void callback type taking a sender and an EventEntries value.
 */
namespace SymeLia.EventMonitor
{
    /// <summary>
    /// Internal, so only code in the same assembly can use this type.
    /// </summary>
    internal delegate void EventEntryReady(object sender, EventEntries ee);
}
