/*
 * Root object that LauncherInstalled.dat deserializes into, holding the installed-title entries.
 */
using System.Collections.Generic;

namespace TELVIRIX.Detection.Detectors;

internal class EpicStoreInstallationList
{
	public required List<EpicStoreTitleDescription> InstallationList { get; set; }
}
