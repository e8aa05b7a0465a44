namespace Autorun
{
    using System.Windows;
    using Autorun.Tool;
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Autorun.Tool.Logging;
    using System.Windows.Input;

    /// <summary>
    /// Represents screens shown after the installation and typically allows launching
    /// a newly installed application.
    /// </summary>
    public partial class AfterWindow : System.Windows.Window
    {
        //needed for enabling or disabling closing button in the window's titlebar
        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        /// <summary>
        /// EnableMenuItem and GetSystemMenu work on the native window handle, so the close item can
        /// only be toggled once this window has one.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_DISABLED = 0x00000002;
        /// <summary>
        /// Holds the last MF_ flag that was applied. It starts as MF_ENABLED, so the getter
        /// reports true until the setter is first called.
        /// </summary>
        private uint _SystemCloseEnabled = MF_ENABLED;

        /// <summary>
        /// Defines possible user actions that resulted in closing this window.
        /// </summary>
        public enum ButtonActions
        {
            Launch,     //user clicked on the Launch button
            Close,      //user clicked on the Close button
            Cancel
        }

        /// <summary>
        /// Defines possible presented messages relevant to the ending of the installation.
        /// </summary>
        public enum MessagePanelStates
        {
            InstallSuccess, 
            RemoveSuccess,
            Reboot,
            Error,
            NotSupportedOS,
            MissingXml
        }


        /// <summary>
        /// Stores user's last action.
        /// </summary>
        public ButtonActions ButtonAction = ButtonActions.Cancel;

        /// <summary>
        /// Initializes this instance of AfterWindow.
        /// </summary>
        public AfterWindow()
        {
            //initializes the GUI
            this.InitializeComponent();
        }


        /// <summary>
        /// Enables or disables closing button in the window's titlebar.
        /// </summary>
        public bool SystemCloseEnabled
        {
            // This only reports the flag this class last applied. It does not read the real state
            // of the system menu.
            get { return _SystemCloseEnabled == MF_ENABLED; }
            set

            { 
                if (value != true)
                {
                    _SystemCloseEnabled = MF_DISABLED;
                }
                else
                {
                    _SystemCloseEnabled = MF_ENABLED;
                }
                // The handle is this window's own, so the change reaches its title bar even when
                // another window is the process main window.
                EnableMenuItem(GetSystemMenu(new System.Windows.Interop.WindowInteropHelper(this).Handle, false), SC_CLOSE, MF_BYCOMMAND | _SystemCloseEnabled); 
            }
        }

        /// <summary>
        /// The default value is the first ButtonModes member. The setter never runs for it, so
        /// neither button is hidden until ButtonMode is assigned.
        /// </summary>
        private ButtonModes _ButtonMode;
        /// <summary>
        /// Gets or sets which button(s) should be visible in this window.
        /// </summary>
        public ButtonModes ButtonMode
        {
            get { return _ButtonMode; }
            set
            {
                _ButtonMode = value;
                // Any other mode leaves the current button layout unchanged. Only the field is
                // updated.
                switch (value)
                {
                    case ButtonModes.Launch:
                        ShowMainButton(buttonLaunch);
                        break;
                    case ButtonModes.Close:
                        ShowMainButton(buttonClose);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Hides both buttons but show the required one.
        /// </summary>
        /// <param name="button">Which button to show.</param>
        private void ShowMainButton(System.Windows.Controls.Button button)
        {
            // Launch and Close share one slot in the layout, so exactly one of them stays visible
            // after this runs.
            System.Collections.Generic.List<System.Windows.Controls.Button> buttonList = new System.Collections.Generic.List<System.Windows.Controls.Button>();
            buttonList.Add(buttonLaunch);
            buttonList.Add(buttonClose);
            foreach (System.Windows.Controls.Button button1 in buttonList)
            {
                if (button1 != null)
                {
                    button1.Visibility = Visibility.Collapsed;
                    // Collapsing the button is not enough on its own. Height is also set to 0 and
                    // the button is disabled, so a hidden button cannot keep space or take the
                    // access key.
                    button1.Height = 0;
                    button1.IsEnabled = false;
                }
            }
            if (button != null)
            {
                button.Visibility = Visibility.Visible;
                // The visible button takes its height from the InstallButtonHeight resource (23).
                // A hard-coded value could drift from the XAML.
                button.Height = (double)this.Resources["InstallButtonHeight"];
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows an error message.
        /// </summary>
        public void SetErrorMode(MessagePanelStates state)
        {
            // Every error message is paired with the Close button, because there is nothing to
            // launch after a failure.
            ButtonMode = ButtonModes.Close;
            InitMessagePanel(state);
        }

        /// <summary>
        /// Modifies the layout of the window according to the given action that 
        /// was taken at the end of the installer (Install success, Install fail etc.)
        /// </summary>
        /// <param name="state">Which message should be visible.</param>
        public void InitMessagePanel(MessagePanelStates state)
        {

            //hides all message
            MessageEmpty.Visibility = Visibility.Collapsed;
            // Height 0 together with Collapsed keeps hidden panels from affecting SizeToContent.
            // The matching NaN assignment below restores automatic height.
            MessageEmpty.Height = 0;
            MessageInstallSuccess.Visibility = Visibility.Collapsed;
            MessageInstallSuccess.Height = 0;
            MessageInstallReboot.Visibility = Visibility.Collapsed;
            MessageInstallReboot.Height = 0;
            MessageRemoveSuccess.Visibility = Visibility.Collapsed;
            MessageRemoveSuccess.Height = 0;
            MessageInstallError.Visibility = Visibility.Collapsed;
            MessageInstallError.Height = 0;
            MessageNotSupportedOS.Visibility = Visibility.Collapsed;
            MessageNotSupportedOS.Height = 0;
            MessageMissingXml.Visibility = Visibility.Collapsed;
            MessageMissingXml.Height = 0;

            //shows the one which is required
            switch (state)
            {
                case MessagePanelStates.InstallSuccess:
                    MessageInstallSuccess.Visibility = Visibility.Visible;
                    // Double.NaN means Auto for a WPF Height, so the chosen panel sizes to its
                    // wrapped text.
                    MessageInstallSuccess.Height = Double.NaN;
                    break;
                case MessagePanelStates.RemoveSuccess:
                    MessageRemoveSuccess.Visibility = Visibility.Visible;
                    MessageRemoveSuccess.Height = Double.NaN;
                    break;
                case MessagePanelStates.Reboot:
                    MessageInstallReboot.Visibility = Visibility.Visible;
                    MessageInstallReboot.Height = Double.NaN;
                    break;
                case MessagePanelStates.Error:
                    MessageInstallError.Visibility = Visibility.Visible;
                    MessageInstallError.Height = Double.NaN;
                    break;
                case MessagePanelStates.NotSupportedOS:
                    MessageNotSupportedOS.Visibility = Visibility.Visible;
                    MessageNotSupportedOS.Height = Double.NaN;
                    break;
                case MessagePanelStates.MissingXml:
                    MessageMissingXml.Visibility = Visibility.Visible;
                    MessageMissingXml.Height = Double.NaN;
                    break;
                // An unknown state leaves every panel hidden, so the message area stays empty.
                default:
                    break;
            }
        }


        /// <summary>
        /// Fills up the visible texts with given ones.
        /// </summary>
        /// <param name="ProductName">The bottom string on the title strip.</param>
        /// <param name="ProductNameSub">The top string on the title strip.</param>
        public void FillTitleLabel(string ProductName, string ProductNameSub)
        {
            // An empty product name keeps whatever title was there before. The subtitle is always
            // overwritten, even with an empty string.
            if (ProductName != "")
            {
                labelTitle.Content = ProductName;
            }
            labelTitleSub.Content = ProductNameSub;
        }


        /// <summary>
        /// Sets the reader icons for this installer
        /// if the product title mentions a reader.
        /// </summary>
        public void SetIcons()
        {
            try
            {
                // A null Content would throw here. That is caught below, and the default icons are
                // kept.
                if (labelTitle.Content.ToString().ToLower().Contains("reader") ||
                    labelTitleSub.Content.ToString().ToLower().Contains("reader"))
                {
                    // The title image is loaded through a relative URI. The window icon is loaded
                    // through a pack URI into the application resources.
                    imageTitle.Source = new BitmapImage(new Uri("Images/Reader256.ico", UriKind.RelativeOrAbsolute));
                    this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Images/Reader.ico", UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception)
            {
                //this is not a critical component, and if any error happens, just skip it.
            }
        }

        #region Events
        private void buttonLaunch_Click(object sender, RoutedEventArgs e)
        {
            ButtonAction = ButtonActions.Launch;
            this.Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            ButtonAction = ButtonActions.Close;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded, once the label has its content and font, so the text can be
            // measured at its real font settings.
            FitWidthOfTitleLabel();

            if (ButtonMode == ButtonModes.Launch)
            {
                buttonLaunch.Focus();
            }
            else
            {
                buttonClose.Focus();
            }
        }

        /// <summary>
        /// If the product name will be too long, 
        /// reduce its font size in order to fit width of the label.
        /// </summary>
        private void FitWidthOfTitleLabel()
        {
            // safeBreak records that the loop gave up. In that case the font size is left alone
            // rather than shrunk to a degenerate value.
            bool safeBreak = false;
            double safeCounter = 0;
            double fontSize = labelTitle.FontSize;
            FormattedText ft;
            do
            {
                ft = new FormattedText(labelTitle.Content.ToString(),
                                        System.Globalization.CultureInfo.CurrentCulture,
                                        System.Windows.FlowDirection.LeftToRight,
                                        new Typeface(labelTitle.FontFamily, labelTitle.FontStyle, labelTitle.FontWeight, labelTitle.FontStretch),
                                        fontSize, Brushes.Black, new NumberSubstitution());

                // The font size is decremented after measuring, so on exit it is one point below
                // the size that first fit. The step after the loop takes it back to that size.
                fontSize--;
                // safeCounter is never incremented in this loop, so only the fontSize < 1 bound
                // ends a text that never fits.
                if (fontSize < 1 || safeCounter > 100)
                {
                    safeBreak = true;
                    break;
                }
            }
            while (ft.Width > labelTitle.MaxWidth);
            fontSize++;

            // The new size is applied only if it stays above 10. Otherwise the original size is
            // kept, even if the title overflows MaxWidth.
            if (fontSize > 10 && safeBreak == false)
            {
                labelTitle.FontSize = fontSize;
            }
        }

        /// <summary>
        /// The localized readme file path.
        /// </summary>
        public string LearnMore { get; set; }

        private void LearnMoreLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing or empty readme path is ignored silently, and errors from
                // Process.Start are swallowed.
                if (System.IO.File.Exists(LearnMore))
                {
                    System.Diagnostics.Process.Start(LearnMore);
                }
            }
            catch
            { }
        }

        public void SetLearnMoreLinkVisibility(bool visible)
        {
            if (visible)
            {
                ReadmeLink.Visibility = Visibility.Visible;
            }
            else
            {
                ReadmeLink.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Escape closes the window and leaves ButtonAction as Cancel.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #endregion
    }
}
