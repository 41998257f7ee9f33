/*
 * Settings page bound to the presenter's data holder. It forwards save, read and user-change
 * actions to the presenter, and it enables saving to the instrument only while the pass/fail limit
 * text is a whole number from 1 to 1999.
 */
using System;
using Mom2WinPresenter;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for UserSettingsPage.xaml
    /// </summary>
    public partial class UserSettingsPage : Page
    {
        private Mom2WinPresenter.IMainView _mainView;
        private Mom2WinPresenter.Presenter _presenter;
        
        public UserSettingsPage(IMainView mainView, Presenter presenter)
        {
            _mainView = mainView;
            _presenter = presenter;

            InitializeComponent();
            DataContext = _presenter.dataHolder;
        }

        
        private void saveUserSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.saveUserSettings();
        }

        private void readUserSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.readUserSettings();
        }

        private void PassFailLimitTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // get Pass Fail Limit Value, and see that it is valid
            String passFailLimitValueString = PassFailLimitTextBox.Text;
            int passFailLimitValue = -1;
            // For example, 150 enables saving, while 0, 2000 or text such as 12a disables it.
            if (!int.TryParse(passFailLimitValueString, out passFailLimitValue) || passFailLimitValue < 1 || passFailLimitValue > 1999)
            {
                // false if input is invalid, disable Save button here
                _presenter.dataHolder.UserSettings.SaveToInstrumentButtonEnabled = false;
            }
            else
            {
                _presenter.dataHolder.UserSettings.SaveToInstrumentButtonEnabled = true;
            }
        }

        private void PassFailLimitTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Bouncing focus to another control and back after each key lets a lost-focus binding
            // on the limit box update the data holder as the user types.
            Keyboard.Focus(LogModeComboBox);
            Keyboard.Focus(PassFailLimitTextBox);
        }

        private void UserNoComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _presenter.userSettingsUserChanged();
        }

        private void UserSettingsMainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus on the user selector when the page's grid loads.
            Keyboard.Focus(UserNoComboBox);
        }

    }
}
