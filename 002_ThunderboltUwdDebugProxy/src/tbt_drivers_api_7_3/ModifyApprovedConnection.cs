/*
 * Request payload carrying a device unique ID and a pre-boot flag, padded with reserved numeric
 * and string fields. It only goes outward: _Serialize writes the base data and then every field in
 * a fixed order, and _Deserialize reads nothing and returns false.
 */
using System;
using tbt_drivers_api;

namespace tbt_drivers_api_7_3
{
    public class ModifyApprovedConnection : IDriverApiData
    {
        public byte[] m_uniqueID;
        public bool m_inPreBoot;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        /// <summary>
        /// Both reserved strings are written with this default text unless a caller changes them.
        /// </summary>
        public String m_reservedStr1 = "Reserved";
        public String m_reservedStr2 = "Reserved";
        public ModifyApprovedConnection() : base(1) {}

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // The single & makes every write run even after one fails, and the result is true only
            // if all succeed. The order here is the byte layout: base data, ID, flag, four uints,
            // two strings.
            return base._Serialize(outputStream) &
            outputStream.WriteField(m_uniqueID) &
            outputStream.Write(m_inPreBoot) &
            outputStream.Write(m_reserved1) &
            outputStream.Write(m_reserved2) &
            outputStream.Write(m_reserved3) &
            outputStream.Write(m_reserved4) &
            outputStream.Write(m_reservedStr1) &
            outputStream.Write(m_reservedStr2);
        }
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }
}
