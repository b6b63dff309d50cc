/*
 * Result of opening a device adapter: the device was opened, or it was not present.
 */
namespace TbtDeviceAdapter
{
    public enum OpenStatus
    {
        Success,
        DeviceNotPresent
    }
}
