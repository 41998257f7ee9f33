/*
 * Holds the state of a calibration page that compares instrument readings against reference values
 * the user enters, first for three voltage ranges and then for two shunts. Setting a reference,
 * measured or verified value recomputes the matching percentage deviation through
 * calculateAccuracy. It then calls enableFields, which works out again which measure and verify
 * buttons are enabled. When all three verified voltage deviations fall within
 * VoltageAccuracyLimit, CurrentCalibrationEnabled turns on and the shunt controls unlock. Shunt
 * deviations within ResistanceAccuracyLimit then turn on SaveCalibrationFactorsEnabled.
 * int.MaxValue and NaN mark values not yet entered, and emptyAllFields puts every input back to
 * them.
 */
using System;
using System.Windows;

namespace Mom2WinPresenter
{
    /// <summary>
    /// Class holding all data related to the calibration of the instrument
    /// </summary>
    public class DataCalibration : DataBindingBase
    {
        /// <summary>
        /// int.MaxValue in the measured and verified fields, and NaN in the reference and deviation
        /// fields, mean that no value has been entered yet. enableFields and calculateAccuracy test
        /// for exactly these sentinels, so a reading that really equals int.MaxValue is treated as
        /// missing.
        /// </summary>
        private int umeasuredFirstRange = int.MaxValue;
        private int umeasuredSecondRange = int.MaxValue;
        private int umeasuredThirdRange = int.MaxValue;
        /// <summary>
        /// The Old deviations compare the measured reading with the reference. Unlike the verified
        /// deviations further down, no limit check reads them.
        /// </summary>
        private double uOldaccuracyFirstRange = double.NaN;
        private double uOldaccuracySecondRange = double.NaN;
        private double uOldaccuracyThirdRange = double.NaN;
        private double ureferenceFirstRange = double.NaN;
        private double ureferenceSecondRange = double.NaN;
        private double ureferenceThirdRange = double.NaN;
        /// <summary>
        /// Both limits are in percent, the same unit calculateAccuracy returns, and a deviation
        /// must be strictly below them.
        /// </summary>
        private double voltageAccuracyLimit;
        private double resistanceAccuracyLimit;
        private bool currentCalibrationEnabled;
        private bool saveCalibrationFactorsEnabled;
        /// <summary>
        /// The calibration factors and their EEPROM copies are only stored here. Nothing in this
        /// class reads or computes them, and their setters raise no change notification.
        /// </summary>
        private int calibrationFactorVoltageFirstRange;
        private int calibrationFactorVoltageSecondRange;
        private int calibrationFactorVoltageThirdRange;
        private int calibrationFactorVoltageFirstRangeEEPROM;
        private int calibrationFactorVoltageSecondRangeEEPROM;
        private int calibrationFactorVoltageThirdRangeEEPROM;
        private int calibrationFactorCurrentFirstRange;
        private int calibrationFactorCurrentSecondRange;
        private int calibrationFactorCurrentThirdRange;
        private int calibrationFactorCurrentFirstRangeEEPROM;
        private int calibrationFactorCurrentSecondRangeEEPROM;
        private int calibrationFactorCurrentThirdRangeEEPROM;
        private DateTime latestCalibrationTime;
        private double readingCalibrationFactorsMsgOpacity;
        private bool measureVoltageFirstRangeButtonEnabled;
        private bool measureVoltageSeconRangeButtonEnabled;
        private bool measureVoltageThirdRangeButtonEnabled;
        /// <summary>
        /// 0.5 matches the dimmed state that enableFields applies while current calibration is off.
        /// </summary>
        private double resistanceGridOpacity = 0.5;
        private bool referenceShuntTextFieldEnabled;
        private int rmeasuredFirstShunt = int.MaxValue;
        private int rmeasuredSecondShunt = int.MaxValue;
        private double rOldaccuracyFirstShunt = double.NaN;
        private double rOldaccuracySecondShunt = double.NaN;
        private double rreferenceFirstShunt = double.NaN;
        private double rreferenceSecondShunt = double.NaN;
        private Visibility calibrationPageVisible = Visibility.Collapsed;
        private bool calibrationPageEnabled;
        private bool verifyVoltageFirstRangeButtonEnabled;
        private bool verifyVoltageSecondRangeButtonEnabled;
        private bool verifyVoltageThirdRangeButtonEnabled;
        private bool measureFirstShuntButtonEnabled;
        private bool measureSecondShuntButtonEnabled;
        private bool verifyResistanceFirstRangeButtonEnabled;
        private bool verifyResistanceSecondRangeButtonEnabled;
        private bool verifyResistanceThirdRangeButtonEnabled;
        private int uverifiedFirstRange = int.MaxValue;
        private int uverifiedSecondRange = int.MaxValue;
        private int uverifiedThirdRange = int.MaxValue;
        private int rverifiedFirstShunt = int.MaxValue;
        private int rverifiedSecondShunt = int.MaxValue;
        /// <summary>
        /// Deviations of the verified readings. These, not the Old ones, feed
        /// checkVoltageAccuracyLimits and checkResisstanceAccuracyLimits.
        /// </summary>
        private double uaccuracyFirstRange = double.NaN;
        private double uaccuracySecondRange = double.NaN;
        private double uaccuracyThirdRange = double.NaN;
        private double raccuracyFirstShunt = double.NaN;
        private double raccuracySecondShunt = double.NaN;
        private DateTime calibrationFactorsWrittenToIntstrumentTime;
        private Visibility showCalibrationFactorsInReport = Visibility.Hidden;
        private bool calibrationFactorsInitialized = false;
        /// <summary>
        /// Goals, limits and ranges below are stored and announced through RaisePropertyChanged,
        /// but enableFields and the limit checks never read them.
        /// </summary>
        private int voltageGoal;
        private int currentGoal;
        private int capVoltage;
        private int maxVoltage;
        private int minVoltage;
        private int maxCurrent;
        private int minCurrent;
        private int voltageRange;
        private int currentRange;

        /// <summary>
        /// Setting CalibrationPageEnabled runs enableFields once while every input is still at its
        /// sentinel, so all measure and verify buttons start disabled. Both limits default to 1, so
        /// a verified reading must deviate by less than 1 percent.
        /// </summary>
        public DataCalibration()
        {
            CalibrationPageEnabled = false;
            CurrentCalibrationEnabled = false;
            SaveCalibrationFactorsEnabled = false;
            VoltageAccuracyLimit = 1;
            ResistanceAccuracyLimit = 1;
        }

        /// <summary>
        /// There is no notification and no recheck here. A changed limit takes effect only when the
        /// next deviation is set and its check runs.
        /// </summary>
        public double VoltageAccuracyLimit
        {
            set { voltageAccuracyLimit = value; }
            get { return voltageAccuracyLimit; }
        }

        public double ResistanceAccuracyLimit
        {
            set { resistanceAccuracyLimit = value; }
            get { return resistanceAccuracyLimit; }
        }
        /// <summary>
        /// Written by checkVoltageAccuracyLimits and read by enableFields and
        /// checkResisstanceAccuracyLimits. The setter neither notifies nor calls enableFields, so
        /// the shunt controls follow a change only on the next enableFields call.
        /// </summary>
        public bool CurrentCalibrationEnabled
        {
            set { currentCalibrationEnabled = value; }
            get { return currentCalibrationEnabled; }
        }
        /// <summary>
        /// Setting this to true will enable the user to "Write the calibration  factors to instrument"
        /// </summary>
        public bool SaveCalibrationFactorsEnabled
        {
            // Within this class it becomes true only through checkResisstanceAccuracyLimits.
            // checkVoltageAccuracyLimits and the constructor can only set it false.
            set
            {
                saveCalibrationFactorsEnabled = value;
                RaisePropertyChanged("SaveCalibrationFactorsEnabled");
            }
            get { return saveCalibrationFactorsEnabled; }
        }

        public int CalibrationFactorVoltageFirstRange
        {
            set { calibrationFactorVoltageFirstRange = value; }
            get { return calibrationFactorVoltageFirstRange; }
        }
        public int CalibrationFactorVoltageSecondRange
        {
            set { calibrationFactorVoltageSecondRange = value; }
            get { return calibrationFactorVoltageSecondRange; }
        }
        public int CalibrationFactorVoltageThirdRange
        {
            set { calibrationFactorVoltageThirdRange = value; }
            get { return calibrationFactorVoltageThirdRange; }
        }
        public int CalibrationFactorVoltageFirstRangeEEPROM
        {
            set { calibrationFactorVoltageFirstRangeEEPROM = value; }
            get { return calibrationFactorVoltageFirstRangeEEPROM; }
        }
        public int CalibrationFactorVoltageSecondRangeEEPROM
        {
            set { calibrationFactorVoltageSecondRangeEEPROM = value; }
            get { return calibrationFactorVoltageSecondRangeEEPROM; }
        }
        public int CalibrationFactorVoltageThirdRangeEEPROM
        {
            set { calibrationFactorVoltageThirdRangeEEPROM = value; }
            get { return calibrationFactorVoltageThirdRangeEEPROM; }
        }
        public int CalibrationFactorCurrentFirstRange
        {
            set { calibrationFactorCurrentFirstRange = value; }
            get { return calibrationFactorCurrentFirstRange; }
        }
        public int CalibrationFactorCurrentSecondRange
        {
            set { calibrationFactorCurrentSecondRange = value; }
            get { return calibrationFactorCurrentSecondRange; }
        }
        public int CalibrationFactorCurrentThirdRange
        {
            set { calibrationFactorCurrentThirdRange = value; }
            get { return calibrationFactorCurrentThirdRange; }
        }
        public int CalibrationFactorCurrentFirstRangeEEPROM
        {
            set { calibrationFactorCurrentFirstRangeEEPROM = value; }
            get { return calibrationFactorCurrentFirstRangeEEPROM; }
        }
        public int CalibrationFactorCurrentSecondRangeEEPROM
        {
            set { calibrationFactorCurrentSecondRangeEEPROM = value; }
            get { return calibrationFactorCurrentSecondRangeEEPROM; }
        }
        public int CalibrationFactorCurrentThirdRangeEEPROM
        {
            set { calibrationFactorCurrentThirdRangeEEPROM = value; }
            get { return calibrationFactorCurrentThirdRangeEEPROM; }
        }
        public DateTime LatestCalibrationTime
        {
            set { latestCalibrationTime = value; }
            get { return latestCalibrationTime; }
        }

        public double ReadingCalibrationFactorsMsgOpacity
        {
            set
            {
                readingCalibrationFactorsMsgOpacity = value;
                RaisePropertyChanged( "ReadingCalibrationFactorsMsgOpacity" );
            }
            get { return readingCalibrationFactorsMsgOpacity; }
        }
        /// <summary>
        /// Enables the user to measure the uncalibrated voltage with the instrument
        /// </summary>
        public bool MeasureVoltageFirstRangeButtonEnabled
        {
            set
            {
                measureVoltageFirstRangeButtonEnabled = value;
                RaisePropertyChanged( "MeasureVoltageFirstRangeButtonEnabled" );
                // Turning the measure button off also turns its verify button off. When this
                // setter runs inside enableFields, the verify flags are set again right afterwards
                // from the measured value and the reference alone, so that later assignment
                // decides the final state.
                if ( !value )
                {
                    VerifyVoltageFirstRangeButtonEnabled = false;
                }
            }
            get { return measureVoltageFirstRangeButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to measure the uncalibrated voltage with the instrument
        /// </summary>
        public bool MeasureVoltageSeconRangeButtonEnabled
        {
            set
            {
                measureVoltageSeconRangeButtonEnabled = value;
                RaisePropertyChanged( "MeasureVoltageSeconRangeButtonEnabled" );
                if ( !value )
                {
                    VerifyVoltageSecondRangeButtonEnabled = false;
                }
            }
            get { return measureVoltageSeconRangeButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to measure the uncalibrated voltage with the instrument
        /// </summary>
        public bool MeasureVoltageThirdRangeButtonEnabled
        {
            set
            {
                measureVoltageThirdRangeButtonEnabled = value;
                RaisePropertyChanged( "MeasureVoltageThirdRangeButtonEnabled" );
                if ( !value )
                {
                    VerifyVoltageThirdRangeButtonEnabled = false;
                }
            }
            get { return measureVoltageThirdRangeButtonEnabled; }
        }

        public int UmeasuredFirstRange
        {
            set
            {
                umeasuredFirstRange = value;
                RaisePropertyChanged( "UmeasuredFirstRange" );
                // The reading is stored first so that calculateAccuracy and enableFields both see
                // it. The Old deviation is computed against whatever reference is current, and
                // writing int.MaxValue turns it back to NaN.
                UOldaccuracyFirstRange = calculateAccuracy( umeasuredFirstRange, UreferenceFirstRange );
                enableFields();
            }
            get { return umeasuredFirstRange; }
        }

        public int UmeasuredSecondRange
        {
            set
            {
                umeasuredSecondRange = value;
                RaisePropertyChanged( "UmeasuredSecondRange" );
                // Same chain as the first range, compared against the second-range reference.
                UOldaccuracySecondRange = calculateAccuracy( umeasuredSecondRange, UreferenceSecondRange );
                enableFields();
            }
            get { return umeasuredSecondRange; }
        }

        public int UmeasuredThirdRange
        {
            set
            {
                umeasuredThirdRange = value;
                RaisePropertyChanged( "UmeasuredThirdRange" );
                // Same chain as the first range, compared against the third-range reference.
                UOldaccuracyThirdRange = calculateAccuracy( umeasuredThirdRange, UreferenceThirdRange );
                enableFields();
            }
            get { return umeasuredThirdRange; }
        }

        public double UOldaccuracyFirstRange
        {
            set
            {
                uOldaccuracyFirstRange = value;
                RaisePropertyChanged( "UOldaccuracyFirstRange" );
            }
            get { return uOldaccuracyFirstRange; }
        }

        public double UOldaccuracySecondRange
        {
            set
            {
                uOldaccuracySecondRange = value;
                RaisePropertyChanged( "UOldaccuracySecondRange" );
            }
            get { return uOldaccuracySecondRange; }
        }

        public double UOldaccuracyThirdRange
        {
            set
            {
                uOldaccuracyThirdRange = value;
                RaisePropertyChanged( "UOldaccuracyThirdRange" );
            }
            get { return uOldaccuracyThirdRange; }
        }

        public double UreferenceFirstRange
        {
            set
            {
                ureferenceFirstRange = value;
                RaisePropertyChanged( "UreferenceFirstRange" );
                // A new reference does not recompute any deviation already shown; only the next
                // measured or verified value is compared with it. enableFields then enables the
                // measure button only if the reference passes validFirstRangeValue.
                enableFields();
            }
            get { return ureferenceFirstRange; }
        }
        /// <summary>
        /// Accepts a reference whose value divided by 3000 lies in 1800 to 2200 inclusive, that is
        /// a raw 5,400,000 to 6,600,000. For example, 6,000,000 / 3000 = 2000 passes, while
        /// 7,000,000 gives about 2333 and fails. A NaN input makes both comparisons false and
        /// returns true, which is why enableFields tests IsNaN before calling this.
        /// </summary>
        private Boolean validFirstRangeValue( double value )
        {
            value = value / 3000;
            if ( value < 1800 || value > 2200 )
                return false;

            return true;
        }

        /// <summary>
        /// The band after dividing by 3000 is 180 to 220 inclusive, a raw 540,000 to 660,000. For
        /// example, 600,000 gives 200 and passes.
        /// </summary>
        private Boolean validSecondRangeValue( double value )
        {
            value = value / 3000;
            if ( value < 180 || value > 220 )
                return false;

            return true;
        }

        /// <summary>
        /// The band after dividing by 3000 is 9 to 11 inclusive, a raw 27,000 to 33,000. For
        /// example, 30,000 gives 10 and passes, while 36,000 gives 12 and fails.
        /// </summary>
        private Boolean validThirdRangeValue( double value )
        {
            value = value / 3000;
            if ( value < 9 || value > 11 )
                return false;

            return true;
        }
        /// <summary>
        /// Shunt references are divided by 1000 and must land in 0.9 to 1.1 inclusive, a raw 900 to
        /// 1100. For example, 1000 passes and 1200 gives 1.2 and fails. A NaN input returns true
        /// here too, so callers check IsNaN first.
        /// </summary>
        private Boolean validFirstShuntValue( double value )
        {
            value = value / 1000;
            if ( value < 0.9 || value > 1.1 )
                return false;

            return true;
        }

        /// <summary>
        /// The band after dividing by 1000 is 9 to 11 inclusive, a raw 9000 to 11000.
        /// </summary>
        private Boolean validSecondShuntValue( double value )
        {
            value = value / 1000;
            if ( value < 9 || value > 11 )
                return false;

            return true;
        }
        public double UreferenceSecondRange
        {
            set
            {
                ureferenceSecondRange = value;
                RaisePropertyChanged( "UreferenceSecondRange" );
                // Like the first range, this only refreshes button states and leaves existing
                // deviations as they were.
                enableFields();
            }
            get { return ureferenceSecondRange; }
        }

        public double UreferenceThirdRange
        {
            set
            {
                ureferenceThirdRange = value;
                RaisePropertyChanged( "UreferenceThirdRange" );
                enableFields();
            }
            get { return ureferenceThirdRange; }
        }

        public double ResistanceGridOpacity
        {
            set
            {
                resistanceGridOpacity = value;
                RaisePropertyChanged( "ResistanceGridOpacity" );
            }
            get { return resistanceGridOpacity; }
        }
        /// <summary>
        /// Blank on/off of reference shunt text field
        /// </summary>
        public bool ReferenceShuntTextFieldEnabled
        {
            set
            {
                referenceShuntTextFieldEnabled = value;
                RaisePropertyChanged( "ReferenceShuntTextFieldEnabled" );
            }
            get { return referenceShuntTextFieldEnabled; }
        }
        public int RmeasuredFirstShunt
        {
            set
            {
                rmeasuredFirstShunt = value;
                RaisePropertyChanged( "RmeasuredFirstShunt" );
                // Same chain as the measured voltages. The result goes to the Old shunt deviation,
                // which runs no limit check.
                ROldaccuracyFirstShunt = calculateAccuracy( rmeasuredFirstShunt, RreferenceFirstShunt );
                enableFields();
            }
            get { return rmeasuredFirstShunt; }
        }

        public int RmeasuredSecondShunt
        {
            set
            {
                rmeasuredSecondShunt = value;
                RaisePropertyChanged( "RmeasuredSecondShunt" );
                // Same chain for the second shunt, compared against RreferenceSecondShunt.
                ROldaccuracySecondShunt = calculateAccuracy( rmeasuredSecondShunt, RreferenceSecondShunt );
                enableFields();
            }
            get { return rmeasuredSecondShunt; }
        }

        public double ROldaccuracyFirstShunt
        {
            set
            {
                rOldaccuracyFirstShunt = value;
                RaisePropertyChanged( "ROldaccuracyFirstShunt" );
            }
            get { return rOldaccuracyFirstShunt; }
        }

        public double ROldaccuracySecondShunt
        {
            set
            {
                rOldaccuracySecondShunt = value;
                RaisePropertyChanged( "ROldaccuracySecondShunt" );
            }
            get { return rOldaccuracySecondShunt; }
        }

        public double RreferenceFirstShunt
        {
            set
            {
                rreferenceFirstShunt = value;
                RaisePropertyChanged( "RreferenceFirstShunt" );
                // A shunt reference counts toward the buttons only while CurrentCalibrationEnabled
                // is true, because every shunt condition in enableFields requires it.
                enableFields();
            }
            get { return rreferenceFirstShunt; }
        }

        public double RreferenceSecondShunt
        {
            set
            {
                rreferenceSecondShunt = value;
                RaisePropertyChanged( "RreferenceSecondShunt" );
                enableFields();
            }
            get { return rreferenceSecondShunt; }
        }
        public Visibility CalibrationPageVisible
        {
            set
            {
                calibrationPageVisible = value;
                RaisePropertyChanged( "CalibrationPageVisible" );
            }
            get { return calibrationPageVisible; }
        }
        /// <summary>
        /// True will enable the calibration page, but no data sent back to the instrument is allowed
        /// </summary>
        public bool CalibrationPageEnabled
        {
            set
            {
                calibrationPageEnabled = value;
                RaisePropertyChanged( "CalibrationPageEnabled" );
                // enableFields does not read this flag; the call only works out the buttons again
                // from the current values.
                enableFields();
            }
            get { return calibrationPageEnabled; }
        }

        /// <summary>
        /// Enables the user to verify the voltage
        /// </summary>
        public bool VerifyVoltageFirstRangeButtonEnabled
        {
            set
            {
                verifyVoltageFirstRangeButtonEnabled = value;
                RaisePropertyChanged( "VerifyVoltageFirstRangeButtonEnabled" );
            }
            get { return verifyVoltageFirstRangeButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to verify the voltage
        /// </summary>
        public bool VerifyVoltageSecondRangeButtonEnabled
        {
            set
            {
                verifyVoltageSecondRangeButtonEnabled = value;
                RaisePropertyChanged( "VerifyVoltageSecondRangeButtonEnabled" );
            }
            get { return verifyVoltageSecondRangeButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to verify the voltage
        /// </summary>
        public bool VerifyVoltageThirdRangeButtonEnabled
        {
            set
            {
                verifyVoltageThirdRangeButtonEnabled = value;
                RaisePropertyChanged( "VerifyVoltageThirdRangeButtonEnabled" );
            }
            get { return verifyVoltageThirdRangeButtonEnabled; }
        }

        public int UverifiedFirstRange
        {
            set
            {
                uverifiedFirstRange = value;
                RaisePropertyChanged( "UverifiedFirstRange" );
                // Unlike the measured setters, this result goes to UaccuracyFirstRange, whose
                // setter runs checkVoltageAccuracyLimits and enableFields, so enableFields runs
                // twice per assignment. Example: reference 6,000,000 and verified 6,030,000 give
                // 0.5 percent, inside the default limit.
                UaccuracyFirstRange = calculateAccuracy( uverifiedFirstRange, UreferenceFirstRange );
                enableFields();
            }
            get { return uverifiedFirstRange; }
        }

        public int UverifiedSecondRange
        {
            set
            {
                uverifiedSecondRange = value;
                RaisePropertyChanged( "UverifiedSecondRange" );
                // Same chain for the second range; its deviation is one of the three that must all
                // pass before current calibration opens.
                UaccuracySecondRange = calculateAccuracy( uverifiedSecondRange, UreferenceSecondRange );
                enableFields();
            }
            get { return uverifiedSecondRange; }
        }

        public int UverifiedThirdRange
        {
            set
            {
                uverifiedThirdRange = value;
                RaisePropertyChanged( "UverifiedThirdRange" );
                // Same chain for the third range.
                UaccuracyThirdRange = calculateAccuracy( uverifiedThirdRange, UreferenceThirdRange );
                enableFields();
            }
            get { return uverifiedThirdRange; }
        }

        /// <summary>
        /// Enables the user to measure the uncalibrated current with the instrument
        /// </summary>
        public bool MeasureFirstShuntButtonEnabled
        {
            set
            {
                measureFirstShuntButtonEnabled = value;
                RaisePropertyChanged( "MeasureFirstShuntButtonEnabled" );
                // Disabling the shunt measure button also disables its verify button. Inside
                // enableFields, that verify flag is set again right after from
                // CurrentCalibrationEnabled, the reference and the measured value.
                if ( !value )
                {
                    VerifyResistanceFirstRangeButtonEnabled = false;
                }
            }
            get { return measureFirstShuntButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to measure the uncalibrated current with the instrument
        /// </summary>
        public bool MeasureSecondShuntButtonEnabled
        {
            set
            {
                measureSecondShuntButtonEnabled = value;
                RaisePropertyChanged( "MeasureSecondShuntButtonEnabled" );
                // Same cascade for the second shunt.
                if ( !value )
                {
                    VerifyResistanceSecondRangeButtonEnabled = false;
                }
            }
            get { return measureSecondShuntButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to verify the calibrated current
        /// </summary>
        public bool VerifyResistanceFirstRangeButtonEnabled
        {
            set
            {
                verifyResistanceFirstRangeButtonEnabled = value;
                RaisePropertyChanged( "VerifyResistanceFirstRangeButtonEnabled" );
            }
            get { return verifyResistanceFirstRangeButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to verify the calibrated current
        /// </summary>
        public bool VerifyResistanceSecondRangeButtonEnabled
        {
            set
            {
                verifyResistanceSecondRangeButtonEnabled = value;
                RaisePropertyChanged( "VerifyResistanceSecondRangeButtonEnabled" );
            }
            get { return verifyResistanceSecondRangeButtonEnabled; }
        }
        /// <summary>
        /// Enables the user to verify the calibrated current
        /// </summary>
        public bool VerifyResistanceThirdRangeButtonEnabled
        {
            set
            {
                verifyResistanceThirdRangeButtonEnabled = value;
                RaisePropertyChanged( "VerifyResistanceThirdRangeButtonEnabled" );
            }
            get { return verifyResistanceThirdRangeButtonEnabled; }
        }

        public int RverifiedFirstShunt
        {
            set
            {
                rverifiedFirstShunt = value;
                RaisePropertyChanged( "RverifiedFirstShunt" );
                // The deviation goes to RaccuracyFirstShunt, whose setter runs the resistance
                // limit check that decides SaveCalibrationFactorsEnabled.
                RaccuracyFirstShunt = calculateAccuracy( rverifiedFirstShunt, RreferenceFirstShunt );
                enableFields();
            }
            get { return rverifiedFirstShunt; }
        }

        public int RverifiedSecondShunt
        {
            set
            {
                rverifiedSecondShunt = value;
                RaisePropertyChanged( "RverifiedSecondShunt" );
                // Same chain for the second shunt; both shunt deviations must pass before saving
                // is allowed.
                RaccuracySecondShunt = calculateAccuracy( rverifiedSecondShunt, RreferenceSecondShunt );
                enableFields();
            }
            get { return rverifiedSecondShunt; }
        }

        public double UaccuracyFirstRange
        {
            set
            {
                uaccuracyFirstRange = value;
                RaisePropertyChanged( "UaccuracyFirstRange" );
                // checkVoltageAccuracyLimits must run before enableFields. The shunt buttons and
                // the grid opacity then see the updated CurrentCalibrationEnabled in this same
                // call.
                checkVoltageAccuracyLimits();
                enableFields();
            }
            get { return uaccuracyFirstRange; }
        }

        public double UaccuracySecondRange
        {
            set
            {
                uaccuracySecondRange = value;
                RaisePropertyChanged( "UaccuracySecondRange" );
                checkVoltageAccuracyLimits();
                enableFields();
            }
            get { return uaccuracySecondRange; }
        }

        public double UaccuracyThirdRange
        {
            set
            {
                uaccuracyThirdRange = value;
                RaisePropertyChanged( "UaccuracyThirdRange" );
                checkVoltageAccuracyLimits();
                enableFields();
            }
            get { return uaccuracyThirdRange; }
        }

        public double RaccuracyFirstShunt
        {
            set
            {
                raccuracyFirstShunt = value;
                RaisePropertyChanged( "RaccuracyFirstShunt" );
                // The resistance check reads CurrentCalibrationEnabled but never changes it, so
                // running enableFields after it changes no shunt access; it only refreshes the
                // buttons.
                checkResisstanceAccuracyLimits();
                enableFields();
            }
            get { return raccuracyFirstShunt; }
        }

        public double RaccuracySecondShunt
        {
            set
            {
                raccuracySecondShunt = value;
                RaisePropertyChanged( "RaccuracySecondShunt" );
                checkResisstanceAccuracyLimits();
                enableFields();
            }
            get { return raccuracySecondShunt; }
        }

        public DateTime CalibrationFactorsWrittenToIntstrumentTime
        {
            set
            {
                calibrationFactorsWrittenToIntstrumentTime = value;
                RaisePropertyChanged( "CalibrationFactorsWrittenToIntstrumentTime" );
            }
            get { return calibrationFactorsWrittenToIntstrumentTime; }
        }

        public bool CalibrationFactorsInitialized
        {
            set
            {
                calibrationFactorsInitialized = value;
                RaisePropertyChanged( "CalibrationFactorsInitialized" );
            }
            get { return this.calibrationFactorsInitialized; }
        }

        public int VoltageGoal
        {
            set
            {
                voltageGoal = value;
                RaisePropertyChanged( "VoltageGoal" );
            }
            get { return ( voltageGoal ); }
        }

        public int CurrentGoal
        {
            set
            {
                currentGoal = value;
                RaisePropertyChanged( "CurrentGoal" );
            }
            get { return ( currentGoal ); }
        }

        public int CapVoltage
        {
            set
            {
                capVoltage = value;
                RaisePropertyChanged( "CapVoltage" );
            }
            get { return ( capVoltage ); }
        }

        public int MaxVoltage
        {
            set
            {
                maxVoltage = value;
                RaisePropertyChanged( "MaxVoltage" );
            }
            get { return ( maxVoltage ); }
        }

        public int MinVoltage
        {
            set
            {
                minVoltage = value;
                RaisePropertyChanged( "MinVoltage" );
            }
            get { return ( minVoltage ); }
        }

        public int MaxCurrent
        {
            set
            {
                maxCurrent = value;
                RaisePropertyChanged( "MaxCurrent" );
            }
            get { return ( maxCurrent ); }
        }

        public int MinCurrent
        {
            set
            {
                minCurrent = value;
                RaisePropertyChanged( "MinCurrent" );
            }
            get { return ( minCurrent ); }
        }

        public int VoltageRange
        {
            set
            {
                voltageRange = value;
                RaisePropertyChanged( "VoltageRange" );
            }
            get { return ( voltageRange ); }
        }

        public int CurrentRange
        {
            set
            {
                currentRange = value;
                RaisePropertyChanged( "CurrentRange" );
            }
            get { return ( currentRange ); }
        }
        /// <summary>
        /// Writes calibration factors to the report
        /// </summary>
        public Visibility ShowCalibrationFactorsInReport
        {
            set
            {
                showCalibrationFactorsInReport = value;
                RaisePropertyChanged( "ShowCalibrationFactorsInReport" );
            }
            get { return ( showCalibrationFactorsInReport ); }
        }

        /// <summary>
        /// Works out every derived UI flag again from the current values, in a fixed order: voltage
        /// measure buttons, voltage verify buttons, shunt measure buttons, shunt verify buttons,
        /// then the resistance grid. A measure button needs a reference inside its band. A verify
        /// button needs only a measured reading and a non-NaN reference, with no band check.
        /// </summary>
        private void enableFields()
        {
            if ( !double.IsNaN( UreferenceFirstRange ) && validFirstRangeValue( UreferenceFirstRange ) )
            {
                MeasureVoltageFirstRangeButtonEnabled = true;
            }
            else
            {
                MeasureVoltageFirstRangeButtonEnabled = false;
            }
            if ( !double.IsNaN( UreferenceSecondRange ) && validSecondRangeValue( UreferenceSecondRange ) )
            {
                MeasureVoltageSeconRangeButtonEnabled = true;
            }
            else
            {
                MeasureVoltageSeconRangeButtonEnabled = false;
            }
            if ( !double.IsNaN( UreferenceThirdRange ) && validThirdRangeValue( UreferenceThirdRange ) )
            {
                MeasureVoltageThirdRangeButtonEnabled = true;
            }
            else
            {
                MeasureVoltageThirdRangeButtonEnabled = false;
            }
            // This runs after the measure buttons, so its result replaces whatever the measure
            // setter's cascade has just written.
            if ( UmeasuredFirstRange != int.MaxValue && !double.IsNaN( this.UreferenceFirstRange ) )
            {
                VerifyVoltageFirstRangeButtonEnabled = true;
            }
            else
            {
                VerifyVoltageFirstRangeButtonEnabled = false;
            }
            if ( UmeasuredSecondRange != int.MaxValue && !double.IsNaN( this.UreferenceSecondRange ) )
            {
                VerifyVoltageSecondRangeButtonEnabled = true;
            }
            else
            {
                VerifyVoltageSecondRangeButtonEnabled = false;
            }
            if ( UmeasuredThirdRange != int.MaxValue && !double.IsNaN( this.UreferenceThirdRange ) )
            {
                VerifyVoltageThirdRangeButtonEnabled = true;
            }
            else
            {
                VerifyVoltageThirdRangeButtonEnabled = false;
            }

            // The shunt buttons stay disabled until all three voltage deviations have passed,
            // because only checkVoltageAccuracyLimits sets CurrentCalibrationEnabled to true.
            if ( CurrentCalibrationEnabled && !double.IsNaN( RreferenceFirstShunt ) && validFirstShuntValue( RreferenceFirstShunt ) )
            {
                MeasureFirstShuntButtonEnabled = true;
            }
            else
            {
                MeasureFirstShuntButtonEnabled = false;
            }
            if ( CurrentCalibrationEnabled && !double.IsNaN( RreferenceSecondShunt ) && validSecondShuntValue( RreferenceSecondShunt ) )
            {
                MeasureSecondShuntButtonEnabled = true;
            }
            else
            {
                MeasureSecondShuntButtonEnabled = false;
            }
            if ( CurrentCalibrationEnabled && !double.IsNaN( RreferenceFirstShunt ) && RmeasuredFirstShunt != int.MaxValue )
            {
                VerifyResistanceFirstRangeButtonEnabled = true;
            }
            else
            {
                VerifyResistanceFirstRangeButtonEnabled = false;
            }
            if ( CurrentCalibrationEnabled && !double.IsNaN( RreferenceSecondShunt ) && RmeasuredSecondShunt != int.MaxValue )
            {
                VerifyResistanceSecondRangeButtonEnabled = true;
            }
            else
            {
                VerifyResistanceSecondRangeButtonEnabled = false;
            }

            // Whenever current calibration is off, the grid is dimmed to 0.5 and the reference
            // shunt field is locked, which is the same state the fields start in.
            if ( CurrentCalibrationEnabled )
            {
                ResistanceGridOpacity = 1;
                ReferenceShuntTextFieldEnabled = true;
            }
            else
            {
                ResistanceGridOpacity = 0.5;
                ReferenceShuntTextFieldEnabled = false;
            }
        }

        /// <summary>
        /// Each assignment goes through its setter, so every reset raises its notification,
        /// recomputes deviations and runs enableFields again. Resetting the verified voltages makes
        /// their deviations NaN, which never compares below the limit, so CurrentCalibrationEnabled
        /// and SaveCalibrationFactorsEnabled end false. Calibration factors, limits, goals and
        /// timestamps are left untouched.
        /// </summary>
        public void emptyAllFields()
        {
            UmeasuredFirstRange = int.MaxValue;
            UmeasuredSecondRange = int.MaxValue;
            UmeasuredThirdRange = int.MaxValue;
            UreferenceFirstRange = double.NaN;
            UreferenceSecondRange = double.NaN;
            UreferenceThirdRange = double.NaN;
            UverifiedFirstRange = int.MaxValue;
            UverifiedSecondRange = int.MaxValue;
            UverifiedThirdRange = int.MaxValue;
            // These deviations are already NaN from the resets above; assigning them again only
            // repeats the notifications and the checks.
            UOldaccuracyFirstRange = double.NaN;
            UOldaccuracySecondRange = double.NaN;
            UOldaccuracyThirdRange = double.NaN;
            UaccuracyFirstRange = double.NaN;
            UaccuracySecondRange = double.NaN;
            UaccuracyThirdRange = double.NaN;
            RmeasuredFirstShunt = int.MaxValue;
            RmeasuredSecondShunt = int.MaxValue;
            RreferenceFirstShunt = double.NaN;
            RreferenceSecondShunt = double.NaN;
            RverifiedFirstShunt = int.MaxValue;
            RverifiedSecondShunt = int.MaxValue;
            RaccuracyFirstShunt = double.NaN;
            RaccuracySecondShunt = double.NaN;
            ROldaccuracyFirstShunt = double.NaN;
            ROldaccuracySecondShunt = double.NaN;
        }

        /// <summary>
        /// Returns the signed percentage deviation, (verified - reference) / reference * 100, or
        /// NaN when either input is still at its sentinel. Example: reference 200,000 and reading
        /// 201,000 give 1000 / 200,000 * 100 = 0.5, and a reading of 199,000 gives -0.5. The int
        /// reading is widened to double before the subtraction, so the subtraction cannot overflow.
        /// </summary>
        private double calculateAccuracy( int verified, double reference )
        {
            if ( verified == int.MaxValue || double.IsNaN( reference ) )
            {
                return double.NaN;
            }
            else
            {
                if ( Math.Abs(reference) <= double.MinValue )
                {
                    throw new DivideByZeroException();
                }
                else
                {
                    double temp = verified - reference;
                    temp = temp / reference;
                    double accuracy = temp * 100;
                    return accuracy;
                }
            }
        }

        /// <summary>
        /// All three voltage deviations must be strictly inside plus or minus VoltageAccuracyLimit.
        /// A NaN deviation makes the comparison false, so any range not yet verified keeps current
        /// calibration off. With limit 1, the values 0.5, -0.9 and 0.99 pass, but exactly 1.0
        /// fails. The passing branch leaves SaveCalibrationFactorsEnabled as it is; only the
        /// failing branch clears it.
        /// </summary>
        private void checkVoltageAccuracyLimits()
        {
            if ( Math.Abs( UaccuracyFirstRange ) < ( VoltageAccuracyLimit ) && Math.Abs( UaccuracySecondRange ) < ( VoltageAccuracyLimit ) && Math.Abs( UaccuracyThirdRange ) < ( VoltageAccuracyLimit ) )
            {
                CurrentCalibrationEnabled = true;
            }
            else
            {
                CurrentCalibrationEnabled = false;
                SaveCalibrationFactorsEnabled = false;
            }
        }
        /// <summary>
        /// Saving is allowed only while current calibration is on and both shunt deviations are
        /// strictly inside plus or minus ResistanceAccuracyLimit. A NaN deviation fails here in the
        /// same way as in the voltage check.
        /// </summary>
        private void checkResisstanceAccuracyLimits()
        {
            if ( CurrentCalibrationEnabled )
            {
                if ( Math.Abs( RaccuracyFirstShunt ) < ( ResistanceAccuracyLimit ) && Math.Abs( RaccuracySecondShunt ) < ( ResistanceAccuracyLimit ) )
                {
                    SaveCalibrationFactorsEnabled = true;
                }
                else
                {
                    SaveCalibrationFactorsEnabled = false;
                }
            }
            else
            {
                SaveCalibrationFactorsEnabled = false;
            }
        }
    }
}
