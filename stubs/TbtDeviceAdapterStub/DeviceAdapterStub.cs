// Stand-in for a Thunderbolt(TM) device and its driver (no controller here): a device made in
// memory, which answers the control device link request.
using System;
using System.Runtime.InteropServices;
using System.Text;
using TbtDeviceAdapter;

namespace TbtDeviceAdapterStub
{
    public class DeviceAdapterStub : IDeviceAdapter
    {
        private const int ErrorInvalidHandle = 6;
        private const int ErrorInsufficientBuffer = 122;
        private string m_path;
        private string m_name;
        private string m_location;
        private DeviceAdapterStub m_mainDevice;
        private bool m_removed;
        private int m_refCount;
        private int m_lastError;

        /// <summary>
        /// A control device (mainDevice set) is present while its main device is.
        /// </summary>
        public DeviceAdapterStub(string path, string name, string location, string controlLink, DeviceAdapterStub mainDevice = null)
        {
            m_path = path;
            m_name = name;
            m_location = location;
            ControlLink = controlLink;
            m_mainDevice = mainDevice;
        }

        public string ControlLink { get; }

        public bool IsPresent()
        {
            return !m_removed && (m_mainDevice == null || m_mainDevice.IsPresent());
        }

        public void Remove()
        {
            m_removed = true;
            OnDeviceRemoved();
        }

        public override void Dispose()
        {
            m_refCount = 0;
        }

        public override OpenStatus Open()
        {
            if (!IsPresent())
            {
                return OpenStatus.DeviceNotPresent;
            }
            m_refCount++;
            return OpenStatus.Success;
        }

        public override bool Close()
        {
            if (m_refCount == 0)
            {
                m_lastError = ErrorInvalidHandle;
                return false;
            }
            m_refCount--;
            return true;
        }

        public override string GetDevicePath()
        {
            return m_path;
        }

        public override string GetDeviceName()
        {
            return m_name;
        }

        public override string GetDeviceLocation()
        {
            return m_location;
        }

        public override string GetFullName()
        {
            return m_name + " (" + m_location + ")";
        }

        /// <summary>
        /// Unlike a driver, which answers each control code in its own way, this stub ignores the
        /// code and the input buffer. It answers every request with ControlLink plus a NUL, and
        /// fails with 6 while not opened or with 122 when the buffer is too small.
        /// </summary>
        public override bool IoControl(IoctlCode dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize)
        {
            if (m_refCount == 0)
            {
                m_lastError = ErrorInvalidHandle;
                return false;
            }
            byte[] link = Encoding.Unicode.GetBytes(ControlLink + "\0");
            if (link.Length > nOutBufferSize)
            {
                m_lastError = ErrorInsufficientBuffer;
                return false;
            }
            Marshal.Copy(link, 0, lpOutBuffer, link.Length);
            return true;
        }

        public override int GetRefCount()
        {
            return m_refCount;
        }

        public override int GetLastError()
        {
            return m_lastError;
        }
    }
}
