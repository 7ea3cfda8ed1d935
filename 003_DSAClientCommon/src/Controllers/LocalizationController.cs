/*
 * Turns the client's language setting into a UserLanguage, and a UserLanguage into the language and
 * country values that the service's queries carry (for example en and US).
 */
using DSAClientCommon.Models.Enums;
using System;

namespace DSAClientCommon.Controllers
{
    public static class LocalizationController
    {
        /// <summary>
        /// The language and country query values of each UserLanguage.
        /// </summary>
        private static readonly (UserLanguage UserLanguage, string Language, string Country)[] Languages =
        {
            (UserLanguage.En, "en", "US"),
            (UserLanguage.Fr, "fr", "FR"),
            (UserLanguage.De, "de", "DE"),
            (UserLanguage.Es, "es", "ES"),
            (UserLanguage.PtBr, "pt", "BR"),
            (UserLanguage.Ja, "ja", "JP"),
            (UserLanguage.Ko, "ko", "KR"),
            (UserLanguage.ZhCn, "zh", "CN"),
            (UserLanguage.ZhTw, "zh", "TW"),
            (UserLanguage.Id, "id", "ID"),
            (UserLanguage.Th, "th", "TH"),
            (UserLanguage.Vi, "vi", "VN"),
            (UserLanguage.Arabic, "ar", "SA"),
        };

        /// <summary>
        /// A setting gives the UserLanguage of the same name; SystemDefault gives the language of the
        /// culture name (such as "fr-FR" or "zh-Hant-TW"), and English when none fits.
        /// </summary>
        public static UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, string cultureName)
        {
            if (languageSetting != LanguageSetting.SystemDefault)
            {
                return Enum.TryParse(languageSetting.ToString(), out UserLanguage named) && Enum.IsDefined(named)
                    ? named
                    : UserLanguage.En;
            }

            var parts = (cultureName ?? string.Empty).Split('-', '_');
            var language = parts[0].ToLowerInvariant();

            // Chinese: the Traditional script and the regions that write it, else Simplified.
            if (language == "zh")
            {
                return Array.Exists(parts, p => p.Equals("Hant", StringComparison.OrdinalIgnoreCase) ||
                                                p.Equals("TW", StringComparison.OrdinalIgnoreCase) ||
                                                p.Equals("HK", StringComparison.OrdinalIgnoreCase) ||
                                                p.Equals("MO", StringComparison.OrdinalIgnoreCase))
                    ? UserLanguage.ZhTw
                    : UserLanguage.ZhCn;
            }

            foreach (var entry in Languages)
            {
                if (entry.Language == language)
                {
                    return entry.UserLanguage;
                }
            }

            return UserLanguage.En;
        }

        /// <summary>
        /// Gives the language and country query values of a UserLanguage; en and US for one not listed.
        /// </summary>
        public static void GetUriPathFromUserLanguage(UserLanguage userLanguage, out string language, out string country)
        {
            language = "en";
            country = "US";

            foreach (var entry in Languages)
            {
                if (entry.UserLanguage == userLanguage)
                {
                    language = entry.Language;
                    country = entry.Country;
                    return;
                }
            }
        }
    }
}
