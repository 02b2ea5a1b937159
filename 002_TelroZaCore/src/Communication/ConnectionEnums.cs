/*
 * Enums for links and keyboard data: protocols, connection states and status levels used by the
 * delegates and IAppStatus. CommunicationProtocol and ConnectionProtocol agree at 0 and 2 to 4 but
 * differ at 1, Host versus UDP.
 */
namespace TelroZa.Core.Communication
{
    public struct CapelecKeyboard
    {
        public byte number;
        public byte status;
    }

    public enum CommunicationDirection
    {
        In = 0,
        Out = 1
    }

    public enum CommunicationProtocol
    {
        NA = 0,
        Host = 1,
        Bluetooth = 2,
        MoxaTCP = 3,
        LAN = 4
    }

    public enum CommunitationState
    {
        Connected = 0,
        Disconnected = 1,
        Pending = 2
    }

    public enum ConnectionProtocol
    {
        NA = 0,
        UDP = 1,
        Bluetooth = 2,
        MoxaTCP = 3,
        LAN = 4,
        TCP = 5,
        /// <summary>
        /// Cable link whose frames are little-endian, as UDP.
        /// </summary>
        Tango = 6,
        /// <summary>
        /// No explicit values, so these continue after Tango: TCA 7, CAP 8, X200 9, X010 10.
        /// </summary>
        TCA, CAP, X200, X010
    }

    public enum ConnectionState
    {
        Unavailable = 0,
        Initializing = 1,
        Connected = 2,
        Disconnected = 3
    }

    public enum ConnectionStatusLevel
    {
        undefined = 0,
        closed = 1,
        failed = 2,
        open = 3,
        receiving = 4
    }

    internal enum HeadlightTesterCommand
    {
        addToQueue = 0,
        start = 1,
        removeFromQueue = 2
    }
}
