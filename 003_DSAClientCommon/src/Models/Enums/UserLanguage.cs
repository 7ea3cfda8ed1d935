/*
 * UI languages, each carrying its native display name in a Description attribute. The numbers
 * match LanguageSetting, with gaps at 4, 7, 12 and 14, and there is no SystemDefault member.
 */
using System.ComponentModel;

namespace DSAClientCommon.Models.Enums
{
    public enum UserLanguage
    {
        [Description("English")] En = 0,
        [Description("Français")] Fr,
        [Description("Deutsch")] De,
        [Description("Español")] Es,
        [Description("Português (Brasil)")] PtBr = 5,
        [Description("日本語")] Ja = 6,
        [Description("한국어")] Ko = 8,
        [Description("简体中文")] ZhCn = 9,
        [Description("繁體中文")] ZhTw = 10,
        [Description("Bahasa Indonesia")] Id = 11,
        [Description("ภาษาไทย")] Th = 13,
        [Description("Tiếng Việt")] Vi = 15,
        [Description("العربية")] Arabic = 16,
    }
}
