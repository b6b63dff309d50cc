using System.Collections.Generic;

namespace TbtDeviceAdapter
{
    public interface IDeviceAdaptersFactory
    {
        IDeviceAdapter CreateAdapter(string symbolicLink, string name, string location);

        /// <summary>
        /// Returns an adapter for each device that is present.
        /// </summary>
        IEnumerable<IDeviceAdapter> GetDeviceAdapters();
    }
}
