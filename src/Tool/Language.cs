using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autorun.Tool
{
    /// <summary>
    /// The languages the launcher supports, with their MSI language codes and culture names.
    /// </summary>
    static class Language
    {
        public enum SupportedLanguages
        {
            UNDEFINED,
            English,
            German,
            French,
            Spanish,
            Italian,
            Japanese,
            Chinese
        }

        /// <summary>
        /// The MSI language code and the culture name of each supported language.
        /// </summary>
        private static readonly Dictionary<SupportedLanguages, string[]> Codes = new Dictionary<SupportedLanguages, string[]>
        {
            { SupportedLanguages.English, new string[] { "1033", "en-US" } },
            { SupportedLanguages.German, new string[] { "1031", "de-DE" } },
            { SupportedLanguages.French, new string[] { "1036", "fr-FR" } },
            { SupportedLanguages.Spanish, new string[] { "3082", "es-ES" } },
            { SupportedLanguages.Italian, new string[] { "1040", "it-IT" } },
            { SupportedLanguages.Japanese, new string[] { "1041", "ja-JP" } },
            { SupportedLanguages.Chinese, new string[] { "2052", "zh-CN" } }
        };

        /// <summary>
        /// The system's UI language, or UNDEFINED where it is not supported.
        /// </summary>
        public static SupportedLanguages OSLanguage
        {
            get
            {
                return Convert.FromSystemCultureString(CultureInfo.InstalledUICulture.Name);
            }
        }

        /// <summary>
        /// Whether the code is the MSI language code of a supported language.
        /// </summary>
        public static bool IsSupportedMsiLangCode(string code)
        {
            return Convert.FromMsiLanguageCode(code) != SupportedLanguages.UNDEFINED;
        }

        /// <summary>
        /// Converts between a supported language, its MSI language code and its culture name.
        /// </summary>
        public static class Convert
        {
            /// <summary>
            /// "1031" gives German; an unknown code gives UNDEFINED.
            /// </summary>
            public static SupportedLanguages FromMsiLanguageCode(string code)
            {
                return Find(0, code);
            }

            /// <summary>
            /// "de-DE" gives German, in any case; an unknown culture gives UNDEFINED.
            /// </summary>
            public static SupportedLanguages FromSystemCultureString(string culture)
            {
                return Find(1, culture);
            }

            /// <summary>
            /// The language's MSI code as a string; UNDEFINED gives the English one.
            /// </summary>
            public static string ToMsiLanguageCodeString(SupportedLanguages language)
            {
                string[] codes;
                if (!Codes.TryGetValue(language, out codes))
                {
                    codes = Codes[SupportedLanguages.English];
                }
                return codes[0];
            }

            private static SupportedLanguages Find(int column, string value)
            {
                foreach (KeyValuePair<SupportedLanguages, string[]> language in Codes)
                {
                    if (string.Equals(language.Value[column], value, StringComparison.OrdinalIgnoreCase))
                    {
                        return language.Key;
                    }
                }
                return SupportedLanguages.UNDEFINED;
            }
        }
    }
}
