using System.Runtime.InteropServices;

namespace tbt_drivers_api
{
    /// <summary>
    /// Base of the variable-length data exchanged with the driver. On the wire each object is its data version
    /// (uint) followed by the fields its _Serialize/_Deserialize write or read (layout: see DriverApiStreams.cs).
    /// </summary>
    public abstract class IDriverApiData
    {
        private readonly uint m_dataVersion;

        protected IDriverApiData(uint dataVersion)
        {
            m_dataVersion = dataVersion;
        }

        public virtual bool _Serialize(DriverApiOutputStream outputStream)
        {
            return true;
        }

        public virtual bool _Deserialize(DriverApiInputStream inputStream)
        {
            return true;
        }

        public bool Serialize(DriverApiOutputStream outputStream)
        {
            return outputStream.Write(m_dataVersion) && _Serialize(outputStream);
        }

        /// <summary>Reads the version header and the fields; false when the data is short or of another version.</summary>
        public bool Deserialize(DriverApiInputStream inputStream)
        {
            uint dataVersion = 0;
            return inputStream.Read(ref dataVersion) && dataVersion == m_dataVersion && _Deserialize(inputStream);
        }
    }

    /// <summary>The driver API version as the driver returns it: major then minor, packed.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DriverApiVersion
    {
        public uint major;
        public uint minor;
    }

    // Classes named by `using static` in the proxies; the versioned data classes themselves live in the
    // tbt_drivers_api_7_x namespaces.
    public static class tbt_drivers_api_7_0
    {
    }

    public static class tbt_drivers_api_7_6
    {
    }

    public static class tbt_drivers_api_7_7
    {
    }
}
