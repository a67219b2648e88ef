namespace SetupMigration.UI.Utilities
{
    #region Using Directive

    using System;
    using System.ComponentModel;
    using System.Windows;
    using Ellevia.Components.WPF;
    
    #endregion
  /// <summary>
  /// Provides commonly used dialogs.
  /// </summary>
  public static class DialogHelper
    {
    /// <summary>
    /// Modal dialog with just a header and content - does Ok on close.
    /// </summary>
    /// <param name="header">Header text</param>
    /// <param name="message">Message text</param>
    public static void ShowModal(string header, string message)
        {
            MessageBoxControl messageBox = new MessageBoxControl();
            messageBox.DialogMessage = message;
            DialogWindowBase messageWindow = new DialogWindowBase(DialogInfoType.Information, DialogButtonStyle.OkOnly)
            {
                DialogHeader = header,
                DialogContent = messageBox,
                DefaultButton = ButtonCodeTable.Ok
            };

            // Activate runs before ShowDialog so the window is brought forward as it opens.
            messageWindow.Activate();
            messageWindow.ShowDialog();
        }

        /// <summary>
        /// Provides a way to do work in a background thread with a simple message dialog.
        /// </summary>
        /// <param name="work">The work to be done in the background.</param>
        /// <param name="header">The header text.</param>
        /// <returns>False when the work threw; its message has then been shown.</returns>
        public static bool DoWorkWithModal(Action<IProgress<string>> work, string header)
        {
            var messageBox = new MessageBoxControl();
            Exception error = null;
            
            var messageWindow = new DialogWindowBase(DialogInfoType.Information)
                {
                    DialogHeader = header,
                    DialogContent = messageBox,
                    DefaultButton = ButtonCodeTable.Hidden
                };

            //Non blocking calls
            messageWindow.Activate();
            // Work starts on Loaded, not before ShowDialog, so the completion handler cannot try
            // to close a window not yet shown.
            messageWindow.Loaded += (_, args) =>
            {
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (s, workerArgs) =>
                {
                    // The Progress instance is built on the worker thread, so its callback may not
                    // run on the UI thread; the dispatcher call moves the text update there.
                    work(new Progress<string>(data =>
                    {
                        DispatcherUtils.SaveCurrentDispatcherInvoke(() =>
                        {
                            messageBox.DialogMessage = data;
                        });
                    }));
                };
                // Closing ends ShowDialog and the caller resumes. An exception from the work is
                // kept, shown and reported below.
                backgroundWorker.RunWorkerCompleted += (s, workerArgs) =>
                {
                    error = workerArgs.Error;
                    messageWindow.Close();
                };

                // The call returns at once; the work itself is blocked on by ShowDialog below.
                backgroundWorker.RunWorkerAsync();
            };

            //Blocking calls
            messageWindow.ShowDialog();
            if (error != null)
                ShowModal(header, error.Message);
            return error == null;
        }
  }
}
