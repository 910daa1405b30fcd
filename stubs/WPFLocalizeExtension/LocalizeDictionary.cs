// Stands in for the WPFLocalizeExtension package's LocalizeDictionary: the culture that LocExtension resolves
// texts for.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        /// <summary>
        /// The user interface culture until the settings screen sets another.
        /// </summary>
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }
}
