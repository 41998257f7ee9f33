/*
 * Bindable state for the factory-settings dialog. Every setter stores its value and raises
 * PropertyChanged under the property's name. Some setters also drive the enable flags: a non-NaN
 * reference voltage enables the measure button, and a measured voltage above zero other than
 * int.MaxValue enables the verify button. Turning the measure button off also turns the verify
 * button off. initFields resets the voltages to their "no value" markers, NaN and int.MaxValue.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace Mom2WinPresenter
{
    public class DataFactorySettings : DataBindingBase
    {
        private bool enableFactorySettingsWindow;
        public bool EnableFactorySettingsWindow
        {
            get { return enableFactorySettingsWindow; }
            set
            {
                enableFactorySettingsWindow = value;
                RaisePropertyChanged("EnableFactorySettingsWindow");
            }
        }

        private int serialNumberInput;
        public int SerialNumberInput
        {
            get { return serialNumberInput; }
            set
            {
                serialNumberInput = value;
                RaisePropertyChanged("SerialNumberInput");
            }
        }

        private bool loopExecutionFlagOn;
        public bool LoopExecutionFlagOn
        {
            get { return loopExecutionFlagOn; }
            set
            {
                loopExecutionFlagOn = value;
                RaisePropertyChanged("LoopExecutionFlagOn");
            }
        }
        /// <summary>
        /// This flag starts true while LoopExecutionFlagOn starts false. Each setter changes only
        /// its own field, so callers keep the pair consistent.
        /// </summary>
        private bool loopExecutionFlagOff = true;
        public bool LoopExecutionFlagOff
        {
            get { return loopExecutionFlagOff; }
            set
            {
                loopExecutionFlagOff = value;
                RaisePropertyChanged("LoopExecutionFlagOff");
            }
        }

        /// <summary>
        /// NaN marks "no reference yet". Setting NaN does not turn the measure button off; only a
        /// real value turns it on.
        /// </summary>
        private double referenceBatteryVoltage = double.NaN;
        public double ReferenceBatteryVoltage
        {
            get { return referenceBatteryVoltage; }
            set
            {
                referenceBatteryVoltage = value;
                RaisePropertyChanged("ReferenceBatteryVoltage");
                if (!Double.IsNaN(value))
                    EnableMeasureBatteryVoltageButton = true;
            }
        }

        private int measuredBatteryVoltage;
        public int MeasuredBatteryVoltage
        {
            get { return measuredBatteryVoltage; }
            set
            {
                measuredBatteryVoltage = value;
                RaisePropertyChanged("MeasuredBatteryVoltage");
                // int.MaxValue is the "not measured" marker set by initFields. For example, 0 or
                // int.MaxValue disables verify, while 12 enables it.
                if(value > 0 && value != int.MaxValue)
                    EnableVerifyBatteryVoltageButton = true;
                else
                    EnableVerifyBatteryVoltageButton = false;
            }
        }

        private int verifiedBatteryVoltage;
        public int VerifiedBatteryVoltage
        {
            get { return verifiedBatteryVoltage; }
            set
            {
                verifiedBatteryVoltage = value;
                RaisePropertyChanged("VerifiedBatteryVoltage");
            }
        }

        private int factorBatteryVoltage;
        public int FactorBatteryVoltage
        {
            get { return factorBatteryVoltage; }
            set
            {
                factorBatteryVoltage = value;
                RaisePropertyChanged("FactorBatteryVoltage");
            }
        }

        /// <summary>
        /// The reference is set first but NaN leaves the measure button as it was. The measured
        /// value is set to int.MaxValue, which turns verify off. VerifiedBatteryVoltage uses the
        /// same marker.
        /// </summary>
        public void initFields()
        {
            ReferenceBatteryVoltage = double.NaN;
            MeasuredBatteryVoltage = int.MaxValue;
            VerifiedBatteryVoltage = int.MaxValue;
        }

        
        private bool enableMeasureBatteryVoltageButton;
        public bool EnableMeasureBatteryVoltageButton
        {
            get { return enableMeasureBatteryVoltageButton; }
            set
            {
                enableMeasureBatteryVoltageButton = value;
                RaisePropertyChanged("EnableMeasureBatteryVoltageButton");
                // Only switching off cascades: disabling measure also disables verify, but
                // enabling measure leaves verify unchanged.
                if(!enableMeasureBatteryVoltageButton)
                    EnableVerifyBatteryVoltageButton = false;
            }
        }

        private bool enableVerifyBatteryVoltageButton;
        public bool EnableVerifyBatteryVoltageButton
        {
            get { return enableVerifyBatteryVoltageButton; }
            set
            {
                enableVerifyBatteryVoltageButton = value;
                RaisePropertyChanged("EnableVerifyBatteryVoltageButton");
            }
        }
    }

}
