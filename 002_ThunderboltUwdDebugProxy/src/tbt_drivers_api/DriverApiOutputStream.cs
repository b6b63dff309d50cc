using System;
using System.IO;
using System.Text;

namespace tbt_drivers_api
{
    /// <summary>
    /// Writes little-endian values to a stream. Each Write returns false when the value can't be
    /// written: a null value, or a stream that refuses the bytes.
    /// </summary>
    public class DriverApiOutputStream
    {
        private Stream m_stream;

        public DriverApiOutputStream(Stream stream)
        {
            m_stream = stream;
        }

        public bool Write(bool value)
        {
            return _WriteBytes(BitConverter.GetBytes(value));
        }

        public bool Write(uint value)
        {
            return _WriteBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Writes the UTF-16 bytes as a field: their length, then the bytes.
        /// </summary>
        public bool Write(string value)
        {
            return value != null && WriteField(Encoding.Unicode.GetBytes(value));
        }

        public bool WriteField(byte[] value)
        {
            return value != null && Write((uint)value.Length) && _WriteBytes(value);
        }

        private bool _WriteBytes(byte[] bytes)
        {
            try
            {
                m_stream.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
