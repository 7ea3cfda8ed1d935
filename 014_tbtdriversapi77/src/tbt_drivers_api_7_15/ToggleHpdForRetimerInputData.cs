/*
 * Request to toggle HPD for a retimer. It holds a route string, the retimer SmBus address and a
 * reserved block, and it serializes and deserializes them in the same order.
 */
namespace tbt_drivers_api_7_15
{
    public class ToggleHpdForRetimerInputData : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_routeString;
        public uint m_retimerSmBusAddr;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public ToggleHpdForRetimerInputData() : base(1)
        {
        }

        /// <summary>
        /// Field order: route string, SmBus address, four reserved words, two reserved strings. The
        /// reserved strings are sent as "Reserved" unless the caller changes them.
        /// </summary>
        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_routeString) &
                outputStream.Write(m_retimerSmBusAddr) &
                outputStream.Write(m_reserved1) &
                outputStream.Write(m_reserved2) &
                outputStream.Write(m_reserved3) &
                outputStream.Write(m_reserved4) &
                outputStream.Write(m_reservedStr1) &
                outputStream.Write(m_reservedStr2);
        }

        /// <summary>
        /// Mirrors _Serialize. Every read is attempted, and the result is true only if all of them
        /// succeed.
        /// </summary>
        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) &
                inputStream.Read(ref m_retimerSmBusAddr) &
                inputStream.Read(ref m_reserved1) &
                inputStream.Read(ref m_reserved2) &
                inputStream.Read(ref m_reserved3) &
                inputStream.Read(ref m_reserved4) &
                inputStream.Read(ref m_reservedStr1) &
                inputStream.Read(ref m_reservedStr2);
        }
    }
}
