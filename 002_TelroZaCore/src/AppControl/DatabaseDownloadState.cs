/*
 * States passed to OnDatabaseDownloadStateChangedEvent as the database download progresses.
 */
namespace TelroZa.Core.AppControl
{
    public enum DatabaseDownloadState
    {
        Start,
        Stop,
        Receiving,
        Loading,
        Failed
    }
}
