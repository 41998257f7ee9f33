/*
 * Holds the user-settings page's state for data binding: each edit property stores its value,
 * raises PropertyChanged and then copies a translated value into the Hashtable of the user that
 * SelectedUserNoValue names, so edits reach the tables the model writes out. Because every setter
 * writes through, SelectedUserNoValue must name a user before the properties are loaded from that
 * user's table; otherwise the loaded values overwrite another user's table. Replacing UserSettings
 * or the selected user does not refresh the edit properties by itself.
 */
namespace Mom2WinPresenter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The settings of the three users of the MOM2. UserSettings holds one table per user,
    /// as the model reads and writes them; the properties show and edit the selected user's table.
    /// </summary>
    public class DataUserSettings : DataBindingBase
    {
        /// <summary>
        /// Entry 0 belongs to user 1, entry 1 to user 2 and so on.
        /// </summary>
        private List<Hashtable> userSettings = new List<Hashtable>();
        public List<Hashtable> UserSettings
        {
            get { return userSettings; }
            set
            {
                userSettings = value;
                RaisePropertyChanged("UserSettings");
            }
        }

        /// <summary>
        /// Kept as text and parsed on every write; text that is not a whole number in range makes
        /// the write-through do nothing.
        /// </summary>
        private String selectedUserNoValue = "1";
        public String SelectedUserNoValue
        {
            get { return selectedUserNoValue; }
            set
            {
                selectedUserNoValue = value;
                RaisePropertyChanged("SelectedUserNoValue");
            }
        }

        /*
         * Writes a setting into the table of the selected user, unless the list does not hold that user yet.
         */
        private void writeToSelectedUser(String key, int value)
        {
            int userNo;
            // Example: with three tables and "2", userNo 2 lies in 1..3 and the value lands in
            // entry 1; with "0", "4", "" or a null list nothing is written and nothing is thrown.
            if (userSettings != null && Int32.TryParse(selectedUserNoValue, out userNo)
                && userNo >= 1 && userNo <= userSettings.Count)
            {
                // The Hashtable indexer adds the key when it is missing and replaces it otherwise,
                // so a table need not hold the key beforehand.
                userSettings[userNo - 1][key] = value;
            }
        }

        private int logModeComboBoxSelectedIndex;
        public int LogModeComboBoxSelectedIndex
        {
            get { return logModeComboBoxSelectedIndex; }
            set
            {
                logModeComboBoxSelectedIndex = value;
                RaisePropertyChanged("LogModeComboBoxSelectedIndex");
                writeToSelectedUser("LogMode", value);
            }
        }

        private int executionStateComboBoxSelectedIndex;
        public int ExecutionStateComboBoxSelectedIndex
        {
            get { return executionStateComboBoxSelectedIndex; }
            set
            {
                executionStateComboBoxSelectedIndex = value;
                RaisePropertyChanged("ExecutionStateComboBoxSelectedIndex");
                // The combo box index is zero-based and the stored state one-based: index 2 stores
                // 3.
                writeToSelectedUser("ExecutionState", value + 1);  // (MANUAL = 1, PAUSE = 2, LOOP = 3)
            }
        }

        private int minCurrentComboBoxSelectedIndex;
        public int MinCurrentComboBoxSelectedIndex
        {
            get { return minCurrentComboBoxSelectedIndex; }
            set
            {
                minCurrentComboBoxSelectedIndex = value;
                RaisePropertyChanged("MinCurrentComboBoxSelectedIndex");
                // Only index 0 gives 50; any other index, including -1 for no selection, gives
                // 100.
                writeToSelectedUser("IMin", value == 0 ? 50 : 100);
            }
        }

        private bool passFailLimitOnRadioButtonChecked;
        public bool PassFailLimitOnRadioButtonChecked
        {
            get { return passFailLimitOnRadioButtonChecked; }
            set
            {
                passFailLimitOnRadioButtonChecked = value;
                RaisePropertyChanged("PassFailLimitOnRadioButtonChecked");
                // Only a button becoming checked writes; unchecking writes nothing, so PFmode
                // follows whichever button of the pair was last set to true.
                if (value)
                    writeToSelectedUser("PFmode", 1);
            }
        }

        private bool passFailLimitOffRadioButtonChecked;
        public bool PassFailLimitOffRadioButtonChecked
        {
            get { return passFailLimitOffRadioButtonChecked; }
            set
            {
                passFailLimitOffRadioButtonChecked = value;
                RaisePropertyChanged("PassFailLimitOffRadioButtonChecked");
                if (value)
                    writeToSelectedUser("PFmode", 0);
            }
        }

        private bool userSettingsMicroOhmRadioButtonChecked;
        public bool UserSettingsMicroOhmRadioButtonChecked
        {
            get { return userSettingsMicroOhmRadioButtonChecked; }
            set
            {
                userSettingsMicroOhmRadioButtonChecked = value;
                RaisePropertyChanged("UserSettingsMicroOhmRadioButtonChecked");
                // PFunit follows the same rule as PFmode, 0 for the micro-ohm button and 1 for the
                // milli-ohm one.
                if (value)
                    writeToSelectedUser("PFunit", 0);
            }
        }

        private bool userSettingsMilliOhmRadioButtonChecked;
        public bool UserSettingsMilliOhmRadioButtonChecked
        {
            get { return userSettingsMilliOhmRadioButtonChecked; }
            set
            {
                userSettingsMilliOhmRadioButtonChecked = value;
                RaisePropertyChanged("UserSettingsMilliOhmRadioButtonChecked");
                if (value)
                    writeToSelectedUser("PFunit", 1);
            }
        }

        private int passFailLimitValue;
        public int PassFailLimitValue
        {
            get { return passFailLimitValue; }
            set
            {
                passFailLimitValue = value;
                RaisePropertyChanged("PassFailLimitValue");
                // Stored as given, with no range check.
                writeToSelectedUser("PFlimit", value);
            }
        }

        /// <summary>
        /// These two flags only drive the view; neither is written into a user's table.
        /// </summary>
        private bool saveToInstrumentButtonEnabled;
        public bool SaveToInstrumentButtonEnabled
        {
            get { return saveToInstrumentButtonEnabled; }
            set
            {
                saveToInstrumentButtonEnabled = value;
                RaisePropertyChanged("SaveToInstrumentButtonEnabled");
            }
        }

        private bool userSettingsPageEnabled;
        public bool UserSettingsPageEnabled
        {
            get { return userSettingsPageEnabled; }
            set
            {
                userSettingsPageEnabled = value;
                RaisePropertyChanged("UserSettingsPageEnabled");
            }
        }
    }
}
