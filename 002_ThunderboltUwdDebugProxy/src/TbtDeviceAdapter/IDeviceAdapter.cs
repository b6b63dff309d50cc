/*
 * Defines the abstract device handle that callers open, query for names and paths, and send
 * control requests through; subclasses raise DeviceRemoved by calling OnDeviceRemoved, which
 * passes the adapter as the sender.
 */
using System;

namespace TbtDeviceAdapter
{
    /// <summary>
    /// A device opened through its driver; an abstract class, so adapters share the removal event.
    /// </summary>
    public abstract class IDeviceAdapter
    {
        public event EventHandler DeviceRemoved;

        protected void OnDeviceRemoved()
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            DeviceRemoved?.Invoke(this, EventArgs.Empty);
        }

        public abstract void Dispose();

        public abstract OpenStatus Open();

        public abstract bool Close();

        public abstract string GetDevicePath();

        public abstract string GetDeviceName();

        public abstract string GetDeviceLocation();

        public abstract string GetFullName();

        public abstract bool IoControl(IoctlCode dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize);

        public abstract int GetRefCount();

        public abstract int GetLastError();
    }
}
