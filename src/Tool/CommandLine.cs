/*
 * Reads the process's command-line arguments on every call, with no caching: exact, case-sensitive
 * words switch silent install, basic language support and EULA hiding, and an /l: or -l: argument
 * gives an MSI language code that must be supported. MainWindow queries these while building its
 * UI and starting an install.
 */
using System;

namespace Autorun.Tool
{
    class CommandLine
    {
        /// <summary>
        /// Running silent installation mode.
        /// </summary>
        public static bool IsSilentRun
        {
            get
            {
                string[] args = System.Environment.GetCommandLineArgs();
                if (args != null)
                {
                    foreach (string s in args)
                    {
                        // Only an argument exactly equal to silent counts; Silent, /silent or
                        // silent=1 do not.
                        if (s == "silent")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns language code defined by a command line argument.
        /// </summary>
        public static string GetLanguage()
        {
            string[] args = System.Environment.GetCommandLineArgs();

            string sLangCode = "";
            foreach (string s in args)
            {
                // The prefix test is case-insensitive and every argument is checked, so a later
                // /l: or -l: overrides an earlier one; for example, a valid -l: code followed by
                // an unsupported /l: code ends with an empty string.
                if (s.ToLower().StartsWith("/l:") || s.ToLower().StartsWith("-l:"))
                {
                    try
                    {
                        // Split takes the lowercased text between the first and second colon; a
                        // code that fails the support check is thrown away here and the value
                        // reset to empty.
                        sLangCode = s.ToLower().Split(new char[] { ':' })[1];

                        if (!Language.IsSupportedMsiLangCode(sLangCode))
                        {
                            throw new Exception("Unsupported language code was defined in the command line.");
                        }
                    }
                    catch
                    {
                        sLangCode = "";
                    }
                } 
            }

            return sLangCode;
        }

        /// <summary>
        /// Running basic support mode.
        /// </summary>
        public static bool IsBasicLanguageSupport
        {
            get
            {
                string[] args = System.Environment.GetCommandLineArgs();
                if (args != null)
                {
                    foreach (string s in args)
                    {
                        if (s == "langbase")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Running with the EULA hidden.
        /// </summary>
        public static bool IsHideEula
        {
            get
            {
                string[] args = System.Environment.GetCommandLineArgs();
                if (args != null)
                {
                    foreach (string s in args)
                    {
                        if (s == "hideeula")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}
