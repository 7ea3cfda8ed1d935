/*
 * Fills in DisplayInfFile.DchInfFilePurpose through the injected IGfxDchPurposeDefiner. With
 * GfxDchPurposeDefiner, errors give Unknown instead of an exception.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.GfxPurposeDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using System;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.Loaders
{
    public class GfxInfFilePurposeLoader : IDisplayLoader
    {
        private readonly IGfxDchPurposeDefiner _gfxDchPurposeDefiner;

        public GfxInfFilePurposeLoader(IGfxDchPurposeDefiner gfxDchPurposeDefiner)
        {
            _gfxDchPurposeDefiner = gfxDchPurposeDefiner;
        }

        public void Load(DisplayInfFile displayInfFile)
        {
            if (displayInfFile == null)
            {
                throw new ArgumentNullException(nameof(displayInfFile));
            }

            displayInfFile.DchInfFilePurpose = _gfxDchPurposeDefiner.Define(displayInfFile);
        }
    }
}
