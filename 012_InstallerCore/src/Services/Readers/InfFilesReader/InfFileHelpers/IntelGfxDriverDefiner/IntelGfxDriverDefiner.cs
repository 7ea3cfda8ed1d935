/*
 * Reports a display INF file as an Intel graphics driver only when both of its flags, IsGfxDriver
 * and IsIntelManufacturer, are set.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.IntelGfxDriverDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using System;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.IntelGfxDriverDefiner
{
    public class IntelGfxDriverDefiner : IIntelGfxDriverDefiner
    {
        public bool IsIntelGfxDriver(DisplayInfFile displayInfFile)
        {
            if (displayInfFile == null)
            {
                throw new ArgumentNullException(nameof(displayInfFile));
            }

            // The flags are only read here, so they must already be filled in, for example by
            // GfxDriverInfoLoader for IsGfxDriver.
            return displayInfFile.IsGfxDriver && displayInfFile.IsIntelManufacturer;
        }
    }
}
