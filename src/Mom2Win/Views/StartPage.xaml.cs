/*
 * The start page shown in the main window's content frame. It binds to the presenter's dataHolder.
 * Its buttons call MainWindow's page-selection handlers, so they act the same as the menu, and a
 * double-click on the connection status opens program settings through the presenter.
 */
using Mom2WinPresenter;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    public partial class StartPage : Page
    {
        private MainWindow _mainView;
        private Presenter _presenter;

        public StartPage(MainWindow view, Presenter presenter)
        {
            _mainView = view;
            _presenter = presenter;
            InitializeComponent();
            this.DataContext = _presenter.dataHolder;
        }
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The click's sender and arguments are passed on unchanged to MainWindow's handler.
            _mainView.UserSettingsPage_Selected(sender, e);
        }

        private void CalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            _mainView.CalibrationPage_Selected(sender, e);
        }

        private void FetchDataButton_Click(object sender, RoutedEventArgs e)
        {
            _mainView.FetchDataPage_Selected(sender, e);
        }

        private void ConnectionStatusTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _presenter.showProgramSettings();
        }
    }
}
