/*
 * Plain holder of a device identifier and name, both settable strings.
 */
namespace DroidLib.Communication
{
    public class DummyBluetoothDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
