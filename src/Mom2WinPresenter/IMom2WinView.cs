/*
 * Abstracts the user interface so the presenter can drive it without touching controls. The calls
 * select pages, open windows, show error or status messages, ask confirmations and fetch localized
 * strings. Only the confirm methods, the resource getters and mom2WinSoftwareVersion return data.
 */
using System;
using System.Resources;
using IMom2WinModel;

namespace Mom2WinPresenter
{
    // användargränssnitt: display, tangentbord och mera...


    public interface IMainView
    {

        void selectStartPage();
        void selectFetchDataPage();
        void selectUserSettingsPage();
        void selectCalibrationPage();


        void showDataWindow();
        void showProgramSettingsWindow();
        void showFactorySettingsWindow();

        /// <summary>
        /// Measurement notices take no arguments, so the view supplies all of their wording itself.
        /// </summary>
        void showVoltageOverflowMessage();
        void showVoltageOverflowDuringResistanceMeasurementMessage();
        void showCurrentOverflowMessage();
        void showChargingMessage();

        void showUnhandledExceptionMessage(string path);
        void showUnhandledUIExceptionMessage(string path);
        void showBrokenConnectionMessage();
        void showInvalidSerialNumberMessage();
        void showReadMeasurementDataFailedMessage();
        void showDeleteMeasurementDataFailedMessage();
        void showWriteUserSettingsFailedMessage();
        void showWriteCalibrationFactorFailureMessage();
        void showWriteCalibrationTimeFailureMessage();
        /// <summary>
        /// These two errors receive the offending factor already formatted as a string.
        /// </summary>
        void showVoltageFactorErrorMessage(String factor);
        void showResistanceFactorErrorMessage(String factor);
        void showMeasuredZeroVoltageMessage();
        void showFailedReachCurrentVoltageLimit();
        void showCorruptMsgFromMom2Message();
        void showReadTimeFailureMessage();
        void showWriteTimeFailureMessage();
        void showChangeLanguageFailureMessage(string lang);
        /// <summary>
        /// Hardware-error notices matching the memory and clock errors that
        /// sendMessageWaitForAnswer throws for status codes 5 and 6.
        /// </summary>
        void showHardwareErrorMemoryMessage();
        void showHardwareErrorRTCMessage();
        void showNegativeVoltageErrorMessage();

        void showLoggingWindow();
        void showCalibrationReportWindow();
        void showDeleteStatusWindow();
        void showMeasureResistanceProgressWindow(bool show);

        void showMissingManualMessage();
        void showMissingPDFreaderMessage(string documentPath);

        /// <summary>
        /// Each confirm method puts a question to the user and returns the answer as a bool.
        /// </summary>
        bool confirmCancelCalibration();
        bool confirmExitApplication();
        bool confirmDeleteAllData();
        bool confirmSaveToFile();
        void exitApplication();

        void refreshAllWindows();

        void ExitApp();
        void showHelpBrowser();

        /** flera presenters **/
        string getStringFromResources(string stringCode);
        /// <summary>
        /// Hands out the whole ResourceManager, the type IModel.saveMeasurementsListToFile takes as
        /// a parameter.
        /// </summary>
        ResourceManager getResourceManager();


        string mom2WinSoftwareVersion();
        void showAbout(string version);

        void changeCursor(string cursor);

    }


}
