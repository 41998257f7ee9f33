/*
 * Forwards each menu selection to the presenter or the main view and builds the language submenu
 * from the cultures the presenter reports. The data context is the presenter's shared dataHolder,
 * so bindings on this page see the same state as the other pages. Language items carry their
 * culture code in their Name, with "-" swapped for "Delimiter" when the menu is built and swapped
 * back when an item is clicked. A hidden text box opens the program settings when the exact
 * trigger phrase is typed into it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Mom2WinPresenter;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for MenuPage.xaml
    /// </summary>
    public partial class MenuPage : Page
    {
        private IMainView _mainView;
        private Presenter _presenter;

        
        /// <summary>
        /// InitializeComponent must run before buildUpLanguageMenu, because LanguageMenu is a XAML
        /// element and is only created there.
        /// </summary>
        public MenuPage(IMainView view, Presenter presenter)
        {
            _mainView = view;
            _presenter = presenter;
            
            InitializeComponent();
            this.DataContext = _presenter.dataHolder;
            buildUpLanguageMenu();
        }

        public void StartPage_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.bringUpStartPage();

        }
        public void FetchDataPage_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.bringUpFetchDataPage();
        }
        public void UserSettingsPage_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.bringUpUserSettingsPage();
        }

        public void CalibrationPage_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.bringUpCalibrationPage();
        }
        
        public void ExitApp(object sender, RoutedEventArgs e)
        {
            _mainView.ExitApp(); 
        }

        private void SettingsSelected(object sender, RoutedEventArgs e)
        {
            _presenter.showProgramSettings();
        }

        private void LogWindow_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.loggingWindowSelected();
        }

        private void FactorySettingsSelected(object sender, RoutedEventArgs e)
        {
            _presenter.showFactorySettings();
        }
        /// <summary>
        /// Only items built by buildUpLanguageMenu are wired to this handler, so the cast to
        /// MenuItem holds for them; any other sender would throw InvalidCastException.
        /// </summary>
        private void Language_Selected(object sender, RoutedEventArgs e)
        {
            // get the sender  
            MenuItem s = (MenuItem) sender;
            
            // set new language - replace the Delimiter placeholder with -
            String newCulture = s.Name;
            // Reverses the encoding from buildUpLanguageMenu, for example "svDelimiterSE" becomes
            // "sv-SE" before it goes to changeLanguage.
            newCulture = newCulture.Replace("Delimiter", "-");
            _presenter.changeLanguage(newCulture);

        }

        private void HelpDallenoHomePage_Click(object sender, RoutedEventArgs e)
        {
            _presenter.showDallenoHomePage();
        }

        private void HelpDocumentation_Click(object sender, RoutedEventArgs e)
        {
            _presenter.showDocumentation();
        }

        private void HelpAbout_Click(object sender, RoutedEventArgs e)
        {
            _presenter.showAbout();
        }

        /// <summary>
        /// Clearing first lets this run again without duplicating entries, and each returned
        /// culture gets exactly one item. An empty list leaves the submenu empty.
        /// </summary>
        public void buildUpLanguageMenu()
        {
            List<String> availableCultures = _presenter.getAvailableLanguages();

            LanguageMenu.Items.Clear();
            foreach( String singleCulture in availableCultures )
            {
                MenuItem menuItem = new MenuItem();
                String cultureName = singleCulture;
                // An element Name may not contain "-", so "en-GB" is stored as "enDelimiterGB".
                cultureName = cultureName.Replace("-", "Delimiter");        // - is not valid in xaml
                menuItem.Name = cultureName;
                // Matching is exact and case-sensitive. "en", "en-US" and "en-GB" all share the
                // English header, while a neutral code such as "sv" falls through to the default
                // branch.
                switch (singleCulture)
                {
                    case "en":   // needed for some unknown reason
                    case "en-US":
                    case "en-GB": // Works at WPF controlled languages
                        menuItem.Header = Mom2Win.Properties.Strings.ResourceManager.GetString("HeaderEnglish");
                        break;
                    case "sv-SE":   // needed for some unknown reason
                        menuItem.Header = Mom2Win.Properties.Strings.ResourceManager.GetString("HeaderSwedish");
                        break;
                    case "es-ES":
                        menuItem.Header = Mom2Win.Properties.Strings.ResourceManager.GetString("HeaderSpanish");
                        break;
                    case "de-DE":
                        menuItem.Header = Mom2Win.Properties.Strings.ResourceManager.GetString("HeaderGerman");
                        break;
                    case "ru-RU":
                        menuItem.Header = Mom2Win.Properties.Strings.ResourceManager.GetString("HeaderRussian");
                        break;
                    case "fr-FR":
                        menuItem.Header = Mom2Win.Properties.Strings.ResourceManager.GetString("HeaderFrench");
                        break;
                    default:
                        // Cultures without a resource header are labelled with the name the
                        // presenter returns for them.
                        menuItem.Header = _presenter.getNativeLanguageName(singleCulture);
                        break;
                }
                // Every item shares one handler, which tells languages apart by the item's Name.
                menuItem.Click += Language_Selected;
                LanguageMenu.Items.Add(menuItem);
            }

        }

        /*
         * Hidden way for the test engineers to bring up the program settings.
         * It works by having a textbox which normally always has the text "";
         * when its text changes, it is compared to the string "PopUpSettingsWindow"
         * and if the check passes the window will pop up.
         */
        private void HiddenTriggerTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke raises TextChanged, so the check runs on every partial entry, and
            // only the complete, case-exact phrase matches.
            if (HiddenTriggerTextBox.Text.Equals("PopUpSettingsWindow"))
            {
                _presenter.showProgramSettings();
                // Clearing the box raises TextChanged once more, but an empty string does not
                // match, so the window opens only once per entry of the phrase.
                HiddenTriggerTextBox.Text = "";
            }

        }

        private void MenuPage_KeyDown(object sender, KeyEventArgs e)
        {
        }
        
    }
}
