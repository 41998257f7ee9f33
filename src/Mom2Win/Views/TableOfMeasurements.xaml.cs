/*
 * A WPF window that shows the measurements held by the presenter's data holder in a data grid,
 * exports them to a file and keeps the grid's column layout, sort directions and window position
 * between sessions. Instance keeps at most one open window, and OnClosing clears it so the next
 * call builds a fresh one. The owner calls initSettings, which loads a 12-entry settings table
 * from the presenter, applies it to the columns and caches each column's sort direction in
 * sortDirections. Each TargetUpdated re-applies those cached directions. On closing, the current
 * layout is written back through the presenter.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Mom2WinPresenter;
using Microsoft.Win32;
using System.ComponentModel;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for TableOfMeasurements.xaml
    /// </summary>
    public partial class TableOfMeasurements : Window
    {
        private IMainView _mainView;
        private Presenter _presenter;
        /// <summary>
        /// Keyed by column field name, such as "ColumnLabel"; each value is a ListSortDirection or
        /// null. Filled while reading settings and read on every TargetUpdated to put the sort
        /// arrows back.
        /// </summary>
        private Hashtable sortDirections = new Hashtable();

        /// <summary>
        /// The one live window; it is reset to null in OnClosing.
        /// </summary>
        private static TableOfMeasurements instance = null;

        private TableOfMeasurements(IMainView view, Presenter presenter) 
        {
            _mainView = view;
            _presenter = presenter;
            InitializeComponent();
            // The DataContext is set after InitializeComponent, so the XAML bindings resolve
            // against the presenter's data holder.
            this.DataContext = _presenter.dataHolder;
        }

        /// <summary>
        /// While a window is open, later calls return it unchanged and ignore the view and
        /// presenter passed in.
        /// </summary>
        public static TableOfMeasurements Instance(IMainView view, Presenter presenter)
        {
            if (instance == null)
            {
                instance = new TableOfMeasurements(view, presenter);
            }
            return instance;
        }

        private void SaveMeasurementsToFileButton_Click(object sender, RoutedEventArgs e)
        {
            saveMeasurementsToFile();
        }

        private void saveMeasurementsToFile()
        {
                try
                {
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = "CSV Files (*.csv)|*.csv|txt files (*.txt)|*.txt|All files (*.*)|*.*"; // Filter files by extension

                    dlg.AddExtension = true;

                    dlg.InitialDirectory = _presenter.getLastSavedFilePath();

                    // The flag stays true only while the modal dialog is up; it is cleared after
                    // ShowDialog returns, and in the catch if ShowDialog throws.
                    _presenter.SaveFileDialogIsOpen = true;

                    dlg.ShowDialog();
                    _presenter.SaveFileDialogIsOpen = false;
                    
                    // Get the selected file name 
                    String fileName = dlg.FileName;
                    // Cancelling the dialog leaves FileName empty, so nothing is written.
                    if (fileName != "")
                    {
                        // FilterIndex is 1-based, so only the CSV entry (1) gives "csv"; the txt
                        // entry (2) and "All files" (3) both give "txt".
                        int ind = dlg.FilterIndex;
                        string extension ="txt";
                        if (ind == 1)
                            extension = "csv";
                        _presenter.saveMeasurementsListToFile(fileName, extension);
                    }
                }
                catch(InvalidOperationException)
                {
                    _presenter.SaveFileDialogIsOpen = false;
                }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops any fetch in progress; only when one was actually interrupted and the user
            // agrees is the save dialog offered before the window closes.
            bool wasInterupted = _presenter.interruptFetchAllMeasurements();
            if(wasInterupted && _presenter.askIfSaveToFile())
            {
                saveMeasurementsToFile();
            }
            saveTableSettings();
            // Clearing the singleton after saving settings lets the next Instance call create a
            // new window.
            instance = null;
        }

        private void ReadMeasurementsCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DeleteDownloadedMeasurementsButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.deleteDownloadedMeasurements();
        }

        private void saveTableSettings()
        {
            // Nothing is saved when the layout is incomplete: a negative DisplayIndex (columns not
            // placed yet) or a NaN Left (position never set). This keeps such a state from
            // overwriting the stored settings.
            if(ColumnLabel.DisplayIndex < 0)
                return;
            if(Double.IsNaN(Left))
                return;

            // Eight column entries plus four geometry entries make 12, the exact count
            // readTableSettings requires before it applies anything.
            Hashtable settings = new Hashtable();
            settings.Add("ColumnLabel", serializeColumnSettings(ColumnLabel));
            settings.Add("ColumnTimeStamp", serializeColumnSettings(ColumnTimeStamp));
            settings.Add("ColumnMaxCurrent", serializeColumnSettings(ColumnMaxCurrent));
            settings.Add("ColumnMinCurrent", serializeColumnSettings(ColumnMinCurrent));
            settings.Add("ColumnMinCurrentLimit", serializeColumnSettings(ColumnMinCurrentLimit));
            settings.Add("ColumnResistance", serializeColumnSettings(ColumnResistance));
            settings.Add("ColumnPassFailLimit", serializeColumnSettings(ColumnPassFailLimit));
            settings.Add("ColumnMeasureTime", serializeColumnSettings(ColumnMeasureTime));
            
            // These strings use the current culture, and readTableSettings parses them back with
            // double.TryParse in the same culture.
            settings.Add("TableWidth", Width.ToString());
            settings.Add("TableHeight", Height.ToString());

            settings.Add("TableLeft", Left.ToString());
            settings.Add("TableTop", Top.ToString());

            _presenter.saveTableOfMeasurementsSettings(settings);
        }

        private void readTableSettings()
        {
            Hashtable settings = _presenter.readTableOfMeasurementsSettings();
            bool dirFound = false;

            // A missing table, or one with any count other than 12, is ignored as a whole and the
            // default sort is used.
            if(settings != null && settings.Count == 12)
            {
                if (deserializeColumnSettings("ColumnLabel", (string)settings["ColumnLabel"], ref ColumnLabel))
                    dirFound = true;

                if (deserializeColumnSettings("ColumnTimeStamp", (string)settings["ColumnTimeStamp"], ref ColumnTimeStamp))
                    dirFound = true;

                if (deserializeColumnSettings("ColumnMaxCurrent", (string)settings["ColumnMaxCurrent"], ref ColumnMaxCurrent))
                    dirFound = true;

                if (deserializeColumnSettings("ColumnMinCurrent", (string)settings["ColumnMinCurrent"], ref ColumnMinCurrent))
                    dirFound = true;

                if (deserializeColumnSettings("ColumnMinCurrentLimit", (string)settings["ColumnMinCurrentLimit"], ref ColumnMinCurrentLimit))
                    dirFound = true;

                if (deserializeColumnSettings("ColumnResistance", (string)settings["ColumnResistance"], ref ColumnResistance))
                    dirFound = true;

                if (deserializeColumnSettings("ColumnPassFailLimit", (string)settings["ColumnPassFailLimit"], ref ColumnPassFailLimit))
                    dirFound = true;

                if (deserializeColumnSettings("ColumnMeasureTime", (string)settings["ColumnMeasureTime"], ref ColumnMeasureTime))
                    dirFound = true;

                // Geometry values that do not parse or are not above zero are skipped, so the XAML
                // size stays in place. A stored Left or Top of 0 or less is therefore never
                // restored.
                double width;
                if (double.TryParse(settings["TableWidth"].ToString(), out width) && width > 0)
                {
                    Width = width;
                }

                double height;
                if (double.TryParse(settings["TableHeight"].ToString(), out height) && height > 0)
                {
                    Height = height;
                }

                double left;
                if (double.TryParse(settings["TableLeft"].ToString(), out left) && left > 0)
                {
                    Left = left;
                }

                double top;
                if (double.TryParse(settings["TableTop"].ToString(), out top) && top > 0)
                {
                    Top = top;
                }
            }
            else
            {
                // Without usable settings, any cached directions are dropped.
                sortDirections = new Hashtable();
            }
            // If no column stored "asc" or "des", the Label column falls back to ascending. The
            // other columns keep null entries.
            if(!dirFound)
            {
                ColumnLabel.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                sortDirections["ColumnLabel"] = ListSortDirection.Ascending;
            }
        }
        

        /// <summary>
        /// Produces "displayIndex:sortDir:width". For example, DisplayIndex 2, Descending and width
        /// 120 give "2:des:120". An unsorted column writes "null", and an unplaced column gives "".
        /// </summary>
        private string serializeColumnSettings(DataGridColumn column)
        {
            if (column.DisplayIndex < 0)
                return "";

            string displayIndex = column.DisplayIndex.ToString();

            string sortDir;
            if (column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                sortDir = "asc";
            else
            {
                if (column.SortDirection == ListSortDirection.Descending)
                    sortDir = "des";
                else sortDir = "null";
            }

            string width = column.Width.ToString();

            return displayIndex + ":"+ sortDir + ":"+width;
        }


        /// <summary>
        /// Needs exactly three ':'-separated parts; anything else, including "", leaves the column
        /// and sortDirections untouched and returns false. It returns true only for "asc" or "des".
        /// Each part is applied on its own, so a bad index or width does not block the others.
        /// </summary>
        private bool deserializeColumnSettings(string name,string settings, ref DataGridTextColumn column)
        {
            bool dirFound = false;
            string[] settingsArray = settings.Split(':');
            if (settingsArray.Length == 3)
            {
                int displayIndex;
                if(int.TryParse(settingsArray[0], out displayIndex) && displayIndex > -1)
                {
                    column.DisplayIndex = displayIndex;
                }

                string sortDir = settingsArray[1];
                if(sortDir.StartsWith("asc"))
                {
                    column.SortDirection = ListSortDirection.Ascending;
                    dirFound = true;
                }
                else
                {
                    if (sortDir.StartsWith("des"))
                    {
                        column.SortDirection = ListSortDirection.Descending;
                        dirFound = true;
                    }
                }
                // Recorded after parsing, so a "null" entry caches whatever direction the column
                // already had, possibly null.
                sortDirections[name] = column.SortDirection;

                double width;
                if (double.TryParse(settingsArray[2], out width) && width > 0)
                {
                    column.Width = new DataGridLength(width);
                }
            }
            return dirFound;
        }

        /// <summary>
        /// Repeats the text-column logic, because a ref parameter must match the column's exact
        /// type.
        /// </summary>
        private bool deserializeColumnSettings(string name, string settings, ref DataGridTemplateColumn column)
        {
            bool dirFound = false;
            string[] settingsArray = settings.Split(':');
            if (settingsArray.Length == 3)
            {
                int displayIndex;
                if (int.TryParse(settingsArray[0], out displayIndex) && displayIndex > -1)
                {
                    column.DisplayIndex = displayIndex;
                }

                string sortDir = settingsArray[1];
                if (sortDir.StartsWith("asc"))
                {
                    column.SortDirection = ListSortDirection.Ascending;
                    dirFound = true;
                }
                else
                {
                    if (sortDir.StartsWith("des"))
                    {
                        column.SortDirection = ListSortDirection.Descending;
                        dirFound = true;
                    }
                }
                sortDirections[name] = column.SortDirection;

                double width;
                if (double.TryParse(settingsArray[2], out width) && width > 0)
                {
                    column.Width = new DataGridLength(width);
                }
            }
            return dirFound;
        }

        /// <summary>
        /// Settings are loaded only here, so the owner has to call this after Instance for the
        /// stored layout to take effect.
        /// </summary>
        public void initSettings()
        {
            readTableSettings();
        }

        /// <summary>
        /// After each binding transfer, every column's direction is set from the cache, with null
        /// for columns that have no entry, and the items are then refreshed so the grid redraws
        /// with those arrows.
        /// </summary>
        private void AllMeasurementsDataGrid_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if(sortDirections["ColumnLabel"] != null)
            {
                ColumnLabel.SortDirection = (ListSortDirection?) sortDirections["ColumnLabel"];
            }
            else
            {
                ColumnLabel.SortDirection = null;
            }
            if (sortDirections["ColumnTimeStamp"] != null)
            {
                ColumnTimeStamp.SortDirection = (ListSortDirection?) sortDirections["ColumnTimeStamp"];
            }
            else
            {
                ColumnTimeStamp.SortDirection = null;
            }
            if (sortDirections["ColumnMaxCurrent"] != null)
            {
                ColumnMaxCurrent.SortDirection = (ListSortDirection?) sortDirections["ColumnMaxCurrent"];
            }
            else
            {
                ColumnMaxCurrent.SortDirection = null;
            }
            if (sortDirections["ColumnMinCurrent"] != null)
            {
                ColumnMinCurrent.SortDirection = (ListSortDirection?) sortDirections["ColumnMinCurrent"];
            }
            else
            {
                ColumnMinCurrent.SortDirection = null;
            }
            if (sortDirections["ColumnMinCurrentLimit"] != null)
            {
                ColumnMinCurrentLimit.SortDirection = (ListSortDirection?) sortDirections["ColumnMinCurrentLimit"];
            }
            else
            {
                ColumnMinCurrentLimit.SortDirection = null;
            }
            if (sortDirections["ColumnResistance"] != null)
            {
                ColumnResistance.SortDirection = (ListSortDirection?) sortDirections["ColumnResistance"];
            }
            else
            {
                ColumnResistance.SortDirection = null;
            }
            if (sortDirections["ColumnPassFailLimit"] != null)
            {
                ColumnPassFailLimit.SortDirection = (ListSortDirection?) sortDirections["ColumnPassFailLimit"];
            }
            else
            {
                ColumnPassFailLimit.SortDirection = null;
            }
            if (sortDirections["ColumnMeasureTime"] != null)
            {
                ColumnMeasureTime.SortDirection = (ListSortDirection?) sortDirections["ColumnMeasureTime"];
            }
            else
            {
                ColumnMeasureTime.SortDirection = null;
            }
            AllMeasurementsDataGrid.Items.Refresh();
        }

        /// <summary>
        /// Handled on key-up, after the grid's Ctrl+C copy has filled the clipboard. Only the
        /// Unicode text is read back, and the clipboard is cleared and refilled with that single
        /// format, so any other formats the copy placed there are dropped.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                string allRowsString = Clipboard.GetText(TextDataFormat.UnicodeText);
                Clipboard.Clear();
                Clipboard.SetData(DataFormats.UnicodeText, allRowsString);
            }
        }

    }
}
