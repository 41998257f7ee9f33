using System.Linq;
using Mom2WinPresenter;
using System.Windows;
using System.Windows.Input;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for FetchDataPage.xaml
    /// </summary>
    public partial class FetchDataPage : System.Windows.Controls.Page
    {
        private IMainView _mainView;
        private Presenter _presenter;    
        
        public FetchDataPage( IMainView view, Presenter presenter)
        {
            _mainView = view;
            _presenter = presenter;   
        
            InitializeComponent();
            // Bindings in the page's XAML resolve against the presenter's dataHolder.
            this.DataContext = _presenter.dataHolder;
        }    

        /*
         * The two functions below are responsible for bringing the events 
         * from the view to the presenter
         */
        private void fetchAllDataButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.fetchAllMeasurements();
        }

        private void DeleteAllDataButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.deleteAllMeasurements();
        }

        /*
         * When the grid is fully loaded set focus to button as
         * wee need to enable keyboard for this page
         */
        private void FetchDataPageMainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded because the button must be in the visual tree before it can take
            // keyboard focus; without this the page starts with no keyboard target.
            Keyboard.Focus(fetchAllDataButton);

        }

    }
}
