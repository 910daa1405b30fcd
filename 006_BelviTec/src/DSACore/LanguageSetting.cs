/*
 * Data contract listing the selectable languages, plus a SystemDefault choice that sits outside
 * the language list.
 */
using System.Runtime.Serialization;

namespace DSACore
{
    [DataContract]
    public enum LanguageSetting
    {
        [EnumMember]
        SystemDefault = -1,
        /// <summary>
        /// Because SystemDefault is -1, implicit numbering restarts at 0 with En and runs to ZhTw =
        /// 10, the same values UserLanguage uses.
        /// </summary>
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
