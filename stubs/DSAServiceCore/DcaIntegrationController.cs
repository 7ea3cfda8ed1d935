/*
 * Stand-in for DSAServiceCore.Controllers.DcaIntegrationController of the driver-update service's
 * core library (not in the code base). Only what 005 DriverDetectionTask calls: UseSecureDirectory
 * and GetAllHardwareInfo(). In place of the service's full hardware and driver scan it lists the
 * PCI devices this machine shows under /sys/bus/pci/devices (address, vendor, device, subsystem,
 * class, bound driver) and writes them to dsa-snapshot.xml in the folder the task checks
 * (local application data, "Intel\SUR\IDSA", combined as the task combines it). Where that
 * folder of devices does not exist (e.g. Windows), the snapshot lists no device.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DSAServiceCore.Controllers
{
    public class DcaIntegrationController
    {
        public const string SnapshotFileName = "dsa-snapshot.xml";
        private const string PciDevicesFolder = "/sys/bus/pci/devices";

        /// <summary>True: the snapshot goes to the per-user folder the task checks; false: under the temp folder.</summary>
        public bool UseSecureDirectory { get; set; }

        public string OutputFolder
        {
            get
            {
                string root = UseSecureDirectory
                    ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    : Path.GetTempPath();
                return Path.Combine(root, "Intel\\SUR\\IDSA");
            }
        }

        /// <summary>Scans the devices and writes the snapshot file.</summary>
        public Task GetAllHardwareInfo()
        {
            return Task.Run(() =>
            {
                var devices = new XElement("Devices");
                if (Directory.Exists(PciDevicesFolder))
                {
                    foreach (string dir in Directory.GetDirectories(PciDevicesFolder))
                    {
                        string driver = Path.Combine(dir, "driver");
                        devices.Add(new XElement("Device",
                            new XAttribute("Bus", "PCI"),
                            new XAttribute("Address", Path.GetFileName(dir)),
                            new XAttribute("VendorId", Read(dir, "vendor")),
                            new XAttribute("DeviceId", Read(dir, "device")),
                            new XAttribute("SubsystemVendorId", Read(dir, "subsystem_vendor")),
                            new XAttribute("SubsystemId", Read(dir, "subsystem_device")),
                            new XAttribute("Class", Read(dir, "class")),
                            new XAttribute("Driver", Directory.Exists(driver) ? Path.GetFileName(new DirectoryInfo(driver).ResolveLinkTarget(true)?.FullName ?? "") : "")));
                    }
                }
                Directory.CreateDirectory(OutputFolder);
                new XDocument(new XElement("DsaSnapshot",
                    new XAttribute("Created", DateTime.UtcNow.ToString("o")),
                    new XAttribute("Machine", Environment.MachineName),
                    devices)).Save(Path.Combine(OutputFolder, SnapshotFileName));
            });
        }

        private static string Read(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }
    }
}
