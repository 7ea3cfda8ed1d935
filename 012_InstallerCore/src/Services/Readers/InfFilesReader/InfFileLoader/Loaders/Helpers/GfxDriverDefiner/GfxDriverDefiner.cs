/*
 * Treats an INF path as a graphics driver when it ends with any name in
 * Constants.GraphicsDriverInfFileNames.
 */
using System;
using System.Linq;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.GfxDriverDefiner
{
    public class GfxDriverDefiner : IGfxDriverDefiner
    {
        public bool IsGfxDriver(string infFilePath)
        {
            // The null check sits inside the lambda, so a null path throws only if the name list
            // is non-empty. The suffix test ignores case.
            return Constants.GraphicsDriverInfFileNames
                .Any(n => (infFilePath ?? throw new ArgumentException("The provided path of the INF file is NULL.")).EndsWith(n, StringComparison.OrdinalIgnoreCase));
        }
    }
}
