/*
 * Checks the round trip from an MSI language code stored in the registry to a supported language
 * and back, the reading of the language list from Autorun.xml, and the fallbacks for an unknown
 * code.
 */
using System.Linq;
using Autorun.Configuration;
using Autorun.Tool;
using Microsoft.Win32;
using Xunit;

namespace Autorun.Tests
{
    public class LanguageTests : SetupTestBase
    {
        [Fact]
        public void InstalledMsiCode_ConvertsToItsLanguage_AndBackThroughItsCultureTag()
        {
            SetRegValue("Language", "1031");
            // The config names the registry key and value that hold the installed language code:
            // the tests' key and "Language".
            WriteConfig("<Languages InitRegKey='" + RegFullPath + "' InitRegValue='Language' />");
            XmlConfigReader reader = new XmlConfigReader();
            RegistryHive hive = RegistryHive.LocalMachine;
            string key = "";
            Assert.True(RegistryEx.SplitHiveType(reader.GetTextData("/Configuration/Languages", "InitRegKey"), ref hive, ref key));
            // GetValue returns an object; Convert.ToString gives "1031" from the stored string.
            string code = System.Convert.ToString(RegistryEx.GetValue(hive, key, reader.GetTextData("/Configuration/Languages", "InitRegValue")));

            Language.SupportedLanguages language = Language.Convert.FromMsiLanguageCode(code);

            Assert.Equal(Language.SupportedLanguages.German, language);
            Assert.True(Language.IsSupportedMsiLangCode(code));
            // Culture names match without regard to case, so "de-de" still gives German.
            Assert.Equal(language, Language.Convert.FromSystemCultureString("de-de"));
            Assert.Equal("1031", Language.Convert.ToMsiLanguageCodeString(language));
        }

        [Fact]
        public void LanguageList_ReadsEveryLanguage_PastACommentBetweenThem()
        {
            // The XML comment between the two Language elements must not end or break the list.
            WriteConfig("<Languages>" +
                "<Language DisplayText='English' Tag='en-US' Supported='true' Default='true' />" +
                "<!-- more languages -->" +
                "<Language DisplayText='Deutsch' Tag='de-DE' Supported='true' LearnMore='Readme.de-DE.txt' />" +
                "</Languages>");
            XmlConfigReader reader = new XmlConfigReader();

            Assert.Equal(new[] { "English", "Deutsch" },
                reader.GetSubNodesData("/Configuration/Languages", "DisplayText", "Tag").Select(s => s[0]));
            // Finds the node whose DisplayText is English and checks that its Default is true;
            // GetTextDataCondition then reads LearnMore from the node whose Tag is de-DE.
            Assert.True(reader.CheckSubNodesData("/Configuration/Languages", "DisplayText", "English", "Default", "true"));
            Assert.Equal("Readme.de-DE.txt", reader.GetTextDataCondition("/Configuration/Languages", "LearnMore", "Tag", "de-DE"));
        }

        [Fact]
        public void UnknownMsiCode_IsUndefinedAndUnsupported_AndUndefinedFallsBackToEnglish()
        {
            Assert.Equal(Language.SupportedLanguages.UNDEFINED, Language.Convert.FromMsiLanguageCode("9999"));
            Assert.False(Language.IsSupportedMsiLangCode("9999"));
            // A missing subkey gives null rather than an exception.
            Assert.Null(RegistryEx.GetValue(RegistryHive.CurrentUser, @"Software\AutorunTests\Missing", "Language"));
            // UNDEFINED has no entry in Codes, so the English code is returned.
            Assert.Equal("1033", Language.Convert.ToMsiLanguageCodeString(Language.SupportedLanguages.UNDEFINED));
        }
    }
}
