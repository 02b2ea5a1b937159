using TelroZa.Core.Models;

namespace TelroZa.Core.AppControl
{
    public delegate void DoOnLicenseChangedEvent();

    public delegate void OnExceptionEvent();
    public delegate void OnBasicSetupReceivedEvent();

    public delegate void OnNoWaitingConversationsEvent();
    public delegate void OnQueueDataReceivedEvent();

    public delegate void OperatorChangedEventHandler(Operator newOperator);

    /// <summary>
    /// Delegate for text data received from ComPC
    /// </summary>
    public delegate void OnTextDataReceivedEvent(string warning, string result, int severity, bool allowFinalize);

    /// <summary>
    /// Event signalized when client database is synchronized with server database
    /// </summary>
    public delegate void OnDatabaseDownloadStateChangedEvent(DatabaseDownloadState newState, string tableName, int tableCount=0, int recordCount=0);
}
