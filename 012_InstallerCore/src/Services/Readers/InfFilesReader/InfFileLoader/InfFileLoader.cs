/*
 * Fills a created IInfFile in two stages. InfFileBase models first pass through the shared base
 * loader. Then the one ILoader whose LoaderTarget matches the file's SetupClassType adds
 * class-specific data. Errors are logged and rethrown to the caller.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader;

public class InfFileLoader : IInfFileLoader
{
    private readonly IEnumerable<ILoader> _loaders;
    private readonly IInfFileBaseLoader _infFileBaseLoader;

    public InfFileLoader(IEnumerable<ILoader> loaders, IInfFileBaseLoader infFileBaseLoader)
    {
        _loaders = loaders;
        _infFileBaseLoader = infFileBaseLoader;
    }

    public void Load(IInfFile infFile)
    {
        try
        {
            if (infFile is InfFileBase infFileBase)
            {
                _infFileBaseLoader.Load(infFileBase);
            }

            // SingleOrDefault throws if two loaders share a target. When nothing matches, the file
            // keeps only its base data.
            var loader = _loaders.SingleOrDefault(l => l.LoaderTarget == infFile.SetupClassType);
            loader?.Load(infFile);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while loading INF file.");
            throw;
        }
    }
}
