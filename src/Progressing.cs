namespace Autorun
{
    using System;
    using System.Threading;
    using System.Windows.Threading;
    using Autorun.Tool.Logging;

    /// <summary>
    /// Runs a ProgressWindow on an STA thread with its own Dispatcher, so the window keeps drawing
    /// while the UI thread waits for an installer.
    /// </summary>
    class Progressing
    {
        private Dispatcher dispatcher;
        private ProgressWindow window;

        /// <summary>
        /// Shows a ProgressWindow with the given text and window title.
        /// </summary>
        public void ShowWindow(string text, string title)
        {
            Log.WriteInfo("Progressing.ShowWindow start.");
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                window = new ProgressWindow();
                window.textProgress.Text = text;
                window.Title = title;
                window.Show();
                shown.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.WaitOne();
            Log.WriteInfo("Progressing.ShowWindow end.");
        }

        /// <summary>
        /// Closes the window and ends its thread; a second call does nothing.
        /// </summary>
        public void HideWindow()
        {
            Log.WriteInfo("Progressing.HideWindow start.");
            if (dispatcher != null)
            {
                dispatcher.Invoke(new Action(() => window.Close()));
                dispatcher.InvokeShutdown();
                dispatcher = null;
            }
            Log.WriteInfo("Progressing.HideWindow end.");
        }
    }
}
