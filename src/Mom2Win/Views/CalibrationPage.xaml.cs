/*
 * Code-behind for a calibration page: its buttons hand each measure, verify, save, cancel and
 * report action to a shared presenter, and its text boxes collect reference voltages and shunt
 * resistances. A key filter lets through only digits, editing keys and a single decimal separator.
 * Each text change is range-checked against fixed limits, showing a red border and a popup on
 * failure. Pressing Return or Tab in a filled reference box moves focus briefly to another box and
 * back, then on to that box's measure button. The popup is shared by all boxes and closes when a
 * box loses focus.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mom2WinPresenter;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for CalibrationPage.xaml
    /// </summary>
    public partial class CalibrationPage : Page
    {
        IMainView _mainView;
        /// <summary>
        /// Every action and the bound data come from this presenter, so the page keeps no
        /// calibration state of its own.
        /// </summary>
        Presenter _presenter;

        public CalibrationPage(IMainView mainView, Presenter presenter)
        {
            _mainView = mainView;
            _presenter = presenter;
            InitializeComponent();
            // Set after InitializeComponent, so the XAML bindings of this page resolve against the
            // presenter's data holder.
            this.DataContext = _presenter.dataHolder;
        }

        /// <summary>
        /// This and the following click handlers each forward one button to the matching presenter
        /// call, with no checks on the page side.
        /// </summary>
        private void SaveToInstrumentButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.saveToInstrument();
        }

        private void CancelCalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.cancelCalibration();
        }

        private void CreateCalibrationReportButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.createCalibrationReport();
        }

        private void measureVoltageFirstRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.measureVoltageFirstRange();
        }

        private void measureVoltageSecondRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.measureVoltageSecondRange();
        }

        private void measureVoltageThirdRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.measureVoltageThirdRange();
        }

        private void measureFirstShuntButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.measureFirstShunt();
        }

        private void measureSecondShuntButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.measureSecondShunt();
        }

        private void verifyVoltageFirstRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.verifyVoltageFirstRange();
        }

        private void verifyVoltageSecondRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.verifyVoltageSecondRange();
        }

        private void verifyVoltageThirdRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.verifyVoltageThirdRange();
        }

        private void verifyResistanceFirstRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.verifyResistanceFirstRange();
        }

        private void verifyResistanceSecondRangeButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.verifyResistanceSecondRange();
        }

        /// <summary>
        /// Filters keystrokes before the text box sees them: setting Handled to true drops the key,
        /// false lets it through.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Delete || e.Key == Key.Back)
            {
                e.Handled = false;
            }
            else if ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else if ((e.Key >= Key.D0) && (e.Key <= Key.D9) && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Decimal)
            {
                string strDataFieldContent = ((System.Windows.Controls.TextBox)sender).Text;
                if (strDataFieldContent.Contains(",") || strDataFieldContent.Contains(".")) //only one comma or a point
                {
                    e.Handled = true;
                } 
                else 
                {
                    e.Handled = false;
                }
            }
            else
            {
                // Letters and other punctuation fall through to here; only the main keyboard's
                // comma or period can pass, and only the one matching the current culture's
                // decimal separator. With separator ",", OemComma on "2000" passes and on "2000,5"
                // is dropped, while OemPeriod is always dropped.
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                string strDecimalSeperator = culture.NumberFormat.NumberDecimalSeparator;
                if (strDecimalSeperator.Equals(",") && e.Key == System.Windows.Input.Key.OemComma)
                {
                    string strDataFieldContent = ((System.Windows.Controls.TextBox)sender).Text;
                    if (strDataFieldContent.Contains(",")) //only one comma or a point
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else if (strDecimalSeperator.Equals(".") && e.Key == System.Windows.Input.Key.OemPeriod)
                {
                    string strDataFieldContent = ((System.Windows.Controls.TextBox)sender).Text;
                    if (strDataFieldContent.Contains(".")) //only one comma or a point
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Acts only on Return or Tab and only when the box is not empty; an empty box keeps focus
        /// as the key leaves it.
        /// </summary>
        private void UreferenceFirstRangeTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                //check if there is already text in the field, if yes, go to the next field, if not, stay in this field
                if ((UreferenceFirstRangeTextBox.Text != null) && (UreferenceFirstRangeTextBox.Text != string.Empty))
                {
                    //go to second UIElement, to retrigger a TextChanged event and then set the focus again to this field
                    Keyboard.Focus(UreferenceSecondRangeTextBox);
                    Keyboard.Focus(UreferenceFirstRangeTextBox);
                    Keyboard.Focus(measureVoltageFirstRangeButton);
                }
            }
        }

        private void UreferenceSecondRangeTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                //check if there is already text in the field, if yesmove to the next field, if not, stayd in this field
                if ((UreferenceSecondRangeTextBox.Text != null) && (UreferenceSecondRangeTextBox.Text != string.Empty))
                {
                    // Same pattern as the first range: focus passes through the first-range box
                    // and back, then lands on the second-range measure button.
                    Keyboard.Focus(UreferenceFirstRangeTextBox);
                    Keyboard.Focus(UreferenceSecondRangeTextBox);
                    Keyboard.Focus(measureVoltageSecondRangeButton);
                }
            }
        }

        private void UreferenceThirdRangeTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                //check if there is already text in the field, if yesmove to the next field, if not, stayd in this field
                if ((UreferenceThirdRangeTextBox.Text != null) && (UreferenceThirdRangeTextBox.Text != string.Empty))
                {
                    // Uses the first-range box as the detour target and ends on the third-range
                    // measure button.
                    Keyboard.Focus(UreferenceFirstRangeTextBox);
                    Keyboard.Focus(UreferenceThirdRangeTextBox);
                    Keyboard.Focus(measureVoltageThirdRangeButton);
                }
            }
        }

        private void RreferenceFirstShuntTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                //check if there is already text in the field, if yes, go to the next field, if not, stay in this field
                if ((RreferenceFirstShuntTextBox.Text != null) && (RreferenceFirstShuntTextBox.Text != string.Empty))
                {
                    //go to second UIElement, to retrigger a TextChanged event and then set the focus again to this field
                    Keyboard.Focus(RreferenceSecondShuntTextBox);
                    Keyboard.Focus(RreferenceFirstShuntTextBox);
                    Keyboard.Focus(measureFirstShuntButton);
                }
            }
        }

        private void RreferenceSecondShuntTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                //check if there is already text in the field, if yesmove to the next field, if not, stayd in this field
                if ((RreferenceSecondShuntTextBox.Text != null) && (RreferenceSecondShuntTextBox.Text != string.Empty))
                {
                    // Detours through the first shunt box and ends on the second shunt's measure
                    // button.
                    Keyboard.Focus(RreferenceFirstShuntTextBox);
                    Keyboard.Focus(RreferenceSecondShuntTextBox);
                    Keyboard.Focus(measureSecondShuntButton);
                }
            }
        }

        /// <summary>
        /// Marks the box invalid when its parsed value lies outside the inclusive range minLimit to
        /// maxLimit, and puts the resource text named by resourceString into the shared popup
        /// anchored to this box.
        /// </summary>
        private void checkValidInput(ref System.Windows.Controls.TextBox textBox, double minLimit, double maxLimit, String resourceString)
        {
            double tmpDouble;
            String valueString = textBox.Text;
            // The parse result is not checked; text that fails to parse leaves 0, which is below
            // every lower limit passed in this class, so it shows as invalid.
            Double.TryParse(valueString, out tmpDouble);
            // The box must be able to take focus for the red state to be shown; Focus also pulls
            // keyboard focus onto the box on every check.
            bool focussed = textBox.Focus();
            // Example for the first range: while typing "2050", the text "2" gives 2 < 1800 and
            // turns red, and it stays red until "2050" lands inside 1800 to 2200 and the else
            // branch clears it.
            if (((tmpDouble < minLimit) || (tmpDouble > maxLimit)) && (focussed == true))
            {
                //set to red (inalid)
                textBox.BorderBrush = Brushes.Red;
                InputValidationPopupText.Text = Mom2Win.Properties.Strings.ResourceManager.GetString(resourceString);
                InputValidationPopup.PlacementTarget = textBox;
                InputValidationPopup.IsOpen = true;
            }
            else
            {
                //set to normal (valid)
                System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                // Restores the normal border colour and hides the popup whenever the value is in
                // range.
                textBox.BorderBrush = (Brush)converter.ConvertFromString("#FF7F9DB9");
                InputValidationPopup.IsOpen = false;
            }
        }

        private void UreferenceFirstRangeTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string str = textBox.Text;
            // Empty text skips the check, so clearing a box leaves its border and popup as the
            // last check set them.
            if (str.Length > 0)
            {
                checkValidInput(ref textBox, 1800, 2200, "InvalidFirstRangeVoltage");
            }
        }

        private void UreferenceSecondRangeTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string str = textBox.Text;
            if (str.Length > 0)
            {
                // Accepted range for the second voltage range is 180 to 220 inclusive.
                checkValidInput(ref textBox, 180, 220, "InvalidSecondRangeVoltage");
            }
        }

        private void UreferenceThirdRangeTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string str = textBox.Text;
            if (str.Length > 0)
            {
                // Accepted range for the third voltage range is 8 to 110 inclusive.
                checkValidInput(ref textBox, 8, 110, "InvalidThirdRangeVoltage");
            }
        }

        private void RreferenceFirstShuntTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string str = textBox.Text;
            if (str.Length > 0)
            {
                // Accepted range for the first shunt is 0.9 to 1.1 inclusive.
                checkValidInput(ref textBox, 0.9, 1.1, "InvalidFirstShuntResistance");
            }
        }

        private void RreferenceSecondShuntTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string str = textBox.Text;
            if (str.Length > 0)
            {
                // Accepted range for the second shunt is 9 to 11 inclusive.
                checkValidInput(ref textBox, 9, 11, "InvalidSecondShuntResistance");
            }
        }

        /// <summary>
        /// Runs on both enabling and disabling; the presenter's flag, not the event value, decides
        /// whether the page is refreshed.
        /// </summary>
        private void CalibrationPage_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //for the case of an error (checksum error), when entering the calibration page, even if enabled, there was NO change on the textbox
            //for this case, the data have to be updated manually
            if (_presenter.dataHolder.Calibration.CalibrationPageEnabled == true)
            {
                _presenter.updateCalibrationPage();
            }
        }

        /// <summary>
        /// Any box losing focus hides the shared popup, so a warning never stays open over a box
        /// the user has left.
        /// </summary>
        private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            InputValidationPopup.IsOpen = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Blocks the UI thread for 100 ms before putting keyboard focus in the first reference
            // voltage box.
            System.Threading.Thread.Sleep(100);
            Keyboard.Focus(UreferenceFirstRangeTextBox);
        }
    }
}
