using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using IMom2WinModel;
using System.Windows;
using System.Resources;

namespace Mom2WinModel
{
    /// <summary>
    /// Device methods block the calling thread until the MOM2 answers or the exchange fails. Fetch,
    /// delete and batch operations run on their own threads and report only through the handler
    /// passed in, so those handlers run on the worker thread, not the caller's.
    /// </summary>
    public class Model : IModel
    {
        private ModelSettings settings;

        private string _language;

        /// <summary>
        /// The event that is risen if a connection to a MOM2 was successful or
        /// a conncetion broke down.
        /// </summary>
        event ConnectionStatusEventHandler connectionEvent;

        /// <summary>
        /// The event that is risen if a connection to a MOM2 was successful or
        /// a conncetion broke down.
        /// </summary>
        public ConnectionStatusEventHandler ConnectionEvent
        {
            get
            {
                // The setter replaces the whole delegate, so assigning a handler drops any handler
                // added before. To add one, combine it with the current value, for example with +=
                // on this property.
                return this.connectionEvent;
            }
            set
            {
                this.connectionEvent = value;
            }
        }

        /// <summary>
        /// The event that is risen if any communication to and from the MOM2 is done.
        /// </summary>
        event CommunicationLogEventHandler communicationLogEvent;

        /// <summary>
        /// The event that is risen if any communication to and from the MOM2 is done.
        /// </summary>
        public CommunicationLogEventHandler CommunicationLogEvent
        {
            get
            {
                // As with ConnectionEvent, assigning replaces every handler set before.
                return this.communicationLogEvent;
            }
            set
            {
                this.communicationLogEvent = value;
            }
        }

        /// <summary>
        /// The connection to a MOM2.
        /// There is always only one connection an application can have to the MOM2.
        /// The reason for that is the implementation of the communication protocol as
        /// the MOM2 does not tag communication messages with a sequence number. A connection
        /// is used in a synchronous way which means that one command is being sent and the
        /// system waits for an answer in a blocking manner.
        /// </summary>
        MomConnection connection;

        /// <summary>
        /// Property to acceess the connection object.
        /// </summary>
        public MomConnection Connection
        {
            get
            {
                return this.connection;
            }
            set
            {
                this.connection = value;
            }
        }

        /// <summary>
        /// The language used by the application to display its messages.
        /// Currently "en" for English and "de" for German are possible.
        /// </summary>
        public string Language
        {
            get
            {
                return this._language;
            }
            set
            {
                this._language = value;
            }
        }

        /// <summary>
        /// Flag used to interrupt a long running discharge and/or pre-charge operation.
        /// For example the pre-charge ramp could have been slow or even had not even started
        /// due to a problem with the connection.
        /// </summary>
        bool stopMeasureResistance;

        /// <summary>
        /// The thread which is used to fetch all the measurements stored in a MOM2.
        /// </summary>
        Thread fetchDataThread;

        /// <summary>
        /// Flag to interrupt fetching all the measurements from the MOM2.
        /// </summary>
        bool stopFetchAllDataThread;

        /// <summary>
        /// The thread which is used to delete selected or all the measurements 
        /// stored in a MOM2.
        /// </summary>
        Thread deleteDataThread;

        /// <summary>
        /// Flag to interrupt deleting the measurements from the MOM2.
        /// </summary>
        bool stopDeleteDataThread;

        /// <summary>
        /// Constructor, just initializes the object.
        /// </summary>
        public Model()
        {
            connection = new MomConnection(this);
            settings = new ModelSettings();
        }

        /// <summary>
        /// initializes everything that needs to be initialized when the application starts. 
        /// </summary>
        /// <returns>returns the name of the com port that is configured as preferred com port or null if no com port is preferred and no selection choice has been saved.</returns>
        public string initSettings()
        {
            // The subkey is created first so the read below finds it even on a first start.
            if (!WindowsRegistry.mom2WinSubKeyExits())
            {
                WindowsRegistry.createMOM2WinSubKey();
            }

            string preferredCom = WindowsRegistry.getPreferredComPort();
            return preferredCom;
        }

        /// <summary>
        /// connects the application to a MOM2 by opening a com port.
        /// </summary>
        /// <param name="comPort">name of the com port to be used (e.g. COM1). If set to
        /// "scan" a full scan of all computer ports will be used to try to find a MOM2.</param>
        public void connectToMom(string comPort)
        {
            // The comparison is case-sensitive. Only exactly "scan" starts a scan; any other text,
            // such as "Scan", is passed to connect as a port name.
            if (comPort == "scan")
            {
                Connection.scan(true);
                return;
            }
            else
            {
                Connection.connect(comPort);
            }
        }

        /// <summary>
        /// clean up and exit.This object deregisters itself from its connection object.
        /// </summary>
        public void cleanUp()
        {
            Connection.cleanUp();
        }

        /// <summary>
        /// sets the last selected language to be saved in the windows registry so the language
        /// can be set automatically next application start.
        /// </summary>
        /// <param name="lang"></param>
        public void setLastSelectedLanguage(string lang)
        {
            WindowsRegistry.setLastSelectedLanguage(lang);
        }

        /// <summary>
        /// gets the saved last selected language
        /// </summary>
        public string getLastSelectedLanguage()
        {
            try
            {
                // Any exception from the registry read is swallowed and an empty string returned,
                // so callers cannot tell a missing value from a read error.
                return WindowsRegistry.getLastSelectedLanguage();
            }
            catch { }
            return "";
        }

        /// <summary>
        /// calculates the time difference between the time in the MOM2 and the local
        /// time on the PC.
        /// </summary>
        /// <returns>the time span.</returns>
        public TimeSpan momTimeDiff()
        {
            string msg = "rtg";

            string s = Connection.sendMessageWaitForAnswer(msg);

            string t;
            if (!MomMessages.decode_rtg_response(s, out t))
            {
                throw new ReadMomTimeException("sent msg: " + msg + ", got response: " + s);
            }

            DateTime momTime = TimeConverter.momTimeToDateTime(t);

            // The result is positive when the MOM2 clock is ahead: MOM2 at 10:00:05 and PC at
            // 10:00:00 give +5 s. DateTime.Now is read after the reply arrives, so the round trip
            // time is part of the difference.
            TimeSpan diff = momTime.Subtract(DateTime.Now);
            return diff;
        }

        /// <summary>
        /// synchronizes the time in the MOM2 to the current local time on the PC. 
        /// </summary>
        public void synchTime()
        {
            // The time is taken before the message is sent, so the MOM2 ends up behind the PC by
            // the transmission delay.
            DateTime now = DateTime.Now;
            string sNow = TimeConverter.dateTimeToMomTime(now);
            string msg = "rts " + sNow;

            string s = Connection.sendMessageWaitForAnswer(msg);

            if (!MomMessages.statusCodeOK(s))
            {
                throw new SynchronizeTimeException("sent msg: " + msg + ", got response: " + s);
            }
        }

        /// <summary>
        /// gets the current time in the MOM2.
        /// </summary>
        /// <returns>the current time in the MOM2.</returns>
        public DateTime getMom2Time()
        {
            string msg = "rtg";

            string s = Connection.sendMessageWaitForAnswer(msg);

            string t;
            if (!MomMessages.decode_rtg_response(s, out t))
            {
                throw new ReadMomTimeException("sent msg: " + msg + ", got response: " + s);
            }

            DateTime momTime = TimeConverter.momTimeToDateTime(t);

            return momTime;
        }

        /// <summary>
        /// gets the current state of the communication connection.
        /// </summary>
        /// <returns>the current state of the connection.</returns>
        public ConnectionStatus connStatus()
        {
            return Connection.connStatus();
        }

        /// <summary>
        /// Runs a batch file in a separate thread.
        /// </summary>
        /// <param name="fName">The path and file name of the bat file.</param>
        public void runBatchFile(string fName)
        {
            // The thread is not kept in a field, so a running batch cannot be joined or stopped
            // through this class.
            Thread batchFileThread = new Thread(() =>
            {
                runBatchFileThreaded(fName);
            });
            batchFileThread.Start();
        }

        /// <summary>
        /// Runs a batch file sending all commands in a sequence to the MOM2. The file must not
        /// contain spaces at the beginning of a line and only valid commands.
        /// Currently ther eis no validation os commands in a batch file.
        /// </summary>
        /// <param name="fName">The path and file name of the bat file.</param>
        private void runBatchFileThreaded(string fName)
        {
            try
            {
                using (StreamReader f = new StreamReader(fName))
                {
                    CommunicationLogEventArgs e2 = new CommunicationLogEventArgs();
                    e2.SentToMom2 = true;
                    e2.Message = "Start processing batch file: " + fName;
                    // The start message is logged only once the file has opened. A file that
                    // cannot be opened goes straight to the failed message.
                    communicationLogEvent(this, e2);

                    while (f.Peek() >= 0)
                    {
                        string lineFromFile = f.ReadLine();

                        if (!string.IsNullOrWhiteSpace(lineFromFile))
                        {
                            //
                            // Check out if the line contaons a valid command
                            // A valid command is always 3 letters long either at the 
                            // beginning of a text line or directly followed by a white space.
                            // This makes it unlikely that the text contains a batch command.
                            //
                            string checkCmd = @"^\s*\w{3}(\s|\z)";
                            // The pattern allows leading whitespace, then exactly three word
                            // characters, then whitespace or end of line. Example: "rtg" and "cmv
                            // 0 255" are sent, while "rtgs" and "r t g" are logged as illegal. An
                            // accepted line is sent unchanged, including any leading whitespace.
                            Regex rc = new Regex(checkCmd);

                            Match mc = rc.Match(lineFromFile);
                            if (mc.Success)
                            {
                                // The reply is not checked, so a command the MOM2 rejects does not
                                // stop the batch. An exception from the exchange, such as a
                                // timeout, ends the whole batch in the catch below.
                                connection.sendMessageWaitForAnswer(lineFromFile);
                            }
                            else
                            {
                                CommunicationLogEventArgs e1 = new CommunicationLogEventArgs();
                                e1.SentToMom2 = true;
                                string showMsg;
                                // A line over 25 characters is logged as its first 20 plus " ...".
                                // A line of exactly 25 characters is shown in full.
                                if (lineFromFile.Length > 25)
                                {
                                    showMsg = lineFromFile.Substring(0, 20) + " ...";
                                }
                                else
                                {
                                    showMsg = lineFromFile;
                                }
                                e1.Message = "Illegal command: " + showMsg;
                                communicationLogEvent(this, e1);
                            }
                        }
                    }

                    CommunicationLogEventArgs e = new CommunicationLogEventArgs();
                    e.SentToMom2 = true;
                    e.Message = "Batch file finished";
                    communicationLogEvent(this, e);
                }
            }
            catch (Exception ex)
            {
                CommunicationLogEventArgs e3 = new CommunicationLogEventArgs();
                e3.SentToMom2 = true;
                e3.Message = "Batch file failed: " + ex.Message;
                communicationLogEvent(this, e3);
            }
        }

        /// <summary>
        /// gets the error log file including its path.
        /// </summary>
        public string errorLogFileWithPath()
        {
            return settings.errorLogFileWithPath();
        }

        /// <summary>
        /// gets the path of the PDF reader executable from the registry.
        /// </summary>
        /// <param name="exePath">the path of the executable.</param>
        /// <returns>true if the executable was found.</returns>
        public bool getPDFreaderExcecutablePath(out string exePath)
        {
            exePath = "";
            bool rc = WindowsRegistry.getPDFreaderExecutable(out exePath);
            return rc;
        }

        /// <summary>
        /// reads the calibration factor for the U-Timer voltage measurement (VU_fact) for
        /// one of the three voltage ranges 100 V, 500 V, 1000 V.
        /// </summary>
        /// <param name="range">a value between 0 and 2 to indicated the range.</param>
        public int readCalibrationFactorVoltage(int range)
        {
            string msg = "cru " + range.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            // A reply that cannot be decoded gets one resend of the same cru command before this
            // fails. The current factor read below has no such retry.
            int factor;
            if (!MomMessages.decode_cru_response(s, out factor))
            {
                s = Connection.sendMessageWaitForAnswer(msg);
                if (!MomMessages.decode_cru_response(s, out factor))
                {
                    throw new ReadCalibrationFactorException("Sent: " + msg + ", response: " + s);
                }
            }

            return factor;
        }

        /// <summary>
        /// gets the calibration factor for the resistance current.
        /// </summary>
        /// <param name="range">0..3 defaults to 0 for now</param>
        public int readCalibrationFactorCurrent(int range)
        {
            string msg = "cri " + range.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            int factor;
            if (!MomMessages.decode_cri_response(s, out factor))
            {
                throw new ReadCalibrationFactorException("Sent: " + msg + ", response: " + s);
            }
            return factor;
        }

        /// <summary>
        /// reads the calibration time from the MOM2.
        /// </summary>
        public DateTime readCalibrationTime()
        {
            DateTime calibrationTime = DateTime.MinValue;

            string msg = "crt";

            string s = Connection.sendMessageWaitForAnswer(msg);

            string calib_time;
            if (!MomMessages.decode_crt_response(s, out calib_time))
            {
                throw new ReadCalibrationTimeException("Sent: " + msg + ", response: " + s);
            }

            // A stored value of 0 or less is returned as DateTime.MinValue instead of being
            // converted. Int32.Parse throws FormatException when the decoded text is not an
            // integer.
            if (Int32.Parse(calib_time) > 0)
                calibrationTime = TimeConverter.unixTime2DateTime(calib_time);

            return calibrationTime;
        }

        /// <summary>
        /// Writes the given calibration time to MOM2.
        /// </summary>
        public void writeCalibrationTime(DateTime dt)
        {
            int now = TimeConverter.dateTime2UnixTime(dt);
            string sNow = now.ToString();
            string msg = "cwt " + sNow;

            string s = Connection.sendMessageWaitForAnswer(msg);

            if (!MomMessages.statusCodeOK(s))
            {
                throw new WriteCalibrationTimeException("Sent: " + msg + ", response: " + s);
            }
        }

        /// <summary>
        /// measures the resistance voltage coming from the MOM2 device.
        /// </summary>
        /// <param name="range">0..2 voltage range to be used</param>
        /// <param name="factor">calibration factor, normal 255</param>
        public int measureVoltage(int range, int factor)
        {
            string msg = "cmv " + range.ToString() + " " + factor.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            int rVoltage;
            if (!MomMessages.decode_cmv_response(s, out rVoltage))
            {
                // Error replies are told apart only after decoding fails, in this order: voltage
                // overflow, then parameter error (reported with the factor that was sent),
                // otherwise a corrupt reply.
                if (MomMessages.isVoltageOverflow(s))
                {
                    throw new MeasureVoltageOverflowException();
                }

                if (MomMessages.isParameterError(s))
                {
                    throw new VoltageCalibrationFactorException(factor.ToString());
                }

                throw new MeasureVoltageException("Sent: " + msg + ", response: " + s) { Mom2CorruptMsg = true }; // Mom2 reported an error during voltage measurement.
            }

            return rVoltage;
        }

        /// <summary>
        /// measures the discharge current provided by the MOM2 device and
        /// calculates the resistance values.
        /// </summary>
        public int measureResistance(int gainU, int factorU, int gainI, int factorI, int measureTime)
        {
            string msg = "cmr " + gainU.ToString() + " " + factorU.ToString() + " " + gainI.ToString() + " " + factorI.ToString() + " " + measureTime.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            int rResistance;
            int rType;
            if (MomMessages.decode_cmr_response(s, out rResistance, out rType))
            {

                // rType is a power-of-ten multiplier for the raw value: raw 4045 with rType 2
                // gives 404500. Values outside 0..3 are treated as a corrupt reply.
                switch (rType)
                {
                    case 0:
                        break;
                    case 1:
                        rResistance *= 10;
                        break;
                    case 2:
                        rResistance *= 100;
                        break;
                    case 3:
                        rResistance *= 1000;
                        break;
                    default:
                        MeasureResistanceException e2 = new MeasureResistanceException("Illegal rType: " + rType + ", sent " + msg + ", response: " + s);
                        e2.Mom2CorruptMsg = true;
                        throw e2;
                }

                return rResistance;
            }
            else if (MomMessages.isCurrentOverflow(s))
            {
                throw new MeasureResistanceOverflowException();
            }
            else if (MomMessages.isCharging(s))
            {
                throw new MeasureResistanceChargingException();
            }
            else if (MomMessages.isParameterError(s))
            {
                // The exception carries only factorI, although all five values were sent.
                throw new ResistanceCalibrationFactorException(factorI.ToString());
            }

            throw new MeasureResistanceException("Sent: " + msg + ", response: " + s) { Mom2CorruptMsg = true };
        }

        /// <summary>
        /// Measures a resistance, using the dmr command, where the voltage on the 
        /// capacitor is defined through the precharge command cpl.
        /// </summary>
        public int measureResistanceWithDefinedCapVoltage(MeasureResistanceProgressEventHandler evH, int gainU, int factorU, int gainI, int factorI, int measureTime, out int maxI, out int maxU)
        {
            string sGainU = gainU.ToString();
            string sFactorU = factorU.ToString();
            string sGainI = gainI.ToString();
            string sFactorI = factorI.ToString();
            string sMeasureTime = measureTime.ToString();

            string msg = "dmr" + " " + sGainU + " " + sFactorU + " " + sGainI + " " + sFactorI + " " + sMeasureTime;

            string s = Connection.sendMessageWaitForAnswer(msg);

            int rResistance;
            int rType;
            int minI;
            int minU;
            int unusedValue1;
            int unusedValue2;
            // maxI and maxU are out parameters filled by the decoder even when decoding fails.
            // Callers may rely on them only when this method returns normally.
            if (MomMessages.decode_xmr_response(s, out rResistance, out rType, out maxI, out minI, out maxU, out minU, out unusedValue1, out unusedValue2))
            {
                switch (rType)
                {
                    case 0:
                        break;
                    case 1:
                        rResistance *= 10;
                        break;
                    case 2:
                        rResistance *= 100;
                        break;
                    case 3:
                        rResistance *= 1000;
                        break;
                    default:
                        MeasureResistanceException excp = new MeasureResistanceException("Illegal rType: " + rType + ", sent " + msg + ", response: " + s);
                        excp.Mom2CorruptMsg = true;
                        throw excp;
                }

                // The negative check runs before the progress event, so the handler only sees
                // non-negative voltages. The handler runs on the calling thread before the value
                // is returned.
                if (maxU < 0 || minU < 0)
                {
                    throw new NegativeVoltageException();
                }

                MeasureResistanceProgressEventArgs e2 = new MeasureResistanceProgressEventArgs();
                e2.MaxVoltage = maxU;
                e2.MinVoltage = minU;
                e2.MaxCurrent = maxI;
                e2.MinCurrent = minI;
                evH(this, e2);

                return rResistance;
            }
            else if (MomMessages.isVoltageOverflow(s))
            {
                throw new MeasureVoltageOverflowException();
            }
            else if (MomMessages.isCurrentOverflow(s))
            {
                throw new MeasureResistanceOverflowException();
            }
            else if (MomMessages.isCharging(s))
            {
                throw new MeasureResistanceChargingException();
            }
            else if (MomMessages.isParameterError(s))
            {
                throw new ResistanceCalibrationFactorException(factorI.ToString());
            }

            throw new MeasureResistanceException("Sent: " + msg + ", response: " + s) { Mom2CorruptMsg = true };
        }

        /// <summary>
        /// adjusts the voltage to charge / discharge the capacitor before measuring
        /// the resistance. The state of the capacitor's voltage is reprted back through
        /// an event.
        /// </summary>
        /// <param name="maxDeviation">Maximum deviation in percent that is accepted for the voltageGoal.</param>
        public void adjustCapacitorVoltage(MeasureResistanceProgressEventHandler evH, int voltageGoal, int maxDeviation)
        {
            // The limits are built from voltageGoal / 10 using integer division, so the goal's
            // last digit is dropped before the deviation is applied. Example: voltageGoal 5000 and
            // maxDeviation 2 give 500 * 1.02 = 510 and 500 * 0.98 = 490, and voltageGoal 5009
            // gives the same limits. The cms readings below are compared against these limits, not
            // against voltageGoal itself.
            int upperLimit = (int)((voltageGoal / 10) * (1.0 + (maxDeviation / 100.0)));
            int lowerLimit = (int)((voltageGoal / 10) * (1.0 - (maxDeviation / 100.0)));

            string checkCap = "cms 1";

            string msgPreCharge = "cpl " + voltageGoal.ToString();
            string msgDischarge = "cpd " + voltageGoal.ToString();

            int measuredCapVoltage = -1;
            int lastMeasuredCapVoltage = -1;

            bool ready = false;
            while (!ready)
            {
                // The flag is checked once per pass, so a cancel takes effect only after the
                // current sleep and exchange. This method never clears the flag. It stays set
                // until cancelMeasureResistance(false) is called, and until then every call throws
                // at once.
                if (stopMeasureResistance)
                {
                    throw new CancelMeasureResistanceException();
                }

                lastMeasuredCapVoltage = measuredCapVoltage;

                string s = Connection.sendMessageWaitForAnswer(checkCap);
                if (MomMessages.decode_cms_response(s, out measuredCapVoltage))
                {
                    MeasureResistanceProgressEventArgs e2 = new MeasureResistanceProgressEventArgs();
                    e2.Sender = "AdjustCapVoltage";
                    e2.VoltageGoal = voltageGoal;
                    e2.CapVoltage = measuredCapVoltage;
                    evH.Invoke(this, e2);

                    // A reading counts as settled when it equals the previous one or differs from
                    // it by less than 5 % of the new reading. Example: previous 480 and now 490
                    // gives 10 / 490 ≈ 0.020, which is settled. Previous 400 and now 490 gives
                    // about 0.18, so the loop sleeps 200 ms and reads again. Because
                    // lastMeasuredCapVoltage starts at -1, the first positive reading is never
                    // settled, so at least two cms exchanges always happen. A reading of 0 is only
                    // settled when the previous one was also 0, since the ratio test needs a
                    // positive value.
                    if (measuredCapVoltage == lastMeasuredCapVoltage || (measuredCapVoltage > 0 && Math.Abs((double)(measuredCapVoltage - lastMeasuredCapVoltage) / measuredCapVoltage) < 0.05))
                    {
                        // voltage has not changed since the last readung
                        if ((measuredCapVoltage >= lowerLimit) && (measuredCapVoltage <= upperLimit))
                        {
                            ready = true;
                        }
                        else
                        {
                            string setCapVoltage;
                            // A reading equal to upperLimit was already accepted above. So
                            // discharge is chosen only for readings above the band, and pre-charge
                            // for readings below it.
                            if (measuredCapVoltage >= upperLimit)
                            {
                                setCapVoltage = msgDischarge;
                            }
                            else
                            {
                                setCapVoltage = msgPreCharge;
                            }

                            s = Connection.sendMessageWaitForAnswer(setCapVoltage);
                            if (!MomMessages.isOK(s))
                            {
                                // A charging reply is not an error here. The handler gets
                                // int.MaxValue while discharging or int.MinValue while
                                // pre-charging instead of a real voltage, so handlers must treat
                                // these two values as markers. The event args object that carried
                                // the last reading is reused and overwritten.
                                if (MomMessages.isCharging(s))
                                {
                                    e2.Sender = "AdjustCapVoltage";
                                    e2.VoltageGoal = voltageGoal;
                                    if (setCapVoltage.Equals(msgDischarge))
                                    {
                                        e2.CapVoltage = int.MaxValue;
                                    }
                                    else
                                    {
                                        e2.CapVoltage = int.MinValue;
                                    }
                                    evH.Invoke(this, e2);
                                }
                                else
                                {
                                    throw new CapChargeDischargeException("sent: " + setCapVoltage + ", got back: " + s);
                                }
                            }
                            // After each charge or discharge command the loop waits 3 s before the
                            // next cms reading. The loop has no iteration limit. It ends only when
                            // a settled reading lies inside the band, when stopMeasureResistance
                            // is set, or on an exception.
                            Thread.Sleep(3000);
                        }
                    }
                    else
                    {
                        Thread.Sleep(200); // Sleep for 200 milliseconds Allow the voltage to change for 200 milliseconds
                    }
                }
                else
                {
                    throw new MeasureCAPVoltageException("sent " + checkCap + ", got the response " + s) { Mom2CorruptMsg = true };
                }
            }
        }

        /// <summary>
        /// sets the flag that interrupts adjusting the capacitor voltage.
        /// </summary>
        public void cancelMeasureResistance(bool value)
        {
            this.stopMeasureResistance = value;
        }

        /// <summary>
        /// writes an entry in the calibration data for the voltage calibration factors
        /// into the MOM2 EEPROM.
        /// Automatically calcultaed factors
        /// </summary>
        public void writeCalibrationDataForVoltageToEEPROM(int entry, int value)
        {
            string msg = "cwu " + entry.ToString() + " " + value.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            if (!MomMessages.statusCodeOK(s))
            {
                throw new System.NotImplementedException("missing error handling for writeCalibrationDataForVoltageToEEPROM");
            }
        }

        /// <summary>
        /// writes an entry in the calibration data for the current calibration factors
        /// into the MOM2 EEPROM.
        /// </summary>
        public void writeCalibrationDataForCurrentToEEPROM(int entry, int value)
        {
            string msg = "cwi " + entry.ToString() + " " + value.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            if (!MomMessages.statusCodeOK(s))
            {
                throw new System.NotImplementedException("missing error handling for writeCalibrationDataForCurrentToEEPROM");
            }
        }

        /// <summary>
        /// corrects a voltage calibration factor.
        /// The measured value must bee retrieved using measureVoltage BEFORE using this 
        /// method with the returned value.
        /// </summary>
        /// <param name="origFactor">the factor used for the measurement.</param>
        /// <param name="measuredValue">the measured value, must be > 0</param>
        /// <param name="refValue">the reference value of the test voltage.</param>
        /// <returns>the corrected factor.</returns>
        public int correctVoltageCalibrationFactor(int origFactor, int measuredValue, double refValue)
        {
            // Check for zero                
            if (measuredValue == 0)
            {
                throw new MeasuredZeroVoltageException();
            }

            // Example: origFactor 255 with a reading of 980 for a reference of 1000 gives 1000 /
            // 980 * 255 ≈ 260.2, returned as 260. Midpoints round to the even integer: 260.5 gives
            // 260 and 261.5 gives 262. The zero check above matters because double division by 0
            // yields infinity rather than an exception.
            double factor = refValue / measuredValue;
            double correctedFactor = factor * origFactor;
            int iCorrectedFactor = (int)Math.Round(correctedFactor, MidpointRounding.ToEven);

            return iCorrectedFactor;
        }

        /// <summary>
        /// corrects a current calibration factor.
        /// The measured value must bee retrieved using measureVoltage BEFORE using this 
        /// method with the returned value.
        /// </summary>
        /// <param name="origFactor">the factor used for the measurement.</param>
        /// <param name="measuredValue">the measured value, must be > 0</param>
        /// <param name="refValue">the reference value of the test voltage.</param>
        /// <returns>the corrected factor.</returns>
        public int correctCurrentCalibrationFactor(int origFactor, int measuredValue, double refValue)
        {
            // The ratio is measured / reference, the inverse of the voltage correction. Example:
            // origFactor 255, measured 1020, reference 1000 gives 1.02 * 255 = 260.1, returned as
            // 260.
            double factor = measuredValue / (double)refValue;
            double correctedFactor = factor * origFactor;
            int iCorrectedFactor = (int)Math.Round(correctedFactor, MidpointRounding.ToEven);
            return iCorrectedFactor;
        }

        /// <summary>
        /// gets all available serial ports registered on the computer.
        /// </summary>
        public string[] getAllSerialPorts()
        {
            string[] sPortNames = connection.getAllSerialPorts();
            return sPortNames;
        }

        /// <summary>
        /// scans all available serial ports to find a MOM2.
        /// The scan is performed asynchronously.
        /// </summary>
        public void scanSerialPortsForMom2()
        {
            connection.scan(false);
        }

        /// <summary>
        /// disconnects the application from a MOM2.
        /// </summary>
        public void disconnectFromMom2()
        {
            connection.disconnect();
        }

        /// <summary>
        /// cancels a scan in progress.
        /// </summary>
        public void cancelScanForMom2()
        {
            connection.cancelScan();
        }

        /// <summary>
        /// sends a message to the Mom2 and waits for the answer from the Mom2 in a synchronous blocking manner.
        /// </summary>
        /// <param name="msg">a valid command message to be sent to the MOm2 (see MOM2 communication specification)</param>
        public void sendMessageToMom2(string msg)
        {
            connection.sendMessageWaitForAnswer(msg);
        }

        /// <summary>
        /// reads the user settings from the MOM2.
        /// </summary>
        /// <param name="user">the user</param>
        /// <returns>a table with the settings of the user</returns>
        public Hashtable readUserSettings(string user)
        {
            int userNo = Int32.Parse(user);

            string userIndex;

            // User "1" maps to index 0 and "2" to 1. Any other value, including "3" and
            // out-of-range numbers, maps to 2. Int32.Parse above throws on non-numeric input
            // before anything is sent, and the table stores the parsed number, not the index.
            if (user == "1")
            {
                userIndex = "0";
            }
            else if (user == "2")
            {
                userIndex = "1";
            }
            else
            {
                userIndex = "2";
            }

            string msg = "sru " + userIndex;

            string s = Connection.sendMessageWaitForAnswer(msg);

            int logMode, pfMode, pfUnit, pfLimit, iMin, exState;
            if (MomMessages.decode_sru_response(s, out logMode, out pfMode, out pfUnit, out pfLimit, out iMin, out exState))
            {
                Hashtable htable = new Hashtable();
                htable.Add("User", userNo);
                htable.Add("LogMode", logMode);
                htable.Add("PFmode", pfMode);
                htable.Add("PFunit", pfUnit);
                htable.Add("PFlimit", pfLimit);
                htable.Add("IMin", iMin);
                htable.Add("ExecutionState", exState);

                return htable;
            }

            throw new ReadUserSettingsException("sent: " + msg + ", response: " + s) { Mom2CorruptMsg = true };
        }

        /// <summary>
        /// writes the user settings to the MOM2.
        /// </summary>
        public void writeUserSettings(int userNo, int logMode, int pfMode
            , int pfUnit, int pfLimit, int iMin, int exState)
        {
            // userNo is sent as given; it is not mapped to an index the way readUserSettings maps
            // its argument.
            string msg = "swu " + userNo.ToString() + " " + logMode.ToString() + " " + pfMode.ToString()
                + " " + pfUnit.ToString() + " " + pfLimit.ToString() + " " + iMin.ToString() + " " + exState.ToString();
            string s = Connection.sendMessageWaitForAnswer(msg);
            if (!MomMessages.statusCodeOK(s))
            {
                throw new WriteUserSettingsException ("sent: " + msg + ", response: " + s);
            }
        }

        /// <summary>
        /// inits the user settings table with default values for three users unless it already holds them.
        /// </summary>
        public void initUserSettingsTable (ref List<Hashtable> usTable)
        {
            // The existing list is kept only if it has exactly three entries whose "User" values
            // are the boxed ints 1, 2 and 3, in that order. Anything else, including null, is
            // replaced by defaults. Equals compares the boxed value, so a "User" stored as another
            // numeric type such as long does not match.
            if (usTable != null && usTable.Count == 3)
            {
                Hashtable htable0_orig = usTable[0];
                Hashtable htable1_orig = usTable[1];
                Hashtable htable2_orig = usTable[2];

                if (htable0_orig["User"].Equals(1) && htable1_orig["User"].Equals(2) && htable2_orig["User"].Equals(3))
                {
                    // do not overwrite existing user settings!!!!
                    return;
                }
            }

            // Through ref, the caller's variable gets the new list, and the old list object is
            // left unchanged.
            usTable = new List<Hashtable>();

            Hashtable htable = new Hashtable();
            htable.Add("User", 0);
            htable.Add("LogMode", 0);
            htable.Add("PFmode", 0);
            htable.Add("PFunit", 0);
            htable.Add("PFlimit", 1);
            htable.Add("IMin", 50);
            htable.Add("ExecutionState", 1);

            htable["User"] = 1;
            // Each entry is a copy of the template, so the three users never share one Hashtable.
            // The template's "User" value 0 is always overwritten before copying.
            usTable.Add(new Hashtable(htable));

            htable["User"] = 2;
            usTable.Add(new Hashtable(htable));

            htable["User"] = 3;
            usTable.Add(new Hashtable(htable));
        }

        /// <summary>
        /// reads all measurements stored in the MOM2 memory and fires an event for each.
        /// </summary>
        public void fetchAllMeasurements(ReadAllMeasurementsEventHandler evH)
        {
            // The stop flag is cleared before the thread starts, so an earlier interrupt or end of
            // data does not stop the new fetch at once. Calling this again while a fetch runs
            // replaces the thread field, and both threads share the flag.
            this.stopFetchAllDataThread = false;
            this.fetchDataThread = new Thread (() =>
            {
                fetchAllDataThreaded(evH);
            });
            this.fetchDataThread.Start();
        }

        /// <summary>
        /// interrupts fetching all measurements. There is a delay of up to about 0.5 s between calling this
        /// method and the fetching process actually stopping.
        /// </summary>
        public void interruptFetchAllMeasurements()
        {
            if (this.fetchDataThread != null && this.fetchDataThread.IsAlive)
            {
                this.stopFetchAllDataThread = true;
                // Join blocks the caller until the thread sees the flag. That happens only between
                // mrm exchanges, so the wait lasts at least until the running exchange returns.
                this.fetchDataThread.Join();
            }
        }

        /// <summary>
        /// thread that fetches all records from Mom2.
        /// </summary>
        /// <param name="so">the event handler for the progress and the records read.</param>
        private void fetchAllDataThreaded(object so)
        {
            try
            {
                ReadAllMeasurementsEventHandler evH;
                evH = (ReadAllMeasurementsEventHandler)so;

                string msg = "mrs";

                string s = Connection.sendMessageWaitForAnswer(msg);

                int noOfMsrmts = -1;
                if (!MomMessages.decode_mrs_response(s, out noOfMsrmts))
                {
                    throw new ReadNumberOfMeasurementsException();
                }

                // initial event to allow animation (e.g. setting the progress bar to zero).
                ReadAllMeasurementsEventArgs e1 = new ReadAllMeasurementsEventArgs();
                e1.NuOfMeasurements = noOfMsrmts;
                e1.NuOfReocordsRead = 0;
                e1.Status = ReadAllStatus.Startup;

                evH(this, e1);

                int nextMsrmtToProcess = 1;
                int recordPosition = -1;
                // read all records
                int lastRecordPosition = 0;
                while (nextMsrmtToProcess <= noOfMsrmts)
                {
                    if (this.stopFetchAllDataThread)
                    {
                        break;
                    }

                    // lastRecordPosition starts at 0, so the first request is mrm 1. After that,
                    // each request starts one past the position the MOM2 reported for the previous
                    // batch.
                    recordPosition = lastRecordPosition + 1;

                    try
                    {
                        bool ready = false;

                        List<MsrItem> items = new List<MsrItem>();

                        // One mrm exchange can return several records. nextMsrmtToProcess counts
                        // records passed to the handler, not exchanges. The loop therefore ends
                        // when noOfMsrmts records have been delivered, when the MOM2 reports the
                        // last record, or when the stop flag is set.
                        ready = readNextMeasurementMRM(recordPosition, noOfMsrmts, evH, out lastRecordPosition, out items);
                        foreach (MsrItem item in items)
                        {
                            ReadAllMeasurementsEventArgs e = new ReadAllMeasurementsEventArgs();
                            e.Status = ReadAllStatus.Reading;
                            e.NuOfMeasurements = noOfMsrmts;
                            e.NuOfReocordsRead = nextMsrmtToProcess;
                            e.Item = item;
                            evH(this, e);

                            nextMsrmtToProcess++;
                        }
                        if (ready)
                        {
                            // Setting the stop flag ends the loop at its next check. It is the
                            // same flag interruptFetchAllMeasurements sets, so the loop cannot
                            // tell end of data from a user interrupt.
                            this.stopFetchAllDataThread = true;
                        }   
                    }
                    catch (DecodingMeasurementMessageException) // some error occurred during mrm processing, retry once
                    {
                        try
                        {
                            List<MsrItem> items = new List<MsrItem>();
                            // The retry passes recordPosition, not lastRecordPosition. An out
                            // argument writes straight into the caller's variable, so the failed
                            // call has already set lastRecordPosition to -1 or to a partly decoded
                            // value.
                            bool ready = readNextMeasurementMRM(recordPosition, noOfMsrmts, evH, out lastRecordPosition, out items);
                            foreach (MsrItem item in items)
                            {
                                ReadAllMeasurementsEventArgs e = new ReadAllMeasurementsEventArgs();
                                e.Status = ReadAllStatus.Reading;
                                e.NuOfMeasurements = noOfMsrmts;
                                e.NuOfReocordsRead = nextMsrmtToProcess;
                                e.Item = item;
                                evH(this, e);
                                nextMsrmtToProcess++;
                            }

                            if (ready)
                            {
                                break;
                            }
                        }
                        catch(DecodingMeasurementMessageException excp)
                        {
                            ReadAllMeasurementsEventArgs e = new ReadAllMeasurementsEventArgs();
                            e.Status = ReadAllStatus.Failed;
                            e.Exception = new ReadDataException(excp.ToString());
                            evH(this, e);
                            // After a second decoding failure the handler gets a Failed event, and
                            // after the loop it still gets the Finished event. Handlers must not
                            // take Finished to mean success.
                            break;
                        }
                    }
                }
                // Finished reuses the Startup args, so NuOfReocordsRead is 0 in this event; the
                // running count is only in the Reading events. With zero stored measurements the
                // handler gets Startup followed directly by Finished.
                e1.Status = ReadAllStatus.Finished;
                evH(this, e1);
            }
            catch (Exception e)
            {
                ReadAllMeasurementsEventHandler evH;
                // The handler is cast again because the evH declared inside the try is out of
                // scope here.
                evH = (ReadAllMeasurementsEventHandler)so;

                ReadAllMeasurementsEventArgs e1 = new ReadAllMeasurementsEventArgs();
                e1.Status = ReadAllStatus.Failed;
                ReadDataException excp;
                // Timeouts and any exception other than ReadDataException close the connection
                // before the Failed event is sent. A ReadDataException keeps the connection open.
                if ((e is SendMsgTimeoutException) || (e is SendMessageWaitForAnswerTimeOutException))
                {
                    Connection.disconnect();
                    excp = new ReadDataException("Timeout, " + e.Message);
                }
                else if (e is ReadDataException)
                {
                    excp = new ReadDataException(e.Message);
                }
                else
                {
                    Connection.disconnect();
                    excp = new ReadDataException(e.Message);
                }

                e1.Exception = excp;
                
                evH.Invoke(this, e1);
            }
        }

        /// <summary>
        /// reads the next measurement till it gets an end of
        /// file from the MOM2.
        /// </summary>
        /// <param name="evH">the event handler for this event to retn the data.</param>
        /// <returns>the end of file has been reached</returns>
        private bool readNextMeasurement(int id, ReadAllMeasurementsEventHandler evH)
        {
            string msg = "mrl " + id.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            // process received data string
            if (MomMessages.logRecordNotFound(s))
            {
                // end of file
                return true;
            }

            if (s.StartsWith("0 -1"))
            {
                ReadAllMeasurementsEventArgs e2 = new ReadAllMeasurementsEventArgs();
                e2.Status = ReadAllStatus.UpdateProgress;
                e2.Item = new MsrItem();
                e2.Item.@record = id;

                evH(this, e2);
            }
            else
            {
                MsrItem item = MomMessages.decode_mrl_response(id, s);
                if (item == null)
                {
                    throw new ReadDataException("id: " + id + ", response: " + s);
                }
                ReadAllMeasurementsEventArgs e = new ReadAllMeasurementsEventArgs();
                e.Status = ReadAllStatus.Reading;
                e.Item = item;
                evH.Invoke(this, e);
            }

            return false;
        }

        /// <summary>
        /// reads the next record from the MOM2 using the mrx command.
        /// </summary>
        /// <param name="id">record id to be read</param>
        /// <param name="noOfMsrmts">total record count</param>
        /// <param name="recordPosition">the record position of the record idread</param>
        /// <returns>true if the record was the last record and thus no more record has to be read from the logb file</returns>
        private bool readNextMeasurementMRX(int id, int noOfMsrmts, ReadAllMeasurementsEventHandler evH, out int recordPosition, out MsrItem item)
        {
            recordPosition = -1;

            item = null;

            string msg = "mrx " + id.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            // process received data string
            if (MomMessages.logRecordNotFound(s))
            {
                // end of file
                return true;
            }

            if (s.StartsWith("0 -1"))
            {
                // Silently ignore record already deleted.
            }
            else
            {
                item = MomMessages.decode_mrx_response(id, s, out recordPosition);

                if (item == null)
                {
                    throw new ReadDataException("id: " + id + ", response: " + s);
                }
            }

            return false;
        }

        private bool readNextMeasurementMRM(int id, int noOfMsrmts, ReadAllMeasurementsEventHandler evH, out int recordPosition, out List<MsrItem> items)
        {
            recordPosition = -1;
            bool rc = false;

            items = new List<MsrItem>();

            string msg = "mrm " + id.ToString();
            // this command seems to take more time
            string s = Connection.sendMessageWaitForAnswer(msg, 10000);

            // process received data string
            if (MomMessages.logRecordNotFound(s))
            {
                // end of file
                return true;
            }


            // A reply starting with "0 -1" marks a deleted record. items stays empty and the
            // method returns false with recordPosition -1.
            if (s.StartsWith("0 -1"))
            {
                // Silently ignore record already deleted.
            }
            else
            {
                // The decoder decides both whether this batch holds the last record (the return
                // value) and where the next read starts (recordPosition).
                rc = MomMessages.decode_mrm_response(id, s, out recordPosition, out items);

                if (items == null)
                {
                    throw new ReadDataException("id: " + id + ", response: " + s);
                }
            }

            return rc;
        }

        /// <summary>
        /// sends the delete command for a list of records to be deleted.
        /// </summary>
        /// <param name="list">list of records selected by the user to be deleted.</param>
        public void deleteMeasurements(DeleteAllMeasurementsEventHandler evH, List<MsrItem> list)
        {
            // This method and deleteAllMeasurements share stopDeleteDataThread and
            // deleteDataThread. Starting either one clears the flag and replaces the thread field,
            // and cancelDeleteAllMeasurements stops whichever is running.
            this.stopDeleteDataThread = false;
            this.deleteDataThread = new Thread(() =>
            {
                deleteDataThreaded (evH, list);
            });
            this.deleteDataThread.Start();
        }
        
        /// <summary>
        /// sends the delete command for a list of records to be deleted.
        /// </summary>
        /// <param name="list">list of records selected by the user to be deleted.</param>
        private void deleteDataThreaded(DeleteAllMeasurementsEventHandler evH, List<MsrItem> list)
        {
            try
            {
                // A null list ends the thread without any event, not even Startup or Finished.
                if (list == null)
                {
                    return;
                }

                DeleteAllMeasurementsEventArgs e = new DeleteAllMeasurementsEventArgs();
                e.Status = DeleteAllStatus.Startup;
                evH(this, e);

                foreach (MsrItem item in list)
                {
                    int nextRecordToBeDeleted = item.record;

                    // The flag is checked before each record, so a cancel stops before the next
                    // mdl. The Cancel event names the first record not deleted, and Finished still
                    // follows it.
                    if (this.stopDeleteDataThread)
                    {
                        DeleteAllMeasurementsEventArgs e2 = new DeleteAllMeasurementsEventArgs();
                        e2.Status = DeleteAllStatus.Cancel;
                        e2.Record = nextRecordToBeDeleted;
                        evH(this, e2);
                        break;
                    }

                    DeleteAllMeasurementsEventArgs e1 = new DeleteAllMeasurementsEventArgs();
                    e1.Status = DeleteAllStatus.Deleting;
                    e1.Record = nextRecordToBeDeleted;
                    evH(this, e1);

                    deleteMeasurement(nextRecordToBeDeleted);
                }
                DeleteAllMeasurementsEventArgs e3 = new DeleteAllMeasurementsEventArgs();
                e3.Status = DeleteAllStatus.Finished;
                evH(this, e3);
            }
            catch (Exception e)
            {
                DeleteAllMeasurementsEventArgs e1 = new DeleteAllMeasurementsEventArgs();
                e1.Status = DeleteAllStatus.Failed;
                DeleteDataException excp;
                if ((e is SendMsgTimeoutException) || (e is SendMessageWaitForAnswerTimeOutException))
                {
                    Connection.disconnect();
                    excp = new DeleteDataException("Timeout, " + e.Message);
                }
                else if (e is DeleteDataException)
                {
                    excp = new DeleteDataException(e.Message);
                }
                else
                {
                    Connection.disconnect();
                    excp = new DeleteDataException(e.Message);
                }
                e1.Exception = excp;
                evH(this, e1);
            }
        }

        /// <summary>
        /// deletes 1 record
        /// </summary>
        private void deleteMeasurement(int record)
        {
            // mdl deletes exactly the given record number. It is used for user-selected records,
            // whose numbers come from the list rather than from the MOM2.
            string msg = "mdl " + record.ToString();

            string s = Connection.sendMessageWaitForAnswer(msg);

            if (!MomMessages.statusCodeOK(s))
            {
                throw new DeleteDataException("Sent: " + msg + ", got response: " + s);
            }
        }

        /// <summary>
        /// cancels the delete all measurements process
        /// </summary>
        public void cancelDeleteAllMeasurements()
        {
            this.stopDeleteDataThread = true;
        }

        /// <summary>
        /// sends the delete command for all records to be deleted. This command starts a thread which
        /// will do the whole deletion. To get the progress or to cancel the thread an event handler
        /// for events triggered by the thread must be registered.
        /// </summary>
        public void deleteAllMeasurements (DeleteAllMeasurementsEventHandler evH)
        {
            this.stopDeleteDataThread = false;
            this.deleteDataThread = new Thread (() =>
            {
                deleteAllDataThreaded(evH);
            });
            this.deleteDataThread.Start();
        }

        /// <summary>
        /// sends the delete command for all records to be deleted. This command starts a thread which
        /// will do the whole deletion. To get the progress or to cancel the thread an event handler
        /// for events triggered by the thread must be registered.
        /// </summary>
        private void deleteAllDataThreaded(DeleteAllMeasurementsEventHandler evH)
        {
            try
            {
                // read number of measurements
                string msg = "mrs";

                string s = Connection.sendMessageWaitForAnswer(msg);

                int noOfMsrmts = -1;
                if (!MomMessages.decode_mrs_response(s, out noOfMsrmts))
                {
                    throw new ReadNumberOfMeasurementsException();
                }

                // initial event to allow animation (e.g. setting the progress bar to zero).
                DeleteAllMeasurementsEventArgs e1 = new DeleteAllMeasurementsEventArgs();
                e1.Status = DeleteAllStatus.Startup;
                evH(this, e1);

                if (noOfMsrmts > 0)
                {
                    int lastRecordPosition = -1;
                    int nextRecordToBeDeleted = 0;
                    // read all records

                    for (int i = 1; i <= noOfMsrmts; ++i)
                    {
                        // lastRecordPosition starts at -1, so the first mdx targets record 0. Each
                        // later record number is the next position the MOM2 returned for the
                        // previous delete, not i. The loop runs at most noOfMsrmts times, a count
                        // read once before any delete.
                        nextRecordToBeDeleted = lastRecordPosition + 1;

                        // Unlike the list delete, a cancel here sends no Cancel event. The handler
                        // sees Finished right after the last Deleting event.
                        if (this.stopDeleteDataThread)
                        {
                            break;
                        }

                        // send status event to let the user know what is going on
                        DeleteAllMeasurementsEventArgs e2 = new DeleteAllMeasurementsEventArgs();
                        e2.Status = DeleteAllStatus.Deleting;
                        e2.Record = nextRecordToBeDeleted;
                        evH(this, e2);

                        bool ready = false;

                        ready = deleteMeasurement(nextRecordToBeDeleted, out lastRecordPosition);

                        if (!ready)
                        {
                            this.stopDeleteDataThread = true;
                        }
                    }
                }
                DeleteAllMeasurementsEventArgs e3 = new DeleteAllMeasurementsEventArgs();
                e3.Status = DeleteAllStatus.Finished;
                evH(this, e3);
            }
            catch (Exception e)
            {
                DeleteAllMeasurementsEventArgs e2 = new DeleteAllMeasurementsEventArgs();
                e2.Status = DeleteAllStatus.Failed;

                DeleteDataException excp;
                if ((e is SendMsgTimeoutException) || (e is SendMessageWaitForAnswerTimeOutException))
                {
                    Connection.disconnect();
                    excp = new DeleteDataException("Timeout, " + e.Message);
                }
                else if (e is DeleteDataException)
                {
                    excp = new DeleteDataException(e.Message);
                }
                else
                {
                    Connection.disconnect();
                    excp = new DeleteDataException(e.Message);
                }

                e2.Exception = excp;
                evH (this, e2);
            }
        }

        /// <summary>
        /// deletes one record.
        /// </summary>
        /// <param name="record">the record to be deleted.</param>
        /// <param name="recordPosition">the record position returned by the MOM2.</param>
        private bool deleteMeasurement(int record, out int recordPosition)
        {
            // Unlike the mdl overload, mdx returns the position of the next record, and
            // deleteAllDataThreaded uses that as the next record to delete.
            string msg = "mdx " + record.ToString();
            recordPosition = -1;

            string s = Connection.sendMessageWaitForAnswer(msg);

            int nextRecordPos;
            if (!MomMessages.decode_mdx_response(s, out nextRecordPos))
            {
                throw new DeleteDataException("Sent: " + msg + ", got response: " + s);
            }

            recordPosition = nextRecordPos;
            return true;
        }

        /// <summary>
        /// saves a measurements list (as a table) to a file. The separator used in the file is
        /// determined by the parameter fileType.
        /// The format is a UTF8 encoded text file:
        /// 9C Resistor;4.306;4045;4044;95;0;10;03.07.2014, 18:02:34 +02:00
        /// </summary>
        public void saveMeasurementsListToFile(string fileName, List <MsrItem> list, string fileType, ResourceManager resources, string serialNumber, string mom2SoftwareVersion, string mom2WinSoftwareVersion)
        {
            // append is false, so an existing file is overwritten. StreamWriter given only a path
            // writes UTF-8.
            using (StreamWriter OpenFile = new StreamWriter(fileName, false))
            {
                CultureInfo ci = CultureInfo.CurrentCulture;

                //  There are 7 columns which means 6 separators are needed.
                string separator = "	"; // tab character
                // Tab is the separator unless fileType is exactly "csv" (case-sensitive). For csv
                // a comma is used, except when the current culture writes decimals with a comma,
                // as "de" does; then a semicolon is used. The values below are formatted with the
                // current culture, so this keeps a decimal comma from reading as a column break.
                if (fileType.Equals("csv"))
                {
                    separator = ",";

                    if (separator == ci.NumberFormat.NumberDecimalSeparator) // in case the decimal separator is a comma, a semicolon is used instead
                    {
                        separator = ";";
                    }
                }

                // first line

                string lineZero = "S/N: " + serialNumber;

                lineZero += separator;
                lineZero += resources.GetString("MLHhwVersion");
                lineZero += mom2SoftwareVersion;

                lineZero += separator;
                lineZero += resources.GetString("MLHswVersion");
                lineZero += mom2WinSoftwareVersion;

                // These five separators pad the first line to eight fields. That matches the
                // header and data rows, which each have seven separators.
                lineZero += separator;
                lineZero += separator;
                lineZero += separator;
                lineZero += separator;
                lineZero += separator;

                OpenFile.WriteLine(lineZero);

                // headers
                string headerLine = "";
                headerLine += resources.GetString("MLHlabel");
                headerLine += separator + resources.GetString("MLHresistance");
                headerLine += separator + resources.GetString("MLHmaxCurrent");
                headerLine += separator + resources.GetString("MLHminCurrent");
                headerLine += separator + resources.GetString("MLHminCurrentLimit");
                headerLine += separator + resources.GetString("MLHpfLimit");                
                headerLine += separator + resources.GetString("MLHmeasureTime");
                headerLine += separator + resources.GetString("MLHtimestamp");
                
                OpenFile.WriteLine(headerLine);

                string oneLine;

                string pfLimit;

                foreach (MsrItem item in list)
                {
                    oneLine = ""; // reset for next iteration

                    int pfPercent = item.pfLimit;
                    pfLimit = pfPercent.ToString();

                    // pfMode 0 means no pass/fail evaluation, so the cell is left empty instead of
                    // showing the stored limit.
                    if (item.pfMode == 0) // leave empty if pf is not calculated
                    {
                        pfLimit = "";
                    }

                    oneLine += item.label;
                    oneLine += separator + item.resistance.ToString();
                    oneLine += separator + item.maxCurrent.ToString();
                    oneLine += separator + item.minCurrent.ToString();
                    oneLine += separator + item.minCurrentLimit.ToString();
                    oneLine += separator + pfLimit;
                    oneLine += separator + item.measureTime.ToString();
                    // "G" formats with the current culture, so the timestamp text depends on the
                    // PC's regional settings.
                    oneLine += separator + item.timestamp.ToString("G");

                    OpenFile.WriteLine(oneLine);
                }

                // The path is stored only after all rows were written. If writing throws, the
                // registry keeps the previous path.
                WindowsRegistry.setLastSavedFilePath(fileName);
            }
        }

        /// <summary>
        /// gets the last file path used to save the measurements to the file.
        /// </summary>
        public string getLastSavedFilePath()
        {
            return WindowsRegistry.getLastSavedFilePath();
        }

        /// <summary>
        /// saves hTable with all as key value pairs. 
        /// </summary>
        /// <param name="hTable"></param>
        public void saveTableOfMeasurementsSettings(Hashtable hTable)
        {
            WindowsRegistry.saveTableOfMeasurementsSettings(hTable);
        }

        /// <summary>
        /// reads hTable with all as key value pairs. 
        /// </summary>
        public Hashtable readTableOfMeasurementsSettings()
        {
            return WindowsRegistry.getTableOfMeasurementsSettings();
        }

        /// <summary>
        /// sorts a measurement list according to the header the user clicked on. The sorted
        /// list is returned.
        /// </summary>
        public List<MsrItem> sortMeasurementList(List<MsrItem> list)
        {
            Hashtable htable = WindowsRegistry.getTableOfMeasurementsSettings();


            string currentColumn = "";
            bool ascending = true;

            // Hashtable enumeration order is not defined. If more than one setting holds a sort
            // marker, the last match in enumeration order wins, and which one that is cannot be
            // predicted.
            foreach (string key in htable.Keys)
            {
                // Contains is used, so the marker may sit anywhere in the stored value.
                if (htable[key].ToString().Contains(":asc:"))
                {
                    Console.WriteLine("ASC: " + key);
                    currentColumn = key;
                    ascending = true;
                }
                else if (htable[key].ToString().Contains(":des:"))
                {
                    Console.WriteLine("DES: " + key);
                    currentColumn = key;
                    ascending = false;
                }
            }

            // set a default in case non of the checks above matched
            if (String.IsNullOrWhiteSpace(currentColumn))
            {
                currentColumn = "ColumnLabel";
                ascending = true;
            }

            // A column name not listed below leaves the list in its current order. List.Sort sorts
            // in place and is not stable, so equal values may swap places. The returned list is
            // the same instance that was passed in.
            switch (currentColumn)
            {
                case "ColumnLabel":
                    // Descending order is made by swapping the operands of CompareTo.
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.labelSortable.CompareTo(m2.labelSortable);
                        }
                        return m2.labelSortable.CompareTo(m1.labelSortable);
                    }
                    );
                    break;
                case "ColumnResistance":
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.resistance.CompareTo(m2.resistance);
                        }
                        return m2.resistance.CompareTo(m1.resistance);
                    }
                    );
                    break;
                case "ColumnMaxCurrent":
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.maxCurrent.CompareTo(m2.maxCurrent);
                        }
                        return m2.maxCurrent.CompareTo(m1.maxCurrent);
                    }
                );
                    break;
                case "ColumnMinCurrent":
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.minCurrent.CompareTo(m2.minCurrent);
                        }
                        return m2.minCurrent.CompareTo(m1.minCurrent);
                    }
                    );
                    break;
                case "ColumnMinCurrentLimit":
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.minCurrentLimit.CompareTo(m2.minCurrentLimit);
                        }
                        return m2.minCurrentLimit.CompareTo(m1.minCurrentLimit);
                    }
                );
                    break;
                case "ColumnPassFailLimit":
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.pfLimit.CompareTo(m2.pfLimit);
                        }
                        return m2.pfLimit.CompareTo(m1.pfLimit);
                    }
                );
                    break;
                case "ColumnMeasureTime":
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.measureTime.CompareTo(m2.measureTime);
                        }
                        return m2.measureTime.CompareTo(m1.measureTime);
                    }
                );
                    break;
                case "ColumnTimeStamp":
                    list.Sort((m1, m2) =>
                    {
                        if (ascending)
                        {
                            return m1.timestamp.CompareTo(m2.timestamp);
                        }
                        return m2.timestamp.CompareTo(m1.timestamp);
                    }
                );
                    break;
            }

            return list;
        }

        /// <summary>
        /// Writes the new S/N to the MOM2. The S/N must be > 0 and have
        /// fewer than 8 digits. A MOM2 must exit and it must be connected.
        /// </summary>
        /// <param name="sn"></param>
        public bool writeSerialNumber(int sn)
        {
            // The accepted range is 1 to 9 999 999. Anything else returns false without contacting
            // the MOM2, while a refused write throws.
            if (sn > 0 && sn < 10000000)
            {
                string msg = "sws " + sn.ToString();

                string s = Connection.sendMessageWaitForAnswer(msg);

                if (!MomMessages.statusCodeOK(s))
                {
                    throw new WriteSerialNumberException("Sent s/n: " + sn + ", response: " + s);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// requests the serial number from the MOM2.
        /// </summary>
        public string requestSerialNumber()
        {
            return Connection.requestSerialNumber(false);
        }

        /// <summary>
        /// sets the loop execution flag in the MOM2. It is either on or off.
        /// </summary>
        /// <param name="on"></param>
        public void setLoopExecutionFlag(bool on)
        {
            string eFlag = "0";
            if (on)
            {
                eFlag = "1";
            }

            string msg = "swx " + eFlag;

            string s = Connection.sendMessageWaitForAnswer(msg);

            if (!MomMessages.statusCodeOK(s))
            {
                throw new LoopExecutionFlagException("SENT: " + msg + ", received: " + s);
            }
        }

        /// <summary>
        /// Measures the voltage on the battery pack in mV.
        /// </summary>
        public int measureBatteryVoltage ()
        {
            // Channel 0 of cms reads the battery; adjustCapacitorVoltage uses channel 1 for the
            // capacitor.
            string msg = "cms 0";

            string s = this.Connection.sendMessageWaitForAnswer(msg);

            int batVoltage;
            if (!MomMessages.decode_cms_response(s, out batVoltage))
            {
                throw new MeasureBatteryVoltageException("sent: " + msg + ", response: " + s);
            }

            return batVoltage;
        }

        /// <summary>
        /// gets the calibration factor ADCbattery_fact.
        /// </summary>
        /// <returns>the factor</returns>
        public int readCalibrationFactorForSingleADC ()
        {
            string msg = "crs";

            string s = this.Connection.sendMessageWaitForAnswer(msg);

            int retValue;
            if (!MomMessages.decode_crs_response (s, out retValue ))
            {
                throw new ReadCalibrationADCException("sent: " + msg + ", response: " + s);
            }

            return retValue;
        }

        /// <summary>
        /// writes the ADCbattery_fact.
        /// </summary>
        /// <param name="correctedFactor">the new factor to be set (>0 and <65535)</param>
        /// <param name="permanently">store it in the EEPROM if true otherwise only as work variable for the current session.</param>
        public void writeBatteryCalibrationFactor(int correctedFactor, bool permanently=false)
        {
            // permanently selects ces, which stores the factor in the EEPROM. Otherwise cws
            // changes only the working value for the current session. No range check happens here.
            if (permanently)
            {
                string msg = "ces " + correctedFactor.ToString();

                string s = this.connection.sendMessageWaitForAnswer(msg);

                if (!MomMessages.statusCodeOK(s))
                {
                    throw new ReadCalibrationADCException("sent: " + msg + ", response: " + s);
                }
            }
            else
            {
                string msg = "cws " + correctedFactor.ToString();

                string s = this.connection.sendMessageWaitForAnswer(msg);

                if (!MomMessages.statusCodeOK(s))
                {
                    throw new ReadCalibrationADCException("sent: " + msg + ", response: " + s);
                }
            }
        }

        /// <summary>
        /// checks whether the factory settings are enabled in the registry.
        /// </summary>
        public bool allowFactorySettings()
        {
            string factorySettingsKey = WindowsRegistry.getFactorySettingsKey();
            
            // Only an exact, case-sensitive match of the stored value enables this.
            if(factorySettingsKey.Equals("DallenoService"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// checks whether the calibration page is enabled in the registry.
        /// </summary>
        public bool allowCalibrationPage()
        {
            string enableCalibrationKey = WindowsRegistry.getEnableCalibrationPage();
            if (enableCalibrationKey.Equals("DallenoAllowCalibration"))
            {
               return true;
            }
            return false;
        }

        /// <summary>
        /// shows the calibration factors as per request
        /// </summary>
        public bool showCalibrationFactors()
        {
            string showCalibrationFactorsKey = WindowsRegistry.getShowCalibrationFactors();
            // Only the exact value "1" enables the display.
            if (showCalibrationFactorsKey.Equals("1"))
            {
               return true;
            }
            return false;
        }

        /// <summary>
        /// converts a version string x.y.z into the form R0xY (build z).
        /// </summary>
        /// <param name="version">the version string in the format x.y.z</param>
        public string decodeMom2WinVersion(string version)
        {
            // the format of the version string is x.y.z
            string matchVersionString = @"^(?<Major>\d+)\.(?<Minor>\d+)\.(?<Build>\d+)";

            Regex rc = new Regex(matchVersionString);

            Match mc = rc.Match(version);
            if (mc.Success)
            {
                string matchMajor = mc.Groups["Major"].ToString();
                string matchMinor = mc.Groups["Minor"].ToString();
                string matchBuild = mc.Groups["Build"].ToString();

                int major = Int32.Parse(matchMajor);
                string newMajor = major.ToString("00");

                int minor = Int32.Parse(matchMinor);
                minor += 65;
                char newMinor = (char)minor;

                string decVersion = "R" + newMajor + newMinor + " (build " + matchBuild + ")";

                return decVersion;
            }
            else
            {
                throw new DecodingVersionNumberException("failed to decode '" + version + "'") { Mom2CorruptMsg = true };
            }
        }
    }
}
