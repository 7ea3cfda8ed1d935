/*
 * Provides the installer's supported cultures and picks its interface culture. The culture list is
 * built lazily from a fixed set of names. InstallerCulture is resolved once: it is the current UI
 * culture if that culture is in the list, otherwise en-US, unless a setter assigned a culture
 * first.
 */
using System.Globalization;

namespace Installer.Core.Services.Collectors.LanguageCollector
{
    public class LanguageCollector : ILanguageCollector
    {
        private CultureInfo? _installerCulture;
        private ICollection<CultureInfo> _pSupportedCultures = new List<CultureInfo>();

        /// <summary>
        /// Public and mutable, but it is read only on the first build of the list, so changes made
        /// after that point are not seen.
        /// </summary>
        public HashSet<string> SupportedCulturesNames = new HashSet<string>
        {
            "ar-SA", "cs-CZ", "da-DK", "de-DE", "el-GR", "en-US", "es-ES", "fi-FI", "fr-FR", "he-IL", "hr-HR", "hu-HU",
            "it-IT", "ja-JP", "ko-KR", "nb-NO", "nl-NL", "pl-PL", "pt-BR", "pt-PT", "qps-Ploc", "ro-RO", "ru-RU",
            "sk-SK", "sl-SI", "sv-SE", "th-TH", "tr-TR", "uk-UA", "zh-CN", "zh-TW"
        };

        public CultureInfo DefaultCulture => new CultureInfo("en-US", false);

        public CultureInfo EnvironmentCulture => CultureInfo.CurrentUICulture;

        public ICollection<CultureInfo> SupportedCultures
        {
            get
            {
                // The list is rebuilt only while it is empty, so after the first successful build
                // every later read returns the cached list.
                if (!_pSupportedCultures.Any())
                {
                    _pSupportedCultures = SupportedCulturesNames.Select(c => new CultureInfo(c)).ToList();
                }

                return _pSupportedCultures;
            }
        }

        public CultureInfo InstallerCulture
        {
            get
            {
                if (_installerCulture == null)
                {
                    // CultureInfo equality compares cultures by name, so a de-DE UI culture
                    // matches while de-AT or a neutral de falls back to en-US.
                    if (SupportedCultures.Contains(EnvironmentCulture))
                    {
                        _installerCulture = EnvironmentCulture;
                    }
                    else
                    {
                        _installerCulture = DefaultCulture;
                    }
                }

                return _installerCulture;
            }

            set
            {
                _installerCulture = value;
            }
        }
    }
}
