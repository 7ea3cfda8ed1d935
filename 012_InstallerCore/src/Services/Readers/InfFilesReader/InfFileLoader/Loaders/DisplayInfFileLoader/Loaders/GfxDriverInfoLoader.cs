/*
 * Fills in DisplayInfFile.IsGfxDriver by handing the file's path to the injected
 * IGfxDriverDefiner.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.GfxDriverDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using System;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.Loaders
{
    public class GfxDriverInfoLoader : IDisplayLoader
    {
        private readonly IGfxDriverDefiner _gfxDriverDefiner;

        public GfxDriverInfoLoader(IGfxDriverDefiner gfxDriverDefiner)
        {
            _gfxDriverDefiner = gfxDriverDefiner;
        }

        public void Load(DisplayInfFile displayInfFile)
        {
            if (displayInfFile == null)
            {
                throw new ArgumentNullException(nameof(displayInfFile));
            }

            // With GfxDriverDefiner, a null InfFilePath throws ArgumentException, but only when
            // its name list is non-empty.
            displayInfFile.IsGfxDriver = _gfxDriverDefiner.IsGfxDriver(displayInfFile.InfFilePath);
        }
    }
}
