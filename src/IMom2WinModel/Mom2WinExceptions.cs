/*
 * Defines one base exception and a family of subclasses, each naming one failure of talking to or
 * measuring with the MOM2, so a handler can choose its reaction by the caught type and still catch
 * them all as the base. The base adds only a settable flag to Exception. Constructors are not
 * inherited in C#, so each subclass offers just the ones it declares. Some have only a
 * parameterless one, giving Exception's default message, and others only one that demands a
 * message. One subclass lives in a second namespace but shares the same base.
 */
using System;

namespace IMom2WinModel
{
    /*
     * Base of every exception that the model throws and the presenter handles.
     * Mom2CorruptMsg tells that the MOM2 answered with a message that could not be decoded.
     */
    public class Mom2WinException : Exception
    {
        /// <summary>
        /// Defaults to false and no constructor sets it, so a thrower that wants to mark a corrupt
        /// message must assign the property after creating the exception; a handler otherwise reads
        /// false.
        /// </summary>
        private bool mom2CorruptMsg;
        public bool Mom2CorruptMsg
        {
            get { return mom2CorruptMsg; }
            set { mom2CorruptMsg = value; }
        }

        public Mom2WinException() { }
        public Mom2WinException(string message) : base(message) { }
        /// <summary>
        /// Only SendMsgTimeoutException passes this overload on, so only it can carry the original
        /// cause in InnerException; every other subclass loses that cause unless it is put into the
        /// message text.
        /// </summary>
        public Mom2WinException(string message, Exception inner) : base(message, inner) { }
    }

    public class CancelMeasureResistanceException : Mom2WinException
    {
        /// <summary>
        /// Parameterless only: the exception is told apart purely by its type, and its Message is
        /// the default text that Exception supplies.
        /// </summary>
        public CancelMeasureResistanceException() { }
    }

    public class CapChargeDischargeException : Mom2WinException
    {
        /// <summary>
        /// A message constructor only, so this type cannot be created without passing text.
        /// </summary>
        public CapChargeDischargeException(string message) : base(message) { }
    }

    public class ComPortClosedException : Mom2WinException
    {
        public ComPortClosedException() { }
    }

    public class DecodingMeasurementMessageException : Mom2WinException
    {
        public DecodingMeasurementMessageException(string message) : base(message) { }
    }

    public class DecodingVersionNumberException : Mom2WinException
    {
        public DecodingVersionNumberException(string message) : base(message) { }
    }

    public class DeleteDataException : Mom2WinException
    {
        public DeleteDataException(string message) : base(message) { }
    }

    public class LoopExecutionFlagException : Mom2WinException
    {
        public LoopExecutionFlagException(string message) : base(message) { }
    }

    public class MeasureBatteryVoltageException : Mom2WinException
    {
        /// <summary>
        /// One of two subclasses with two constructors, so it may be thrown either with or without
        /// a message.
        /// </summary>
        public MeasureBatteryVoltageException() { }
        public MeasureBatteryVoltageException(string message) : base(message) { }
    }

    public class MeasureCAPVoltageException : Mom2WinException
    {
        public MeasureCAPVoltageException(string message) : base(message) { }
    }

    public class MeasureResistanceChargingException : Mom2WinException
    {
        public MeasureResistanceChargingException() { }
    }

    public class MeasureResistanceException : Mom2WinException
    {
        public MeasureResistanceException(string message) : base(message) { }
    }

    public class MeasureResistanceOverflowException : Mom2WinException
    {
        public MeasureResistanceOverflowException() { }
    }

    public class MeasureVoltageException : Mom2WinException
    {
        public MeasureVoltageException(string message) : base(message) { }
    }

    public class MeasureVoltageOverflowException : Mom2WinException
    {
        public MeasureVoltageOverflowException() { }
    }

    public class MeasuredZeroVoltageException : Mom2WinException
    {
        public MeasuredZeroVoltageException() { }
    }

    public class MemoryErrorException : Mom2WinException
    {
        public MemoryErrorException() { }
    }

    public class Mom2ConnectionException : Mom2WinException
    {
        public Mom2ConnectionException(string message) : base(message) { }
    }

    public class NegativeVoltageException : Mom2WinException
    {
        public NegativeVoltageException() { }
    }

    public class ReadCalibrationADCException : Mom2WinException
    {
        public ReadCalibrationADCException(string message) : base(message) { }
    }

    public class ReadCalibrationFactorException : Mom2WinException
    {
        public ReadCalibrationFactorException(string message) : base(message) { }
    }

    public class ReadCalibrationTimeException : Mom2WinException
    {
        public ReadCalibrationTimeException(string message) : base(message) { }
    }

    public class ReadDataException : Mom2WinException
    {
        public ReadDataException(string message) : base(message) { }
    }

    public class ReadMomTimeException : Mom2WinException
    {
        public ReadMomTimeException(string message) : base(message) { }
    }

    public class ReadNumberOfMeasurementsException : Mom2WinException
    {
        public ReadNumberOfMeasurementsException() { }
    }

    public class ReadUserSettingsException : Mom2WinException
    {
        public ReadUserSettingsException(string message) : base(message) { }
    }

    public class ReadingSerialNumberException : Mom2WinException
    {
        public ReadingSerialNumberException(string message) : base(message) { }
    }

    public class RealTimeClockErrorException : Mom2WinException
    {
        public RealTimeClockErrorException() { }
    }

    public class ResistanceCalibrationFactorException : Mom2WinException
    {
        public ResistanceCalibrationFactorException(string message) : base(message) { }
    }

    public class SendMessageWaitForAnswerTimeOutException : Mom2WinException
    {
        public SendMessageWaitForAnswerTimeOutException() { }
    }

    public class SendMsgTimeoutException : Mom2WinException
    {
        public SendMsgTimeoutException(string message) : base(message) { }
        public SendMsgTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    public class SynchronizeTimeException : Mom2WinException
    {
        public SynchronizeTimeException(string message) : base(message) { }
    }

    public class VoltageCalibrationFactorException : Mom2WinException
    {
        public VoltageCalibrationFactorException(string message) : base(message) { }
    }

    public class WriteCalibrationFactorException : Mom2WinException
    {
        public WriteCalibrationFactorException(string message) : base(message) { }
    }

    public class WriteCalibrationTimeException : Mom2WinException
    {
        public WriteCalibrationTimeException(string message) : base(message) { }
    }

    public class WriteSerialNumberException : Mom2WinException
    {
        public WriteSerialNumberException(string message) : base(message) { }
    }

    public class WriteUserSettingsException : Mom2WinException
    {
        public WriteUserSettingsException(string message) : base(message) { }
    }
}

namespace Mom2WinModel
{
    /// <summary>
    /// Declared in the model's namespace rather than beside the others, yet it derives from the
    /// same base by its full name, so a handler catching Mom2WinException also catches a failure to
    /// create the registry key.
    /// </summary>
    public class CreateRegistryKeyException : IMom2WinModel.Mom2WinException
    {
        public CreateRegistryKeyException() { }
    }
}
