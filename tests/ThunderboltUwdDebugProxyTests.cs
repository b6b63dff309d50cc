/*
 * Tests the debug proxy against in-memory devices from DeviceAdaptersFactoryStub. It covers one
 * proxy per present device and reading the control link through the driver request. It covers the
 * control adapter's name, location, path and reference counts, and its removal event following the
 * main device. It also covers the byte layout of ModifyApprovedConnection in API versions 7.2 to
 * 7.7.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using tbt_drivers_api;
using TbtDeviceAdapter;
using TbtDeviceAdapterStub;
using ThunderboltUwdDebugProxy;
using Xunit;

namespace Tests
{
    public class ThunderboltUwdDebugProxyTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty factory.
        /// </summary>
        private readonly DeviceAdaptersFactoryStub _factory = new DeviceAdaptersFactoryStub();

        [Fact]
        public void CreateProxiesMakesOneProxyPerPresentDevice()
        {
            Assert.Empty(ThunderboltDriverDebugProxiesFactory.CreateProxies(_factory));

            _factory.AddDevice("Host Router", "PCI bus 1", "TbtControl1");
            _factory.AddDevice("Host Router", "PCI bus 2", "TbtControl2");
            Assert.Equal(2, ThunderboltDriverDebugProxiesFactory.CreateProxies(_factory).Count);
        }

        [Fact]
        public void GetControlDeviceSymbolicLinkAddsPrefixOrIsNullWhenDeviceCantOpen()
        {
            _factory.AddDevice("Host Router", "PCI bus 1", "TbtControl1");
            var proxy = ThunderboltDriverDebugProxiesFactory.CreateProxies(_factory)[0];
            // The device stores the link without a prefix; the proxy returns it with \\.\, the
            // form CreateAdapter matches.
            Assert.Equal(@"\\.\TbtControl1", proxy.GetControlDeviceSymbolicLink());

            var removed = _factory.AddDevice("Host Router", "PCI bus 2", "TbtControl2");
            removed.Remove();
            // A removed device cannot be opened, so the proxy, built directly on it, gives null.
            Assert.Null(new ThunderboltDriverDebugProxy(removed).GetControlDeviceSymbolicLink());
        }

        [Fact]
        public void ControlDeviceAdapterReachesControlDeviceAndFollowsMainDeviceRemoval()
        {
            var main = _factory.AddDevice("Host Router", "PCI bus 1", "TbtControl1");
            var adapter = new ControlDeviceAdapter(main, _factory, @"\\.\TbtControl1");
            // This second adapter on the same link is disposed before the removal, to show that a
            // disposed adapter raises no event.
            var disposed = new ControlDeviceAdapter(main, _factory, @"\\.\TbtControl1");
            // The name is the main device's name plus " Control Device", the location is the main
            // device's, and the path is the link.
            Assert.Equal("Host Router Control Device", adapter.GetDeviceName());
            Assert.Equal("PCI bus 1", adapter.GetDeviceLocation());
            Assert.Equal(@"\\.\TbtControl1", adapter.GetDevicePath());

            Assert.Equal(OpenStatus.Success, adapter.Open());
            // Opening counts on the control device only; the main device stays at 0, so its
            // IoControl below fails as not opened. The 64-byte buffer fits the answer:
            // "TbtControl1" plus NUL is 24 bytes in UTF-16.
            Assert.Equal(1, adapter.GetRefCount());
            Assert.Equal(0, main.GetRefCount());
            IntPtr buffer = Marshal.AllocHGlobal(64);
            try
            {
                Assert.True(adapter.IoControl(IoctlCode.GetControlDeviceSymbolicLink, IntPtr.Zero, 0, buffer, 64));
                Assert.False(main.IoControl(IoctlCode.GetControlDeviceSymbolicLink, IntPtr.Zero, 0, buffer, 64));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            object removedSender = null;
            bool disposedRaised = false;
            adapter.DeviceRemoved += (sender, e) => removedSender = sender;
            disposed.DeviceRemoved += (sender, e) => disposedRaised = true;
            disposed.Dispose();
            // Removing the main device raises DeviceRemoved on the live adapter, with that adapter
            // as sender.
            main.Remove();
            Assert.Same(adapter, removedSender);
            Assert.False(disposedRaised);
        }

        [Theory]
        [InlineData(typeof(tbt_drivers_api_7_2.ModifyApprovedConnection))]
        [InlineData(typeof(tbt_drivers_api_7_3.ModifyApprovedConnection))]
        [InlineData(typeof(tbt_drivers_api_7_4.ModifyApprovedConnection))]
        [InlineData(typeof(tbt_drivers_api_7_5.ModifyApprovedConnection))]
        [InlineData(typeof(tbt_drivers_api_7_6.ModifyApprovedConnection))]
        [InlineData(typeof(tbt_drivers_api_7_7.ModifyApprovedConnection))]
        public void ModifyApprovedConnectionSerializesEveryFieldInOrder(Type type)
        {
            // Each API version is its own type with the same public fields, so the fields are set
            // through reflection.
            var data = (IDriverApiData)Activator.CreateInstance(type);
            type.GetField("m_inPreBoot").SetValue(data, true);
            for (uint i = 1; i <= 4; i++)
            {
                type.GetField("m_reserved" + i).SetValue(data, i);
            }
            // Expected bytes after the unique ID: the bool as 01, the four reserved values as
            // little-endian uints, then two fields, each a 16-byte length and 16 bytes.
            const string tail = "01 01000000 02000000 03000000 04000000"
                + " 10000000 52006500730065007200760065006400"
                + " 10000000 52006500730065007200760065006400";
            Assert.False(data._Deserialize(new DriverApiInputStream()));

            var stream = new MemoryStream();
            // m_uniqueID is still null, so that field writes nothing and the result is false. The
            // remaining fields are still written, so the stream holds version 1 followed directly
            // by the tail.
            Assert.False(data._Serialize(new DriverApiOutputStream(stream)));
            Assert.Equal(("01000000 " + tail).Replace(" ", ""), BitConverter.ToString(stream.ToArray()).Replace("-", ""));

            type.GetField("m_uniqueID").SetValue(data, new byte[] { 0xA1, 0xB2 });
            stream = new MemoryStream();
            Assert.True(data._Serialize(new DriverApiOutputStream(stream)));
            // A 2-byte ID is written as the length 02000000 followed by A1B2.
            Assert.Equal(("01000000 02000000A1B2 " + tail).Replace(" ", ""), BitConverter.ToString(stream.ToArray()).Replace("-", ""));

            // A fixed 8-byte MemoryStream cannot grow: the version and the ID length fill it, and
            // the ID bytes raise NotSupportedException, which gives false.
            Assert.False(data._Serialize(new DriverApiOutputStream(new MemoryStream(new byte[8]))));
        }
    }
}
