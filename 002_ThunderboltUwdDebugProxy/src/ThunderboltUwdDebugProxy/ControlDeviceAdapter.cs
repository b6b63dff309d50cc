/*
 * Exposes a second device, opened through the given symbolic link, under the same interface as the
 * main adapter. The constructor has the factory build this control adapter, naming it after the
 * main device with " Control Device" appended and giving it the main device's location. Every
 * overridden call here (open, close, names, IOCTL, ref count, last error) goes to the control
 * adapter. Only the main adapter's removal is watched, and it is raised again as this adapter's
 * own removal. Dispose undoes that subscription.
 */
using System;
using TbtDeviceAdapter;

namespace ThunderboltUwdDebugProxy
{
    public class ControlDeviceAdapter : IDeviceAdapter, IDisposable
    {
        private IDeviceAdapter m_mainAdapter;
        private IDeviceAdapter m_controlDeviceAdapter;
        /// <summary>
        /// Kept so Dispose can detach the same handler the constructor attached to the main
        /// adapter.
        /// </summary>
        private EventHandler m_mainDeviceRemoved;
                
        public ControlDeviceAdapter(IDeviceAdapter mainAdapter, IDeviceAdaptersFactory factory,
            string symbolicLink)
        {
            m_mainAdapter = mainAdapter;
            // A main device named "Dock" yields a control adapter named "Dock Control Device".
            m_controlDeviceAdapter = factory.CreateAdapter(symbolicLink, mainAdapter.GetDeviceName() + " Control Device", mainAdapter.GetDeviceLocation());
            m_mainDeviceRemoved = new EventHandler(OnMainDeviceRemoved);
            m_mainAdapter.DeviceRemoved += m_mainDeviceRemoved;
        }

        public override void Dispose()
        {
            m_mainAdapter.DeviceRemoved -= m_mainDeviceRemoved;
        }
        
        /// <summary>
        /// The control device is treated as gone once the main device is removed.
        /// </summary>
        private void OnMainDeviceRemoved(object sender, EventArgs e)
        {
            OnDeviceRemoved();
        }

        public override OpenStatus Open()
        {
            return m_controlDeviceAdapter.Open();
        }

        public override bool Close()
        {
            return m_controlDeviceAdapter.Close();
        }

        public override string GetDevicePath()
        {
            return m_controlDeviceAdapter.GetDevicePath();
        }

        public override string GetDeviceName()
        {
            return m_controlDeviceAdapter.GetDeviceName();
        }

        public override string GetDeviceLocation()
        {
            return m_controlDeviceAdapter.GetDeviceLocation();
        }

        public override string GetFullName()
        {
            return m_controlDeviceAdapter.GetFullName();
        }

        public override bool IoControl(IoctlCode dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize)
        {
            return m_controlDeviceAdapter.IoControl(dwIoControlCode, lpInBuffer, nInBufferSize, lpOutBuffer, nOutBufferSize);
        }

        public override int GetRefCount()
        {
            return m_controlDeviceAdapter.GetRefCount();
        }

        public override int GetLastError()
        {
            return m_controlDeviceAdapter.GetLastError();
        }

    }
        
}
