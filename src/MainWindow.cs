/*
 * Runs the installer front end. The constructor reads titles and icons from the configuration,
 * builds an InstallLauncher and ends with an Error exit when no main component fits the OS or
 * setup throws; a silent run installs at once and requests shutdown with the install result.
 * Otherwise it fills the language choices, picks Install or Repair/Remove from the installed state
 * and checks the configuration file. Both main buttons go through LaunchInstall, which moves
 * RunningState to During and then After, lets SetActionMode prepare the after window, shows it,
 * then launches the installed apps or shuts down with the install result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;

using Autorun.Tool.Logging;
using Autorun.Tool;
using Autorun.Configuration;


namespace Autorun
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both dialogs are created once with this window and reused; the constructor's error
        /// paths, LearnMore, FillTitleLabel and SetIcons push state into afterWindow before it is
        /// shown.
        /// </summary>
        private SelectLanguageWindow selectLanguageWindow = new SelectLanguageWindow();
        private AfterWindow afterWindow = new AfterWindow();

        // Members
        public System.Windows.Application m_app = Application.Current;
        /// <summary>
        /// Read by SetActionMode to choose between the first-run branch and the post-install
        /// branch; LaunchInstall sets it to During and then After around the installation.
        /// </summary>
        public RunningStates RunningState;

        /// <summary>
        /// Backing field for ButtonMode; languages_SelectionChanged reassigns it through the
        /// property to redraw the buttons.
        /// </summary>
        private ButtonModes _ButtonMode;
        private ActionModes _ActionMode;

        private string ProductName = "";
        private string ProductNameSub = "";
        /// <summary>
        /// Resolved on every read: the selected language's Tag picks a LearnMore entry from the
        /// Languages configuration, which is joined to the directory of the running assembly. Any
        /// failure, including no selected radio button, yields an empty string, which File.Exists
        /// reports as absent so the link stays hidden.
        /// </summary>
        private string LearnMore
        {
            get
            {
                string sLearnMore = "";
                try
                {
                    RadioButton rb = selectLanguageWindow.GetSelectItem();
                    XmlConfigReader xml = new XmlConfigReader();
                    string ReadMePath = xml.GetTextDataCondition("/Configuration/Languages", "LearnMore", "Tag", (string)rb.Tag);
                    // Path.Combine returns the configured path unchanged when it is already
                    // absolute, so the configuration may give either a relative or a full path.
                    sLearnMore = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location), ReadMePath);
                }
                catch
                {
                }
                // Runs on every read, so the after window's link follows the current language
                // without a separate update.
                afterWindow.LearnMore = sLearnMore;
                return sLearnMore;
            }
        }

        // Class
        private InstallLauncher iLauncher;


        // Constructor
        public MainWindow()
        {
            Log.WriteInfo("Main initialization start.");

            InitializeComponent();
            // FillTitleLabel must run before SetIcons, which chooses the icon from the title text
            // it sets.
            try
            {
                // Window
                FillTitleLabel();

                // The application icon.
                SetIcons();

                // Setup information
                iLauncher = new InstallLauncher(this);

                // There is no COMPONENT that fits the OS.
                if (!iLauncher.IsMainComponentAvailable())
                {
                    // With no component for this OS nothing can be installed, so the after window
                    // shows the unsupported-OS message (interactive runs only) and the process
                    // exits with Error.
                    Log.WriteInfo("No main component available for this OS version.");
                    SetErrorMode(AfterWindow.MessagePanelStates.NotSupportedOS);

                    if (!CommandLine.IsSilentRun)
                    {
                        afterWindow.ShowDialog();
                    }

                    Application.Current.Shutdown(AutorunReturnCodes.Error);
                    return;
                }
            }
            catch (Exception e)
            {
                // A missing setup xml has its own message; any other failure shows the general
                // error. Both end the run here.
                Log.WriteError(e);
                // The exact type is compared, so a subclass of FileNotFoundException is reported
                // as the general error.
                bool missingXml = e.GetType() == typeof(System.IO.FileNotFoundException);
                Log.WriteInfo(missingXml ? "Main initialization error. Setup information xml file was not found." : "Main initialization error.");

                SetErrorMode(missingXml ? AfterWindow.MessagePanelStates.MissingXml : AfterWindow.MessagePanelStates.Error);

                if (!CommandLine.IsSilentRun)
                {
                    afterWindow.ShowDialog();
                }

                // Nothing was installed, so the run ends with Error, whether or not iLauncher was
                // created.
                Application.Current.Shutdown(AutorunReturnCodes.Error);
                return;
            }

            // Silent install
            if (CommandLine.IsSilentRun)
            {
                Log.WriteInfo("Running in silent mode.");

                // A silent run installs with repair and EULA hiding off, then requests shutdown
                // with InstallResult as the exit code; no dialog is shown.
                LaunchInstall(true, false, false);

                Log.WriteInfo("Finished. Exit.");
                Application.Current.Shutdown(iLauncher.InstallResult);
            }

            // Add languages to panel.
            FillLanguages();

            // Set action mode
            SetActionMode();

            // Validate the config.xml.
            ConfigXmlValidator();

            // This order matters: FillLanguages selects the language that LearnMore reads, and
            // SetActionMode runs InitMessagePanel(MessageEmpty) before ConfigXmlValidator, so the
            // invalid-config warning is not hidden again afterwards.
            SetLearnMoreLinkVisibility();

            Log.WriteInfo("Main initialization end.");
        }


        // A properties which represents main button modes.
        public ButtonModes ButtonMode
        {
            get
            {
                return _ButtonMode;
            }
            set
            {
                // Only Install and RepairRemove change the visible main button; other values, such
                // as Close, are stored but leave the buttons as they were.
                _ButtonMode = value;

                if (value == ButtonModes.Install)
                {
                    ShowMainButton(buttonInstall);
                }
                else if (value == ButtonModes.RepairRemove)
                {
                    ShowMainButton(buttonChange);
                }
            }
        }
        /// <summary>
        /// Show only specified button.
        /// </summary>
        /// <data>2016/01/20</data>
        private void ShowMainButton(Button button)
        {
            // Both main buttons are hidden, collapsed to zero height and disabled, then the
            // requested one is restored; Hidden alone would keep its layout space, and disabling
            // keeps the hidden one from responding.
            List<Button> buttonList = new List<Button>();
            buttonList.Add(buttonInstall);
            buttonList.Add(buttonChange);

            // Hide all buttons.
            foreach (Button b in buttonList)
            {
                if (b != null)
                {
                    b.Visibility = Visibility.Hidden;
                    b.Height = 0;
                    b.IsEnabled = false;
                }
            }
            // Show only the button which was specified as a parameter.
            if (button != null)
            {
                button.Visibility = Visibility.Visible;
                // The visible height comes from the InstallButtonHeight resource, which must hold
                // a double for this cast to succeed.
                button.Height = (double)Resources["InstallButtonHeight"];
                button.IsEnabled = true;
            }
        }

        // A properties which represents action modes.
        public ActionModes ActionMode
        {
            get
            {
                return _ActionMode;
            }
            set
            {
                // Plain store with no side effects; SetActionMode reads it after an installation
                // to tell an install from a repair or removal.
                _ActionMode = value;
            }
        }

        // Show error mode.
        public void SetErrorMode(AfterWindow.MessagePanelStates state)
        {
            // Only ActionMode and the after window's message change; ButtonMode and the main
            // window stay as they are, and callers decide whether the after window is shown.
            ActionMode = ActionModes.Error;

            afterWindow.SetErrorMode(state);
            
            Log.WriteError("App was set to error mode.");
        }


        // Show warning mode.
        private void SetWarningMode(StackPanel panelToShow)
        {
            // The warning panel replaces whichever message panel was visible; ActionMode is left
            // unchanged, so installing is still possible.
            InitMessagePanel(panelToShow);
            Log.WriteWarning("App was set to warning mode.");
        }

        #region "Behavior while displaying a dialog."
        /// <summary>
        /// Set action mode.
        /// </summary>
        private void SetActionMode()
        {
            Log.WriteInfo("MainWindow.SetActionMode start.");

            // Without a launcher there is no component state to read, so the method returns before
            // its end log line.
            if (iLauncher == null)
            {
                return;
            }

            // If action mode has not been set yet.
            if (RunningState == RunningStates.Before)
            {
                // Before an install the choice rests on whether every component is already
                // present: any missing one means Install; all present means Repair/Remove, and the
                // language link is hidden.
                InitMessagePanel(MessageEmpty);

                if (!iLauncher.IsAllComponentsInstalled())
                {
                    ActionMode = ActionModes.Install;
                    ButtonMode = ButtonModes.Install;
                }
                else //have already installed.
                {
                    ActionMode = ActionModes.RepairRemove;
                    ButtonMode = ButtonModes.RepairRemove;

                    DisableLanguageSelection();
                }
            }
            // Running End.
            else if (RunningState == RunningStates.After)
            {
                // Reboot_Required counts as success too; it only swaps the success message for the
                // reboot message. Any other result, including Error set by LaunchInstall, ends in
                // the error message with a Close button.
                if (iLauncher.InstallResult == AutorunReturnCodes.OK || iLauncher.InstallResult == AutorunReturnCodes.Reboot_Required)
                {
                    // Installing
                    if (ActionMode == ActionModes.Install)
                    {
                        if (iLauncher.InstallResult == AutorunReturnCodes.OK)
                        {
                            afterWindow.InitMessagePanel(AfterWindow.MessagePanelStates.InstallSuccess);
                        }
                        else
                        {
                            afterWindow.InitMessagePanel(AfterWindow.MessagePanelStates.Reboot);
                        }

                        // The after window offers Launch only when at least one launchable app
                        // exists; with none it offers Close.
                        if (iLauncher.GetLaunchableApps().Count == 0)
                        {
                            afterWindow.ButtonMode = ButtonModes.Close;
                        }
                        else
                        {
                            afterWindow.ButtonMode = ButtonModes.Launch;
                        }
                    }
                    // Change
                    else if (ActionMode == ActionModes.RepairRemove)
                    {
                        // After Repair/Remove, components that are all still installed are treated
                        // as a repair and reported like an install; otherwise the run counts as a
                        // removal, which offers only Close.
                        if (iLauncher.IsAllComponentsInstalled())
                        {
                            if (iLauncher.InstallResult == AutorunReturnCodes.OK)
                            {
                                afterWindow.InitMessagePanel(AfterWindow.MessagePanelStates.InstallSuccess);
                            }
                            else
                            {
                                afterWindow.InitMessagePanel(AfterWindow.MessagePanelStates.Reboot);
                            }

                            if (iLauncher.GetLaunchableApps().Count == 0)
                            {
                                afterWindow.ButtonMode = ButtonModes.Close;
                            }
                            else
                            {
                                afterWindow.ButtonMode = ButtonModes.Launch;
                            }
                        }
                        else
                        {
                            afterWindow.InitMessagePanel(AfterWindow.MessagePanelStates.RemoveSuccess);
                            afterWindow.ButtonMode = ButtonModes.Close;
                        }
                    }
                }
                else // Error (Exit)
                {
                    afterWindow.InitMessagePanel(AfterWindow.MessagePanelStates.Error);
                    afterWindow.ButtonMode = ButtonModes.Close;
                }
            }

            // When RunningState is During neither branch applies and nothing changes.
            Log.WriteInfo("MainWindow.SetActionMode end. ButtonMode='{0}'", ButtonMode.ToString());
        }

        /// <summary>
        /// This method hides all messages.
        /// </summary>
        private void InitMessagePanel(StackPanel panel)
        {
            // Only MessageEmpty and MessageInvalidXml are managed here; passing null hides both,
            // as buttonInstall_Click does before installing.
            MessageEmpty.Visibility = Visibility.Hidden;
            MessageEmpty.Height = 0;

            MessageInvalidXml.Visibility = Visibility.Hidden;
            MessageInvalidXml.Height = 0;

            if (panel != null)
            {
                panel.Visibility = Visibility.Visible;
                // A NaN height is WPF's Auto, so the shown panel sizes to its content after being
                // collapsed to zero.
                panel.Height = Double.NaN;
            }
        }
        #endregion


        #region "EtcMethods"
        /// <summary>
        /// Win32 system menu calls used by SystemCloseEnabled to grey out or restore the window's
        /// Close command.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32")]
        private extern static IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [System.Runtime.InteropServices.DllImport("user32")]
        private extern static bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// MF_BYCOMMAND and MF_ENABLED are both zero, so the flag passed to EnableMenuItem reduces
        /// to the enabled or disabled bit.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_DISABLED = 0x00000002;
        private const uint MF_ENABLED = 0x00000000;

        private const uint SC_CLOSE = 0x0000F060;

        /// <summary>
        /// Holds the last flag applied, not a query of the real menu state.
        /// </summary>
        private uint _SystemCloseEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether system close enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [system close enabled]; otherwise, <c>false</c>.
        /// </value>
        /// <data>30/01/2016</data>
        public bool SystemCloseEnabled
        {
            get
            {
                // MF_ENABLED is also the initial value, so the property reports true until it is
                // disabled.
                if (this._SystemCloseEnabled == MF_ENABLED)
                {
                    return true;
                }

                return false;
            }
            set
            {
                if (!value)
                {
                    _SystemCloseEnabled = MF_DISABLED;
                }
                else
                {
                    _SystemCloseEnabled = MF_ENABLED;
                }

                // This acts on this window's own handle. MF_BYCOMMAND makes SC_CLOSE a command id
                // rather than a menu position.
                EnableMenuItem(
                        GetSystemMenu(
                                new System.Windows.Interop.WindowInteropHelper(this).Handle, false), SC_CLOSE, (MF_BYCOMMAND | _SystemCloseEnabled)
                    );
            }
        }

        private void FillLanguages()
        {
            Log.WriteInfo("MainWindow.FillLanguages start");

            // Clearing first lets the list be rebuilt from scratch; each supported configured
            // language becomes one radio button in the selection dialog.
            selectLanguageWindow.ClearLanguages();

            XmlConfigReader xcr = new XmlConfigReader();
            // Each entry holds a DisplayText at index 0 and its Tag at index 1; the Tag is the
            // culture name later passed to SwitchLanguage.
            List<string[]> langData = xcr.GetSubNodesData("/Configuration/Languages", "DisplayText", "Tag");

            // Initialed language by running msi.
            Language.SupportedLanguages installedLanguage = GetInstalledLanguage();
            // Language specified from command line.
            Language.SupportedLanguages commandLineLanguage = GetCommandLineLanguage();

            RadioButton rbCheckedOs = null; // OS language
            RadioButton rbCheckedDef = null; // default config language
            RadioButton rbSelectedIns = null; // initialized language by running msi
            RadioButton rbSelectedParam = null; // specified language by command line

            foreach (string[] s in langData)
            {
                // Entries whose Supported flag is not true are skipped and never shown.
                if (xcr.CheckSubNodesData("/Configuration/Languages", "DisplayText", s[0], "Supported", "true"))
                {
                    Log.WriteInfo("Add supported language: '{0}' (tag={1})", s[0], s[1]);

                    // Have to defined until language is changed.
                    string langstr = s[0];
                    string tag = s[1];

                    // With the langbase argument, only languages matching the installed,
                    // command-line or OS language are offered.
                    if (CommandLine.IsBasicLanguageSupport)
                    {
                        if (Tool.Language.Convert.FromSystemCultureString(tag) != installedLanguage
                         && Tool.Language.Convert.FromSystemCultureString(tag) != commandLineLanguage
                         && Tool.Language.Convert.FromSystemCultureString(tag) != Tool.Language.OSLanguage)
                        {
                            continue;
                        }
                    }

                    RadioButton r = selectLanguageWindow.AddLanguage(langstr, tag);

                    // One radio button can satisfy several of these checks; when several buttons
                    // match the same check, the last one in configuration order wins.
                    if (installedLanguage != Tool.Language.SupportedLanguages.UNDEFINED
                     && Tool.Language.Convert.FromSystemCultureString((string)r.Tag) == installedLanguage)
                    {
                        rbSelectedIns = r;
                    }

                    if (commandLineLanguage != Tool.Language.SupportedLanguages.UNDEFINED
                     && Tool.Language.Convert.FromSystemCultureString((string)r.Tag) == commandLineLanguage)
                    {
                        rbSelectedParam = r;
                    }

                    if (Tool.Language.Convert.FromSystemCultureString((string)r.Tag) == Tool.Language.OSLanguage)
                    {
                        rbCheckedOs = r;
                    }

                    if (xcr.CheckSubNodesData("/Configuration/Languages", "DisplayText", s[0], "Default", "true"))
                    {
                        rbCheckedDef = r;
                    }
                }
            }

            // Language specified from command line.
            if (rbSelectedParam != null)
            {
                // Priority is command line, then installed language, then OS language, then the
                // configured default, then the first button; for example, with no /l: argument and
                // an installed language from the registry among the buttons, that one is selected
                // even when the OS language is also listed.
                selectLanguageWindow.SetSelectItem(rbSelectedParam);
            }
            else if (rbSelectedIns != null)
            {
                selectLanguageWindow.SetSelectItem(rbSelectedIns);
            }
            // OS language matches.
            else if (rbCheckedOs != null)
            {
                selectLanguageWindow.SetSelectItem(rbCheckedOs);
            }
            // Default config language.
            else if (rbCheckedDef != null)
            {
                selectLanguageWindow.SetSelectItem(rbCheckedDef);
            }
            // Program have to set (checked) one of language buttons to show languge at least.
            else
            {
                selectLanguageWindow.SetSelectItem(0);
            }

            // With a single language there is nothing to choose, so the link is hidden.
            if (selectLanguageWindow.GetCount() == 1)
            {
                DisableLanguageSelection();
            }

            // Update UI language
            languages_SelectionChanged(null, null);

            Log.WriteInfo("MainWindow.FillLanguages end");
        }
        private Language.SupportedLanguages GetInstalledLanguage()
        {
            XmlConfigReader xcr = new XmlConfigReader();
            // InitRegKey names a registry key including its hive and InitRegValue a value under
            // it; together they locate the language recorded by an earlier MSI run.
            string strInitKey = xcr.GetTextData("/Configuration/Languages", "InitRegKey");
            string strInitValue = xcr.GetTextData("/Configuration/Languages", "InitRegValue");

            if (strInitKey != "")
            {
                // LocalMachine is only the starting value; SplitHiveType fills in the hive and
                // subkey parsed from the key, and when it returns false the result is UNDEFINED.
                Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine;
                string subkey = "";
                if (RegistryEx.SplitHiveType(strInitKey, ref hive, ref subkey))
                {
                    // Convert.ToString turns a missing (null) value into an empty string, so an
                    // absent value also ends in UNDEFINED.
                    string sInstalled = Convert.ToString(RegistryEx.GetValue(hive, subkey, strInitValue));
                    if (sInstalled != "")
                    {
                        // The stored value is read as an MSI language code, the same form accepted
                        // on the command line.
                        return Tool.Language.Convert.FromMsiLanguageCode(sInstalled);
                    }
                }
            }
            return Tool.Language.SupportedLanguages.UNDEFINED;
        }
        private Language.SupportedLanguages GetCommandLineLanguage()
        {
            string strLang = CommandLine.GetLanguage();
            // GetLanguage already returns an empty string for an absent or unsupported code, so
            // only a valid code is converted.
            if (strLang != "")
            {
                return Tool.Language.Convert.FromMsiLanguageCode(strLang);
            }
            return Tool.Language.SupportedLanguages.UNDEFINED;
        }
        private void DisableLanguageSelection()
        {
            // Only the link is hidden; the language already selected stays in effect.
            LanguageLink.Visibility = Visibility.Hidden;
        }
        private void SetLearnMoreLinkVisibility()
        {
            // Reading LearnMore here also hands the path to the after window; the link is shown
            // only when that file exists.
            if (System.IO.File.Exists(LearnMore))
            {
                ReadmeLink.Visibility = Visibility.Visible;
            }
            else
            {
                ReadmeLink.Visibility = Visibility.Hidden;
            }

            // The after window mirrors the main window's link visibility.
            afterWindow.SetLearnMoreLinkVisibility(ReadmeLink.Visibility == Visibility.Visible);
        }
        #endregion

        #region "Event Handlers"
        private void languages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.WriteInfo("Language changed start.");

            try
            {
                // Also called directly with null arguments after the selection changes in code or
                // in the dialog; sender and event data are not used.
                RadioButton rb = selectLanguageWindow.GetSelectItem();
                if (rb != null)
                {
                    App.Instance.SwitchLanguage((string)rb.Tag);
                    // Reassigning the current mode reruns the setter, so ShowMainButton reads
                    // InstallButtonHeight again after the language switch.
                    ButtonMode = _ButtonMode; //Refresh buttons.

                    Log.WriteInfo("The new language is '{0}'", (string)rb.Tag);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                // Any failure falls back to en-US so the UI still has a language.
                App.Instance.SwitchLanguage("en-US");
            }

            Log.WriteInfo("Language changed end.");
        }

        private void FillTitleLabel()
        {
            XmlConfigReader xcr = new XmlConfigReader();
            ProductName = xcr.GetTextData("/Configuration/General", "ProductName");
            ProductNameSub = xcr.GetTextData("/Configuration/General", "ProductNameSub");

            // An empty ProductName keeps the title label's existing content, while the subtitle is
            // always overwritten, even with an empty string.
            if (ProductName != "")
            {
                labelTitle.Content = ProductName;
            }
            labelTitleSub.Content = ProductNameSub;

            // The after window gets the same raw values, including an empty ProductName.
            afterWindow.FillTitleLabel(ProductName, ProductNameSub);
        }

        private void SetIcons()
        {
            // A case-insensitive match of reader in either title switches both the header image
            // and the window icon; otherwise the existing images stay.
            try
            {
                // set reader icon.
                if (labelTitle.Content.ToString().ToLower().Contains("reader")
                    || labelTitleSub.Content.ToString().ToLower().Contains("reader"))
                {
                    imageTitle.Source = new BitmapImage(new Uri("Images/Reader256.ico", UriKind.RelativeOrAbsolute));
                    Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Images/Reader.ico", UriKind.RelativeOrAbsolute));
                }

                // Inside the try, so an exception above, such as null label content, also skips
                // the after window's icons; all failures are swallowed.
                afterWindow.SetIcons();

            }
            catch (Exception) { }
        }

        private void ConfigXmlValidator()
        {
            XmlConfigReader xml = new XmlConfigReader();
            SecureXml sxml = new SecureXml();
            // Verify checks the configuration file itself; a failed check only shows a warning,
            // and only in interactive runs while the main button is not in Close mode, so
            // installation stays possible.
            if (!sxml.Verify(xml.XmlFile) && !CommandLine.IsSilentRun && ButtonMode != ButtonModes.Close)
            {
                // config file verification has been fail.
                SetWarningMode(MessageInvalidXml);
            }
        }


        /// <summary>
        /// Launch BUTTON ( Install ) to start installing.
        /// </summary>
        private void buttonInstall_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteInfo("Main button was clicked (Install). Start.");
            // Clears any warning panel before the install; LaunchInstall blocks until the after
            // window closes and its button has been handled.
            InitMessagePanel(null);
            LaunchInstall(false, false, CommandLine.IsHideEula);
            // RunningState is After by now, so this call refreshes the after window's mode from
            // the final result.
            SetActionMode();
            Log.WriteInfo("Main button was clicked. End.");
        }

        /// <summary>
        /// Launch MAIN BUTTON ( Change ) to start installing.
        /// </summary>
        private void buttonChange_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteInfo("Main button was clicked (Change). Start.");
            // Change runs the installer in repair mode and never hides the EULA, unlike Install,
            // which follows the hideeula argument.
            LaunchInstall(false, true, false);
            SetActionMode();
            Log.WriteInfo("Main button was clicked. End.");
        }

        private void LaunchInstall(bool silent, bool repair, bool hideeula)
        {
            Log.WriteInfo("MainWindow.LaunchInstall start. Silent='{0}'. Repair='{1}'. HideEula='{2}'", silent, repair, hideeula);

            // Interactive runs hide the main window during installation; it is not shown again
            // here, since the after window then either launches apps and closes or shuts the
            // application down.
            if (!silent)
            {
                Hide();
                Log.WriteInfo("Hidding main window.");
            }
            // SetActionMode depends on this state: During leaves everything unchanged, and After
            // selects the result messages below.
            RunningState = RunningStates.During;
            Log.WriteInfo("Running state changed to During.");
            try
            {
                if (iLauncher != null)
                {
                    iLauncher.StartInstallation(silent, repair, hideeula);
                }
            }
            catch (Exception ex)
            {
                // An exception from the installation is recorded as an Error result, so
                // SetActionMode shows the error message and the exit code becomes Error.
                Log.WriteError(ex.Message);
                iLauncher.InstallResult = AutorunReturnCodes.Error;
            }

            RunningState = RunningStates.After;
            Log.WriteInfo("Running state changed to After.");
            if (!silent)
            {
                // Must run before ShowDialog so the after window already holds the result message
                // and button mode when it appears.
                SetActionMode();
                afterWindow.ShowDialog();
                // ShowDialog blocks until the after window closes; its ButtonAction then picks
                // launching the apps or shutting down.
                if (afterWindow.ButtonAction == AfterWindow.ButtonActions.Launch)
                {
                    AfterWindow_Launch_Click();
                }
                else
                {
                    AfterWindow_Close_Click();
                }
                Log.WriteInfo("Reseting main window visibility.");
            }

            Log.WriteInfo("MainWindow.LaunchInstall Result='{0}'", iLauncher.InstallResult);
        }

        private void AfterWindow_Launch_Click()
        {
            Log.WriteInfo("Main button was clicked (Launch). Start.");

            // The apps are started before Close, which raises Window_Closing and so ends the
            // application with the install result.
            LaunchInstalledApps(true);

            Log.WriteInfo("Main button was clicked finished. Exit.");
            Close();

            Log.WriteInfo("Main button was clicked. End.");
        }
        private void AfterWindow_Close_Click()
        {
            Log.WriteInfo("Main button was clicked (Close). Start.");
            // The exit code is the install result, or Error when no launcher exists.
            if (iLauncher != null)
            {
                Application.Current.Shutdown(iLauncher.InstallResult);
            }
            else
            {
                Application.Current.Shutdown(AutorunReturnCodes.Error);
            }

            SetActionMode();

            Log.WriteInfo("Main button was clicked. End.");
        }

        private void LaunchInstalledApps(bool Hide)
        {
            Log.WriteInfo("MainWindow.LaunchInstalledApps start.");

            if (Hide)
            {
                // The parameter named Hide shadows the method name, so the window's Hide method is
                // reached through this.
                this.Hide();
            }

            // Each launchable component is started in list order through the ProcessEx task
            // scheduler helper, using its launch path and display name.
            foreach(Component c in iLauncher.GetLaunchableApps())
            {
                // launch with non admin right.
                Log.WriteInfo("MainWindow.LaunchInstalledApps launching '{0}'", c.DisplayName);
                (new ProcessEx()).LaunchExeWithTaskScheduler(c.GetLaunchableAppPath(), c.DisplayName, "", true);
            }

            Log.WriteInfo("MainWindow.LaunchInstalledApps end.");
        }



        /// <summary>
        /// Fit the title label and focus the install button.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fitting runs once the window is loaded, after the title text set by FillTitleLabel
            // is in place.
            FitWidthOfTitleLabel();

            buttonInstall.Focus();
        }

        private void FitWidthOfTitleLabel()
        {
            // Measures the title at decreasing font sizes until it fits labelTitle.MaxWidth.
            // Example: starting at 24 with the text too wide at 24 and 23 but fitting at 22, the
            // loop measures 24, 23 and 22 and leaves fontsize at 21; the step back gives 22, which
            // is applied.
            bool overflowed = false;
            double cnt = 0;
            double fontsize = labelTitle.FontSize;

            FormattedText ft;
            // to fit the program title label in the frame.
            do
            {
                ft = new FormattedText(
                        labelTitle.Content.ToString(),
                          System.Globalization.CultureInfo.CurrentCulture,
                          FlowDirection.LeftToRight,
                          new Typeface(labelTitle.FontFamily, labelTitle.FontStyle, labelTitle.FontWeight, labelTitle.FontStretch),
                          fontsize,
                          Brushes.Black
                          ,new NumberSubstitution()
                          );
                // Each pass lowers the size by one point; the loop stops once it drops below 1, so
                // text that never fits cannot loop forever, and overflowed then leaves the font
                // unchanged.
                fontsize--;

                // infinitum recursive
                if (fontsize < 1
                 || cnt > 100)
                {
                    overflowed = true;
                    break;
                }
            }
            while (ft.Width > labelTitle.MaxWidth);
            // The loop steps one point past the size that fit, so step back to it.
            fontsize++;

            // Sizes of 10 or less are not applied either, so such titles keep the original font
            // size.
            if (fontsize > 10 && overflowed == false)// too long sentence.
            {
                labelTitle.FontSize = fontsize;
            }
        }

        private void LearnMoreLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LearnMore is evaluated twice, each time re-reading the configuration for the
                // current language; Process.Start opens the file with its associated program, and
                // any failure is ignored.
                if (System.IO.File.Exists(LearnMore))
                {
                    System.Diagnostics.Process.Start(LearnMore);
                }
            }
            catch{}
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Every close ends the application without being cancelled; the exit code is OK when
            // no launcher was created and the launcher's InstallResult otherwise.
            if (iLauncher == null)
            {
                Application.Current.Shutdown(AutorunReturnCodes.OK);
            }
            else
            {
                Application.Current.Shutdown(iLauncher.InstallResult);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through Close, so Window_Closing still sets the exit code.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Defaults to false; LanguageLink_Click sets it to true before opening the language
        /// dialog.
        /// </summary>
        public Boolean IsLanguagePanelOpen
        {
            get { return (Boolean)GetValue(IsLanguagePanelOpenProperty); }
            set { SetValue(IsLanguagePanelOpenProperty, value); }
        }
        // Using a DependencyProperty as the backing store for IsLanguagePanelOpen.This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsLanguagePanelOpenProperty =
          DependencyProperty.Register("IsLanguagePanelOpen", typeof(Boolean), typeof(MainWindow),
                                       new UIPropertyMetadata(false));

        private void LanguageLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsLanguagePanelOpen = true;
                // Owning the dialog ties it to this window; ShowDialog blocks until the dialog
                // closes, after which the selected language is applied.
                selectLanguageWindow.Owner = this;
                selectLanguageWindow.ShowDialog();

                // Update UI language
                languages_SelectionChanged(null, null);
            }
            catch (Exception ex)
            {
                // Errors from showing the dialog are reported in a message box rather than the
                // log.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
