using TbtDeviceAdapter;
using ThunderboltUwdProxy;

namespace ThunderboltUwdDebugProxy
{
    /// <summary>
    /// Debug proxy whose control-device link is turned into a path that can be opened directly.
    /// </summary>
    public class ThunderboltDriverDebugProxy : ThunderboltDriverProxy
    {        
        public ThunderboltDriverDebugProxy(IDeviceAdapter adapter) : base(adapter) { }

        public override string GetControlDeviceSymbolicLink()
        {
            IDriverApiProxy proxyAdapter = GetProxy();

            if (proxyAdapter != null)
            {
                // Adds the Win32 device namespace prefix, so a link "Foo" becomes \\.\Foo.
                return "\\\\.\\" + proxyAdapter.GetControlDeviceSymbolicLink();
            }

            return null;
        }
        
    }
}
