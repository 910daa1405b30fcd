/*
 * Shared constants and localisation helpers that resolve resource keys through
 * WPFLocalizeExtension.
 */
using WPFLocalizeExtension.Extensions;

namespace BelviTec.ViewModels
{
    public static class Common
    {
        public const string Unknown = "UNKNOWN";
        public const string Graphics = "graphics";

        public static string GetLocalisedValue(string name)
        {
            string localVal;
            LocExtension loc = new LocExtension { Key = name };
            // The resolved value is returned without any check, so callers must handle a blank
            // result.
            loc.ResolveLocalizedValue(out localVal);

            return localVal;
        }

        /// <summary>
        /// Looks up a localised name for a driver type. For example, type "graphics" uses the key
        /// "BelviTec:Resources:DriverManagerModule_graphics".
        /// </summary>
        public static string GetTranslatedType(string type)
        {
            string translatedType;
            try
            {
                translatedType = GetLocalisedValue(string.Format("BelviTec:Resources:DriverManagerModule_{0}", type));
            }
            catch (System.Exception)
            {
                // Any exception during lookup falls back to the raw type string.
                translatedType = type;
            }

            // A blank translation also falls back: if the lookup for type "audio" yields
            // whitespace, the result is "audio".
            return string.IsNullOrWhiteSpace(translatedType) ? type : translatedType;
        }
    }
}
