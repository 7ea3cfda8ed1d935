/*
 * Loader for the Display setup class. It checks that the INF file is a DisplayInfFile and then
 * runs every injected IDisplayLoader on it, in enumeration order. Each loader fills in fields of
 * that same file object.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.Loaders;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader
{
    public class DisplayInfFileLoader : ILoader
    {
        private readonly IEnumerable<IDisplayLoader> _displayLoaders;

        public DisplayInfFileLoader(IEnumerable<IDisplayLoader> displayLoaders)
        {
            _displayLoaders = displayLoaders;
        }

        public DeviceSetupClassType LoaderTarget => DeviceSetupClassType.Display;

        public void Load(IInfFile infFile)
        {
            try
            {
                // A null argument also fails this pattern test and is reported as wrong format.
                if (infFile is not DisplayInfFile displayInfFile)
                {
                    throw new ArgumentException("The provided INF file is in wrong format.");
                }

                // The first loader that throws stops the rest, so later loaders never run on that
                // file.
                foreach (var loader in _displayLoaders)
                {
                    loader.Load(displayInfFile);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while loading \"{nameof(DisplayInfFile)}\".");
                // After logging, the original exception is rethrown, so callers still see the
                // failure.
                throw;
            }
        }
    }
}
