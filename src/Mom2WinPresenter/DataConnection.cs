/*
 * Bindable state for the connection status and log-window parts of the UI, built on
 * DataBindingBase. The first six properties call RaisePropertyChanged with their own name on every
 * set, so bound controls can refresh. The device-information properties at the end (serial number,
 * COM port and the version strings) only store the value and raise no notification.
 */
using System;

namespace Mom2WinPresenter
{
    public class DataConnection : DataBindingBase
    {
        /// <summary>
        /// Shows "Disconnected" until a caller sets another status.
        /// </summary>
        private string connectionStatusText = "Disconnected";
        private bool connectionButtonsEnabled;
        private DateTime lastPCTime;
        private string logWindowLogText ="";
        private string logWindowMessageText;
        private bool enableLogWindowSubmitButton;


        /// <summary>
        /// Device details default to "0" for the serial number and to empty strings for the rest
        /// until they are set.
        /// </summary>
        private string serialNumber = "0";
        private string comPort = "";
        private string swVersion = "";
        private string swRevision = "";
        private string pcswRevision = "";


        public DataConnection()
        {
            // Set through the property rather than the field, so the initial disabled state is
            // also announced through RaisePropertyChanged.
            ConnectionButtonsEnabled = false;
        }

        public string ConnectionStatusText
        {
            get { return connectionStatusText; }
            set
            {
                connectionStatusText = value;
                // The string passed must match the property name exactly for WPF bindings to pick
                // up the change.
                RaisePropertyChanged("ConnectionStatusText");
            }
        }

        public bool ConnectionButtonsEnabled
        {
            get { return connectionButtonsEnabled; }
            set
            {
                connectionButtonsEnabled = value;
                RaisePropertyChanged("ConnectionButtonsEnabled");
            }
        }

        public DateTime LastPCTime
        {
            get { return lastPCTime; }
            set
            {
                lastPCTime = value;
                RaisePropertyChanged("LastPCTime");

            }
        }

        public string LogWindowLogText
        {
            get { return logWindowLogText; }
            set
            {
                logWindowLogText = value;
                RaisePropertyChanged("LogWindowLogText");
            }
        }

        public string LogWindowMessageText
        {
            get { return logWindowMessageText; }
            set
            {
                logWindowMessageText = value;
                RaisePropertyChanged("LogWindowMessageText");
            }
        }

        public bool EnableLogWindowSubmitButton
        {
            get { return enableLogWindowSubmitButton; }
            set
            {
                enableLogWindowSubmitButton = value;
                RaisePropertyChanged("EnableLogWindowSubmitButton");
            }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            // Plain setter: unlike the properties above, it raises no change notification.
            set { serialNumber = value; }
        }

        public string ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }

        public string SwVersion
        {
            get { return swVersion; }
            set { swVersion = value; }
        }

        public string SwRevision
        {
            get { return swRevision; }
            set { swRevision = value; }
        }

        public string PcswRevision
        {
            get { return pcswRevision; }
            set { pcswRevision = value; }
        }
    }
}
