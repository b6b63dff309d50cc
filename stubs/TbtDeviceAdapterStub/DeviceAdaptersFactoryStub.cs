// Stand-in for the host's device adapters factory (no Thunderbolt(TM) controller here): it hands
// out the in-memory devices of DeviceAdapterStub.
using System.Collections.Generic;
using System.Linq;
using TbtDeviceAdapter;

namespace TbtDeviceAdapterStub
{
    public class DeviceAdaptersFactoryStub : IDeviceAdaptersFactory
    {
        private List<DeviceAdapterStub> m_devices = new List<DeviceAdapterStub>();

        public DeviceAdapterStub AddDevice(string name, string location, string controlLink)
        {
            var device = new DeviceAdapterStub(@"\\?\" + location, name, location, controlLink);
            m_devices.Add(device);
            return device;
        }

        public IEnumerable<IDeviceAdapter> GetDeviceAdapters()
        {
            return m_devices.Where(d => d.IsPresent()).ToList();
        }

        /// <summary>
        /// The control device at symbolicLink: present only while a present device's control link,
        /// with the \\.\ prefix, is that link.
        /// </summary>
        public IDeviceAdapter CreateAdapter(string symbolicLink, string name, string location)
        {
            var mainDevice = m_devices.FirstOrDefault(d => d.IsPresent() && @"\\.\" + d.ControlLink == symbolicLink);
            var controlDevice = new DeviceAdapterStub(symbolicLink, name, location, mainDevice?.ControlLink, mainDevice);
            if (mainDevice == null)
            {
                controlDevice.Remove();
            }
            return controlDevice;
        }
    }
}
