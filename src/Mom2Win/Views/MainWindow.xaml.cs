/*
 * Hosts the main navigation window and serves as the view that the Presenter drives. It creates
 * the Presenter with itself as the view, builds the pages, and shows one page in the content frame
 * and the menu page in the menu frame. The Presenter calls back through the select…, show…,
 * confirm… and message methods. Those methods navigate the frame, open sub windows obtained
 * through their Instance methods, or show dialogs whose text is looked up by key in the Strings
 * resources. refreshAllWindows rebuilds every page and reopens each visible sub window at its old
 * position. Closing is refused while a dialog or the progress window is open, and otherwise left
 * to the Presenter.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Mom2WinPresenter;
using Mom2Win.Properties;
using System.Threading;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : NavigationWindow, IMainView
    {
        /// <summary>
        /// Created in the constructor with this window as its view, then handed to the message box,
        /// every page and every sub window, so they all share one presenter.
        /// </summary>
        private Presenter _presenter;
        private Page _startPage;
        private Page _fetchDataPage;
        private Page _settingsPage;
        private Page _calibrationPage;
        private Page _mainMenu;
        /// <summary>
        /// Set right after InitializeComponent. showMom2MessageBox uses it whenever it is non-null
        /// and falls back to the system MessageBox otherwise. OnClosing checks its IsVisible to
        /// block closing.
        /// </summary>
        private Mom2WinMessageBox _messageBox;
        private static readonly object dialogLocker = new Object(); //En låsvariabel för att undvika parallel åtkomst genom showMom2MessageBox-metoden

        public MainWindow()
        {
            // Built first so that the message box and pages created below, which all take it, have
            // a presenter to receive.
            _presenter = new Presenter(this);
            InitializeComponent();
            _messageBox = new Mom2WinMessageBox(this, _presenter);
            // init runs before recreatePages, so pages such as StartPage, which reads
            // _presenter.dataHolder in its constructor, are built against an initialised
            // presenter.
            _presenter.init();
            recreatePages();
            // Subscribed before the first Navigate, so the size handler also runs for the start
            // page.
            MainWindowFrame.NavigationService.Navigated += new NavigatedEventHandler(NavigationService_NavigationProgress);
            MainWindowFrame.NavigationService.Navigate(_startPage);
            MainMenuFrame.NavigationService.Navigate(_mainMenu);
        }

        /// <summary>
        /// Builds a new instance of each page, all sharing this window and the presenter. The
        /// previous instances are replaced, so anything held inside an old page is dropped. Used at
        /// construction and by refreshAllWindows.
        /// </summary>
        private void recreatePages()
        {
            _startPage = new StartPage(this, _presenter);
            _fetchDataPage = new FetchDataPage(this, _presenter);
            _settingsPage = new UserSettingsPage(this, _presenter);
            _calibrationPage = new CalibrationPage(this, _presenter);
            _mainMenu = new MenuPage(this, _presenter);
        }

        /// <summary>
        /// Runs after each navigation of the content frame and sizes the window to the page. Height
        /// is the page height plus a fixed 60, so a 400-high page gives a 460-high window, and
        /// width equals the page width. The cast relies on this frame only ever being sent Page
        /// objects, as every Navigate call here does.
        /// </summary>
        private void NavigationService_NavigationProgress(object sender, NavigationEventArgs evArgs)
        {
            Page content = (Page)evArgs.Content;
            this.Height = content.Height + 60;
            this.Width = content.Width;
        }

        /// <summary>
        /// Setting this replaces only this window's reference; the pages and message box keep the
        /// presenter they were built with.
        /// </summary>
        public Presenter presenter
        {
            get { return _presenter; }
            set { this._presenter = value; }
        }

        //Page selections
        public void StartPage_Selected(object sender, RoutedEventArgs e)
        {
            // These menu handlers do not navigate themselves. They ask the presenter, which
            // decides what to show and can call back into the select…Page methods below.
            _presenter.bringUpStartPage();
        }
        public void FetchDataPage_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.bringUpFetchDataPage();
        }
        public void UserSettingsPage_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.bringUpUserSettingsPage();;
        }
        public void CalibrationPage_Selected(object sender, RoutedEventArgs e)
        {
            _presenter.bringUpCalibrationPage();
        }

        //Exit operation
        public void ExitApp()
        {
            // Unlike exitApplication, this goes through Close and therefore through OnClosing,
            // with its open-dialog checks and the presenter's decision.
            this.Close();
        }

        public string mom2WinSoftwareVersion()
        {
            // Reads the executing assembly's version and formats it with its dot-separated parts,
            // for example 1.2.0.0.
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return version;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs evArg)
        {
            // Closing is cancelled while the custom message box, a save-file dialog or the
            // resistance progress window is open. The last two flags are tracked by the presenter;
            // showMeasureResistanceProgressWindow sets the progress one.
            if (_messageBox.IsVisible || _presenter.SaveFileDialogIsOpen || _presenter.MeasureResistanceProgressWindowIsOpen)
            {
                evArg.Cancel = true;
            }
            else 
            {
                // The presenter decides. True shuts down the whole application, which closes the
                // sub windows as well; false keeps this window open by cancelling the event.
                bool shutdown = _presenter.closeApplication();
                if (shutdown == true)
                    System.Windows.Application.Current.Shutdown();
                else
                    evArg.Cancel = true;
            }
        }

        /// <summary>
        /// Shows a dialog with OK or, when showCancelButton is set, OK and Cancel. When _messageBox
        /// exists, its show method supplies the result. Otherwise the system MessageBox is used,
        /// and only an OK answer returns true, so Cancel or closing the dialog gives false.
        /// </summary>
        private bool showMom2MessageBox(String title, String msg, bool showCancelButton)
        {
                // The lock object is static, so calls are serialised across every MainWindow
                // instance, not just this one.
                lock (dialogLocker)
                    if (_messageBox != null)
                    {
                        return _messageBox.show(title, msg, showCancelButton);
                    }
                    else
                    {
                        MessageBoxButton mbb = MessageBoxButton.OK;
                        if (showCancelButton)
                            mbb = MessageBoxButton.OKCancel;

                        // MessageBox.Show takes the message text first and the caption second.
                        MessageBoxResult res = MessageBox.Show(msg, title, mbb);

                        if (res == MessageBoxResult.OK)
                            return true;
                        else
                            return false;
                    }
        }

        //Implementation of IMainView
        public void selectStartPage()
        {
            // Width is set here as well as in the Navigated handler; height is left to that
            // handler. The same pattern holds for the three select methods below.
            MainWindowFrame.NavigationService.Navigate(_startPage);
            this.Width = _startPage.Width;
        }

        public void selectFetchDataPage()
        {
            MainWindowFrame.NavigationService.Navigate(_fetchDataPage);
            this.Width = _fetchDataPage.Width;
        }

        public void selectUserSettingsPage()
        {
            MainWindowFrame.NavigationService.Navigate(_settingsPage);
            this.Width = _settingsPage.Width;
        }

        public void selectCalibrationPage()
        {
            MainWindowFrame.NavigationService.Navigate(_calibrationPage);
            this.Width = _calibrationPage.Width;
        }

        public void showDataWindow()
        {
            // initSettings runs on every call before Show. This differs from
            // showTableOfMeasurements, which only positions and activates.
            TableOfMeasurements table = TableOfMeasurements.Instance(this, _presenter);
            table.initSettings();
            table.Show();
        }

        public void showLoggingWindow()
        {
            // NaN for both coordinates means no position is applied. A position is only used when
            // both values are numbers, which is how reloadSubWindows restores a window where it
            // was.
            showLoggingWindow(Double.NaN, Double.NaN);
        }

        private void showLoggingWindow(Double left, Double top)
        {
            LogWindow logWindow = LogWindow.Instance(this, _presenter);
            if (!Double.IsNaN(left) && !Double.IsNaN(top))
            {
                logWindow.Left = left;
                logWindow.Top = top;
            }
            logWindow.Show();
            logWindow.Activate();
        }

        private void showTableOfMeasurements(Double left, Double top)
        {
            TableOfMeasurements table = TableOfMeasurements.Instance(this, _presenter);
            if (!Double.IsNaN(left) && !Double.IsNaN(top))
            {
                table.Left = left;
                table.Top = top;
            }
            table.Show();
            table.Activate();
        }

        public void showCalibrationReportWindow()
        {
            CalibrationReportWindow calibReportWin = CalibrationReportWindow.Instance(this, _presenter);
            calibReportWin.Show();
            calibReportWin.Activate();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the delegate synchronously on the window's UI thread. Callers on
        /// another thread can therefore use this, and they wait until the window has been shown or
        /// closed.
        /// </summary>
        public void showMeasureResistanceProgressWindow(bool show)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(
            delegate
            {
                MeasureResistanceProgressWindow progresswindow = MeasureResistanceProgressWindow.Instance(this, _presenter);
                // The detailed layout is 600×360 with rows of 53, 208 and 53 (314 in total) and
                // the details grid visible. The compact layout is 250×120 with the middle row
                // collapsed to 0 and the details hidden.
                if (_presenter.showMeasureResistanceDetails())
                {
                    progresswindow.Height = 360;
                    progresswindow.Width = 600;
                    progresswindow.FirstRow.Height = new GridLength(53);
                    progresswindow.SecondRow.Height = new GridLength(208);
                    progresswindow.ThirdRow.Height = new GridLength(53);
                    progresswindow.DetailsGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    progresswindow.Height = 120;
                    progresswindow.Width = 250;
                    progresswindow.SecondRow.Height = new GridLength(0);
                    progresswindow.DetailsGrid.Visibility = Visibility.Collapsed;
                }

                // The presenter's open flag is kept in step with the window, because OnClosing
                // reads it to refuse closing while the window is shown.
                if (show)
                {
                    progresswindow.Show();
                    progresswindow.Activate();
                    _presenter.MeasureResistanceProgressWindowIsOpen = true;
                }
                else
                {
                    progresswindow.Close();
                    _presenter.MeasureResistanceProgressWindowIsOpen = false;
                }

            }));
        }


        /// <summary>
        /// Both keys are looked up in Strings for the thread's current UI culture. The result is
        /// whatever showMom2MessageBox returns with a Cancel button offered.
        /// </summary>
        private bool showConfirmation(String resTitle, String resMessage)
        {
            String titel = Mom2Win.Properties.Strings.ResourceManager.GetString(resTitle);
            String message = Mom2Win.Properties.Strings.ResourceManager.GetString(resMessage);
            return showMom2MessageBox(titel, message, true); 
        }

        /// <summary>
        /// Each confirm method pairs a …Title key with a …Message key and returns the user's choice
        /// to the presenter.
        /// </summary>
        public bool confirmCancelCalibration()
        {
            return showConfirmation("ConfirmCancelCalibrationTitle", "ConfirmCancelCalibrationMessage");
        }

        public bool confirmExitApplication()
        {
            return showConfirmation("ConfirmExitApplicationTitle", "ConfirmExitApplicationMessage");
        }

        public bool confirmDeleteAllData()
        {
            return showConfirmation("ConfirmDeleteAllDataTitle", "ConfirmDeleteAllDataMessage");
        }

        public bool confirmSaveToFile()
        {
            return showConfirmation("ConfirmSaveToFileTitle", "ConfirmSaveToFileMessage");
        }
        
        public void showProgramSettingsWindow()
        {
            showProgramSettingsWindow(Double.NaN, Double.NaN);
        }


        /// <summary>
        /// Same pattern as the other positioned sub windows: get the instance, apply the position
        /// only when both coordinates are numbers, then show and bring it to the front.
        /// </summary>
        private void showProgramSettingsWindow(Double left, Double top)
        {
            ProgramSettingsWindow progSettingsWin = ProgramSettingsWindow.Instance(this, this.presenter);
            if (!Double.IsNaN(left) && !Double.IsNaN(top))
            {
                progSettingsWin.Left = left;
                progSettingsWin.Top = top;
            }
            progSettingsWin.Show();
            progSettingsWin.Activate();
        }

        public void showFactorySettingsWindow()
        {
            showFactorySettingsWindow(Double.NaN, Double.NaN);
        }

        private void showFactorySettingsWindow(Double left, Double top)
        {
            FactorySettingsWindow factorySettingsWin = FactorySettingsWindow.Instance(this, this.presenter);
            if (!Double.IsNaN(left) && !Double.IsNaN(top))
            {
                factorySettingsWin.Left = left;
                factorySettingsWin.Top = top;
            }
            factorySettingsWin.Show();
            factorySettingsWin.Activate();
        }

        public void exitApplication()
        {
            // Shuts the application down directly, without going through this window's Close.
            System.Windows.Application.Current.Shutdown();
        }

        //if param is required - add it as a parameter and also as a parameter in Mom2Resourses
        //example: showMessage("resPostKeyTitle", "resPostKeyMessage","param1", "param2");
        private void showMessage(string resTitle, string resMessage, string param1 = "", string param2 = "")
        {
            // ResourceManager.GetString resolves the key for the thread's current UI culture,
            // which getStringFromResources and getResourceManager set from the program settings.
            String titel = Mom2Win.Properties.Strings.ResourceManager.GetString(resTitle);
            String message = Mom2Win.Properties.Strings.ResourceManager.GetString(resMessage);
            if (!(param1.Equals("")) || !(param2.Equals("")))
                message = String.Format(message, param1, param2);

            showMom2MessageBox(titel, message, false);
        }


        public void showVoltageOverflowMessage()
        {
            showMessage("VoltageOverflowTitle", "VoltageOverflowMessage");
           
        }

        public void showVoltageOverflowDuringResistanceMeasurementMessage()
        {
            showMessage("VoltageOverflowTitle", "VoltageOverflowAtResistanceMeasureMessage");

        }


        public void showChargingMessage()
        {
            showMessage("ChargingTitle", "ChargingMessage");
        }

        public void showCurrentOverflowMessage()
        {
            showMessage("CurrentOverflowTitle", "CurrentOverflowMessage");
           
        }
        /// <summary>
        /// The path is passed as param1 and so fills {0} of the message.
        /// </summary>
        public void showUnhandledExceptionMessage(string path)
        {
            showMessage("UnhandledExceptionTitle", "UnhandledExceptionMessage", path);
        }

        public void showUnhandledUIExceptionMessage(string path)
        {
            showMessage("UnhandledUIExceptionTitle", "UnhandledUIExceptionMessage", path);
        }

        public void showBrokenConnectionMessage()
        {
            showMessage("BrokenConnectionTitle", "BrokenConnectionMessage");
        }

        public void showInvalidSerialNumberMessage()
        {
            showMessage("InvalidSerialNumberTitle", "InvalidSerialNumberMessage");
        }

        public void showReadMeasurementDataFailedMessage()
        {
            showMessage("ReadMeasurementDataFailedTitle", "ReadMeasurementDataFailedMessage");
        }

        public void showDeleteMeasurementDataFailedMessage()
        {
            showMessage("DeleteMeasurementDataFailedTitle", "DeleteMeasurementDataFailedMessage");
        }

        public void showWriteUserSettingsFailedMessage()
        {
            showMessage("WriteUserSettingsFailedTitle", "WriteUserSettingsFailedMessage");
        }

        public void showWriteCalibrationFactorFailureMessage()
        {
            showMessage("WriteCalibrationFactorFailureTitle", "WriteCalibrationFactorFailureMessage");
        }

        public void showWriteCalibrationTimeFailureMessage()
        {
            showMessage("WriteCalibrationTimeFailureTitle", "WriteCalibrationTimeFailureMessage");
        }


        public void showVoltageFactorErrorMessage(string factor)
        {
            showMessage("VoltageFactorOutOfRangeTitle", "VoltageFactorOutOfRangeMessage", factor);
        }

        public void showMeasuredZeroVoltageMessage()
        {
            showMessage("MeasuredVoltageZeroTitle", "MeasuredVoltageZeroMessage");
        }

        public void showResistanceFactorErrorMessage(string factor)
        {
            showMessage("ResistanceFactorOutOfRangeTitle", "ResistanceVoltageFactorOutOfRangeMessage", factor);
        }

        public void showReadTimeFailureMessage()
        {
            showMessage("ReadTimeFailureTitle", "ReadTimeFailureMessage");
        }

        public void showWriteTimeFailureMessage()
        {
            showMessage("WriteTimeFailureTitle", "WriteTimeFailureMessage");
        }

        public void showChangeLanguageFailureMessage(string lang)
        {
            showMessage("ChangeLanguageFailureTitle", "ChangeLanguageFailureMessage", lang);
        }

        public void showHardwareErrorMemoryMessage()
        {
            showMessage("HWerrorMemoryTitle", "HWerrorMemoryMessage");
        }

        public void showHardwareErrorRTCMessage()
        {
            showMessage("HWerrorRTCTitle", "HwerrorRTCMessage");
        }

        public void showNegativeVoltageErrorMessage()
        {
            showMessage("NegativeVoltageErrorTitle", "NegativeVoltageErrorMessage");
        }

        public void showAbout(string version)
        {
           showMessage("AboutTitle", "AboutMessage", version);
        }

        public void showFailedReachCurrentVoltageLimit()
        {
            showMessage("FailedReachingCurrentVoltageTitle", "FailedReachingCurrentVoltageMessage");
        }

        public void showMissingManualMessage()
        {
            showMessage("OpenMaualFailMissingDocumentTitle", "OpenMaualFailMissingDocumentMessage");
        }

        public void showMissingPDFreaderMessage(string documentPath)
        {
            showMessage("OpenManualFailNoReaderTitle", "OpenManualFailNoReaderMessage", documentPath);
        }

        public void showCorruptMsgFromMom2Message()
        {
            showMessage("ReceivedCorruptMessageFromMom2Title", "ReceivedCorruptMessageFromMom2Message");
        }
        /// <summary>
        /// Constructed fresh on every call rather than through an Instance method, so each call
        /// opens its own window.
        /// </summary>
        public void showDeleteStatusWindow()
        {
            DeleteStatusWindow deleteStatusWindow = new DeleteStatusWindow(this, _presenter);
            deleteStatusWindow.Show();
            deleteStatusWindow.Activate();
        }
        public void refreshAllWindows()
        {
            // Reload all pages ...
            recreatePages();
            // The content frame is moved to the new start page, which also drops the old page
            // instances from view.
            MainWindowFrame.NavigationService.Navigate(_startPage);

            // Sub windows
            reloadSubWindows();

            // Main menu
            MainMenuFrame.NavigationService.Navigate(_mainMenu); //must be last to avoid error
        }

        /// <summary>
        /// Handles five sub windows in turn. Each is fetched through Instance and closed whether
        /// visible or not. A visible one has its position saved first and is then reopened at that
        /// position. Because ProgramSettingsWindow clears its cached instance in OnClosing, the
        /// reopen call builds a new window.
        /// </summary>
        private void reloadSubWindows()
        {
            //ProgramSettingsWindow
            ProgramSettingsWindow ProgSettingsWin = ProgramSettingsWindow.Instance(this, _presenter);
            if (ProgSettingsWin.IsVisible)
            {
                Double left = ProgSettingsWin.Left;
                Double top = ProgSettingsWin.Top;
                ProgSettingsWin.Close();
                showProgramSettingsWindow(left, top);
            }
            else
            {
                // A hidden window is still closed, so its cached instance is discarded and the
                // next Instance call starts from a newly built window. If no window existed,
                // Instance creates one here just to close it.
                ProgSettingsWin.Close();
            }

            //FactorySettingsWindow
            FactorySettingsWindow FactorySettingsWin = FactorySettingsWindow.Instance(this, _presenter);
            if (FactorySettingsWin.IsVisible)
            {
                Double left = FactorySettingsWin.Left;
                Double top = FactorySettingsWin.Top;
                FactorySettingsWin.Close();
                showFactorySettingsWindow(left, top);
            }
            else
            {
                FactorySettingsWin.Close();
            }


            //HelpBrowser
            HelpWindow helpWin = HelpWindow.Instance(this, _presenter);
            if (helpWin.IsVisible)
            {
                Double left = helpWin.Left;
                Double top = helpWin.Top;
                helpWin.Close();
                showHelpBrowser(left, top);
            }
            else
            {
                helpWin.Close();
            }

            //Logging window
            LogWindow logWin = LogWindow.Instance(this, _presenter);
            if (logWin.IsVisible)
            {
                Double left = logWin.Left;
                Double top = logWin.Top;
                logWin.Close();
                showLoggingWindow(left, top);
            }
            else
            {
                logWin.Close();
            }

            //TableOfMesaurements
            TableOfMeasurements tab = TableOfMeasurements.Instance(this, _presenter);
            if (tab.IsVisible)
            {
                Double left = tab.Left;
                Double top = tab.Top;
                tab.Close();
                showTableOfMeasurements(left, top);
            }
            else
            {
                tab.Close();
            }


        }



        public void showHelpBrowser()
        {
            showHelpBrowser(Double.NaN, Double.NaN);
        }

        /// <summary>
        /// loadPage runs on every call before Show. Unlike the other sub windows, this one is not
        /// activated.
        /// </summary>
        private void showHelpBrowser(double left, double top)
        {
            HelpWindow helpWin = HelpWindow.Instance(this, _presenter);
            if (!Double.IsNaN(left) && !Double.IsNaN(top))
            {
                helpWin.Left = left;
                helpWin.Top = top;
            }
            helpWin.loadPage();
            helpWin.Show();
        }

        public String getStringFromResources(String stringCode)
        {
            // Sets the thread's UI culture from the program settings before the lookup, so the
            // string comes in the selected culture. The culture stays set on the thread for later
            // lookups, including those in showMessage.
            Thread.CurrentThread.CurrentUICulture = _presenter.dataHolder.ProgramSettings.CurrentCulture;
            String result = Strings.ResourceManager.GetString(stringCode);
            return result;
        }

        public System.Resources.ResourceManager getResourceManager()
        {
            // Callers get the shared manager. Their own lookups follow the thread culture set
            // here, as long as nothing changes it in between.
            Thread.CurrentThread.CurrentUICulture = _presenter.dataHolder.ProgramSettings.CurrentCulture;
            return Mom2Win.Properties.Strings.ResourceManager;
        }

        public void changeCursor(String cursor)
        {
            // The match ignores case through ToUpper, so "wait" and "Wait" also give the wait
            // cursor; every other value gives the arrow.
            switch (cursor.ToUpper())
            {
                case "WAIT":
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    break;
                default: // ("ARROW")
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    break;
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 asks the presenter to open the documentation; ProgramSettingsWindow does the
            // same.
            if (e.Key == Key.F1)
                _presenter.showDocumentation();
        }
    };
}
