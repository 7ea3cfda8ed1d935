/*
 * Checks how a language setting becomes a user language: an explicit setting maps to the value of
 * the same name whatever the culture, while SystemDefault maps from the culture name and falls
 * back to English for an unknown or empty one.
 */
using DSAClientCommon.Controllers;
using DSAClientCommon.Models.Enums;
using Xunit;

namespace DSAIntegration.Tests
{
    public class LocalizationControllerTests
    {
        [Theory]
        [InlineData(LanguageSetting.Fr, UserLanguage.Fr)]
        [InlineData(LanguageSetting.Arabic, UserLanguage.Arabic)]
        public void A_setting_gives_the_user_language_of_the_same_name(LanguageSetting setting, UserLanguage expected)
        {
            // The culture "de-DE" is passed to show that it is ignored when the setting names a
            // language.
            Assert.Equal(expected, LocalizationController.GetUserLanguageFromLanguageSetting(setting, "de-DE"));
        }

        [Theory]
        [InlineData("de-AT", UserLanguage.De)]
        [InlineData("zh-Hant-TW", UserLanguage.ZhTw)]
        [InlineData("zh-CN", UserLanguage.ZhCn)]
        public void SystemDefault_follows_the_culture_name(string cultureName, UserLanguage expected)
        {
            Assert.Equal(expected, LocalizationController.GetUserLanguageFromLanguageSetting(LanguageSetting.SystemDefault, cultureName));
        }

        [Theory]
        [InlineData("xx-YY")]
        [InlineData("")]
        public void SystemDefault_with_an_unknown_culture_gives_English(string cultureName)
        {
            Assert.Equal(UserLanguage.En, LocalizationController.GetUserLanguageFromLanguageSetting(LanguageSetting.SystemDefault, cultureName));
        }
    }
}
