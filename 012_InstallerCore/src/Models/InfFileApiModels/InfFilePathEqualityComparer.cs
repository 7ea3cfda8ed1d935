/*
 * Treats two INF files as equal when their paths match ignoring case. Two nulls count as equal,
 * and a null never equals a non-null.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Models.InfFileApiModels;

public class InfFilePathEqualityComparer : IEqualityComparer<IInfFile?>
{
    public bool Equals(IInfFile? x, IInfFile? y)
    {
        // Both are null
        if (x is null && y is null)
            return true;

        // Both are not null
        return x is not null && y is not null && x.InfFilePath.Equals(y.InfFilePath, StringComparison.OrdinalIgnoreCase);
    }

    public int GetHashCode(IInfFile? obj)
    {
        // Hashing ignores case as Equals does, so equal paths share a hash. Null hashes to -1.
        if (obj is not null) return obj.InfFilePath.GetHashCode(StringComparison.OrdinalIgnoreCase);
        return -1;
    }
}
