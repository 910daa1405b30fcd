using System;
using System.Globalization;
using System.Threading;

namespace DSAUtility
{
    /// <summary>
    /// Maps the user's language to cultures and to the language the download center is asked in.
    /// </summary>
    public class LocalizationController
    {
        private static readonly LocalizationController _instance = new LocalizationController();

        public static LocalizationController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// From the language and country of a request path (e.g. "pt", "br"); unknown languages
        /// give English.
        /// </summary>
        public UserLanguage GetUserLanguageFromUriPath(string language, string country)
        {
            language = language?.ToLowerInvariant();
            country = country?.ToLowerInvariant();
            switch (language)
            {
                case "pt":
                    return UserLanguage.PtBr;
                case "zh":
                    return country == "tw" || country == "hk" || country == "mo" ? UserLanguage.ZhTw : UserLanguage.ZhCn;
            }
            return Enum.TryParse(language, true, out UserLanguage userLanguage) && Enum.IsDefined(typeof(UserLanguage), userLanguage)
                ? userLanguage
                : UserLanguage.En;
        }

        private CultureInfo GetCulture(UserLanguage userLanguage)
        {
            switch (userLanguage)
            {
                case UserLanguage.Fr: return new CultureInfo("fr-FR");
                case UserLanguage.De: return new CultureInfo("de-DE");
                case UserLanguage.Es: return new CultureInfo("es-ES");
                case UserLanguage.It: return new CultureInfo("it-IT");
                case UserLanguage.PtBr: return new CultureInfo("pt-BR");
                case UserLanguage.Ja: return new CultureInfo("ja-JP");
                case UserLanguage.Ru: return new CultureInfo("ru-RU");
                case UserLanguage.Ko: return new CultureInfo("ko-KR");
                case UserLanguage.ZhCn: return new CultureInfo("zh-CN");
                case UserLanguage.ZhTw: return new CultureInfo("zh-TW");
                default: return new CultureInfo("en-US");
            }
        }

        /// <summary>
        /// The language part of download-center paths: "en", "fr", ..., "pt-br", "zh-cn", "zh-tw".
        /// </summary>
        public string GetLanguageString(UserLanguage userLanguage)
        {
            var name = GetCulture(userLanguage).Name.ToLowerInvariant();
            return userLanguage == UserLanguage.PtBr || userLanguage == UserLanguage.ZhCn || userLanguage == UserLanguage.ZhTw
                ? name
                : name.Substring(0, 2);
        }

        public void SetThreadCulture(UserLanguage userLanguage)
        {
            var culture = GetCulture(userLanguage);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// The culture's long date pattern without the day of the week, e.g. "MMMM d, yyyy".
        /// </summary>
        public string CleanLongDatePattern(UserLanguage userLanguage)
        {
            var pattern = GetCulture(userLanguage).DateTimeFormat.LongDatePattern;
            return pattern.Replace("dddd", "").Trim(' ', ',', '.');
        }
    }
}
