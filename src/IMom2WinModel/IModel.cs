using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Windows;

namespace IMom2WinModel
{
    /// <summary>
    /// Operations on a connected MOM2 unit, its stored measurements, calibration and user settings,
    /// plus local program settings.
    /// </summary>
    public interface IModel
    {
        string Language { get; set; }
        string initSettings();
        string getLastSelectedLanguage();
        void setLastSelectedLanguage(string lang);

        // batch
        void runBatchFile(string fName);

        // logging
        string errorLogFileWithPath();

        // version
        string decodeMom2WinVersion(string version);

        // help
        bool getPDFreaderExcecutablePath(out string program);


        // Methods used when connecting and disconnecting with COM Port

        // Connecting
        void connectToMom(string comPort);
        ConnectionStatus connStatus();
        void disconnectFromMom2();
        void cleanUp();

        // Time sync
        TimeSpan momTimeDiff();
        void synchTime();

        DateTime getMom2Time();

        // Events that happens when messages are sent to MOM2
        // used when logging messages. Tells argument in the future.
        ConnectionStatusEventHandler ConnectionEvent { get; set; }
        /// <summary>
        /// These are delegate properties, not events: assigning with = replaces every existing
        /// handler, and any holder of IModel can invoke or clear them.
        /// </summary>
        CommunicationLogEventHandler CommunicationLogEvent { get; set; }
        // Debug/Logging
        void sendMessageToMom2(string msg);


        // Read/delete measurementdata
        void fetchAllMeasurements(IMom2WinModel.ReadAllMeasurementsEventHandler evH);
        void interruptFetchAllMeasurements();

        void deleteMeasurements(DeleteAllMeasurementsEventHandler evH, List<MsrItem> list);
        void deleteAllMeasurements(IMom2WinModel.DeleteAllMeasurementsEventHandler evH);
        void cancelDeleteAllMeasurements();

        void saveMeasurementsListToFile(string fileName, List<MsrItem> list, string fileType, ResourceManager resources, string serialNumber, string mom2SoftwareVersion, string mom2WinSoftwareVersion);
        string getLastSavedFilePath();


        /* order of columns in MeasurementsList / Table of measurements */
        void saveTableOfMeasurementsSettings(System.Collections.Hashtable hTable);

        /// <summary>
        /// Returned as a non-generic Hashtable, so callers cast keys and values themselves.
        /// </summary>
        System.Collections.Hashtable readTableOfMeasurementsSettings();
        List<MsrItem> sortMeasurementList(List<MsrItem> list);


        // calibration
        int readCalibrationFactorVoltage(int range);
        int readCalibrationFactorCurrent(int range);

        /* date and time of latest calibration */
        DateTime readCalibrationTime();

        /* measurements */

        // this one only measures once
        int measureVoltage(int range, int factor);
        int measureResistance(int gainU, int factorU, int gainI, int factorI, int measureTime);
        /// <summary>
        /// maxI and maxU are out parameters and must be assigned on every return path.
        /// </summary>
        int measureResistanceWithDefinedCapVoltage(IMom2WinModel.MeasureResistanceProgressEventHandler evH, int gainU, int factorU, int gainI, int factorI, int measureTime, out int maxI, out int maxU);
        void adjustCapacitorVoltage(MeasureResistanceProgressEventHandler evH, int voltageGoal, int maxDeviation);
        void cancelMeasureResistance(bool set);

        /* write to eeprom, individual bytes of new factors one at a time and, then at save do corrections before sending them
         */
        void writeCalibrationDataForVoltageToEEPROM(int entry, int value);
        void writeCalibrationDataForCurrentToEEPROM(int entry, int value);

        /* calibrations time */
        // normaly calls readCalibrationTime() after write eeprom ...
        void writeCalibrationTime(DateTime dt);

        /* calibration computations */
        int correctVoltageCalibrationFactor(int origFactor, int measuredValue, double refValue);
        int correctCurrentCalibrationFactor(int origFactor, int measuredValue, double refValue);


        /* user settings - uses usNo such that we don't have to pass user as string all the time, we'll have to
            * convert between the two formats anyway!
            */

        Hashtable readUserSettings(string user);
        void writeUserSettings(int userNo, int logMode, int pfMode, int pfUnit, int pfLimit, int iMin, int exState);

        // read and store user settings, so we don't have to readTheMall every time...will speed up write...
        void initUserSettingsTable(ref List<Hashtable> usTable);

        // Methods used when searching for comports and used when saving to logfiles

        string[] getAllSerialPorts();
        void scanSerialPortsForMom2();
        void cancelScanForMom2();

        bool writeSerialNumber(int sn);
        string requestSerialNumber();

        void setLoopExecutionFlag(bool on);
        int measureBatteryVoltage();
        int readCalibrationFactorForSingleADC();
        /// <summary>
        /// When called through IModel, this default of false applies, not any default the
        /// implementing class declares.
        /// </summary>
        void writeBatteryCalibrationFactor(int correctedFactor, bool permanently = false);
        bool allowFactorySettings();
        bool allowCalibrationPage();
        bool showCalibrationFactors();
    }
}
