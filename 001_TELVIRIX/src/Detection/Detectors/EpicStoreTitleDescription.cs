/*
 * One installed title from that list: its store AppName and its install directory.
 */
namespace TELVIRIX.Detection.Detectors;

internal class EpicStoreTitleDescription
{
	public required string InstallLocation { get; set; }

	public required string AppName { get; set; }
}
