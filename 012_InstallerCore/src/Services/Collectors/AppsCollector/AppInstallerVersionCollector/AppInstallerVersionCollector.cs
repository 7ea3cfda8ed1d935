/*
 * Chooses how to read an installer file's version. Each injected IVersionCollector is asked
 * whether it supports the path, and the number of matches picks the route. No match falls back to
 * the general file-version reader, and exactly one match reads the version itself. Any exception,
 * including a null path or an ambiguous match, is logged and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector.Collectors;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector;

public class AppInstallerVersionCollector : IAppInstallerVersionCollector
{
    private readonly IEnumerable<IVersionCollector> _versionCollectors;
    private readonly IGeneralFileVersionCollector _generalFileVersionCollector;
    public AppInstallerVersionCollector(IEnumerable<IVersionCollector> versionCollectors, IGeneralFileVersionCollector fileVersionCollector)
    {
        _versionCollectors = versionCollectors;
        _generalFileVersionCollector = fileVersionCollector;
    }

    public Version? Collect(string filePath)
    {
        try
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // ToList evaluates each DoesCollectorSupportFile once, so the count and First below
            // see the same set.
            var matchingVersionCollectors = _versionCollectors.Where(c => c.DoesCollectorSupportFile(filePath)).ToList();

            switch (matchingVersionCollectors.Count)
            {
                case 0:
                    return _generalFileVersionCollector.Collect(filePath);
                case 1:
                    return matchingVersionCollectors.First().Collect(filePath);
                // Two or more matches throw, and the catch below logs that and returns null.
                default:
                    throw new InvalidOperationException("There is more matching collectors than 1. Please better specify executing condition of each collector.");
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, $"Something went wrong while collecting installer version of the component. Installer path = \"{filePath}\".");
        }

        return default;
    }
}
