/*
 * Requests a caller can send to the driver; implemented by DriverApiProxy.
 */
namespace ThunderboltUwdProxy
{
    public interface IDriverApiProxy
    {
        string GetControlDeviceSymbolicLink();
    }
}
