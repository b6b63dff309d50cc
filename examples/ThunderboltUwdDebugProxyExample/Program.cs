/*
 * Builds in-memory devices from the command line, each argument in the form
 * "name|location|controlLink". It asks ThunderboltDriverDebugProxiesFactory for proxies and, for
 * each one, reads the control device link. It then opens a ControlDeviceAdapter on that link and
 * prints the adapter's details. Finally it removes the main device, so the removal handler fires.
 */
using System;
using System.Collections.Generic;
using TbtDeviceAdapterStub;
using ThunderboltUwdDebugProxy;

namespace ThunderboltUwdDebugProxyExample
{
    /// <summary>
    /// The host app's part: usage: ThunderboltUwdDebugProxyExample.exe "name|location|controlLink"...
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var factory = new DeviceAdaptersFactoryStub();
            var devices = new List<DeviceAdapterStub>();
            foreach (string arg in args)
            {
                string[] fields = arg.Split('|');
                // An argument with fewer than two '|' separators throws IndexOutOfRangeException
                // here.
                devices.Add(factory.AddDevice(fields[0], fields[1], fields[2]));
            }

            List<ThunderboltDriverDebugProxy> proxies = ThunderboltDriverDebugProxiesFactory.CreateProxies(factory);
            // proxies[i] is paired with devices[i] by index, which assumes one proxy per added
            // device, in the order the devices were added.
            for (int i = 0; i < proxies.Count; i++)
            {
                string link = proxies[i].GetControlDeviceSymbolicLink();
                Console.WriteLine("Control device link: " + link);
                using (var controlDevice = new ControlDeviceAdapter(devices[i], factory, link))
                {
                    controlDevice.Open();
                    Console.WriteLine($"{controlDevice.GetFullName()}, path {controlDevice.GetDevicePath()}, ref count {controlDevice.GetRefCount()}");
                    // The handler is attached after Open and before Remove on the next line, since
                    // that removal is what raises DeviceRemoved.
                    controlDevice.DeviceRemoved += (sender, e) => Console.WriteLine("DeviceRemoved: " + ((ControlDeviceAdapter)sender).GetFullName());
                    devices[i].Remove();
                }
            }
        }
    }
}
