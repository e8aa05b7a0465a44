namespace Autorun
{
    /// <summary>
    /// Shows one line of text over an indeterminate progress bar while an installer runs.
    /// </summary>
    public partial class ProgressWindow : System.Windows.Window
    {
        /// <summary>
        /// Initializes this instance of ProgressWindow.
        /// </summary>
        public ProgressWindow()
        {
            this.InitializeComponent();
        }
    }
}
