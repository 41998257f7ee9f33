using System.Windows;

namespace Mom2WinPresenter
    {
    /// <summary>
    /// All data for programe and related classes for binding to presenter are colected in class DataHolder
    /// </summary>
    public class DataHolder : DataBindingBase
		{
		#region private fields
		private DataFactorySettings factorySettings;
		private DataUserSettings userSettings;
		private DataProgramSettings programSettings;
		private DataMeasurements measurements;
		private DataConnection connection;
		private DataCalibration calibration;

		#endregion
		#region constructors
		/// <summary>
		/// Constructs DataHolder and related subsidiary classes.
		/// </summary>
		public DataHolder()
			{
			// All six objects are created here, so views can bind to their members at once and the
			// properties never return null unless set to it.
			factorySettings = new DataFactorySettings();
			userSettings = new DataUserSettings();
			// DataProgramSettings starts a DispatcherTimer on the current thread's dispatcher.
			// DataHolder must be built on the UI thread, or the clocks never tick.
			programSettings = new DataProgramSettings();
			measurements = new DataMeasurements();
			connection = new DataConnection();
			calibration = new DataCalibration();
			}
		#endregion
		#region public properties
		/// <summary>
		/// Store and return factory settings of a microphone. These (aproximately constant) factors are diferent for each microphone.
		/// View class DataFactorySettings
		/// </summary>
		public DataFactorySettings FactorySettings
			{
			get { return factorySettings; }
			// Replacing one of these objects raises no PropertyChanged, so existing bindings keep
			// showing the old instance. Change its members instead.
			set { factorySettings = value; }
			}

		/// <summary>
		/// Store and return user settings (for example, speed of sound or weather conditions).
		/// View class DataUserSettings
		/// </summary>
		public DataUserSettings UserSettings
			{
			get { return userSettings; }
			set { userSettings = value; }
			}

		/// <summary>
		/// Store and return program settings (Values that a mentained by the program and are invisible or are not changable by normal user).
		/// View class DataProgramSettings
		/// </summary>
		public DataProgramSettings ProgramSettings
			{
			get { return programSettings; }
			set { programSettings = value; }
			}

		/// <summary>
		/// Stores and returns measured data. 
		/// View class DataMeasurements
		/// </summary>
		public DataMeasurements Measurements
			{
			get { return measurements; }
			set { measurements = value; }
			}

		/// <summary>
		/// Stores and returns connection data (which manipulator, which port etc.).
		/// View class DataConnection
		/// </summary>
		public DataConnection Connection
			{
			get { return connection; }
			set { connection = value; }
			}

		/// <summary>
		/// Stores and returns calibration data.
		/// View class DataCalibration
		/// </summary>
		public DataCalibration Calibration
			{
			get { return calibration; }
			set { calibration = value; }
			}


		private string triggerText = "";
		/// <summary>
		/// The text of the triger.
		/// </summary>
		public string TriggerText
			{
			get { return triggerText; }
			set {
				triggerText = value;
				// Like every setter here, it raises PropertyChanged even when the value is
				// unchanged.
				RaisePropertyChanged("TriggerText");
				}
			}

		private bool mainMenuEnabled = true;
		/// <summary>
		/// If main menu is enabled (true) or not (false).
		/// </summary>
		public bool MainMenuEnabled
			{
			get { return mainMenuEnabled; }
			set { 
				mainMenuEnabled = value;
				RaisePropertyChanged("MainMenuEnabled");
				}
			}

		private bool startPageEnabled = true;
		/// <summary>
		/// If start page is enabled (true) or not (false).
		/// </summary>
		public bool StartPageEnabled
			{
			get { return startPageEnabled; }
			set { startPageEnabled = value; 
				RaisePropertyChanged("StartPageEnabled");
				}
			}

		/// <summary>
		/// Collapsed until a page other than the start page is shown.
		/// </summary>
		private Visibility goToStartPageMenuItemVisible = Visibility.Collapsed;
		/// <summary>
		/// if Go to main window main menu item is visible (if is the procedure on other page as main window main page).
		/// </summary>
		public Visibility GoToStartPageMenuItemVisible
			{
			get { return goToStartPageMenuItemVisible; }
			set {
				goToStartPageMenuItemVisible = value;
				RaisePropertyChanged("GoToStartPageMenuItemVisible");
				}
			}

		private bool helpWindowEnabled = true;
		/// <summary>
		/// if help is enabled (true) or not (false)
		/// </summary>
		public bool HelpWindowEnabled
			{
			get { return helpWindowEnabled; }
			set {
				helpWindowEnabled = value;
				RaisePropertyChanged("HelpWindowEnabled");
				}
			}

		private bool logWindowEnabled = true;

		/// <summary>
		/// if log is enabled (true) or not (false)
		/// </summary>
		public bool LogWindowEnabled
			{
			get { return logWindowEnabled; }
			set {
				logWindowEnabled = value;
				RaisePropertyChanged("LogWindowEnabled");
				}
			}

		private string messageBoxTitle = "MOM2 Message Box";
		/// <summary>
		/// Title of the window with message
		/// </summary>
		public string MessageBoxTitle
			{
			get { return messageBoxTitle; }
			set { 
				messageBoxTitle = value;
				RaisePropertyChanged("MessageBoxTitle");
				}
			}
		/// <summary>
		/// Null until first set.
		/// </summary>
		private string messageBoxText;
		/// <summary>
		/// Text in a message window 
		/// </summary>
		public string MessageBoxText
			{
			get { return messageBoxText; }
			set { 
				messageBoxText = value;
				RaisePropertyChanged("MessageBoxText");
				}
			}

		/// <summary>
		/// The default of Visibility is Visible, so the message box shows until it is set
		/// otherwise.
		/// </summary>
		private Visibility messageBoxVisibility;
		/// <summary>
		/// is message box visible
		/// </summary>
		public Visibility MessageBoxVisibility
			{
			get { return messageBoxVisibility; }
			set { 
				messageBoxVisibility = value;
				RaisePropertyChanged("MessageBoxVisibility");
				}
			}

		/// <summary>
		/// Defaults to Visible, like the message box itself.
		/// </summary>
		private Visibility messageBoxCancelButtonVisibility;
		/// <summary>
		/// Is a Cancel button in a mesage box visible
		/// </summary>
		public Visibility MessageBoxCancelButtonVisibility
			{
			get { return messageBoxCancelButtonVisibility; }
			set { 
				messageBoxCancelButtonVisibility = value;
				RaisePropertyChanged("MessageBoxCancelButtonVisibility");
				}
			}

		/// <summary>
		/// Defaults to Left, the first value of HorizontalAlignment.
		/// </summary>
		private HorizontalAlignment messageBoxOKButtonHorizontalAlignment;
		/// <summary>
		/// horizontal alignment of the OK button
		/// </summary>
		public HorizontalAlignment MessageBoxOKButtonHorizontalAlignment
			{
			get { return messageBoxOKButtonHorizontalAlignment; }
			set { 
				messageBoxOKButtonHorizontalAlignment = value;
                RaisePropertyChanged("MessageBoxOKButtonHorizontalAlignment");
				}
			}

		#endregion
		}

    }
