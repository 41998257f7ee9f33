/*
 * Keeps at most one resistance-measurement progress window, bound to the presenter's data holder;
 * closing it by any route cancels the measurement, clears the presenter's open flag and drops the
 * cached window.
 */
using System.ComponentModel;
using System.Windows;
using Mom2WinPresenter;
namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for MeasureResistanceProgressWindow.xaml
    /// </summary>
    public partial class MeasureResistanceProgressWindow : Window
    {

        private IMainView _mainView;
        private Presenter _presenter;
        private static MeasureResistanceProgressWindow instance = null;
        private MeasureResistanceProgressWindow(IMainView mainView, Presenter presenter)
        {
            _mainView = mainView;
            _presenter = presenter;
            InitializeComponent();
            DataContext = _presenter.dataHolder;
        }
        /// <summary>
        /// Constructor arguments are used only when no window is cached; later calls return the
        /// existing window.
        /// </summary>
        public static MeasureResistanceProgressWindow Instance(IMainView mainView, Presenter presenter)
        {
            if (instance == null)
                instance = new MeasureResistanceProgressWindow(mainView, presenter);
            return instance;
        }
        private void PlotCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Runs for the cancel button too, since its Close call raises closing.
            _presenter.cancelMeasureResistance();
            _presenter.MeasureResistanceProgressWindowIsOpen = false;
            // Lets Instance build a new window, as a closed WPF window cannot be shown again.
            instance = null;
        }
    }
}
