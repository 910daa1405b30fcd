/*
 * LanguageSetting puts SystemDefault at -1 ahead of the language codes, which then run from 0 to
 * 10 in the same order as UserLanguage.
 */
namespace DSAUtility
{
    public enum LanguageSetting
    {
        SystemDefault = -1,
        En,
        Fr,
        De,
        Es,
        It,
        PtBr,
        Ja,
        Ru,
        Ko,
        ZhCn,
        ZhTw
    }
    
    public enum UserLanguage
    {
        En,
        Fr,
        De,
        Es,
        It,
        PtBr,
        Ja,
        Ru,
        Ko,
        ZhCn,
        ZhTw
    }
}
