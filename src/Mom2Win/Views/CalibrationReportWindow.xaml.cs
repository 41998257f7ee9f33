/*
 * Shows one calibration report window whose flow document is bound to the presenter's data holder,
 * and lets the user print it or save it as XAML inside an XML file. The static Instance factory
 * hands out the single open window, and closing the window clears that reference so the next call
 * builds a fresh one. On screen the document uses padding half the size of the printed padding.
 */
using System;
using System.Windows;
using Mom2WinPresenter;
using System.Windows.Documents;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Markup;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for CalibrationReportWindow.xaml
    /// </summary>
    public partial class CalibrationReportWindow : Window
    {
        /// <summary>
        /// The open window, or null once it has closed; Instance reads it and OnClosing resets it.
        /// </summary>
        private static CalibrationReportWindow instance = null;

        private Mom2WinPresenter.IMainView _mainView;
        private Mom2WinPresenter.Presenter _presenter;

        private CalibrationReportWindow(IMainView mainView, Presenter presenter)
        {
            _mainView = mainView;
            _presenter = presenter;

            InitializeComponent();
            DataContext = _presenter.dataHolder;
        }

        /// <summary>
        /// The arguments are used only when no window exists; a later call returns the existing
        /// window with its original view and presenter.
        /// </summary>
        public static CalibrationReportWindow Instance(IMainView mainView, Presenter presenter)
        {
            if (instance == null)
            {
                instance = new CalibrationReportWindow(mainView, presenter);
            }
            return instance;
        }

        protected override void OnClosing(
            System.ComponentModel.CancelEventArgs e)
        {
            instance = null;
        }

        // window content is in a xaml document
        // added width and height to be able to print calibration report (without header and footer)
        private void PrintCalibrationReportButton_Click(object sender, RoutedEventArgs e)
        {
            FlowDocument fd = this.CalibrationReportFlowDocument;
            PrintDialog pd = new PrintDialog();
            if ((pd.ShowDialog() == true))
            {
                // Sizing the page to the printable area and setting the column width to the page
                // width keeps the report in one column per sheet.
                fd.PageHeight = pd.PrintableAreaHeight;
                fd.PageWidth = pd.PrintableAreaWidth;
                // Left, top, right and bottom margins; each is twice the on-screen padding of 60,
                // 40, 40, 25.
                Thickness thick = new Thickness(120,80,80,50); 
                fd.PagePadding = thick;
                fd.ColumnWidth = fd.PageWidth;
                fd.ColumnGap = 0;
                pd.PrintDocument(((IDocumentPaginatorSource)this.CalibrationReportFlowDocument).DocumentPaginator, "Calibration Report");
                // Closing after printing also resets the shared instance through OnClosing.
                this.Close();
            }
        }

        private void CalibrationReport_Activated(object sender, EventArgs e)
        {
            // Restores the smaller screen padding each time the window is activated, which undoes
            // the print padding if the window is shown again.
            Thickness thick = new Thickness(60, 40, 40, 25);
            CalibrationReportFlowDocument.PagePadding = thick;                         
        }

        private void SaveCalibrationReportButton_Click(object sender, RoutedEventArgs e)
        {            
            FlowDocument fd = this.CalibrationReportFlowDocument;
            
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "XML Files (*.xml)|*.xml";
            sfd.AddExtension = true;
            sfd.InitialDirectory = _presenter.getLastSavedFilePath();

            // Set only while the modal dialog is up, so the presenter can tell that a save dialog
            // is open.
            _presenter.SaveFileDialogIsOpen = true;
            sfd.ShowDialog();
            _presenter.SaveFileDialogIsOpen = false; 
            
            String filename = sfd.FileName;

            // Writes only when a file name was chosen; the document is serialized with XamlWriter
            // and reparsed as XML before it is saved.
            if (filename != "")
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(XamlWriter.Save(fd));
                xdoc.Save(filename);
            }
        }
    }
}
