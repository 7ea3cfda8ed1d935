/*
 * Base loader that sets InfFileBase.DesignType from the design definer's verdict on the file's
 * InfFileInfoSet.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.InfFileDesignDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders;

public class InfFileDesignLoader : IBaseLoader
{
    private readonly IInfFileDesignDefiner _infFileDesignDefiner;

    public InfFileDesignLoader(IInfFileDesignDefiner infFileDesignDefiner)
    {
        _infFileDesignDefiner = infFileDesignDefiner;
    }

    public void LoadProperty(InfFileBase infFile)
    {
        if (infFile == null)
        {
            throw new ArgumentNullException(nameof(infFile));
        }

        // DisplayInfFile.IsLegacyInfFile reads this value and treats anything other than Dch as
        // legacy.
        infFile.DesignType = _infFileDesignDefiner.Define(infFile.InfFileInfoSet);
    }
}
