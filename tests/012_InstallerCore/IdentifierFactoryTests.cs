/*
 * Tests how the identifier factory turns device identifier text into typed identifiers. The
 * enumerator before the backslash picks the type: PCI text is decoded into vendor, device,
 * subsystem and revision fields, while another bus gives an UnknownIdentifier that keeps the rest
 * as text. An explicit IdentifierType overrides the enumerator, and null or empty text gives null
 * from both overloads.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Xunit;

namespace InstallerCore.Tests
{
    public class IdentifierFactoryTests
    {
        private readonly IdentifierFactory _factory = new IdentifierFactory();

        [Fact]
        public void PciHardwareIdIsDecodedIntoVendorDeviceSubsystemAndRevision()
        {
            // SUBSYS_12345678 is split in halves: 1234 goes to DeviceVendorSubSystemId and 5678 to
            // SigDeviceVendorSubSystemId. ToString rebuilds the input text.
            var identifier = _factory.CreateIdentifier(@"PCI\VEN_8086&DEV_46A6&SUBSYS_12345678&REV_0C");

            var pci = Assert.IsType<PciDeviceIdentifier>(identifier);
            Assert.Equal("PCI", pci.Enumerator);
            Assert.Equal("8086", pci.SigDeviceVendorId);
            Assert.Equal("46A6", pci.DeviceVendorId);
            Assert.Equal("1234", pci.DeviceVendorSubSystemId);
            Assert.Equal("5678", pci.SigDeviceVendorSubSystemId);
            Assert.Equal("0C", pci.RevisionNumber);
            Assert.Equal(@"PCI\VEN_8086&DEV_46A6&SUBSYS_12345678&REV_0C", pci.ToString());
        }

        [Fact]
        public void BusEnumeratorIsComparedWithoutCase()
        {
            // Lowercase pci still selects the PCI type, and the decoded values keep their case.
            var identifier = _factory.CreateIdentifier(@"pci\ven_8086&dev_46a6");

            var pci = Assert.IsType<PciDeviceIdentifier>(identifier);
            Assert.Equal("46a6", pci.DeviceVendorId);
        }

        [Fact]
        public void IdentifierOfAnotherBusIsKeptUndecoded()
        {
            var identifier = _factory.CreateIdentifier(@"HDAUDIO\FUNC_01&VEN_8086&DEV_2812");

            var unknown = Assert.IsType<UnknownIdentifier>(identifier);
            Assert.Equal("HDAUDIO", unknown.Enumerator);
            Assert.Equal("FUNC_01&VEN_8086&DEV_2812", unknown.UndecodedSpecificIdentifier);
        }

        [Fact]
        public void KnownTypeOverridesTheEnumerator()
        {
            // With the PNP type, an ACPI identifier becomes a GenericIdentifier.
            Assert.IsType<GenericIdentifier>(_factory.CreateIdentifier(@"ACPI\PNP0A08", IdentifierType.PNP));
            Assert.IsType<PciDeviceIdentifier>(_factory.CreateIdentifier(@"PCI\VEN_8086&DEV_46A6", IdentifierType.PCI));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void EmptyIdentifierGivesNothing(string identifier)
        {
            Assert.Null(_factory.CreateIdentifier(identifier));
            Assert.Null(_factory.CreateIdentifier(identifier, IdentifierType.PCI));
        }
    }
}
