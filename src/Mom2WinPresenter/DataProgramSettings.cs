/*
 * Holds the bindable state of the program settings and connection views: the serial port list and
 * selection, the scan result, the connection text, which buttons are enabled, the factory-settings
 * visibility and the two clocks. Most setters call RaisePropertyChanged so bound controls refresh,
 * but MomDateTimeDiff and CurrentCulture do not. The constructor starts a one-second
 * DispatcherTimer on the constructing thread's dispatcher, and each tick refreshes the PC clock.
 * Once MomDateTimeText holds a real time, each tick also derives it from the PC time minus
 * MomDateTimeDiff, so MomDateTimeDiff must hold a real offset before MomDateTimeText is first set.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;


namespace Mom2WinPresenter
{
    public class DataProgramSettings : DataBindingBase
    {
        private String[] listOfAllSerialPorts;
        private String selectedComPort;
        private String scanForMom2Result;
        private bool disconnectButtonEnabled;
        private bool scanForMom2ButtonEnabled;
        private bool cancelScanButtonEnabled;
        /// <summary>
        /// TimeSpan.MaxValue marks the offset as not yet known. Subtracting it from the current
        /// time falls outside the DateTime range and throws, which is why it must be replaced
        /// before the device clock is shown.
        /// </summary>
        private TimeSpan momDateTimeDiff = TimeSpan.MaxValue;


        /// <summary>
        /// Setting this raises no notification, so a new offset reaches the view at the next tick,
        /// through MomDateTimeText.
        /// </summary>
        public TimeSpan MomDateTimeDiff
        {
            get
            {
                return momDateTimeDiff;
            }
            set
            {
                momDateTimeDiff = value;
            }
        }

        
        /// <summary>
        /// The first tick comes one second after construction, so until then PCDateTimeText stays
        /// at DateTime.MinValue. The tick handler runs on this dispatcher's thread, so setters
        /// called from it raise their notifications on that thread.
        /// </summary>
        public DataProgramSettings()
        {
            
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        /*
         *  Eventhandler for updating the clock timer.        
         */
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            DateTime dt = DateTime.Now;
            PCDateTimeText = dt;
            // DateTime.MinValue means no device time is known, and the device clock then stays
            // frozen. Otherwise it is recomputed each second, for example a PC time of 10:00:00
            // with an offset of 90 seconds gives 09:58:30.
            if(!MomDateTimeText.Equals(DateTime.MinValue))
                MomDateTimeText = dt.Subtract(MomDateTimeDiff);
                
            
        }
        
        public String[] ListOfAllSerialPorts
        {
            get
            {
                return listOfAllSerialPorts;
            }
            set
            {
                listOfAllSerialPorts = value;
                RaisePropertyChanged("ListOfAllSerialPorts");
            }
        }
        public String SelectedComPort
        {
            get
            {
                return selectedComPort;
            }
            set
            {
                selectedComPort = value;
                RaisePropertyChanged("SelectedComPort");
            }
        }
        public String ScanForMom2Result
        {
            get
            {
                return scanForMom2Result;
            }
            set
            {
                scanForMom2Result = value;
                RaisePropertyChanged("ScanForMom2Result");
            }
        }

        /// <summary>
        /// The status text starts out as "Disconnected", until something sets it.
        /// </summary>
        private String connectionStatusText = "Disconnected";
        public String ConnectionStatusText
        {
            get
            {
                return connectionStatusText;
            }
            set
            {
                connectionStatusText = value;
                RaisePropertyChanged("ConnectionStatusText");
            }
        }

        /// <summary>
        /// Only Connect starts out enabled, because the other button flags default to false.
        /// </summary>
        private bool connectButtonEnabled = true;
        public bool ConnectButtonEnabled
        {
            get
            {
                return connectButtonEnabled;
            }
            set
            {
                connectButtonEnabled = value;
                RaisePropertyChanged("ConnectButtonEnabled");
            }
        }

        public bool DisconnectButtonEnabled
        {
            get
            {
                return disconnectButtonEnabled;
            }
            set
            {
                disconnectButtonEnabled = value;
                RaisePropertyChanged("DisconnectButtonEnabled");
            }
        }

        public bool ScanForMom2ButtonEnabled
        {
            get
            {
                return scanForMom2ButtonEnabled;
            }
            set
            {
                scanForMom2ButtonEnabled = value;
                RaisePropertyChanged("ScanForMom2ButtonEnabled");
            }
        }

        public bool CancelScanButtonEnabled
        {
            get
            {
                return cancelScanButtonEnabled;
            }

            set
            {
                cancelScanButtonEnabled = value;
                RaisePropertyChanged("CancelScanButtonEnabled");
            }
        }

        /// <summary>
        /// DateTime.MinValue here is the "no device time" sentinel that the tick handler checks
        /// for.
        /// </summary>
        private DateTime momDateTimeText = DateTime.MinValue;
        public DateTime MomDateTimeText
        {
            get
            {
                return momDateTimeText;
            }
            set
            {
                momDateTimeText = value;
                RaisePropertyChanged("MomDateTimeText");
            }
        }

        private DateTime pcDateTimeText = DateTime.MinValue;
        public DateTime PCDateTimeText
        {
            get
            {
                return pcDateTimeText;
            }
            set
            {
                pcDateTimeText = value;
                RaisePropertyChanged("PCDateTimeText");
            }
        }

        


        /// <summary>
        /// The factory settings section stays hidden until this is set to Visible.
        /// </summary>
        private Visibility factorySettingEnabled = Visibility.Collapsed;
        public Visibility FactorySettingEnabled
        {
            get
            {
                return factorySettingEnabled;
            }
            set
            {
                factorySettingEnabled = value;
                RaisePropertyChanged("FactorySettingEnabled");
            }
        }

        /// <summary>
        /// The UI culture is read once, from whichever thread constructs the object, and setting
        /// this property raises no notification.
        /// </summary>
        private System.Globalization.CultureInfo currentCulture = Thread.CurrentThread.CurrentUICulture;
        public System.Globalization.CultureInfo CurrentCulture
        {
            get
            {
                return currentCulture;
            }
            set
            {
                currentCulture = value;
            }
        }

        /// <summary>
        /// The program settings window starts out enabled.
        /// </summary>
        private bool programSettingsWindowEnabled = true;
        public bool ProgramSettingsWindowEnabled
        {
            get
            {
                return programSettingsWindowEnabled;
            }
            set
            {
                programSettingsWindowEnabled = value;
                RaisePropertyChanged("ProgramSettingsWindowEnabled");
            }
        }


    }
}
