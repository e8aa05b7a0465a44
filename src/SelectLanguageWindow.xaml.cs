namespace Autorun
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Lets the user pick one language from a group of radio buttons. The window is hidden, never
    /// closed, so that it can be shown again.
    /// </summary>
    public partial class SelectLanguageWindow : System.Windows.Window
    {
        /// <summary>
        /// Initializes this instance of SelectLanguageWindow.
        /// </summary>
        public SelectLanguageWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Removes all language buttons.
        /// </summary>
        public void ClearLanguages()
        {
            PanelLanguages.Children.Clear();
        }

        /// <summary>
        /// Adds a button that shows displayText and carries the culture name in its Tag.
        /// </summary>
        public RadioButton AddLanguage(string displayText, string tag)
        {
            RadioButton button = new RadioButton();
            button.Content = displayText;
            button.Tag = tag;
            button.Margin = new Thickness(4);
            PanelLanguages.Children.Add(button);
            return button;
        }

        /// <summary>
        /// The checked button, or null.
        /// </summary>
        public RadioButton GetSelectItem()
        {
            foreach (RadioButton button in PanelLanguages.Children)
            {
                if (button.IsChecked == true)
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the given button.
        /// </summary>
        public void SetSelectItem(RadioButton button)
        {
            button.IsChecked = true;
        }

        /// <summary>
        /// Checks the button at the index; does nothing where there is none.
        /// </summary>
        public void SetSelectItem(int index)
        {
            if (index >= 0 && index < PanelLanguages.Children.Count)
            {
                SetSelectItem((RadioButton)PanelLanguages.Children[index]);
            }
        }

        /// <summary>
        /// How many language buttons there are.
        /// </summary>
        public int GetCount()
        {
            return PanelLanguages.Children.Count;
        }

        #region Events
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// A closed window cannot be shown again, so the title-bar close only hides it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
        #endregion
    }
}
