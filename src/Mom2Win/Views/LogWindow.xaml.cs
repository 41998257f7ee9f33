/*
 * Shows the presenter's log, sends typed messages to it, runs a chosen batch file and opens
 * documentation on F1. Like the calibration report, the window is kept as one instance that
 * OnClosing releases.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using Mom2WinPresenter;
using Microsoft.Win32;


namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow : Window
    {
        /// <summary>
        /// The shared single instance; null when no log window is open.
        /// </summary>
        private static LogWindow instance = null;

        private Mom2WinPresenter.IMainView _mainView;
        private Mom2WinPresenter.Presenter _presenter;

        private LogWindow(IMainView mainView, Presenter presenter)
        {
            _mainView = mainView;
            _presenter = presenter;

            InitializeComponent();
            DataContext = _presenter.dataHolder;
        }

        /// <summary>
        /// Creates the window only if none is open; otherwise it returns the existing window and
        /// ignores the arguments.
        /// </summary>
        public static LogWindow Instance(IMainView mainView, Presenter presenter)
        {
            if (instance == null)
            {
                instance = new LogWindow(mainView, presenter);
            }
            return instance;
        }

        protected override void OnClosing(
            System.ComponentModel.CancelEventArgs e)
        {
            instance = null;
        }


        private void LogWindowSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.sendMessageFromLogWindow();
        }
        
        private void LogWindowMessageTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Moving focus off the message box first lets a binding on it that updates on lost
                // focus commit the typed text before the presenter sends it.
                Keyboard.Focus(LogWindowSubmitButton);

                _presenter.sendMessageFromLogWindow();

                // set focus back to text box
                Keyboard.Focus(LogWindowMessageTextBox);
            }
        }


        /// <summary>
        /// Keeps the newest log lines in view.
        /// </summary>
        private void LogWindowLogTextBox_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // scroll to end of log each time the log is updated
            LogWindowLogTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Any file type may be chosen; the path reaches the presenter only when a name was picked.
        /// </summary>
        private void RunBatchFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "All files (*.*)|*.*";

            fileDialog.ShowDialog();
            String filename = fileDialog.FileName;
            if (filename != "")
            {
                _presenter.runBatchFile(filename);
            }
        }

        private void LogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                _presenter.showDocumentation();
            }
        }

    }
}
