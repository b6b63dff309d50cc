/*
 * Forwards the control-device link query through a DriverApiProxy that is created only once the
 * wrapped adapter opens.
 */
using TbtDeviceAdapter;

namespace ThunderboltUwdProxy
{
    public class ThunderboltDriverProxy
    {
        private IDeviceAdapter m_adapter;
        private IDriverApiProxy m_proxy;

        public ThunderboltDriverProxy(IDeviceAdapter adapter)
        {
            m_adapter = adapter;
        }

        public virtual string GetControlDeviceSymbolicLink()
        {
            // Null when the device can't be opened.
            return GetProxy()?.GetControlDeviceSymbolicLink();
        }

        /// <summary>
        /// Opens the device on first use; returns null while it can't be opened.
        /// </summary>
        protected IDriverApiProxy GetProxy()
        {
            // Open is retried on every call until it succeeds, then the cached proxy is reused.
            if (m_proxy == null && m_adapter.Open() == OpenStatus.Success)
            {
                m_proxy = new DriverApiProxy(m_adapter);
            }
            return m_proxy;
        }
    }
}
