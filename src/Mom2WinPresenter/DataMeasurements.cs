    /*
     * Bindable state for the measurement views: the serial number, enabling of the fetch page and
     * the table window, the downloaded measurement list, the download label, progress and status,
     * and the delete status. Every setter stores its value and then raises a change notification
     * named after its property through DataBindingBase, so bound controls refresh. Showing the
     * downloading label also disables the fetch page, which stays disabled until something sets it
     * back.
     */
    namespace Mom2WinPresenter
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public class DataMeasurements : DataBindingBase
    {
        // fields used in binding to data sources

        #region fetchDataButton
        private String serialNumberText;

        public String SerialNumberText
        {
            get { return serialNumberText; }
            set
            {
                serialNumberText = value;
                RaisePropertyChanged("SerialNumberText");
            }
        }

        /// <summary>
        /// Starts false, as does the cancel button flag below.
        /// </summary>
        private Boolean fetchDataPageEnabled;
        public Boolean FetchDataPageEnabled
        {
            get { return fetchDataPageEnabled; }
            set
            {
                fetchDataPageEnabled = value;
                RaisePropertyChanged("FetchDataPageEnabled");
            }
        }
        #endregion


        #region tableOfMeasurementsWindow

        /// <summary>
        /// Starts enabled, as does the save-to-file button flag.
        /// </summary>
        private Boolean tableOfMeasurementsWindowEnabled = true;
        public Boolean TableOfMeasurementsWindowEnabled
        {
            get {
                return tableOfMeasurementsWindowEnabled;
            }
            set {
                tableOfMeasurementsWindowEnabled = value;
                RaisePropertyChanged("TableOfMeasurementsWindowEnabled");
            }
        }

        /// <summary>
        /// Starts as an empty list, not null. Only assigning a new list raises a notification;
        /// items added to the current list do not reach bound views.
        /// </summary>
        private List<IMom2WinModel.MsrItem> measurementsList = new List<IMom2WinModel.MsrItem>();
        public List<IMom2WinModel.MsrItem> MeasurementsList
        {
            get { return measurementsList; }
            set
            {
                measurementsList = value;
                RaisePropertyChanged("MeasurementsList");
            }
        }

        /// <summary>
        /// Starts collapsed, so the label stays hidden until a download begins.
        /// </summary>
        private Visibility downloadingDataLabelVisibility = Visibility.Collapsed;

        public Visibility DownloadingDataLabelVisibility
        {
            get { return downloadingDataLabelVisibility; }
            set
            {
                downloadingDataLabelVisibility = value;
                RaisePropertyChanged("DownloadingDataLabelVisibility");

                // Only the Visible case acts; collapsing the label leaves FetchDataPageEnabled as
                // it is.
                if (value == Visibility.Visible)
                {
                    FetchDataPageEnabled = false;
                }
            }
        }

        private String waitWhileDownloadingLabelText;
        public String WaitWhileDownloadingLabelText
        {
            get
            {
                return waitWhileDownloadingLabelText;
            }
            set
            {
                waitWhileDownloadingLabelText = value;
                RaisePropertyChanged("WaitWhileDownloadingLabelText");
            }
        }

        private Boolean saveMeasurementsToFileButtonEnabled = true;
        public Boolean SaveMeasurementsToFileButtonEnabled
        {
            get {  return saveMeasurementsToFileButtonEnabled; }
            set {
                saveMeasurementsToFileButtonEnabled = value;
                RaisePropertyChanged("SaveMeasurementsToFileButtonEnabled");
            }
        }

        /// <summary>
        /// Passed to bindings as given; no range is enforced here.
        /// </summary>
        private Double downloadProgress;
        public Double DownloadProgress
        {
            get
            {
                return downloadProgress;
            }
            set
            {
                downloadProgress = value;
                RaisePropertyChanged("DownloadProgress");
            }
        }
        #endregion

        #region deleteMeasurements
        private String deleteStatusCurrentRecordTextBox;
        public String DeleteStatusCurrentRecordTextBox
        {
            get
            {
                return deleteStatusCurrentRecordTextBox;
            }
            set
            {
                deleteStatusCurrentRecordTextBox = value;
                RaisePropertyChanged("DeleteStatusCurrentRecordTextBox");
            }
        }


        private Boolean cancelButtonEnabled;

        public Boolean CancelButtonEnabled
        {
            get
            {
                return cancelButtonEnabled;
            }
            set
            {
                cancelButtonEnabled = value;
                RaisePropertyChanged("CancelButtonEnabled");
            }
        }
    #endregion
}
}
