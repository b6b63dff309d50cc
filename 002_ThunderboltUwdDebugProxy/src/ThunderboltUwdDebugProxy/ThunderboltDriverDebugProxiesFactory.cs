/*
 * Builds one debug proxy for each adapter the factory enumerates, in enumeration order, and
 * returns an empty list when there are none.
 */
using System.Collections.Generic;
using TbtDeviceAdapter;

namespace ThunderboltUwdDebugProxy
{
    public static class ThunderboltDriverDebugProxiesFactory
    {
        public static List<ThunderboltDriverDebugProxy> CreateProxies(IDeviceAdaptersFactory deviceAdaptersFactory)
        {
            List<ThunderboltDriverDebugProxy> proxies = new List<ThunderboltDriverDebugProxy>();
            foreach (IDeviceAdapter controlDevice in deviceAdaptersFactory.GetDeviceAdapters())
            {
                proxies.Add(new ThunderboltDriverDebugProxy(controlDevice));
            }
            return proxies;
        }
    }
}
