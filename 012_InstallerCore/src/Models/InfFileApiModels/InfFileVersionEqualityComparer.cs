/*
 * Orders INF files from older to newer by DriverVer date. Version numbers break ties, or decide
 * alone when either file lacks a date. Equality means a comparison result of zero, and hashing
 * uses the version alone.
 */
using System.Diagnostics.CodeAnalysis;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels;

public class InfFileVersionEqualityComparer : IComparer<IInfFile>, IEqualityComparer<IInfFile?>
{
    public int Compare(IInfFile? x, IInfFile? y)
    {
        // At least one INF is null
        if (x is null || y is null)
        {
            // A null argument is reported as older: -1 when the first is null, otherwise 1.
            Logger.Error("Cannot compare INF files. Some INF file is NULL.");

            switch (x)
            {
                case null:
                    Logger.Error("Reporting current INF as older.");
                    return -1;
                default:
                    Logger.Error("Reporting new INF as older.");
                    return 1;
            }
        }

        var verDate_X = x.VersionSection?.DriverVer?.VersionDate;
        var verDate_Y = y.VersionSection?.DriverVer?.VersionDate;

        var ver_X = x.Version;
        var ver_Y = y.Version;

        // If either file lacks a date, dates are ignored entirely and only versions are compared.
        if (verDate_X is null || verDate_Y is null) return CompareVersion(ver_X, ver_Y);

        var xVer = (DateOnly)verDate_X;
        var yVer = (DateOnly)verDate_Y;

        var compareResult = xVer.CompareTo(yVer);

        // The date takes precedence, so a file with a later date but a lower version still
        // compares as newer. Equal dates fall back to the versions.
        return compareResult is not 0 ? compareResult : CompareVersion(ver_X, ver_Y);
    }

    private static int CompareVersion(Version? verX, Version? verY)
    {
        // Two missing versions are equal. If only one is missing, the file without a version is
        // reported as older.
        if (verX is null && verY is null) return 0;

        // At least one version is null
        if (verX is null || verY is null)
        {
            Logger.Error("Cannot compare INF files. Date and Version are NULL.");

            switch (verX)
            {
                case null:
                    Logger.Error("Reporting current INF as older.");
                    return -1;
                default:
                    Logger.Error("Reporting new INF as older.");
                    return 1;
            }
        }

        return verX.CompareTo(verY);
    }

    public bool Equals(IInfFile? x, IInfFile? y)
    {
        // True only when Compare finds neither file newer, for example the same date and the same
        // version.
        return Compare(x, y) is 0;
    }

    public int GetHashCode([DisallowNull] IInfFile obj)
    {
        // Files that compare equal have equal versions or both lack one, so hashing the version
        // alone keeps them in the same bucket.
        return obj.Version?.GetHashCode() ?? 0;
    }
}
