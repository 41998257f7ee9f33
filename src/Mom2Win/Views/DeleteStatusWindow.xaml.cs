using System;
using System.Windows;
using System.Windows.Controls;
using Mom2WinPresenter;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for DeleteStatusWindow.xaml
    /// </summary>
    public partial class DeleteStatusWindow : Window
    {
        IMainView _mainView;
        Presenter _presenter;
        public DeleteStatusWindow(IMainView view, Presenter presenter)
        {
            _mainView = view;
            _presenter = presenter;
            InitializeComponent();
            this.DataContext = _presenter.dataHolder;
        }

        /// <summary>
        /// If window is closed then stop deleting process.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including the automatic close after Finished or Failed, so the
            // cancel request is sent even once deleting has already ended.
            _presenter.cancelDeleteAllMeasurements();
        }

        private void DeleteAllCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Close this window if there is a change to progress making it finish.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteStatusCurrentRecordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string statusText = this.DeleteStatusCurrentRecordTextBox.Text;
            // Only these two exact, case-sensitive strings close the window; any other status
            // text, or a different casing, leaves it open.
            if (statusText.Equals("Finished") || statusText.Equals("Failed"))
            {
                Close();
            }
        }
    }


}
