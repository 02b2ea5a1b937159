namespace TelroZa.Core.Communication.Interfaces
{
    /// <summary>
    /// A serial device reached through a Moxa serial-to-TCP server. It carries the same byte
    /// stream as the device's Bluetooth link, so the Bluetooth protocol classes use it.
    /// </summary>
    public interface IConnectionMoxaTCP : IConnectionBase
    {
    }
}
