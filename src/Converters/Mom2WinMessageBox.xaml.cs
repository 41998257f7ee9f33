using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Mom2WinPresenter;
using System.Windows.Threading;
using System.ComponentModel;

namespace Mom2Win
{
    /// <summary>
    /// Interaktionslogik für Mom2WinMessageBox.xaml
    /// </summary>
    public partial class Mom2WinMessageBox : Window
    {
        /// <summary>
        /// The message box is never closed while the application runs; it is shown and hidden by
        /// switching MessageBoxVisibility on the shared data holder.
        /// </summary>
        private Presenter _presenter;
        private MainWindow _mainWindow;
        private Boolean _hideRequest;
        private Boolean _result;
        public Mom2WinMessageBox(MainWindow mainWindow, Presenter presenter)
        {
            _mainWindow = mainWindow;
            _presenter = presenter;
            InitializeComponent();
            this.DataContext = _presenter.dataHolder;
            // Start hidden so the overlay only appears once show() is called.
            _presenter.dataHolder.MessageBoxVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Show the message box. The method waits until the Message Box is hidden again.
        /// </summary>
        /// <param name="title">The title of the Message Box.</param>
        /// <param name="message">The main text of the Message Box.</param>
        /// <param name="cancelButton">If true the OK button is moved to the left and the Cancel button is shown.</param>
        /// <returns>True if the OK button was pressed, false if the Cancel button was pressed.</returns>
        public bool show(String title, String message, Boolean cancelButton = false)
        {
            _presenter.dataHolder.MessageBoxTitle = title;
            _presenter.dataHolder.MessageBoxText = message;
            _presenter.dataHolder.MessageBoxVisibility = Visibility.Visible;
            if (cancelButton)
            {
                _presenter.dataHolder.MessageBoxCancelButtonVisibility = Visibility.Visible;
                _presenter.dataHolder.MessageBoxOKButtonHorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                _presenter.dataHolder.MessageBoxCancelButtonVisibility = Visibility.Collapsed;
                _presenter.dataHolder.MessageBoxOKButtonHorizontalAlignment = HorizontalAlignment.Center;
            }

            // We set the focus to the OK or, if visible, to the cancel button
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                if (cancelButton)
                {
                    FocusManager.SetFocusedElement(this.MOM2msgBox, this.Mom2WinMessageBoxCancelButton);
                    Keyboard.Focus(this.Mom2WinMessageBoxCancelButton);
                }
                else
                {
                    FocusManager.SetFocusedElement(this.MOM2msgBox, this.Mom2WinMessageBoxOKButton);
                    Keyboard.Focus(this.Mom2WinMessageBoxOKButton);
                }
                Mom2WinMessageBoxCancelButton.Content = _mainWindow.getStringFromResources("Mom2WinMsgBoxCancelButton");
                Mom2WinMessageBoxOKButton.Content = _mainWindow.getStringFromResources("Mom2WinMsgBoxOKButton");
            }));
            // The main window is re-enabled only by hide(), so every way out of the box must go
            // through hide().
            _presenter.enableMainWindow(false);
 

            // Reset the state each time so a result from an earlier call cannot end this wait
            // early.
            _hideRequest = false;
            _result = false;
            while (!_hideRequest)
            {
                // Without this check the loop could never exit once the application is closing,
                // because no button click will arrive.
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }
                // Let pending events be processed with background priority
                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                // Keeps the loop from spinning a full CPU core between event-processing passes.
                Thread.Sleep(20);
            }
            return _result;
        }

        /// <summary>
        /// Ends the wait in show(). The result must already be set, because show() returns it as
        /// soon as the flag is seen.
        /// </summary>
        private void hide()
        {
            _hideRequest = true;
            _presenter.dataHolder.MessageBoxVisibility = Visibility.Hidden;
            _presenter.enableMainWindow(true);
        }

        /// <summary>
        /// Handles Click events if the OK button is clicked.
        /// </summary>
        /// <param name="sender">Identifies the control which invoked this routine.</param>
        /// <param name="e">Provides a reference to an EventArgs class object.</param>
        private void Mom2WinMessageBoxOKButton_Click(object sender, RoutedEventArgs e)
        {
            _result = true;
            hide();
        }

        /// <summary>
        /// Handles Click events if the Cancel button is clicked.
        /// </summary>
        /// <param name="sender">Identifies the control which invoked this routine.</param>
        /// <param name="e">Provides a reference to an EventArgs class object.</param>
        private void Mom2WinMessageBoxCancelButton_Click(object sender, RoutedEventArgs e)
        {
            _result = false;
            hide();
        }

        /// <summary>
        /// Closing the window (for example with Alt+F4) counts as Cancel: _result keeps the false
        /// set in show(), and the window stays alive for later calls. During dispatcher shutdown,
        /// closing is allowed.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every other case is already handeled by the hide method
            if (!this.Dispatcher.HasShutdownStarted && !this.Dispatcher.HasShutdownFinished)
            {
                hide();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens the documentation when F1 is pressed.
        /// </summary>
        /// <param name="sender">Identifies the control which invoked this routine.</param>
        /// <param name="e">Provides the pressed key.</param>
        private void MOM2msgBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                _presenter.showDocumentation();
            }
        }
    }
}
