/*
 * Applies every injected IBaseLoader to an InfFileBase in enumeration order, and each loader sets
 * one property. The first exception stops the remaining loaders and is logged and rethrown.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader;

public class InfFileBaseLoader : IInfFileBaseLoader
{
    private readonly IEnumerable<IBaseLoader> _baseLoaders;

    public InfFileBaseLoader(IEnumerable<IBaseLoader> baseLoaders)
    {
        _baseLoaders = baseLoaders;
    }

    public void Load(InfFileBase infFile)
    {
        try
        {
            // Order matters for reuse. ManufacturerLoader and ModelsSectionsLoader use sections
            // that earlier loaders stored, and otherwise read them again.
            foreach (var baseLoader in _baseLoaders)
            {
                baseLoader.LoadProperty(infFile);
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while loading \"InfFileBase\".");
            throw;
        }
    }
}
