/*
 * A program settings window kept as a single instance. Instance builds it on first use, and
 * OnClosing clears the static field, so the call after a close builds a new window. It binds to
 * the presenter's dataHolder and forwards its buttons (scan, cancel scan, connect, disconnect,
 * refresh times, synch time) straight to the presenter.
 */
using Mom2WinPresenter;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for ProgramSettingsWindow.xaml
    /// </summary>

    public partial class ProgramSettingsWindow : Window
    {
        private IMainView _mainView;
        private Presenter _presenter;
        /// <summary>
        /// Holds the one live window. It is null before first use and again after each close.
        /// </summary>
        static ProgramSettingsWindow instance;

        private ProgramSettingsWindow(IMainView view, Presenter presenter)
        {
            _mainView = view;
            _presenter = presenter;
            InitializeComponent();
            this.DataContext = _presenter.dataHolder;
        }

        public static ProgramSettingsWindow Instance(IMainView view, Presenter presenter)
        {
            // When a window already exists, the view and presenter arguments are ignored and the
            // existing window is returned.
            if (instance == null)
                instance = new ProgramSettingsWindow(view, presenter);
            return instance;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the field here is what lets MainWindow's reloadSubWindows close this window
            // and get a new one from Instance.
            instance = null;
        }


        private void ProgramSettingsWindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ScanForMom2Button_Click(object sender, RoutedEventArgs e)
        {
            _presenter.scanForMom2();
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.disconnectFromMom2();
        }

        private void ConnectToMom2Button_Click(object sender, RoutedEventArgs e)
        {
            _presenter.connect(false);
        }

        private void CancelScanButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.cancelScanForMom2();
        }

        private void RefreshDateTimesButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.refreshDateTimes();
        }

        private void synchTimeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.synchTime();
        }

        private void ProgramsSettingsWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                _presenter.showDocumentation();
        }
    }
}
