/*
 * Callback delegate types the model uses to report progress, logging and connection changes to its
 * callers.
 */
namespace IMom2WinModel
{
    /// <summary>
    /// Invoked for every line written to or read from the device, with SentToMom2 telling the
    /// direction.
    /// </summary>
    public delegate void CommunicationLogEventHandler(object sender, CommunicationLogEventArgs e);
    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);

    public delegate void ReadAllMeasurementsEventHandler(object sender, ReadAllMeasurementsEventArgs e);
    public delegate void DeleteAllMeasurementsEventHandler(object sender, DeleteAllMeasurementsEventArgs e);
    public delegate void MeasureResistanceProgressEventHandler(object sender, MeasureResistanceProgressEventArgs e);
    public delegate void ConnectionStatusEventHandler(object sender, ConnectionStatusEventArgs e);
}
