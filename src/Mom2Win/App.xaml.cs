using System;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace Mom2Win
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /*
         * Constant to attach to the parent comand line prompt 
         * this will make it possible to see the logging output from 
         * a command prompt when using the Verbose argument
         */
        const int ATTACH_PARENT_PROCESS = -1;
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        private void OnStartup (object sender, StartupEventArgs evArgs)
        {

            // Handle command line arguments of different kinds
            foreach(string Argument in evArgs.Args)
            {
                // Case-insensitive substring match, so "-verbose", "/VERBOSE" and "--Verbose" all
                // enable console logging.
                if (Argument.ToUpper().Contains("VERBOSE"))
                {
                    AttachConsole(ATTACH_PARENT_PROCESS);
                    TextWriterTraceListener consoleOut = new TextWriterTraceListener(Console.Out);
                    // This listener only receives Debug calls, which are compiled out of builds
                    // without DEBUG.
                    Debug.Listeners.Add(consoleOut);
                }
			}

            // Create the startup window
            MainWindow wnd = new MainWindow();

            wnd.Show();
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
			// WPF makes the first window created, here in OnStartup, the MainWindow; before that
			// it is null and the message box is used.
			MainWindow window = (MainWindow)this.MainWindow;
			if (window != null && window.presenter != null)
			{
				window.presenter.handleDispatcherExceptions(e.Exception);
				return;
			}
			MessageBox.Show("Unhandled UI exception:\n\n\"" + e.Exception.Message + "\"\n\nThe application will shut down.");
        }
    }
}
