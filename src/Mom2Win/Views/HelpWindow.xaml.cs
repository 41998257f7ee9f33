/*
 * A WPF window that exists at most once at a time and shows a web help page in its HelpBrowser
 * control. Instance reuses the open window, and OnClosing clears the static reference so a later
 * call creates a new one. Construction only sets the DataContext, so loadPage must be called to
 * navigate.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Mom2WinPresenter;
using Microsoft.Win32;

namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {

        IMainView _mainView;
        Presenter _presenter;
        static HelpWindow instance;

        private HelpWindow(IMainView view, Presenter presenter)
        {
            _mainView = view;
            _presenter = presenter;
            InitializeComponent();
            DataContext = _presenter.dataHolder;
        }

        public static HelpWindow Instance(IMainView view, Presenter presenter)
        {
            if (instance == null)
            {
                instance = new HelpWindow(view, presenter);
            }
            return instance;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            instance = null;
        }

        public void loadPage()
        {
            HelpBrowser.Navigate(new Uri("http://www.dalleno.com/se/"));
        }
    }
}
