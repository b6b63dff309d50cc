namespace TbtDeviceAdapter
{
    /// <summary>
    /// Driver requests: CTL_CODE(FILE_DEVICE_UNKNOWN, function, METHOD_BUFFERED, FILE_ANY_ACCESS).
    /// </summary>
    public enum IoctlCode : uint
    {
        /// <summary>
        /// The output buffer receives the control device's symbolic link, UTF-16 and NUL-terminated.
        /// </summary>
        GetControlDeviceSymbolicLink = (0x22 << 16) | (0x800 << 2)
    }
}
