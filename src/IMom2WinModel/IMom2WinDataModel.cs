using System;

namespace IMom2WinModel
{
    /*
     * Class holding data for a single measurement item, containing previous measured data
     * identified by the Record variable
     */
    public class MsrItem
    {
        /* Name of the measurement, for example "CE-R5-R37" */
        public String label { get; set; }
        /* The max present current used by the measurement instrument */
        public Int32 maxCurrent { get; set; }
        /* minCurrent contains the measured minimum current, need to pass current limit */
        public Int32 minCurrent { get; set; }
        /* the minimum current as consigured in mom2, minCurrent >= minCurrentLimit required to pass */
        public Int32 minCurrentLimit { get; set; }
        /* If a resistance value was used during measure this will hold that value */
        public Int32 resistance { get; set; }
        /* (CCState) contains the type of CCState, identified by values in cConfiguration.js */
        public Int32 pfMode { get; set; }
        /* The limit used when comparing the current or resistance measured */
        public Int32 pfLimit { get; set; }
        /* contains what unit type was used, on unit measurement */
        public Int32 pfUnit { get; set; }
        /* The amount of time used to complete cycling current */
        public Int32 measureTime { get; set; }
        /* "nothing" (record) holds value for record number */
        public Int32 record { get; set; }
        /* "Nothing" Timestamp for measurement */
        public DateTime timestamp { get; set;}
        /* "True" (passFailed) false indicates that the minCurrent was larger used as reflection of pass*/
        public bool minCurrentPassed { get; set; }
        /* see cConfiguration.js for constant status codes, passed, over current limit, under current limit, etc */
        public Int32 passFailed { get; set; }
        /* internally used to ensure keep together when using sort on field */
        public Int32 labelSortable { get; set; }
        /* internaly used by record based sort function */
        public bool selected { get; set; }
    }

    /*
     *  General exceptionargs container, on containing exception error
     */
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Null until a sender assigns it, so handlers must check it before reading Message or
        /// StackTrace.
        /// </summary>
        private Exception ex;

        /// <summary>
        /// Every property in these args classes has a public setter, so a subscriber can change a
        /// value that later subscribers of the same event will then see.
        /// </summary>
        public Exception Ex
        {
            get { return ex; }
            set { ex = value; }
        }
    }

    /* Event Arguments container used by signal when connection status changes
     */
    public class ConnectionStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the ConnectionStatus value 0 until set.
        /// </summary>
        private ConnectionStatus connStatus;
        /* Connection status as defined in eConnectionStatus */
        public ConnectionStatus ConnStatus
        {
            get { return connStatus; }
            set { connStatus = value; }
        }
        private String port;
        public String Port
        {
            get { return port; }
            set { port = value; }
        }

    /* MOM2 return it's one-time generated serial number on connection*/
        String serialNumber;
        /// <summary>
        /// Unlike the version strings below, this has no initializer and is null until set, so
        /// check for null as well as empty.
        /// </summary>
        public String SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

    /* Software version slot */
        String swVersion = "";
        public String SwVersion
        {
            get { return swVersion; }
            set { swVersion = value; }
        }
    /* Software revision slot, for Mom2 embedded software */
        String swRevision = "";
        public String SwRevision
        {
            get { return swRevision; }
            set { swRevision = value; }
        }
    /* Software revision pc slot, key used when connection, disables connection if wrong version */
        String pcswRevision = "";
        /// <summary>
        /// Defaults to an empty string, so a handler comparing revisions sees an empty string, not
        /// null, when nothing was set.
        /// </summary>
        public String PcSwRevision
        {
            get { return pcswRevision; }
            set { pcswRevision = value; }
        }
    }

    /*
     * general communication logging event, logging everything sent or received
     * over the serial interface
     */
    public class CommunicationLogEventArgs : EventArgs
    {
        private String message;
        public String Message
        {
            get { return message; }
            set { message = value; }
        }
        /// <summary>
        /// False, the default, marks text received from the MOM2; true marks text sent to it.
        /// </summary>
        private bool sentToMom2;
        public bool SentToMom2
        {
            get { return sentToMom2; }
            set { sentToMom2 = value; }
        }
    }

    /*
     * Event a rgument container for send when reading measurements,
     * and also contains the record ammount, useful when communication over 
     * serial is not setup to handle asynchronously sent messages
     */
    public class ReadAllMeasurementsEventArgs : EventArgs
    {
        /* container read all status as defined in eReadAllStatus */
        private ReadAllStatus status;
        public ReadAllStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Item, Exception and the counters default to null and 0; this class does not fix which of
        /// them a sender fills.
        /// </summary>
        private MsrItem item;
        public MsrItem Item
        {
            get { return item; }
            set { item = value; }
        }

        private ReadDataException exception;
        public ReadDataException Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        /// <summary>
        /// Both counters start at 0; a handler showing progress, such as 10 of 40 read giving 25
        /// percent, must guard against a total of 0.
        /// </summary>
        private int nuOfMeasurements;
        public int NuOfMeasurements
        {
            get { return nuOfMeasurements; }
            set { nuOfMeasurements = value; }
        }

        private int nuOfReocordsRead;
        public int NuOfReocordsRead
        {
            get { return nuOfReocordsRead; }
            set { nuOfReocordsRead = value; }
        }
    }

    /*
     * Eventargs for delete all status, as defined in eDeleteAllStatus
     */
    public class DeleteAllMeasurementsEventArgs : EventArgs
    {
        private DeleteAllStatus status;
        public DeleteAllStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Zero until set, so an unset value and record 0 look the same.
        /// </summary>
        private int record;
        public int Record
        {
            get { return record; }
            set { record = value; }
        }
        
        private DeleteDataException exception;
        public DeleteDataException Exception
        {
            get { return exception; }
            set { exception = value; }
        }

    }

    public class MeasureResistanceProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as an empty string rather than null, so handlers can compare it without a null
        /// check.
        /// </summary>
        private String sender = "";
        /* sender identifying id of measure resistance that the progress is related to */
        public String Sender
        {
            get { return sender; }
            set { sender = value; }
        }
        
        private int voltageGoal;
        /* targeted capacitor voltage for the measure resistance */
        public int VoltageGoal
        {
            get { return voltageGoal; }
            set { voltageGoal = value; }
        }
        
        private int capVoltage;
        /* the current voltage on the capacitor */
        public int CapVoltage
        {
            get { return capVoltage; }
            set { capVoltage = value; }
        }

        /// <summary>
        /// Min and max values are set independently; nothing here checks that a minimum does not
        /// exceed its maximum.
        /// </summary>
        private int maxVoltage;
        /* peak voltage during time of measure */
        public int MaxVoltage
        {
            get { return maxVoltage; }
            set { maxVoltage = value; }
        }
        private int minVoltage;
        /* lowest voltage during time of measure */
        public int MinVoltage
        {
            get { return minVoltage; }
            set { minVoltage = value; }
        }
        private int maxCurrent;
        /* Peak load current during measure */
        public int MaxCurrent
        {
            get { return maxCurrent; }
            set { maxCurrent = value; }
        }
        private int minCurrent;
        /* lowest current during time of measure */
        public int MinCurrent
        {
            get { return minCurrent; }
            set { minCurrent = value; }
        }

    
        private Exception exception;
        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }
    }
}
