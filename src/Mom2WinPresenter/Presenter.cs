/*
 * Connects a main view to a serially attached instrument through a model. View requests become
 * model calls, and the results are written into a shared DataHolder whose properties the windows
 * bind to. The model reports connection status, communication log lines, download and delete
 * progress, and resistance-measurement progress through handlers, and these handlers update the
 * same DataHolder. Calibration reads and resistance measurements run on background threads. Nearly
 * every entry point catches exceptions and passes them to handleRemainingExceptions, which either
 * shows a message or logs to a file and exits. The constructor prepares settings; init must then
 * be called to register the model handlers and connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using IMom2WinModel;
using System.Diagnostics;
using System.Linq;

namespace Mom2WinPresenter
{
    /// <summary>
    /// The concrete presenter for IMainView. View and Model are used throughout but are not
    /// declared in this class, so they come from the generic base class.
    /// </summary>
    public class Presenter : Presenter<IMainView>
    {
        /// <summary>
        /// Records which page the main view shows. Only CALIB_PAGE is ever tested, in
        /// updateCalibrationPage, to decide whether the calibration factors should be reloaded
        /// after a connection.
        /// </summary>
        public enum CurrentPage { START_PAGE, MEAS_PAGE, USETT_PAGE, CALIB_PAGE };

        /// <summary>
        /// Binding state shared by all windows. It is written from calls triggered on the UI thread
        /// and also from the background threads started for calibration reads and resistance
        /// measurements.
        /// </summary>
        public DataHolder dataHolder;

        /// <summary>
        /// Set just before the view is told to exit after a fatal error. closeApplication then
        /// skips the exit confirmation.
        /// </summary>
        private bool forcedExit = false;
        /// <summary>
        /// Set once closing has been confirmed. askIfSaveToFile then returns false, so no save
        /// prompt appears while the application shuts down.
        /// </summary>
        private bool shutDownHasStarted = false;
        /// <summary>
        /// Cleared after a new download is started and set after a save that did not throw;
        /// askIfSaveToFile reads it. Because it is static, every Presenter instance shares it.
        /// </summary>
        private static bool measurementTableSavedToFile = false;

        private CurrentPage currentPage;
        /// <summary>
        /// True only while changeLanguage runs View.refreshAllWindows, so that askIfSaveToFile
        /// returns false for any prompt raised while the windows are rebuilt.
        /// </summary>
        private bool ongoingWindowRecreations = false;
        /// <summary>
        /// Only stored here and exposed through SaveFileDialogIsOpen; no presenter method reads it.
        /// </summary>
        private bool saveFileDialogIsOpen = false;
        /// <summary>
        /// Only stored here and exposed through MeasureResistanceProgressWindowIsOpen; the
        /// presenter logic itself never consults it.
        /// </summary>
        private bool measureResistanceProgressWindowIsOpen = false;

        /// <summary>
        /// A static lock that lets only one initCalibrationData run at a time across all threads
        /// and instances, so two reads of the calibration factors do not interleave their writes to
        /// the DataHolder.
        /// </summary>
        private static readonly object initCalibrationThreadLocker = new object();

        /// <summary>
        /// Buffer for records arriving during a download. It is created on the Startup event,
        /// appended to on Reading, and sorted into MeasurementsList on Finished. It is set to null
        /// only when it held records.
        /// </summary>
        private List<MsrItem> localMsrList;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="view"></param>
        public Presenter(IMainView view) : base(view)
        {
            try
            {
                dataHolder = new DataHolder();

                // initSettings returns the stored port name. connect uses this name unless a scan
                // is forced or the name is null or empty.
                dataHolder.ProgramSettings.SelectedComPort = Model.initSettings();

                // The factory settings entry is shown or collapsed once, at construction,
                // according to the model's answer.
                if (Model.allowFactorySettings())
                {
                    dataHolder.ProgramSettings.FactorySettingEnabled = Visibility.Visible;
                }
                else
                {
                    dataHolder.ProgramSettings.FactorySettingEnabled = Visibility.Collapsed;
                }

                dataHolder.Calibration.CalibrationPageVisible = Visibility.Visible;
            }

            catch (Exception e)
            {
                // Constructor failures go through the same selector as everything else; for an
                // exception that is not a Mom2WinException, that means logging, a message and an
                // exit request.
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Presenter()
        {
            // The finalizer also runs cleanUp, so Model.cleanUp can be reached both from
            // closeApplication and from finalization of the presenter.
            cleanUp();
        }

        /// <summary>
        /// Initializationmethod
        /// </summary>
        public void init()
        {
            try
            {
                // The handlers are assigned before connecting, so status and log events raised
                // while connecting are already received and reflected in the DataHolder.
                Model.ConnectionEvent = new ConnectionStatusEventHandler(handleConnectionStatusEvent);
                Model.CommunicationLogEvent = new CommunicationLogEventHandler(handleCommunicationLogEvent);

                // init always asks for a port scan (forceScan true) instead of using the stored
                // port name.
                connect(true);            // try to connect to MOM2
                // new CultureInfo on a stored language name that is not a valid culture throws
                // CultureNotFoundException, which the first catch handles.
                setInitialLanguage();
            }
            catch (CultureNotFoundException e)
            {
                String invalidCultureName = e.InvalidCultureName;
                View.showChangeLanguageFailureMessage(invalidCultureName);

                // The stored language is replaced by en-US, so the next start loads a valid
                // culture. The current UI culture is not changed here.
                Model.setLastSelectedLanguage("en-US");
            }
            catch (Exception ex)
            {
                handleRemainingExceptions(ex);
            }
        }

        /// <summary>
        /// Method that tells the main GUI to change page and bring up the start page
        /// </summary>
        public void bringUpStartPage()
        {
            View.selectStartPage();
            currentPage = CurrentPage.START_PAGE;
            // The go-to-start-page menu item is hidden only on the start page; each other bringUp
            // method makes it visible again.
            dataHolder.GoToStartPageMenuItemVisible = Visibility.Collapsed;
        }

        /// <summary>
        /// Method that tells the main GUI to change page and bring up the fetch data page
        /// </summary>
        public void bringUpFetchDataPage()
        {
            View.selectFetchDataPage();
            currentPage = CurrentPage.MEAS_PAGE;
            dataHolder.GoToStartPageMenuItemVisible = Visibility.Visible;
        }

        /// <summary>
        /// Method that tells the main GUI to change page and bring up the User settings page
        /// </summary>
        public void bringUpUserSettingsPage()
        {
            List<Hashtable> userSettingsList = dataHolder.UserSettings.UserSettings;
            // initUserSettingsTable works on the list by reference. The result is written back, so
            // the DataHolder holds whatever list the model produced, even a new one.
            Model.initUserSettingsTable(ref userSettingsList);
            dataHolder.UserSettings.UserSettings = userSettingsList;

            View.selectUserSettingsPage();

            // userSettingsUserChanged initializes the table again and then copies the selected
            // user's values into the page fields.
            userSettingsUserChanged();

            currentPage = CurrentPage.USETT_PAGE;
            dataHolder.GoToStartPageMenuItemVisible = Visibility.Visible;
        }

        /// <summary>
        /// Method that opens the Logging window
        /// </summary>
        public void loggingWindowSelected()
        {
            View.showLoggingWindow();
        }

        /// <summary>
        /// Method that opens the calibration page
        /// </summary>
        public void bringUpCalibrationPage()
        {
            View.selectCalibrationPage();
            // Fields are cleared first. Factors are read on a worker thread only when connected;
            // otherwise the page stays empty until updateCalibrationPage loads them after a
            // connection.
            dataHolder.Calibration.emptyAllFields();
            if (Model.connStatus() == ConnectionStatus.connected)
            {
                ExceptionEventHandler evH = new ExceptionEventHandler(handleExceptionEvent);
                // The handler is built on the calling thread and passed to the worker, so
                // exceptions from the calibration read are reported through handleExceptionEvent
                // instead of ending the thread silently.
                new Thread(delegate() { initCalibrationData(evH); }) { Name = "InitCalibrationData" }.Start();
            }

            currentPage = CurrentPage.CALIB_PAGE;
            dataHolder.GoToStartPageMenuItemVisible = Visibility.Visible;
        }

        public void updateCalibrationPage()
        {
            // All three conditions must hold. Each non-connected status update resets
            // CalibrationFactorsInitialized to false, so after a reconnect this reread happens
            // once the calibration page is current.
            if ((Model.connStatus() == ConnectionStatus.connected) &&
                (!dataHolder.Calibration.CalibrationFactorsInitialized) &&
                (currentPage == CurrentPage.CALIB_PAGE))
            {
                ExceptionEventHandler evH = new ExceptionEventHandler(handleExceptionEvent);
                new Thread(delegate() { initCalibrationData(evH); }) { Name = "UpdateCalibrationData" }.Start();
            }
        }

        /// <summary>
        /// Method called from application main view when it is about to close
        /// </summary>
        /// <returns>bool result: true = application will close, false application will not close</returns>
        public bool closeApplication()
        {
            // After a fatal error, forcedExit skips the confirmation. Returning false tells the
            // caller that closing was declined and the window should stay open.
            if (forcedExit || View.confirmExitApplication())
            {
                shutDownHasStarted = true;
                cleanUp();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cleans up when the application has been closed
        /// </summary>
        public void cleanUp()
        {
            try
            {
                // A failure during model clean-up is routed like any other exception; for a
                // non-model exception that logs and requests an exit again.
                Model.cleanUp();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Tells the main view to open a browser and show the meggerhome web page
        /// </summary>
        public void showDallenoHomePage()
        {
            // No address is passed; the view decides what to open.
            View.showHelpBrowser();
        }

        /// <summary>
        /// Tells the main view to open the manual
        /// </summary>
        public void showDocumentation()
        {
            string documentationPath = "";
            try
            {
                // An empty or whitespace result means no PDF was found in any of the culture
                // folders searched.
                documentationPath = getPathToDocumentation();

                if (string.IsNullOrWhiteSpace(documentationPath))
                {
                    View.showMissingManualMessage();
                    return;
                }

                string pdfReaderReference = View.getStringFromResources("PageReferenceInManual");

                string pdfReaderExcecutablePath = "";
                // The reader path comes back through the out parameter. The boolean return only
                // decides whether a page-opening argument is added.
                bool pdfReaderIsAcrobat = Model.getPDFreaderExcecutablePath(out pdfReaderExcecutablePath);
                if (string.IsNullOrWhiteSpace(pdfReaderExcecutablePath))
                {
                    View.showMissingPDFreaderMessage(documentationPath);
                    return;
                }

                // Open PDF file with the PDF reader
                string parameters = "\"" + documentationPath + "\"";
                // When the flag is set, the arguments become /A "Page=<reference>" "<path>", where
                // the reference is a resource string. Otherwise only the quoted path is passed.
                if (pdfReaderIsAcrobat)
                {
                    parameters = "/A \"Page=" + pdfReaderReference + "\" \"" + documentationPath + "\"";
                }

                // Any failure to start the reader lands in the catch below. The catch logs the
                // error with the communication dump and shows the same missing-reader message.
                Process.Start(new ProcessStartInfo(pdfReaderExcecutablePath, parameters));
            }
            catch (Exception e)
            {
                errorLogToFile(e.ToString());
                View.showMissingPDFreaderMessage(documentationPath);
            }
        }

        /// <summary>
        /// Method that find the path to the MOM2 documentation that will be used
        /// </summary>
        /// <returns>string path</returns>
        private string getPathToDocumentation()
        {
            CultureInfo newCulture = Thread.CurrentThread.CurrentUICulture;
            string culture = newCulture.ToString();
            // Searches <current directory>\<UI culture name>; for example, UI culture de-DE gives
            // ...\de-DE. The first PDF in the order Directory.GetFiles returns is used.
            string path2Doc = Environment.CurrentDirectory + "\\" + culture;

            if (Directory.Exists(path2Doc))
            {
                string[] pdfFiles = Directory.GetFiles(path2Doc, "*.pdf");
                if (pdfFiles.Count() > 0)
                {
                    return pdfFiles[0];
                }
            }

            // Use the documentation in english as default if no documentation on the given language or cultures are present
            // But, assume english culture en-US and English language has the same documentation.
            path2Doc = Environment.CurrentDirectory + "\\en";
            // Fallback order: ...\en is searched if that folder exists, even when it holds no PDF.
            // ...\en-US is tried only when ...\en does not exist at all.
            if (Directory.Exists(path2Doc))
            {
                string[] pdfFiles = Directory.GetFiles(path2Doc, "*.pdf");
                if (pdfFiles.Count() > 0)
                {
                    return pdfFiles[0];
                }
            }
            else
            {
                path2Doc = Environment.CurrentDirectory + "\\en-US";
                if (Directory.Exists(path2Doc))
                {
                    string[] pdfFiles = Directory.GetFiles(path2Doc, "*.pdf");
                    if (pdfFiles.Count() > 0)
                    {
                        return pdfFiles[0];
                    }
                }
            }

            // An empty string tells showDocumentation that no manual was found.
            return "";
        }

        /// <summary>
        /// Method that tells the main view to open an Window showing the application version
        /// </summary>
        public void showAbout()
        {
            try
            {
                string mom2WinVersion = View.mom2WinSoftwareVersion();
                // The version string from the view is decoded by the model. A
                // DecodingVersionNumberException is logged, and the About window then shows
                // "error" instead of the version.
                string formattedVersion = Model.decodeMom2WinVersion(mom2WinVersion);
                View.showAbout(formattedVersion);
            }
            catch (DecodingVersionNumberException e)
            {
                string exceptionInfo = e.ToString();
                errorLogToFile(exceptionInfo);
                View.showAbout("error");
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method the control the activation state of the different windows 
        /// </summary>
        /// <param name="enable"></param>
        public void enableMainWindow(bool enable)
        {
            try
            {
                // The menu, the start page and the connection-independent windows follow enable
                // directly.
                dataHolder.MainMenuEnabled = enable;
                dataHolder.StartPageEnabled = enable;

                enableConnectionIndependentDialogs(enable);

                // Connection-dependent windows are enabled only when the instrument is also
                // connected, so enable=true while disconnected still leaves them disabled.
                if (Model.connStatus() != ConnectionStatus.connected)
                {
                    enable = false;
                }
                enableConnectionDependentDialogs(enable);
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method specifying the models that should be able to interact with MOM2
        /// The following types exists: start page, measurement page, user settings page and calibration page
        /// </summary>
        /// <param name="enable"></param>
        private void enableConnectionDependentDialogs(bool enable)
        {
            try
            {
                // Called both from enableMainWindow and from each connection status change.
                // Factory settings and the log window switch together with the user settings,
                // fetch data and calibration pages.
                dataHolder.UserSettings.UserSettingsPageEnabled = enable;

                dataHolder.Measurements.FetchDataPageEnabled = enable;

                dataHolder.Calibration.CalibrationPageEnabled = enable;

                dataHolder.FactorySettings.EnableFactorySettingsWindow = enable;

                dataHolder.LogWindowEnabled = enable;

            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method to change the state of the dialogs that do not depend on the connection to MOM2
        /// </summary>
        /// <param name="enable"></param>
        private void enableConnectionIndependentDialogs(bool enable)
        {
            try
            {
                // These windows remain usable without an instrument, so they are switched only by
                // enableMainWindow and not by connection events.
                dataHolder.ProgramSettings.ProgramSettingsWindowEnabled = enable;

                dataHolder.Measurements.TableOfMeasurementsWindowEnabled = enable;

                dataHolder.HelpWindowEnabled = enable;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method for changing the language of the main windows text.
        /// </summary>
        /// <param name="ci"></param>
        private void setLanguage(CultureInfo ci)
        {
            try
            {
                // Only the calling thread's UI culture is changed. The same CultureInfo is stored
                // in the DataHolder.
                Thread.CurrentThread.CurrentUICulture = ci;
                dataHolder.ProgramSettings.CurrentCulture = ci;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }
        /// <summary>
        /// Method which is used to change language in the program
        /// Is triggered from pressing a language radio button from the menu
        /// </summary>
        /// <param name="lang"></param>
        public void changeLanguage(string lang)
        {
            try
            {
                try
                {
                    // An unknown name throws CultureNotFoundException. The failure is then shown
                    // and en-US is applied, but the stored last-selected language is left
                    // unchanged because setLastSelectedLanguage runs only on success.
                    CultureInfo ci = new CultureInfo(lang);
                    setLanguage(ci);
                    Model.setLastSelectedLanguage(lang);
                    // The status texts are rebuilt so that they are read from the resources of the
                    // new language.
                    updateConnectionStatusText();
                }
                catch (CultureNotFoundException)
                {
                    View.showChangeLanguageFailureMessage(lang);
                    CultureInfo ci = new CultureInfo("en-US");
                    setLanguage(ci);
                }
                catch (Exception e)
                {
                    handleRemainingExceptions(e);
                }

            }
            finally
            {
                // This runs whether or not the change succeeded, so the windows are always redrawn
                // in whatever culture is now set. The flag suppresses save prompts while the
                // windows are recreated.
                ongoingWindowRecreations = true;
                View.refreshAllWindows();
                ongoingWindowRecreations = false;
            }
        }

        public List<string> getAvailableLanguages()
        {
            try
            {
                List<string> langList = new List<string>();

                string curDir = Environment.CurrentDirectory;
                string[] directories = Directory.GetDirectories(curDir);
                // Matches a final path segment of 2 to 5 characters taken from word characters,
                // '|' and '-', for example ...\de or ...\en-US. The '|' inside the character class
                // is a literal character.
                Regex cNewLangRegEx = new Regex("\\\\(?<Lang>[\\w|-]{2,5})$");

                foreach (string dir in directories)
                {
                    Match match = cNewLangRegEx.Match(dir);
                    if (match.Success)
                    {
                        string newLang = match.Groups["Lang"].ToString();
                        // A folder counts as a language only if it contains at least one
                        // *.resources.dll file.
                        string[] filesInfo = Directory.GetFiles(dir, "*.resources.dll");
                        if (filesInfo.Count() > 0)
                        {
                            langList.Add(newLang);
                        }
                    }
                }
                // English variants collapse to one entry. en wins over en-GB and en-US, en-GB wins
                // over en-US, and en-US is added when none exists, so an English entry is always
                // offered. Example: folders de, en-GB and en-US give de and en-GB.
                if (langList.Contains("en"))
                {
                    if (langList.Contains("en-GB"))
                    {
                        langList.Remove("en-GB");
                    }
                    if (langList.Contains("en-US"))
                    {
                        langList.Remove("en-US");
                    }
                }
                else
                {
                    if (langList.Contains("en-GB"))
                    {
                        if (langList.Contains("en-US"))
                        {
                            langList.Remove("en-US");
                        }
                    }
                    else
                    {
                        if (!langList.Contains("en-US"))
                        {
                            langList.Add("en-US");
                        }
                    }
                }
                return langList;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
            // Reached only after an exception has been handled; an empty list is returned then.
            return new List<string>();
        }

        /// <summary>
        /// Sets the language last selected by the user, or the current UI culture if none is stored
        /// </summary>
        private void setInitialLanguage()
        {
            string lastSelectedLanguage = Model.getLastSelectedLanguage();
            // An empty or whitespace stored value falls back to the current UI culture. A stored
            // name that is not a valid culture throws, and init handles it.
            if (string.IsNullOrWhiteSpace(lastSelectedLanguage))
            {
                CultureInfo ci = CultureInfo.CurrentUICulture;
                setLanguage(ci);
            }
            else
            {
                CultureInfo ci = new CultureInfo(lastSelectedLanguage);
                setLanguage(ci);
            }
            // The connection texts are formatted again with resources of the chosen culture.
            updateConnectionStatusText();
        }

        /// <summary>
        /// Function that takes a two letter language and return the native string for the language
        /// If the language is not found the input parameter is returned
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        public string getNativeLanguageName(string lang)
        {
            try
            {
                CultureInfo nlang = new CultureInfo(lang);
                // Neutral cultures return their own native name, and specific cultures return
                // their parent's. For example, en-US gives the native name of en. Unknown names
                // come back unchanged.
                if (nlang.IsNeutralCulture)
                {
                    return nlang.NativeName;
                }
                else
                {
                    return nlang.Parent.NativeName;
                }
            }
            catch (CultureNotFoundException)
            {
                return lang;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
            return lang;
        }

        /// <summary>
        /// Writes the given string with a time stamp to a log file in the application path
        /// </summary>
        /// <param name="exceptionInfo"></param>
        private string errorLogToFile(string exceptionInfo, bool dumpCommunicationLog = true)
        {
            string filename = Model.errorLogFileWithPath();
            // Opens the model's error log path for appending (second argument true). The timestamp
            // uses the general "G" format of the current culture. The returned file name is what
            // callers show to the user.
            using (StreamWriter swErrLog = new StreamWriter(filename, true))
            {
                string exceptionTimeString = DateTime.Now.ToString("G");
                swErrLog.Write(exceptionTimeString);
                swErrLog.WriteLine(" Exception information:");
                swErrLog.WriteLine("==========================================");
                swErrLog.WriteLine(exceptionInfo);
                swErrLog.WriteLine("----------------------");
                // The whole communication log text is copied unless the caller passes false, which
                // handleInternalException does for corrupt-message errors.
                if (dumpCommunicationLog)
                {
                    swErrLog.WriteLine("MOM2 serial communication log:");
                    swErrLog.WriteLine("==============================");
                    swErrLog.WriteLine(dataHolder.Connection.LogWindowLogText);
                    swErrLog.WriteLine("----------------------");
                    swErrLog.WriteLine("");
                }
            }
            return filename;
        }

        /// <summary>
        /// Handles generic exceptions, print exception information to a errorlog and then exits
        /// </summary>
        /// <param name="ex"></param>
        private void handleGenericException(Exception ex)
        {
            // The fatal path: log with the communication dump, tell the user where the log is, set
            // forcedExit so closeApplication skips confirmation, then request the exit.
            string exceptionInformation = ex.ToString();
            String logFileName = errorLogToFile(exceptionInformation);
            View.showUnhandledExceptionMessage(logFileName);
            forcedExit = true;
            View.exitApplication();
        }

        /// <summary>
        /// Handles internal exceptions generated in the model
        /// </summary>
        /// <param name="ex"></param>
        private void handleInternalException(Mom2WinException ex)
        {
            string exceptionInformation = ex.ToString();

            // Timeouts and a closed port count as a lost link. The model disconnects before the
            // message is shown, TriggerText is set, and the application keeps running.
            if (ex is SendMessageWaitForAnswerTimeOutException
                || ex is SendMsgTimeoutException
                || ex is ComPortClosedException)
            {
                Model.disconnectFromMom2();
                View.showBrokenConnectionMessage();
                // Raise flag to for automatically opening the ProgramsettingsWindow
                dataHolder.TriggerText = "PopUpSettingsWindow";
            }

            else if (ex is ReadDataException)
            {
                View.showReadMeasurementDataFailedMessage();
                if (ex.Message.StartsWith("Timeout"))
                {
                    View.showBrokenConnectionMessage();
                    // Raise flag to for automatically opening the ProgramsettingsWindow
                    dataHolder.TriggerText = "PopUpSettingsWindow";
                }
            }
            else if (ex is DeleteDataException)
            {   View.showDeleteMeasurementDataFailedMessage();
                if (ex.Message.StartsWith("Timeout"))
                {
                    View.showBrokenConnectionMessage();
                    // Raise flag to for automatically opening the ProgramsettingsWindow
                    dataHolder.TriggerText = "PopUpSettingsWindow";
                }
            }
            else if (ex is MemoryErrorException)
            {
                View.showHardwareErrorMemoryMessage();
            }
            else if (ex is RealTimeClockErrorException)
            {
                View.showHardwareErrorRTCMessage();
            }
            else if (ex is NegativeVoltageException)
            {
                View.showNegativeVoltageErrorMessage();
            }
            else if (ex.Mom2CorruptMsg)
            {
                errorLogToFile(exceptionInformation, false);
                View.showCorruptMsgFromMom2Message();
            }
            else
            {
                // Any other model exception is fatal, handled the same way as a generic one.
                String logFileName = errorLogToFile(exceptionInformation);
                View.showUnhandledExceptionMessage(logFileName);
                forcedExit = true;
                View.exitApplication();
            }
        }

        /// <summary>
        /// Selector of exception handling
        /// </summary>
        /// <param name="ex"></param>
        private void handleRemainingExceptions(Exception ex)
        {
            // Model exceptions get the classified handling above; every other exception is treated
            // as fatal.
            if (ex is Mom2WinException)
            {
                handleInternalException((Mom2WinException)ex);
            }
            else
            {
                handleGenericException(ex);
            }
        }

        /// <summary>
        /// Public method to handle dispatcher unhandled exceptions
        /// </summary>
        /// <param name="ex"></param>
        public void handleDispatcherExceptions(Exception ex)
        {
            // Always fatal. Dispatcher exceptions skip the model-specific classification, even
            // when they are Mom2WinException.
            handleGenericException(ex);
        }

        /// <summary>
        /// Initiates the process of fetching all measurements in the MOM2 memory
        /// and sets the properties in the DataHolder for keeping track of the progress
        /// </summary>
        public void fetchAllMeasurements()
        {
            try
            {
                // The displayed list is replaced by an empty one before downloading. Records
                // collect in localMsrList through the event handler and replace this list on
                // Finished or, if any arrived, on Failed.
                dataHolder.Measurements.MeasurementsList = new List<MsrItem>();

                dataHolder.Measurements.WaitWhileDownloadingLabelText = View.getStringFromResources("WaitWhileDownloadingLabel");
                dataHolder.Measurements.DownloadingDataLabelVisibility = Visibility.Visible;

                dataHolder.Measurements.SaveMeasurementsToFileButtonEnabled = false;

                dataHolder.Measurements.DownloadProgress = 0.0;

                ReadAllMeasurementsEventHandler evH = new ReadAllMeasurementsEventHandler(handleReadAllMeasurementsEvent);

                // The model reports through handleReadAllMeasurementsEvent. The saved flag is
                // cleared after this call, so if the call throws, the previous flag stays as it
                // was.
                Model.fetchAllMeasurements(evH);
                measurementTableSavedToFile = false;

                View.showDataWindow();
            }
            catch (Exception ex)
            {
                handleRemainingExceptions(ex);
            }
        }

        /// <summary>
        /// Interrupt the fetching of measurements from the MOM2
        /// </summary>
        /// <returns>true if download was interrupted</returns>
        public bool interruptFetchAllMeasurements()
        {
            bool interruptedDuringDownload = false;

            try
            {
                // The result is taken before the model is told to stop, so the later changes this
                // method makes to the save button do not affect what is returned.
                if (dataHolder.Measurements.SaveMeasurementsToFileButtonEnabled) // True while the fetch data page is updating the view
                {
                    interruptedDuringDownload = true;
                }

                Model.interruptFetchAllMeasurements();

                // Records already in MeasurementsList keep saving possible. The fetch page is
                // re-enabled only while the instrument is still connected.
                if (dataHolder.Measurements.MeasurementsList.Count > 0)
                {
                    dataHolder.Measurements.SaveMeasurementsToFileButtonEnabled = true;
                }
                if (Model.connStatus() == ConnectionStatus.connected)
                {
                    dataHolder.Measurements.FetchDataPageEnabled = true;
                }
                return interruptedDuringDownload;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
            return interruptedDuringDownload;
        }

        /// <summary>
        /// Method that delete the fetched measurements
        /// </summary>
        public void deleteDownloadedMeasurements()
        {
            try
            {
                // Nothing happens for a null list. An empty list is still passed to the model once
                // the user confirms.
                if (dataHolder.Measurements.MeasurementsList == null)
                {
                    return;
                }
                if (View.confirmDeleteAllData())
                {
                    DeleteAllMeasurementsEventHandler evH = new DeleteAllMeasurementsEventHandler(handleDeleteAllMeasurementsEvent);
                    // The model receives the downloaded list and reports through
                    // handleDeleteAllMeasurementsEvent. Here the status window opens after the
                    // model call, whereas deleteAllMeasurements opens it before.
                    Model.deleteMeasurements(evH, dataHolder.Measurements.MeasurementsList);
                    View.showDeleteStatusWindow();
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that delete all measurements stored in the MOM2 memory
        /// </summary>
        public void deleteAllMeasurements()
        {
            try
            {
                if (View.confirmDeleteAllData())
                {
                    // The status text is cleared and the window opened before the model starts, so
                    // no text from an earlier deletion is shown.
                    dataHolder.Measurements.DeleteStatusCurrentRecordTextBox = "";
                    View.showDeleteStatusWindow();

                    DeleteAllMeasurementsEventHandler evH = new DeleteAllMeasurementsEventHandler(handleDeleteAllMeasurementsEvent);
                    Model.deleteAllMeasurements(evH);
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        public void cancelDeleteAllMeasurements()
        {
            try
            {
                // The cancel request is sent only while connected; otherwise this call does
                // nothing.
                if (Model.connStatus() == ConnectionStatus.connected)
                {
                    Model.cancelDeleteAllMeasurements();
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method to get the latest save file path is save file dialog
        /// </summary>
        /// <returns></returns>
        public string getLastSavedFilePath()
        {
            try
            {
                return Model.getLastSavedFilePath();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
                // An empty path is returned after the exception has been handled.
                return "";
            }
        }

        /// <summary>
        /// A plain flag held for the view; no presenter logic reads it.
        /// </summary>
        public bool SaveFileDialogIsOpen
        {
            get { return saveFileDialogIsOpen; }
            set { saveFileDialogIsOpen = value; }
        }

        public bool MeasureResistanceProgressWindowIsOpen
        {
            get { return measureResistanceProgressWindowIsOpen; }
            set { measureResistanceProgressWindowIsOpen = value; }
        }


        /// <summary>
        /// Method for storing the data table in a file
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="fileType"></param>
        public void saveMeasurementsListToFile(string fname, String fileType)
        {
            try
            {
                List<MsrItem> measurementsList = dataHolder.Measurements.MeasurementsList;
                ResourceManager rm = View.getResourceManager();
                String serialNumberString = dataHolder.Connection.SerialNumber;
                String swVerInMom2 = dataHolder.Connection.SwVersion;
                String Mom2WinVersion = View.mom2WinSoftwareVersion();
                // Besides the records, the model receives the view's resource manager, the serial
                // number and firmware version from the DataHolder, and the decoded program
                // version.
                String formattedVersion = Model.decodeMom2WinVersion(Mom2WinVersion);


                Model.saveMeasurementsListToFile(fname, measurementsList, fileType, rm, serialNumberString, swVerInMom2, formattedVersion);

                // Set only when the model call returned without throwing, so a failed save leaves
                // the table marked unsaved and a later close still prompts.
                measurementTableSavedToFile = true;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }


        /// <summary>
        /// Method for showing a message box with conform question about saving the table to a file.
        /// </summary>
        /// <returns></returns>
        public bool askIfSaveToFile()
        {
            // The prompt is skipped during shutdown, after a save, while windows are rebuilt for a
            // language change, or when there are no records. Only otherwise is the user asked.
            if (shutDownHasStarted)
            {
                return false;
            }

            if (measurementTableSavedToFile)
            {
                return false;
            }
            if (ongoingWindowRecreations)
            {
                return false;
            }
            if (dataHolder.Measurements.MeasurementsList.Count < 1)
            {
                return false;
            }

            return View.confirmSaveToFile();
        }

        /// <summary>
        /// Method for saving the TableOfMeasurements settings in the program settings file
        /// </summary>
        /// <param name="hTable"></param>
        public void saveTableOfMeasurementsSettings(Hashtable hTable)
        {
            try
            {
                Model.saveTableOfMeasurementsSettings(hTable);
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method for getting a hashtable with the settings for the TableOfMeasurement Window.
        /// </summary>
        /// <returns></returns>
        public Hashtable readTableOfMeasurementsSettings()
        {
            try
            {
                // Returns null after a handled failure, so callers receive null instead of a table
                // in that case.
                return Model.readTableOfMeasurementsSettings();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
                return null;
            }
        }

        /// <summary>
        /// Method that take a hastable
        /// </summary>
        /// <param name="us"></param>
        private void setUserSettingsFromHash(Hashtable us)
        {
            // Each value is unboxed with an (Int32) cast, so every key must be present and hold an
            // Int32. A missing key yields null, and the cast then throws.
            int encodedExec = (Int32)us["ExecutionState"];
            // Example: ExecutionState 3 selects combo index 2.
            dataHolder.UserSettings.ExecutionStateComboBoxSelectedIndex = encodedExec - 1;  // (MANUAL = 1, PAUSE = 2, LOOP = 3)

            int encodedLogMode = (Int32)us["LogMode"];
            // LogMode is used directly as the combo index, with no offset.
            dataHolder.UserSettings.LogModeComboBoxSelectedIndex = encodedLogMode;

            int iMin = (Int32)us["IMin"];
            // Only IMin 50 selects index 0; every other value selects index 1.
            if (iMin == 50)
            {
                dataHolder.UserSettings.MinCurrentComboBoxSelectedIndex = 0;
            }
            else
            {
                dataHolder.UserSettings.MinCurrentComboBoxSelectedIndex = 1;
            }

            int encodedPFmode = (Int32)us["PFmode"];
            int encodedPFunit = (Int32)us["PFunit"];
            int encodedPFlimit = (Int32)us["PFlimit"];

            // Set radiobutton for Passfail limit On/Off
            if (encodedPFmode == 0)
            {
                // Only one radio button of each pair is set here. PFmode 0 means off, and any
                // other value selects on; PFunit 0 selects the micro-ohm button, and any other
                // value selects milli-ohm.
                dataHolder.UserSettings.PassFailLimitOffRadioButtonChecked = true;
            }
            else // encodedPFmode == 1
            {
                dataHolder.UserSettings.PassFailLimitOnRadioButtonChecked = true;
            }

            if (encodedPFunit == 0)
            {
                dataHolder.UserSettings.UserSettingsMicroOhmRadioButtonChecked = true;
            }
            else // encodedPFunit == 1
            {
                dataHolder.UserSettings.UserSettingsMilliOhmRadioButtonChecked = true;
            }
            // The limit is copied unchanged; no range check is applied here.
            dataHolder.UserSettings.PassFailLimitValue = encodedPFlimit;
        }

        /// <summary>
        ///  Method that read the user settings from the MOM2
        /// </summary>
        public void readUserSettings()
        {
            View.changeCursor("Wait");
            try
            {
                // Same user can be seleted in model as in DataHolder - on start up.
                string selectedUserNumberStr = dataHolder.UserSettings.SelectedUserNoValue.ToString();

                // Users are numbered 1 to 3 on the instrument and stored at list indexes 0 to 2,
                // so the list must already hold three entries. Only the selected user's values
                // reach the page fields.
                for (int i = 1; i <= 3; i++) // Loop for (inefficient) but safe try to read each user
                {
                    Hashtable decodedUserHash = Model.readUserSettings(i.ToString());
                    dataHolder.UserSettings.UserSettings[i - 1] = decodedUserHash;
                    if (selectedUserNumberStr.Equals(i.ToString()))
                    {
                        // Exception must also be handled when setting values here.
                        setUserSettingsFromHash(decodedUserHash);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, so users after the failing one keep their previous
                // entries.
                handleRemainingExceptions(e);
            }
            finally
            {
                // The wait cursor is always restored, even when reading failed.
                View.changeCursor("Arrow");
            }
        }

        /// <summary>
        /// Method that save user settings to the MOM2
        /// </summary>
        public void saveUserSettings()
        {
            View.changeCursor("Wait");
            try
            {
                // Save settings for all users whenever the "Save settings" button is pressed.
                for (int i = 1; i <= 3; i++)
                {
                    // Every user is written, not only the selected one. The model gets the 0-based
                    // index, while readUserSettings passes the 1-based number as a string.
                    int userIndex = i - 1;

                    Hashtable hash = dataHolder.UserSettings.UserSettings[userIndex];

                    int encodedExec = (Int32)hash["ExecutionState"];
                    int encodedLogMode = (Int32)hash["LogMode"];
                    int iMin = (Int32)hash["IMin"];
                    int encodedPFmode = (Int32)hash["PFmode"];
                    int encodedPFunit = (Int32)hash["PFunit"];
                    int encodedPFlimit = (Int32)hash["PFlimit"];

                    // The argument order differs from the order in which the values are read from
                    // the hash, so keep the two in step when changing either.
                    Model.writeUserSettings(userIndex, encodedLogMode, encodedPFmode,
                        encodedPFunit, encodedPFlimit, iMin, encodedExec);
                }
            }
            catch (WriteUserSettingsException)
            {
                // A write failure shows a message. Users written before the failure are not rolled
                // back.
                View.showWriteUserSettingsFailedMessage();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
            finally
            {
                View.changeCursor("Arrow");
            }
        }

        /// <summary>
        /// Method that change the userId pre selected in the user interface
        /// </summary>
        public void userSettingsUserChanged()  // When new user is selected from the combo box
        {
            String selectedUserNumberStr = dataHolder.UserSettings.SelectedUserNoValue;
            // int.Parse throws when the selected value is not a number. Example: "2" selects list
            // entry 1.
            int selectedUserNo = int.Parse(selectedUserNumberStr);
            List<Hashtable> userSettings = dataHolder.UserSettings.UserSettings;
            Model.initUserSettingsTable(ref userSettings);
            dataHolder.UserSettings.UserSettings = userSettings;
            // The table is initialized again before indexing, so the entry for the selected user
            // must exist after initUserSettingsTable.
            Hashtable selectedHash = userSettings[selectedUserNo - 1];   //  Array indexed from 0, usernumber from 1.
            setUserSettingsFromHash(selectedHash);
        }

        /// <summary>
        /// Method that connect to MOM2
        /// </summary>
        /// <param name="forceScan">if true call the scan method instead</param>
        public void connect(bool forceScan = false)
        {
            try
            {
                string portStr = dataHolder.ProgramSettings.SelectedComPort;
                // A null or empty stored port also falls back to scanning. The literal "scan" is
                // passed in place of a port name to request it.
                if (forceScan || (portStr == null || portStr == ""))
                {
                    Model.connectToMom("scan");
                }
                else
                {
                    Model.connectToMom(portStr);
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// disconnects from MOM2
        /// </summary>
        public void disconnectFromMom2()
        {
            try
            {
                // Errors are routed through the usual selector; the resulting status change
                // reaches the view through handleConnectionStatusEvent.
                Model.disconnectFromMom2();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// update GUI depending on the connection status
        /// </summary>
        /// <param name="connStatus"></param>
        /// <param name="serialNumber"></param>
        /// <param name="port"></param>
        /// <param name="swVersion"></param>
        /// <param name="swRevision"></param>
        /// <param name="pcswRevision"></param>
        private void updateDataDependingOnConnectionState(ConnectionStatus connStatus, String serialNumber, String port, String swVersion, String swRevision, string pcswRevision)
        {
            // Maps each status to UI state. Only connected enables the disconnect button, only
            // disconnected enables connect and scan, and only searching enables cancel-scan.
            // Status values not listed leave everything unchanged.
            switch (connStatus)
            {
                case ConnectionStatus.connected:
                    enableConnectionDependentDialogs(true);
                    dataHolder.Connection.ConnectionButtonsEnabled = true;
                    string connectedMsg = View.getStringFromResources("ConnectedToInstrumentOnPort");
                    // The resource text receives the serial number as {0} and the port as {1}.
                    string text = String.Format(connectedMsg, serialNumber, port);
                    dataHolder.Connection.ConnectionStatusText = text;
                    dataHolder.Connection.SerialNumber = serialNumber;
                    // Version and revision are stored as one space-separated string in SwVersion.
                    dataHolder.Connection.SwVersion = swVersion + " " + swRevision;
                    dataHolder.Connection.PcswRevision = pcswRevision;
                    dataHolder.Connection.ComPort = port;
                    dataHolder.Connection.EnableLogWindowSubmitButton = true;

                    dataHolder.ProgramSettings.ConnectionStatusText = text;
                    dataHolder.ProgramSettings.ConnectButtonEnabled = false;
                    dataHolder.ProgramSettings.DisconnectButtonEnabled = true;
                    dataHolder.ProgramSettings.ScanForMom2ButtonEnabled = false;
                    dataHolder.ProgramSettings.CancelScanButtonEnabled = false;

                    dataHolder.Measurements.SerialNumberText = serialNumber;
                    dataHolder.FactorySettings.EnableFactorySettingsWindow = true;
                    // Int32.Parse throws on a non-numeric serial number, and the clock refresh
                    // below is then skipped.
                    dataHolder.FactorySettings.SerialNumberInput = Int32.Parse(serialNumber);

                    // The clock values are read as soon as a connection is made.
                    refreshDateTimes();
                    break;

                // Searching differs from connecting only in enabling the cancel-scan button. Both
                // use the same resource text with the port as {0}.
                case ConnectionStatus.searching:
                    enableConnectionDependentDialogs(false);
                    dataHolder.Connection.ConnectionButtonsEnabled = false;
                    string searchingMsg = View.getStringFromResources("SearchingForInstrumentOnPort");
                    string searchingResult = String.Format(searchingMsg, port);
                    dataHolder.Connection.ConnectionStatusText = searchingResult;
                    dataHolder.Connection.EnableLogWindowSubmitButton = false;
                    dataHolder.Connection.ComPort = port;

                    dataHolder.ProgramSettings.ConnectionStatusText = searchingResult;
                    dataHolder.ProgramSettings.ConnectButtonEnabled = false;
                    dataHolder.ProgramSettings.DisconnectButtonEnabled = false;
                    dataHolder.ProgramSettings.ScanForMom2ButtonEnabled = false;
                    dataHolder.ProgramSettings.CancelScanButtonEnabled = true;
                    // DateTime.MinValue is written to both clock fields whenever the instrument is
                    // not connected.
                    dataHolder.ProgramSettings.PCDateTimeText = DateTime.MinValue;
                    dataHolder.ProgramSettings.MomDateTimeText = DateTime.MinValue;

                    // Clearing this flag lets updateCalibrationPage reread the factors after the
                    // next connection.
                    dataHolder.Calibration.CalibrationFactorsInitialized = false;

                    dataHolder.Measurements.SerialNumberText = "";
                    dataHolder.FactorySettings.EnableFactorySettingsWindow = false;
                    dataHolder.FactorySettings.SerialNumberInput = 0;
                    break;

                case ConnectionStatus.connecting:
                    enableConnectionDependentDialogs(false);
                    dataHolder.Connection.ConnectionButtonsEnabled = false;
                    string connectingMsg = View.getStringFromResources("SearchingForInstrumentOnPort");
                    string connectingResult = String.Format(connectingMsg, port);
                    dataHolder.Connection.ConnectionStatusText = connectingResult;
                    dataHolder.Connection.EnableLogWindowSubmitButton = false;
                    dataHolder.Connection.ComPort = port;

                    dataHolder.Calibration.CalibrationFactorsInitialized = false;

                    dataHolder.ProgramSettings.ConnectionStatusText = connectingResult;
                    dataHolder.ProgramSettings.ConnectButtonEnabled = false;
                    dataHolder.ProgramSettings.DisconnectButtonEnabled = false;
                    dataHolder.ProgramSettings.ScanForMom2ButtonEnabled = false;
                    dataHolder.ProgramSettings.CancelScanButtonEnabled = false;
                    dataHolder.ProgramSettings.PCDateTimeText = DateTime.MinValue;
                    dataHolder.ProgramSettings.MomDateTimeText = DateTime.MinValue;

                    dataHolder.Measurements.SerialNumberText = "";
                    dataHolder.FactorySettings.EnableFactorySettingsWindow = false;
                    dataHolder.FactorySettings.SerialNumberInput = 0;
                    break;

                // In the Connection group, the serial number, port and version are kept. Only the
                // Measurements serial text and the factory serial input are reset.
                case ConnectionStatus.disconnected:
                    enableConnectionDependentDialogs(false);
                    dataHolder.Connection.ConnectionButtonsEnabled = false;
                    string disconnMessage = View.getStringFromResources("NoConnectionToInstrument");
                    dataHolder.Connection.ConnectionStatusText = disconnMessage;
                    dataHolder.Connection.EnableLogWindowSubmitButton = false;

                    dataHolder.ProgramSettings.ConnectionStatusText = disconnMessage;
                    dataHolder.ProgramSettings.ConnectButtonEnabled = true;
                    dataHolder.ProgramSettings.DisconnectButtonEnabled = false;
                    dataHolder.ProgramSettings.ScanForMom2ButtonEnabled = true;
                    dataHolder.ProgramSettings.CancelScanButtonEnabled = false;
                    dataHolder.ProgramSettings.PCDateTimeText = DateTime.MinValue;
                    dataHolder.ProgramSettings.MomDateTimeText = DateTime.MinValue;

                    dataHolder.Calibration.CalibrationFactorsInitialized = false;

                    dataHolder.Measurements.SerialNumberText = "";
                    dataHolder.FactorySettings.EnableFactorySettingsWindow = false;
                    dataHolder.FactorySettings.SerialNumberInput = 0;
                    break;
            }
        }

        /// <summary>
        /// Method that *updates* view. Called any time a parameter has changed.
        /// </summary>
        private void updateConnectionStatusText()
        {
            // Rebuilds the UI state from the model's current status and the values last stored in
            // the DataHolder, without waiting for a new connection event.
            ConnectionStatus connStatus = Model.connStatus();
            String serialNumber = dataHolder.Connection.SerialNumber;
            String port = dataHolder.Connection.ComPort;
            String swVersion = dataHolder.Connection.SwVersion;
            String swRevision = dataHolder.Connection.SwRevision;
            String pcswRevision = dataHolder.Connection.PcswRevision;

            updateDataDependingOnConnectionState(connStatus, serialNumber, port, swVersion,
                swRevision, pcswRevision);
        }

        /// <summary>
        /// Runs on a worker thread. Reads three voltage factors, three current factors and the
        /// calibration time. Each factor is stored twice: as the instrument value (EEPROM
        /// properties) and as the editable value that measurements and saving change.
        /// </summary>
        private void initCalibrationData(ExceptionEventHandler evH)
        {
            // Only allow once instance of this method to execute at a time, to avoid GUI corruption.
            bool lockTaken = false;
            try
            {
                // A second caller waits here until the first one finishes. lockTaken makes sure
                // Exit runs only if the lock was actually acquired.
                Monitor.Enter(initCalibrationThreadLocker, ref lockTaken);

                try
                {
                    dataHolder.Calibration.CalibrationPageEnabled = false;
                    dataHolder.Calibration.ReadingCalibrationFactorsMsgOpacity = 1.0;
                    dataHolder.Calibration.CalibrationFactorsWrittenToIntstrumentTime = DateTime.MinValue;

                    int voltageCF1EEPROM = Model.readCalibrationFactorVoltage(0);
                    dataHolder.Calibration.CalibrationFactorVoltageFirstRangeEEPROM = voltageCF1EEPROM;
                    dataHolder.Calibration.CalibrationFactorVoltageFirstRange = voltageCF1EEPROM;
                    int voltageCF2EEPROM = Model.readCalibrationFactorVoltage(1);
                    dataHolder.Calibration.CalibrationFactorVoltageSecondRangeEEPROM = voltageCF2EEPROM;
                    dataHolder.Calibration.CalibrationFactorVoltageSecondRange = voltageCF2EEPROM;
                    int voltageCF3EEPROM = Model.readCalibrationFactorVoltage(2);
                    dataHolder.Calibration.CalibrationFactorVoltageThirdRangeEEPROM = voltageCF3EEPROM;
                    dataHolder.Calibration.CalibrationFactorVoltageThirdRange = voltageCF3EEPROM;
                    int currentCF1EEPROM = Model.readCalibrationFactorCurrent(0);
                    dataHolder.Calibration.CalibrationFactorCurrentFirstRangeEEPROM = currentCF1EEPROM;
                    dataHolder.Calibration.CalibrationFactorCurrentFirstRange = currentCF1EEPROM;
                    int currentCF2EEPROM = Model.readCalibrationFactorCurrent(1);
                    dataHolder.Calibration.CalibrationFactorCurrentSecondRangeEEPROM = currentCF2EEPROM;
                    dataHolder.Calibration.CalibrationFactorCurrentSecondRange = currentCF2EEPROM;
                    int currentCF3EEPROM = Model.readCalibrationFactorCurrent(2);
                    dataHolder.Calibration.CalibrationFactorCurrentThirdRangeEEPROM = currentCF3EEPROM;
                    dataHolder.Calibration.CalibrationFactorCurrentThirdRange = currentCF3EEPROM;

                    dataHolder.Calibration.LatestCalibrationTime = Model.readCalibrationTime();

                    // Set only after every read succeeded. On failure the flag keeps its previous
                    // value.
                    dataHolder.Calibration.CalibrationFactorsInitialized = true;
                    dataHolder.Calibration.emptyAllFields();
                }
                catch (Exception ex)
                {
                    ExceptionEventArgs exArgs = new ExceptionEventArgs();
                    exArgs.Ex = ex;
                    // The exception goes to the handler passed in, and that handler runs on this
                    // worker thread.
                    evH(this, exArgs);
                }
                finally
                {
                    // The reading message is hidden in every case before the page is enabled
                    // again.
                    dataHolder.Calibration.ReadingCalibrationFactorsMsgOpacity = 0.0;
                }

                // Re-enabled after both success and handled failure.
                dataHolder.Calibration.CalibrationPageEnabled = true;
            }
            finally
            {
                // The lock is released even if enabling the page throws.
                if (lockTaken) Monitor.Exit(initCalibrationThreadLocker);
            }
        }

        /// <summary>
        /// method to save all calibration factors in the MOM2s EEPROM
        /// </summary>
        public void saveToInstrument()
        {
            try
            {
                // Writes the editable factors, then reads each written one back. Any mismatch
                // throws WriteCalibrationFactorException, and the calibration time is then not
                // written.
                Model.writeCalibrationDataForVoltageToEEPROM(0, dataHolder.Calibration.CalibrationFactorVoltageFirstRange);
                Model.writeCalibrationDataForVoltageToEEPROM(1, dataHolder.Calibration.CalibrationFactorVoltageSecondRange);
                Model.writeCalibrationDataForVoltageToEEPROM(2, dataHolder.Calibration.CalibrationFactorVoltageThirdRange);
                Model.writeCalibrationDataForCurrentToEEPROM(0, dataHolder.Calibration.CalibrationFactorCurrentFirstRange);
                Model.writeCalibrationDataForCurrentToEEPROM(1, dataHolder.Calibration.CalibrationFactorCurrentSecondRange);

                if ((Model.readCalibrationFactorVoltage(0) != dataHolder.Calibration.CalibrationFactorVoltageFirstRange) ||
                    (Model.readCalibrationFactorVoltage(1) != dataHolder.Calibration.CalibrationFactorVoltageSecondRange) ||
                    (Model.readCalibrationFactorVoltage(2) != dataHolder.Calibration.CalibrationFactorVoltageThirdRange) ||
                    (Model.readCalibrationFactorCurrent(0) != dataHolder.Calibration.CalibrationFactorCurrentFirstRange) ||
                    (Model.readCalibrationFactorCurrent(1) != dataHolder.Calibration.CalibrationFactorCurrentSecondRange))
                {
                    throw new WriteCalibrationFactorException("The User settings is not what we sent to MOM2"); // Keep text in English - reported from the customer.
                }

                // The time is written only after the readback matched. The two DateTime.Now calls
                // can give slightly different stored and displayed times.
                Model.writeCalibrationTime(DateTime.Now);
                dataHolder.Calibration.CalibrationFactorsWrittenToIntstrumentTime = DateTime.Now;
            }
            catch (WriteCalibrationFactorException)
            {
                // A failed write or readback shows a message; the editable values stay on the page
                // for another try.
                View.showWriteCalibrationFactorFailureMessage();
            }
            catch (WriteCalibrationTimeException)
            {
                View.showWriteCalibrationTimeFailureMessage();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that cancel calibration
        /// </summary>
        public void cancelCalibration()
        {
            try
            {
                bool confirmCancel = View.confirmCancelCalibration();
                if (confirmCancel)
                {
                    // After confirmation, the edited values are discarded by reading every factor
                    // from the instrument again on a worker thread, in the same way as opening the
                    // page.
                    dataHolder.Calibration.emptyAllFields();
                    ExceptionEventHandler evH = new ExceptionEventHandler(handleExceptionEvent);
                    new Thread(delegate() { initCalibrationData(evH); }) { Name = "InitCalibrationData" }.Start();
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that create the calibration report
        /// </summary>
        public void createCalibrationReport()
        {
            try
            {
                // The model decides whether the factors appear in the report; the visibility is
                // set before the report window opens.
                if (Model.showCalibrationFactors())
                {
                    dataHolder.Calibration.ShowCalibrationFactorsInReport = Visibility.Visible;
                }
                else
                {
                    dataHolder.Calibration.ShowCalibrationFactorsInReport = Visibility.Collapsed;
                }
                View.showCalibrationReportWindow();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Measures the voltage in the first voltage range
        /// </summary>
        public void measureVoltageFirstRange()
        {
            // int.MaxValue is the no-result marker used throughout this calibration code.
            // Measuring starts from the instrument's stored factor, not the edited one, so
            // repeating a measurement does not compound corrections.
            dataHolder.Calibration.UverifiedFirstRange = int.MaxValue;
            int oldVoltageCF = this.dataHolder.Calibration.CalibrationFactorVoltageFirstRangeEEPROM;
            try
            {
                int vMeasured = Model.measureVoltage(0, oldVoltageCF);
                this.dataHolder.Calibration.UmeasuredFirstRange = vMeasured;

                double vRef = dataHolder.Calibration.UreferenceFirstRange;
                // The model derives the new factor from the old factor, the measured value and the
                // reference entered on the page. Only the editable value changes, not the EEPROM
                // copy.
                dataHolder.Calibration.CalibrationFactorVoltageFirstRange =
                    Model.correctVoltageCalibrationFactor(oldVoltageCF, vMeasured, vRef);
            }
            catch (MeasureVoltageOverflowException)
            {
                // On these failures the measured value becomes int.MaxValue, and the factor keeps
                // its previous value.
                dataHolder.Calibration.UmeasuredFirstRange = int.MaxValue;
                View.showVoltageOverflowMessage();
            }
            catch (VoltageCalibrationFactorException)
            {
                dataHolder.Calibration.UmeasuredFirstRange = int.MaxValue;
                View.showVoltageFactorErrorMessage(oldVoltageCF.ToString());
            }
            catch (MeasuredZeroVoltageException)
            {
                dataHolder.Calibration.UmeasuredFirstRange = int.MaxValue;
                View.showMeasuredZeroVoltageMessage();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Measures the voltage in the second voltage range
        /// </summary>
        public void measureVoltageSecondRange()
        {
            // Same steps as the first range, using range index 1 and the second-range fields.
            dataHolder.Calibration.UverifiedSecondRange = int.MaxValue;
            int oldVoltageCF = this.dataHolder.Calibration.CalibrationFactorVoltageSecondRangeEEPROM;
            try
            {
                int vMeasured = Model.measureVoltage(1, oldVoltageCF);
                this.dataHolder.Calibration.UmeasuredSecondRange = vMeasured;
                double vRef = dataHolder.Calibration.UreferenceSecondRange;
                dataHolder.Calibration.CalibrationFactorVoltageSecondRange =
                    Model.correctVoltageCalibrationFactor(oldVoltageCF, vMeasured, vRef);
            }
            catch (MeasureVoltageOverflowException)
            {
                dataHolder.Calibration.UmeasuredSecondRange = int.MaxValue;
                View.showVoltageOverflowMessage();
            }
            catch (VoltageCalibrationFactorException)
            {
                dataHolder.Calibration.UmeasuredSecondRange = int.MaxValue;
                View.showVoltageFactorErrorMessage(oldVoltageCF.ToString());
            }
            catch (MeasuredZeroVoltageException)
            {
                dataHolder.Calibration.UmeasuredSecondRange = int.MaxValue;
                View.showMeasuredZeroVoltageMessage();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Measures the voltage in the third voltage range
        /// </summary>
        public void measureVoltageThirdRange()
        {
            // Same steps as the first range, using range index 2 and the third-range fields.
            dataHolder.Calibration.UverifiedThirdRange = int.MaxValue;
            int oldCF = this.dataHolder.Calibration.CalibrationFactorVoltageThirdRangeEEPROM;
            try
            {
                int vMeasured = Model.measureVoltage(2, oldCF);
                this.dataHolder.Calibration.UmeasuredThirdRange = vMeasured;
                double vRef = dataHolder.Calibration.UreferenceThirdRange;
                dataHolder.Calibration.CalibrationFactorVoltageThirdRange =
                    Model.correctVoltageCalibrationFactor(oldCF, vMeasured, vRef);
            }
            catch (MeasureVoltageOverflowException)
            {
                dataHolder.Calibration.UmeasuredThirdRange = int.MaxValue;
                View.showVoltageOverflowMessage();
            }
            catch (VoltageCalibrationFactorException)
            {
                dataHolder.Calibration.UmeasuredThirdRange = int.MaxValue;
                View.showVoltageFactorErrorMessage(oldCF.ToString());
            }
            catch (MeasuredZeroVoltageException)
            {
                dataHolder.Calibration.UmeasuredThirdRange = int.MaxValue;
                View.showMeasuredZeroVoltageMessage();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// verify voltage in the first voltage range
        /// </summary>
        public void verifyVoltageFirstRange()
        {
            // Measures with the edited factor, the value saveToInstrument would write, and records
            // the result without changing any factor.
            int oldVoltageCF = this.dataHolder.Calibration.CalibrationFactorVoltageFirstRange;
            try
            {
                int vMeasured = Model.measureVoltage(0, oldVoltageCF);
                dataHolder.Calibration.UverifiedFirstRange = vMeasured;
            }
            catch (MeasureVoltageOverflowException)
            {
                dataHolder.Calibration.UverifiedFirstRange = int.MaxValue;
                View.showVoltageOverflowMessage();
            }
            catch (VoltageCalibrationFactorException)
            {
                dataHolder.Calibration.UverifiedFirstRange = int.MaxValue;
                View.showVoltageFactorErrorMessage(oldVoltageCF.ToString());
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }
        /// <summary>
        /// verify voltage in the second voltage range
        /// </summary>
        public void verifyVoltageSecondRange()
        {
            // Same verification as the first range, using range index 1 and the edited
            // second-range factor.
            int oldVoltageCF = this.dataHolder.Calibration.CalibrationFactorVoltageSecondRange;
            try
            {
                int vMeasured = Model.measureVoltage(1, oldVoltageCF);
                dataHolder.Calibration.UverifiedSecondRange = vMeasured;
            }
            catch (MeasureVoltageOverflowException)
            {
                dataHolder.Calibration.UverifiedSecondRange = int.MaxValue;
                View.showVoltageOverflowMessage();
            }
            catch (VoltageCalibrationFactorException)
            {
                dataHolder.Calibration.UverifiedSecondRange = int.MaxValue;
                View.showVoltageFactorErrorMessage(oldVoltageCF.ToString());
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }
        /// <summary>
        /// verify voltage in the third voltage range
        /// </summary>
        public void verifyVoltageThirdRange()
        {
            // Same verification as the first range, using range index 2 and the edited third-range
            // factor.
            int oldVoltageCF = this.dataHolder.Calibration.CalibrationFactorVoltageThirdRange;
            try
            {
                int vMeasured = Model.measureVoltage(2, oldVoltageCF);
                dataHolder.Calibration.UverifiedThirdRange = vMeasured;
            }
            catch (MeasureVoltageOverflowException)
            {
                dataHolder.Calibration.UverifiedThirdRange = int.MaxValue;
                View.showVoltageOverflowMessage();
            }
            catch (VoltageCalibrationFactorException)
            {
                dataHolder.Calibration.UverifiedThirdRange = int.MaxValue;
                View.showVoltageFactorErrorMessage(oldVoltageCF.ToString());
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method to measure resistance with defined capacitator voltage
        /// </summary>
        /// <param name="evH"></param>
        /// <param name="gainU">Gain factor voltage</param>
        /// <param name="factorU">Calibration factor voltage</param>
        /// <param name="gainI">Gain factor current</param>
        /// <param name="factorI">Calibration factor current</param>
        /// <param name="measureTime">Measurement time</param>
        /// <param name="voltageGoal">Capacitator voltage</param>
        /// <param name="currentGoal"></param>
        /// <param name="rangeI">Current range</param>
        /// <param name="maxILimit"></param>
        /// <param name="rangeU">Voltage range</param>
        /// <returns></returns>
        private int measureResistanceWithDefinedCapVoltage(
            MeasureResistanceProgressEventHandler evH,
            int gainU, int factorU, int gainI, int factorI, int measureTime, int voltageGoal, int currentGoal,
            int rangeI, int maxILimit, int rangeU, bool narrowLimits)
        {
            // Returns the measured resistance, or int.MaxValue when measuring failed, was
            // cancelled or missed the limits. Callers check for int.MaxValue before using the
            // result.
            int rMeasured = -1;
            try
            {
                /*--- Reset progress variables ---*/
                dataHolder.Calibration.VoltageRange = rangeU;
                dataHolder.Calibration.CurrentRange = rangeI;
                dataHolder.Calibration.CurrentGoal = currentGoal;
                dataHolder.Calibration.MaxVoltage = int.MaxValue;
                dataHolder.Calibration.MinVoltage = int.MaxValue;
                dataHolder.Calibration.MaxCurrent = int.MaxValue;
                dataHolder.Calibration.MinCurrent = int.MaxValue;
                // The progress window opens and the main window is disabled here; the finally
                // block reverses both in every case.
                View.showMeasureResistanceProgressWindow(true);
                enableMainWindow(false);

                /*--- Initialize ---*/
                int iResistanceMeasured;
                int uResistanceMeasured;
                // maxDeviation is passed to adjustCapacitorVoltage; maxVoltage caps how far
                // voltageGoal may be raised.
                int maxDeviation = 5;
                int maxVoltage = 2590;
                // Clears any earlier cancel request. cancelMeasureResistance(true) from the UI
                // sets it again; the resulting CancelMeasureResistanceException is caught below
                // and gives int.MaxValue.
                Model.cancelMeasureResistance(false);

                bool resistanceOK = false;
                while (!resistanceOK)
                {
                    // Each pass charges the capacitor toward voltageGoal and then measures. The
                    // goal is adjusted until the readings fall inside the window tested below.
                    Model.adjustCapacitorVoltage(evH, voltageGoal, maxDeviation);
                    rMeasured = Model.measureResistanceWithDefinedCapVoltage(evH, gainU, factorU, gainI, factorI,
                        measureTime, out iResistanceMeasured, out uResistanceMeasured);

                    // With rangeU 270 and rangeI 350, the upper limits are 243000 and 315000.
                    // Exceeding either one cuts the goal by 10%; for example, 2200 becomes 1980.
                    if (uResistanceMeasured > 900 * rangeU || iResistanceMeasured > 900 * rangeI)
                    {
                        // Voltage too high. Lower voltage goal and try again
                        voltageGoal = (int)(0.9 * voltageGoal);
                    }
                    else if ((iResistanceMeasured < 1000 * currentGoal) && (uResistanceMeasured < 850 * rangeU))
                    {
                        // Voltage and current too low. Increase capacitor voltage by 10% and try again
                        if (voltageGoal < maxVoltage)
                        {
                            // Too low means current below 1000*currentGoal (200000 for 200) and
                            // voltage below 850*rangeU (229500 for 270). Example: 2200 rises to
                            // 2420; (int)(1.1*2420)=2662 is capped to 2590, and the loop stops on
                            // the next pass.
                            int newVoltageGoal = (int)(1.1 * voltageGoal);
                            if (newVoltageGoal > maxVoltage)
                            {
                                newVoltageGoal = maxVoltage;
                            }
                            voltageGoal = newVoltageGoal;
                        }
                        else // (voltageGoal >= maxVoltage)
                        {
                            // At the cap the reading is accepted even though it is low. With
                            // narrowLimits, a current up to maxILimit or a voltage up to
                            // 500*rangeU (135000 for 270) counts as failure.
                            resistanceOK = true;
                            if (narrowLimits)
                            {
                                if (iResistanceMeasured <= maxILimit)
                                {
                                    rMeasured = int.MaxValue;
                                    View.showFailedReachCurrentVoltageLimit();
                                }
                                else if (uResistanceMeasured <= 500 * rangeU)
                                {
                                    rMeasured = int.MaxValue;
                                    View.showFailedReachCurrentVoltageLimit();
                                }
                            }
                        }
                    }
                    else
                    {
                        // resistanceOK, but lets verify against lower limits
                        if (narrowLimits)
                        {
                            // Under narrowLimits, in-window readings are still rejected when
                            // current is below maxILimit or voltage is below 500*rangeU. continue
                            // then ends the loop, because resistanceOK is already true.
                            if (iResistanceMeasured < maxILimit || uResistanceMeasured < 500 * rangeU)
                            {
                                View.showFailedReachCurrentVoltageLimit();
                                rMeasured = int.MaxValue;
                                resistanceOK = true;
                                continue;
                            }
                        }
                        resistanceOK = true;
                    }
                }
            }
            catch (CancelMeasureResistanceException)
            {
                // Every failure path returns int.MaxValue; only unexpected exceptions also go
                // through handleRemainingExceptions.
                rMeasured = int.MaxValue;
            }
            catch (MeasureResistanceChargingException)
            {
                View.showChargingMessage();
                rMeasured = int.MaxValue;
            }
            catch (MeasureVoltageOverflowException)
            {
                View.showVoltageOverflowDuringResistanceMeasurementMessage();
                rMeasured = int.MaxValue;
            }
            catch (MeasureResistanceOverflowException)
            {
                View.showCurrentOverflowMessage();
                rMeasured = int.MaxValue;
            }
            catch (ResistanceCalibrationFactorException)
            {
                View.showResistanceFactorErrorMessage(factorI.ToString());
                rMeasured = int.MaxValue;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
                rMeasured = int.MaxValue;
            }
            finally
            {
                View.showMeasureResistanceProgressWindow(false);
                enableMainWindow(true);
            }
            return rMeasured;
        }

        /// <summary>
        /// Method to calibrate the monitor measurement of the resistance in the first resistance range.
        /// Step 1: Force  capacitor voltage above 3 V to reach current above 3 A
        /// Step 2: Force capacitor voltage to 1.5 V in actual range
        /// </summary>
        /// <param name="evH"></param>
        private void measureFirstResistanceThreaded(MeasureResistanceProgressEventHandler evH)
        {
            // Runs on its own thread. Uses the edited second-range voltage factor and the
            // instrument's first-range current factor, with narrowLimits false, so only the range
            // window applies.
            dataHolder.Calibration.RverifiedFirstShunt = int.MaxValue;

            int gainU = 1;
            int factorU = dataHolder.Calibration.CalibrationFactorVoltageSecondRange;
            int gainI = 0;
            int factorI = dataHolder.Calibration.CalibrationFactorCurrentFirstRangeEEPROM;
            int measureTime = 2;

            // Parameters that defines the limits for the measurement range parameters
            int goalVoltage = 2200;
            int goalCurrent = 200;
            int rangeCurrentGoal = 350;
            int voltageRange = 270;
            // maxILimit matters only when narrowLimits is true, which it is not for this call.
            int maxILimit = 150000;

            int rMeasured = measureResistanceWithDefinedCapVoltage(evH, gainU, factorU, gainI, factorI,
                measureTime, goalVoltage, goalCurrent, rangeCurrentGoal, maxILimit, voltageRange, false);

            // A failed measurement leaves both the measured value and the current factor
            // unchanged.
            if (rMeasured.Equals(int.MaxValue))
            {
                return;
            }

            dataHolder.Calibration.RmeasuredFirstShunt = rMeasured;

            double rRef = dataHolder.Calibration.RreferenceFirstShunt;
            // The corrected factor goes only to the editable first-range current field;
            // saveToInstrument writes it later.
            dataHolder.Calibration.CalibrationFactorCurrentFirstRange =
                Model.correctCurrentCalibrationFactor(factorI, rMeasured, rRef);
        }

        /// <summary>
        /// Cancels the one resistance measurement in progress.
        /// Used if user wants to abort.
        /// </summary>
        public void cancelMeasureResistance()
        {
            // Only sets the model's cancel request; the running measurement thread ends itself
            // when it sees it.
            Model.cancelMeasureResistance(true);
        }

        /// <summary>
        /// Measures the first resistance using a thread
        /// </summary>
        public void measureFirstShunt()
        {
            // The worker reports progress through handleMeasureResistanceProgressEvent, which
            // updates the progress values in the DataHolder.
            MeasureResistanceProgressEventHandler evH = new MeasureResistanceProgressEventHandler(handleMeasureResistanceProgressEvent);
            Thread thread = new Thread(delegate() { measureFirstResistanceThreaded(evH); });
            thread.Start();
        }

        /// <summary>
        /// Method to calibrate the monitor measurement of the resistance in the second resistance range.
        /// Step 1: Force  capacitor voltage above 3 V to reach current above 3 A
        /// Step 2: Force capacitor voltage to 1.5 V in actual range
        /// </summary>
        /// <param name="evH"></param>
        private void measureSecondResistanceThreaded(MeasureResistanceProgressEventHandler evH)
        {
            // Same flow as the first shunt, with current gain 1 and the second-range factor.
            // maxILimit is 500*35 = 17500, and it is unused here because narrowLimits is false.
            dataHolder.Calibration.RverifiedSecondShunt = int.MaxValue;

            //-------------------
            // Calibrate in second range
            int gainU = 1;
            int factorU = dataHolder.Calibration.CalibrationFactorVoltageSecondRange;
            int gainI = 1;
            int factorI = dataHolder.Calibration.CalibrationFactorCurrentSecondRangeEEPROM;
            int measureTime = 2;

            int goalVoltage = 410;  // At least 3 V/270 A
            int goalCurrent = 20;   // At least 3 V/270 A
            int rangeCurrentGoal = 35;
            int voltageRange = 270;
            int maxILimit = 500 * rangeCurrentGoal;

            int rMeasured = measureResistanceWithDefinedCapVoltage(evH, gainU, factorU, gainI, factorI,
                measureTime, goalVoltage, goalCurrent, rangeCurrentGoal, maxILimit,
                voltageRange, false);
                

            if (rMeasured.Equals(int.MaxValue))
            {
                return;
            }

            // Stored only on success, just before the corrected second-range factor is derived
            // from it.
            dataHolder.Calibration.RmeasuredSecondShunt = rMeasured;

            double rRef = dataHolder.Calibration.RreferenceSecondShunt;
            dataHolder.Calibration.CalibrationFactorCurrentSecondRange =
                Model.correctCurrentCalibrationFactor(factorI, rMeasured, rRef);
        }

        /// <summary>
        /// Measures the resistance in the second resistance range
        /// </summary>
        public void measureSecondShunt()
        {
            MeasureResistanceProgressEventHandler evH = new MeasureResistanceProgressEventHandler(handleMeasureResistanceProgressEvent);
            Thread thread = new Thread(delegate() { measureSecondResistanceThreaded(evH); });
            thread.Start();
        }


        /// <summary>
        /// Method to verify the monitor measurement of the resistance in the  first resistance range.
        /// Step 1: Force  capacitor voltage above 3 V to reach current above 3 A
        /// Step 2: Force capacitor voltage to 1.5 V in actual range
        /// </summary>
        /// <param name="evH"></param>
        private void verifyFirstResistanceThreaded(MeasureResistanceProgressEventHandler evH)
        {
            // Uses the edited first-range current factor with narrowLimits true, so readings below
            // maxILimit (150000) or 500*270 = 135000 are rejected. Only the verified value is
            // stored; no factor changes.
            int gainU = 1;
            int factorU = dataHolder.Calibration.CalibrationFactorVoltageSecondRange;
            int gainI = 0;
            int factorI = dataHolder.Calibration.CalibrationFactorCurrentFirstRange;
            int measureTime = 2;

            // Parameters that defines the limits for the measurement range parameters
            int goalVoltage = 2200;
            int goalCurrent = 200;
            int rangeCurrentGoal = 350;
            int voltageRange = 270;
            int maxILimit = 150000;

            // Verification
            int rMeasured = measureResistanceWithDefinedCapVoltage(evH, gainU, factorU, gainI, factorI,
                measureTime, goalVoltage, goalCurrent, rangeCurrentGoal, maxILimit, voltageRange, true);

            if (rMeasured.Equals(int.MaxValue))
            {
                return;
            }
            // Left at int.MaxValue when the verification failed, because the threaded method
            // cleared it only in the measure step and returns early here.
            dataHolder.Calibration.RverifiedFirstShunt = rMeasured;
        }

        /// <summary>
        /// Verifies the resistance in the first resistance range
        /// </summary>
        public void verifyResistanceFirstRange()
        {
            // Runs the verification on a worker thread so the UI stays responsive while the
            // capacitor is adjusted.
            MeasureResistanceProgressEventHandler evH = new MeasureResistanceProgressEventHandler(handleMeasureResistanceProgressEvent);
            Thread thread = new Thread(delegate() { verifyFirstResistanceThreaded(evH); });
            thread.Start();
        }
        

        /// <summary>
        /// Method to verify the monitor measurement of the resistance in the second resistance range.
        /// Step 1: Force  capacitor voltage above 3 V to reach current above 3 A
        /// Step 2: Force capacitor voltage to 1.5 V in actual range
        /// </summary>
        /// <param name="evH"></param>
        private void verifySecondResistanceThreaded(MeasureResistanceProgressEventHandler evH)
        {
            //-------------------
            // Verify in second range
            int gainU = 1;
            // Verification with the edited second-range current factor and narrowLimits true. The
            // lower limits are maxILimit 17500 and 500*270 = 135000.
            int factorU = dataHolder.Calibration.CalibrationFactorVoltageSecondRange;
            int gainI = 1;
            int factorI = dataHolder.Calibration.CalibrationFactorCurrentSecondRange;
            int measureTime = 2;
            int goalVoltage = 410;  // At least 3 V/270 A
            int goalCurrent = 20;   // At least 3 V/270 A
            int rangeCurrentGoal = 35;
            int voltageRange = 270;
            int maxILimit = 500 * rangeCurrentGoal;

            // Verification
            int rMeasured = measureResistanceWithDefinedCapVoltage(evH, gainU, factorU, gainI, factorI,
                measureTime, goalVoltage, goalCurrent, rangeCurrentGoal, maxILimit,
                voltageRange, true);

            if (rMeasured.Equals(int.MaxValue))
            {
                return;
            }
            dataHolder.Calibration.RverifiedSecondShunt = rMeasured;
        }
        
        /// <summary>
        /// Verifies the resistance in the second resistance range
        /// </summary>
        public void verifyResistanceSecondRange()
        {
            // Same pattern as verifyResistanceFirstRange, starting the second-range verification
            // on a worker thread.
            MeasureResistanceProgressEventHandler evH = new MeasureResistanceProgressEventHandler(handleMeasureResistanceProgressEvent);
            Thread thread = new Thread(delegate() { verifySecondResistanceThreaded(evH); });
            thread.Start();
        }
               

        /// <summary>
        /// Method to get a bool for wheater or not to open the progress window to show measurement details
        /// </summary>
        /// <returns></returns>
        public bool showMeasureResistanceDetails()
        {
            // Always true, so the view always opens the detailed progress window.
            return true;
        }

        /// <summary>
        /// Method to pop up the program settings window.
        /// </summary>
        public void showProgramSettings()
        {
            try
            {
                View.showProgramSettingsWindow();

                // The window opens first, then the port list is refreshed. Clock values are
                // fetched only if MomDateTimeDiff still holds TimeSpan.MaxValue and the instrument
                // is connected.
                dataHolder.ProgramSettings.ListOfAllSerialPorts = Model.getAllSerialPorts();

                if (dataHolder.ProgramSettings.MomDateTimeDiff.Equals(TimeSpan.MaxValue) &&
                    Model.connStatus() == ConnectionStatus.connected)  // No time fetched yet - fetch now!
                {
                    refreshDateTimes();
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that start scanning the com ports for a connected MOM2
        /// </summary>
        public void scanForMom2()
        {
            try
            {
                // The scan's progress reaches the view through connection status events, not
                // through this call.
                Model.scanSerialPortsForMom2();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }

        }

        /// <summary>
        /// Interrupt scan for MOM2
        /// </summary>
        public void cancelScanForMom2()
        {
            try
            {
                // The resulting status change again reaches the view through
                // handleConnectionStatusEvent.
                Model.cancelScanForMom2();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that update the time in the MOM2
        /// </summary>
        public void refreshDateTimes()
        {
            try
            {
                if (Model.connStatus() == ConnectionStatus.connected)
                {
                    // The PC time is taken before the instrument is queried. The difference is PC
                    // minus instrument; for example, PC 10:00:05 and instrument 10:00:02 give +3
                    // s.
                    DateTime pcTime = DateTime.Now;
                    dataHolder.ProgramSettings.PCDateTimeText = pcTime;

                    dataHolder.ProgramSettings.MomDateTimeText = Model.getMom2Time();
                    dataHolder.ProgramSettings.MomDateTimeDiff = pcTime.Subtract(dataHolder.ProgramSettings.MomDateTimeText);
                }
            }
            catch (ReadMomTimeException)
            {
                View.showReadTimeFailureMessage();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// synchronize computer time with MOM2
        /// </summary>
        public void synchTime()
        {
            try
            {
                if (Model.connStatus() == ConnectionStatus.connected)
                {
                    // The clocks are read again after synchronizing so the displayed difference
                    // reflects the new instrument time.
                    Model.synchTime();
                    refreshDateTimes();
                }

            }
            catch (SynchronizeTimeException)
            {
                View.showWriteTimeFailureMessage();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// method that shows the factory settings window
        /// </summary>
        public void showFactorySettings()
        {
            try
            {
                View.showFactorySettingsWindow();
                // Fields are initialized after the window is shown.
                dataHolder.FactorySettings.initFields();
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that initializes the fact settings window serial number input
        /// </summary>
        public void initFactorySettingsWindow()
        {
            try
            {
                int serialNumber = 0;

                // The serial number is taken from the Measurements text only while the window is
                // enabled, which happens on connect. Unparsable or negative values, and values
                // above 9999999, become 0.
                if (dataHolder.FactorySettings.EnableFactorySettingsWindow)
                {
                    bool convOK = Int32.TryParse(dataHolder.Measurements.SerialNumberText, out serialNumber);
                    if (!convOK || serialNumber < 0 || serialNumber > 9999999)
                    {
                        serialNumber = 0;
                    }
                }
                dataHolder.FactorySettings.SerialNumberInput = serialNumber;
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that write the serial number to the MOM2
        /// </summary>
        public void writeSerialNumber()
        {
            try
            {
                int serialNo = dataHolder.FactorySettings.SerialNumberInput;
                // A false return means the model rejected the number. Accepted numbers are read
                // back and compared numerically; for example, "0042" matches 42.
                bool accepted = Model.writeSerialNumber(serialNo);

                if (accepted)
                {
                    string serialNoCheckStr = Model.requestSerialNumber();
                    if (Int32.Parse(serialNoCheckStr) == serialNo)
                    {
                        dataHolder.Measurements.SerialNumberText = serialNoCheckStr;
                        dataHolder.Connection.SerialNumber = serialNoCheckStr;
                        // The status texts are rebuilt so that they show the new serial number.
                        updateConnectionStatusText();
                    }
                    else
                    {
                        throw new WriteSerialNumberException("tried to write: " + serialNo.ToString() + " but MOM2 replies: " + serialNoCheckStr);
                    }
                }
                else
                {
                    View.showInvalidSerialNumberMessage();
                }
            }
            catch (WriteSerialNumberException e) // There must be a try and a catch in the process
            {
                // A readback mismatch is wrapped in SendMsgTimeoutException.
                // handleInternalException treats that as a lost link: it disconnects, shows a
                // message and sets the settings trigger.
                SendMsgTimeoutException sendMsgTimeoutException = new SendMsgTimeoutException("WriteSerialNumberException", e);
                handleRemainingExceptions(sendMsgTimeoutException);
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that set the loop execution falg on the MOM2
        /// </summary>
        public void setLoopExecution()
        {
            try
            {
                bool loopOn = dataHolder.FactorySettings.LoopExecutionFlagOn;
                // The flag comes straight from the factory settings binding.
                Model.setLoopExecutionFlag(loopOn);
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that measure the battery voltage
        /// </summary>
        public void measureBatteryVoltage()
        {
            try
            {
                double vRef = dataHolder.FactorySettings.ReferenceBatteryVoltage;
                // The stored factor is read and shown first. A zero measurement throws
                // MeasureBatteryVoltageException, and no new factor is written. Otherwise the
                // corrected factor is written with false as the second argument, while
                // writeBatteryCalibrationFactorToEEPROM passes true.
                int oldCF = Model.readCalibrationFactorForSingleADC();
                dataHolder.FactorySettings.FactorBatteryVoltage = oldCF;
                int vMeasured = Model.measureBatteryVoltage();
                if (vMeasured != 0)
                {
                    dataHolder.FactorySettings.MeasuredBatteryVoltage = vMeasured;
                    int newCF = Model.correctVoltageCalibrationFactor(oldCF, vMeasured, vRef);
                    dataHolder.FactorySettings.FactorBatteryVoltage = newCF;
                    Model.writeBatteryCalibrationFactor(newCF, false);
                }
                else
                {
                    throw new MeasureBatteryVoltageException();
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that verify the battery voltage
        /// </summary>
        public void verifyBatteryVoltage()
        {
            try
            {
                // A zero reading is turned into MeasureBatteryVoltageException and handled like
                // other model errors; otherwise only the verified value is shown.
                int vMeasured = Model.measureBatteryVoltage();
                if (vMeasured != 0)
                {
                    dataHolder.FactorySettings.VerifiedBatteryVoltage = vMeasured;
                }
                else
                {
                    throw new MeasureBatteryVoltageException();
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method that save the battery calibration factor to the MOM2
        /// </summary>
        public void writeBatteryCalibrationFactorToEEPROM()
        {
            try
            {
                int newBatCF = dataHolder.FactorySettings.FactorBatteryVoltage;
                // Writes whatever factor the field now holds, whether it was measured or typed.
                Model.writeBatteryCalibrationFactor(newBatCF, true);
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Exception event handler method
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="evArgs"></param>
        public void handleExceptionEvent(object obj, ExceptionEventArgs evArgs)
        {
            // The entry point for worker threads. Handling runs on the thread that raised the
            // event.
            Exception ex = evArgs.Ex;
            handleRemainingExceptions(ex);
        }

        /// <summary>
        /// Connection status handler method
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="evArgs"></param>
        public void handleConnectionStatusEvent(object obj, ConnectionStatusEventArgs evArgs)
        {
            try
            {
                ConnectionStatus connStatus = evArgs.ConnStatus;
                String serialNumber = evArgs.SerialNumber;
                String port = evArgs.Port;
                String swVersion = evArgs.SwVersion;
                String swRevision = evArgs.SwRevision;
                String pcSwRevision = evArgs.PcSwRevision;
                // The same state mapping is used here as in updateConnectionStatusText, but with
                // the values carried by the event.
                updateDataDependingOnConnectionState(connStatus, serialNumber, port, swVersion, swRevision, pcSwRevision);
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Communications systems log-data event handler
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="evArgs"></param>
        public void handleCommunicationLogEvent(object obj, CommunicationLogEventArgs evArgs)
        {
            try
            {
                DateTime currTime = DateTime.Now;
                // Lines sent to the instrument carry the clock time and reset LastPCTime. Replies
                // show the seconds since the last sent line, padded with spaces, for example "
                // 0.125".
                string currTimeStr = currTime.ToString("HH:mm:ss.fff");
                string text;
                if (evArgs.SentToMom2)
                {
                    text = currTimeStr + " PC  : " + evArgs.Message;
                    dataHolder.Connection.LastPCTime = currTime;
                }
                else
                {
                    TimeSpan diff = currTime.Subtract(dataHolder.Connection.LastPCTime);
                    string diffTimeStr = string.Format("       {0:0.000}", diff.TotalSeconds);
                    text = diffTimeStr + " MOM2: " + evArgs.Message;
                }

                // Each line is appended to the whole log text, which errorLogToFile copies into
                // the error log.
                dataHolder.Connection.LogWindowLogText += text + "\n";
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// method that handles the events created when reading all measurements
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="evArgs"></param>
        public void handleReadAllMeasurementsEvent(object obj, ReadAllMeasurementsEventArgs evArgs)
        {
            try
            {
                if (evArgs.Status == ReadAllStatus.Reading)
                {
                    MsrItem item = evArgs.Item;
                    localMsrList.Add(item);

                    double record = evArgs.NuOfReocordsRead;
                    double nmeasurements = evArgs.NuOfMeasurements;
                    // Progress is records read over the total; for example, 25 of 200 gives 12.5%.
                    double progressInPercent = record * 100.0 / nmeasurements;
                    dataHolder.Measurements.DownloadProgress = progressInPercent;
                    dataHolder.Measurements.CancelButtonEnabled = true;
                    dataHolder.Measurements.WaitWhileDownloadingLabelText = View.getStringFromResources("WaitWhileDownloadingLabel");
                    dataHolder.Measurements.DownloadingDataLabelVisibility = Visibility.Visible;
                    dataHolder.Measurements.FetchDataPageEnabled = false;

                }
                else if (evArgs.Status == ReadAllStatus.UpdateProgress)
                {
                    // Uses the item's record number instead of a count, and does not add the item
                    // to the list.
                    double record = evArgs.Item.record;
                    double nmeasurements = evArgs.NuOfMeasurements;
                    double progressInPercent = record * 100.0 / nmeasurements;
                    dataHolder.Measurements.DownloadProgress = progressInPercent;
                    dataHolder.Measurements.CancelButtonEnabled = true;
                    dataHolder.Measurements.DownloadingDataLabelVisibility = Visibility.Visible;
                    dataHolder.Measurements.FetchDataPageEnabled = false;
                }
                else if (evArgs.Status == ReadAllStatus.Finished)
                {
                    // The sorted list becomes the displayed one. The buffer is cleared only when
                    // it held records; for an empty download the empty-log text is shown. The
                    // fetch page stays disabled in both cases.
                    dataHolder.Measurements.MeasurementsList = Model.sortMeasurementList(localMsrList);
                    if (localMsrList.Count > 0)
                    {
                        dataHolder.Measurements.SaveMeasurementsToFileButtonEnabled = true;
                        dataHolder.Measurements.DownloadingDataLabelVisibility = Visibility.Collapsed;
                        localMsrList = null;
                    }
                    else
                    {
                        dataHolder.Measurements.WaitWhileDownloadingLabelText = View.getStringFromResources("EmptyLogLabelText");
                        dataHolder.Measurements.DownloadingDataLabelVisibility = Visibility.Visible;
                    }
                    dataHolder.Measurements.DownloadProgress = 100.0;
                    dataHolder.Measurements.CancelButtonEnabled = false;
                    dataHolder.Measurements.FetchDataPageEnabled = false;
                }
                else if (evArgs.Status == ReadAllStatus.Startup)
                {
                    dataHolder.Measurements.SaveMeasurementsToFileButtonEnabled = false;
                    dataHolder.Measurements.CancelButtonEnabled = true;
                    dataHolder.Measurements.DownloadProgress = 0.0;
                    dataHolder.Measurements.WaitWhileDownloadingLabelText = View.getStringFromResources("WaitWhileDownloadingLabel");
                    dataHolder.Measurements.DownloadingDataLabelVisibility = Visibility.Visible;
                    // A fresh buffer is created for each download; records from an earlier
                    // download are not carried over.
                    localMsrList = new List<MsrItem>();
                }

                else if (evArgs.Status == ReadAllStatus.Failed)
                {
                    // Partial results are kept if any arrived. The null check covers a failure
                    // after a non-empty Finished has cleared the buffer. The ReadDataException is
                    // then shown through handleInternalException.
                    if (localMsrList != null && localMsrList.Count > 0)
                    {
                        dataHolder.Measurements.MeasurementsList = localMsrList;
                        dataHolder.Measurements.SaveMeasurementsToFileButtonEnabled = true;
                    }
                    dataHolder.Measurements.CancelButtonEnabled = false;

                    if (Model.connStatus() == ConnectionStatus.connected)
                    {
                        dataHolder.Measurements.FetchDataPageEnabled = true;
                    }

                    dataHolder.Measurements.DownloadingDataLabelVisibility = Visibility.Collapsed;
                    ReadDataException excep = evArgs.Exception;
                    handleInternalException(excep);
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// delete a limited number of measurements
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="evArgs"></param>
        public void handleDeleteAllMeasurementsEvent(object obj, DeleteAllMeasurementsEventArgs evArgs)
        {
            try
            {
                // The status box shows the current record number and then a final word. Failed
                // re-enables the page before handling the exception, which may be fatal.
                switch (evArgs.Status)
                {
                    case DeleteAllStatus.Startup:
                        dataHolder.Measurements.DeleteStatusCurrentRecordTextBox = "";
                        dataHolder.Measurements.FetchDataPageEnabled = false;
                        break;

                    case DeleteAllStatus.Deleting:
                        Int32 rec = evArgs.Record;
                        dataHolder.Measurements.DeleteStatusCurrentRecordTextBox = rec.ToString();
                        break;

                    case DeleteAllStatus.Finished:
                        dataHolder.Measurements.DeleteStatusCurrentRecordTextBox = "Finished";
                        dataHolder.Measurements.FetchDataPageEnabled = true;
                        break;

                    case DeleteAllStatus.Failed:
                        dataHolder.Measurements.FetchDataPageEnabled = true;
                        handleRemainingExceptions(evArgs.Exception);
                        dataHolder.Measurements.DeleteStatusCurrentRecordTextBox = "Failed";
                        break;

                    case DeleteAllStatus.Cancel:
                        dataHolder.Measurements.DeleteStatusCurrentRecordTextBox = "Canceled";
                        break;

                    case DeleteAllStatus.Idle:
                        break;
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Event handler for measurements of resistance in both the first and the second range
        /// When ever the win current goal item in dataholder reach the goal current 
        /// this window will pop up to indicate that the resistance measurement
        /// has reached the goal current.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="evArgs"></param>
        public void handleMeasureResistanceProgressEvent(object obj, MeasureResistanceProgressEventArgs evArgs)
        {
            // AdjustCapVoltage events update the goal and the capacitor voltage; any other sender
            // updates the min and max values, which start at int.MaxValue. An attached exception
            // is also handled here, on the raising thread.
            if (evArgs.Sender.Equals("AdjustCapVoltage"))
            {
                dataHolder.Calibration.VoltageGoal = evArgs.VoltageGoal;
                dataHolder.Calibration.CapVoltage = evArgs.CapVoltage;
            }
            else
            {
                dataHolder.Calibration.MaxVoltage = evArgs.MaxVoltage;
                dataHolder.Calibration.MinVoltage = evArgs.MinVoltage;
                dataHolder.Calibration.MaxCurrent = evArgs.MaxCurrent;
                dataHolder.Calibration.MinCurrent = evArgs.MinCurrent;
            }

            if (evArgs.Exception != null)
            {
                Exception ex = evArgs.Exception;
                handleRemainingExceptions(ex);
            }
        }

        /// <summary>
        /// Method for writing a message from the log window to MOM2
        /// </summary>
        public void sendMessageFromLogWindow()
        {
            try
            {
                // Nothing is sent while disconnected or when the text is null or empty.
                // Whitespace-only text is still sent.
                if (Model.connStatus() == ConnectionStatus.connected)
                {
                    string msg = dataHolder.Connection.LogWindowMessageText;
                    if (msg != null && msg != "")
                    {
                        Model.sendMessageToMom2(msg);
                    }
                }
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }

        /// <summary>
        /// Method for running a MOM2 batch file
        /// </summary>
        /// <param name="fName"></param>
        public void runBatchFile(string fName)
        {
            try
            {
                // The file name is passed on unchanged; any error is classified like other model
                // exceptions.
                Model.runBatchFile(fName);
            }
            catch (Exception e)
            {
                handleRemainingExceptions(e);
            }
        }
    }
}
