namespace IMom2WinModel
{
    // used to update status field when search for comport and connect
    public enum ConnectionStatus
    {
        /// <summary>
        /// First member, so it is value 0 and the default of an unassigned ConnectionStatus field.
        /// </summary>
        disconnected,
        searching,
        connecting,
        connected
    }

    public enum DeleteAllStatus
    {
        Idle,
        Startup,
        Deleting,
        Finished,
        Failed,
        Cancel
    }

    public enum ReadAllStatus
    {
        Idle,
        Startup,
        Reading,
        Finished,
        Failed,
        UpdateProgress
    }

    public enum Result
    {
        PASS,
        FAIL
    }
}
