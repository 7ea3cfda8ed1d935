// Stands in for: the enumeration of Thunderbolt host-controller driver devices (one device interface per
// controller, opened with CreateFile on Windows). Gives one in-memory StandInController per controller.
using System.Collections.Generic;
using TbtDeviceAdapter;

namespace TbtControllerStandIn
{
    /// <summary>The settings of the stand-in controllers.</summary>
    public class StandInSettings
    {
        /// <summary>The driver API version the controllers report (the proxies pick their version by it).</summary>
        public uint ApiMajor { get; set; } = 7;
        public uint ApiMinor { get; set; } = 16;

        /// <summary>How many host controllers the factory gives.</summary>
        public int Controllers { get; set; } = 1;

        /// <summary>Bytes of a firmware image written to the NVM between two status queries.</summary>
        public uint FirmwareWriteChunk { get; set; } = 4096;
    }

    public class StandInAdaptersFactory : IDeviceAdaptersFactory
    {
        private readonly List<StandInController> m_controllers = new List<StandInController>();

        public StandInAdaptersFactory(StandInSettings settings)
        {
            for (int i = 0; i < settings.Controllers; ++i)
            {
                m_controllers.Add(new StandInController(settings, i));
            }
        }

        public IReadOnlyList<StandInController> Controllers
        {
            get { return m_controllers; }
        }

        public List<IDeviceAdapter> GetDeviceAdapters()
        {
            return new List<IDeviceAdapter>(m_controllers);
        }
    }
}
