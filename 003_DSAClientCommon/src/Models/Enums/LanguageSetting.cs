/*
 * Same numbering as UserLanguage, plus SystemDefault at -1; En follows it and so is 0.
 */
namespace DSAClientCommon.Models.Enums
{
    public enum LanguageSetting
    {
        SystemDefault = -1,
        En,
        Fr,
        De,
        Es,
        PtBr = 5,
        Ja = 6,
        Ko = 8,
        ZhCn = 9,
        ZhTw = 10,
        Id = 11,
        Th = 13,
        Vi = 15,
        Arabic = 16,
    }
}
