using System;
using System.Runtime.InteropServices;
using TbtDeviceAdapter;

namespace ThunderboltUwdProxy
{
    /// <summary>
    /// Sends the driver API requests through an open device adapter.
    /// </summary>
    internal class DriverApiProxy : IDriverApiProxy
    {
        private const uint MaxSymbolicLinkBytes = 1024;
        private IDeviceAdapter m_adapter;

        public DriverApiProxy(IDeviceAdapter adapter)
        {
            m_adapter = adapter;
        }

        /// <summary>
        /// Returns the link as the driver gives it, or null when the request fails.
        /// </summary>
        public string GetControlDeviceSymbolicLink()
        {
            IntPtr outBuffer = Marshal.AllocHGlobal((int)MaxSymbolicLinkBytes);
            try
            {
                if (!m_adapter.IoControl(IoctlCode.GetControlDeviceSymbolicLink, IntPtr.Zero, 0, outBuffer, MaxSymbolicLinkBytes))
                {
                    return null;
                }
                return Marshal.PtrToStringUni(outBuffer);
            }
            finally
            {
                Marshal.FreeHGlobal(outBuffer);
            }
        }
    }
}
