/*
 * Holds the default, environment and supported cultures, and the culture the installer uses, which
 * callers may set.
 */
using System.Globalization;
namespace Installer.Core.Services.Collectors.LanguageCollector;

public interface ILanguageCollector
{
    CultureInfo DefaultCulture { get; }
    CultureInfo EnvironmentCulture { get; }
    ICollection<CultureInfo> SupportedCultures { get; }
    CultureInfo InstallerCulture { get; set; }
}
