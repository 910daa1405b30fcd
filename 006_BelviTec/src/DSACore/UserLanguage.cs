/*
 * Data contract of eleven languages numbered implicitly from En = 0 to ZhTw = 10. It has the same
 * members and values as LanguageSetting, minus SystemDefault.
 */
using System.Runtime.Serialization;

namespace DSACore
{
    [DataContract]
    public enum UserLanguage
    {
        [EnumMember]
        En,
        [EnumMember]
        Fr,
        [EnumMember]
        De,
        [EnumMember]
        Es,
        [EnumMember]
        It,
        [EnumMember]
        PtBr,
        [EnumMember]
        Ja,
        [EnumMember]
        Ru,
        [EnumMember]
        Ko,
        [EnumMember]
        ZhCn,
        [EnumMember]
        ZhTw
    }
}
