/*
 * Code-behind for a WPF window that exists at most once at a time. It forwards factory-settings
 * actions to the shared Presenter, and its controls bind to the presenter's dataHolder. Instance
 * creates the window on the first call and returns the same one until OnClosing clears the static
 * reference. Button clicks and the Loaded event each call one presenter method. The two text-box
 * handlers switch enable flags in dataHolder.FactorySettings and move keyboard focus. This leads
 * the user from entering a reference voltage, to measuring, to verifying.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Mom2WinPresenter;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for FactorySettingsWindow.xaml
    /// </summary>
    public partial class FactorySettingsWindow : Window
    {
        IMainView _mainView;
        Presenter _presenter;

        /// <summary>
        /// Shared by every caller of Instance; null means no window is currently open.
        /// </summary>
        static FactorySettingsWindow instance;

        private FactorySettingsWindow(IMainView view, Presenter presenter)
        {
            _mainView = view;
            _presenter = presenter;
            InitializeComponent();
            // Bindings in the XAML resolve against the presenter's dataHolder, which both windows
            // in this view layer use as their DataContext.
            DataContext = _presenter.dataHolder;
        } 

        public static FactorySettingsWindow Instance(IMainView view, Presenter presenter)
        {
            if (instance == null)
            {
                instance = new FactorySettingsWindow(view, presenter);
            }
            return instance;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Clearing the reference makes the next Instance call build a new window instead of
            // returning this closed one.
            instance = null;
        }
        
        private void WriteSerialNumberButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.writeSerialNumber();
        }

        private void FactorySettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _presenter.initFactorySettingsWindow();
        }

        private void LoopExecutionSettingButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.setLoopExecution();
        }

        private void MeasureBatteryVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.measureBatteryVoltage();
        }

        private void VerifyVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.verifyBatteryVoltage();
        }

        private void WriteToEEPROMButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.writeBatteryCalibrationFactorToEEPROM();
        }
                
        private void ReferenceVoltageTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter, Space or Tab commits a non-empty entry. Any other key counts as an edit and
            // disables the measure button until the entry is committed.
            if (e.Key == Key.Enter || e.Key == Key.Space || e.Key == Key.Tab)
            {
                if (ReferenceVoltageTextBox.Text != null && ReferenceVoltageTextBox.Text != string.Empty)
                {
                    //Hackish way to make him move the focus from the keydown event
                    Keyboard.Focus(SerialNumberTextBox);
                    Keyboard.Focus(ReferenceVoltageTextBox);
                    // Focus ends on the measure button, so the user can press it straight after
                    // entering the reference voltage.
                    Keyboard.Focus(MeasureBatteryVoltageButton);
                }
            }
            else 
            {
                _presenter.dataHolder.FactorySettings.EnableMeasureBatteryVoltageButton = false;   
            }
        }

        private void MeasuredVoltageTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (MeasuredVoltageTextBox.Text != null && MeasuredVoltageTextBox.Text != string.Empty)
            {
                _presenter.dataHolder.FactorySettings.EnableVerifyBatteryVoltageButton = true;
                // Once a measured voltage has been typed, the verify button is enabled and focused
                // so the next step is ready.
                Keyboard.Focus(VerifyVoltageButton);
            }
        }

        private void FactorySetingsWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                _presenter.showDocumentation();
            }
        }
    }
}
