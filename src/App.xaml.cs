namespace Autorun
{
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Windows;
    using Autorun.Tool.Logging;

    /// <summary>
    /// The program's start: opens the main window and holds the strings of the chosen language.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The string dictionary of the current language, merged into the application resources.
        /// </summary>
        private ResourceDictionary languageDictionary;

        /// <summary>
        /// The running App.
        /// </summary>
        public static App Instance
        {
            get
            {
                return (App)Current;
            }
        }

        /// <summary>
        /// Makes the culture named by the tag, such as "de-DE", the UI thread's culture, and puts
        /// Languages/&lt;tag&gt;.xaml in place of the previous string dictionary. A tag with no
        /// dictionary throws.
        /// </summary>
        public void SwitchLanguage(string tag)
        {
            Log.WriteInfo("App.SwitchLanguage start. '{0}'", tag);
            CultureInfo culture = new CultureInfo(tag);
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(string.Format("pack://application:,,,/Languages/{0}.xaml", tag), UriKind.Absolute);

            Resources.MergedDictionaries.Remove(languageDictionary);
            Resources.MergedDictionaries.Add(dictionary);
            languageDictionary = dictionary;

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            Log.WriteInfo("App.SwitchLanguage end.");
        }
    }
}
