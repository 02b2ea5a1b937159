/*
 * Device form factor, exposed through the read-only ITAppControl.Device property.
 */
namespace TelroZa.Core.AppControl
{
    public enum DeviceType
    {
        Phone,
        Tablet
    }
}
