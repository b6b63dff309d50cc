namespace tbt_drivers_api
{
    /// <summary>
    /// A driver API command; its serialized form starts with the data version.
    /// </summary>
    public abstract class IDriverApiData
    {
        private uint m_version;

        protected IDriverApiData(uint version)
        {
            m_version = version;
        }

        public virtual bool _Serialize(DriverApiOutputStream outputStream)
        {
            return outputStream.Write(m_version);
        }

        public abstract bool _Deserialize(DriverApiInputStream inputStream);
    }
}
