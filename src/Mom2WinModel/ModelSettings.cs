/*
 * Builds the full path of the error log for the current day under the user's roaming
 * application-data folder. The folders are created on first use, and the folder path is cached in
 * logFilePath for later calls.
 */
using System;
using System.IO;

namespace Mom2WinModel
{
    public class ModelSettings
    {
        private string logFilePath;

        /// <summary>
        /// The folder is worked out once; the file name is rebuilt on every call, so the log rolls
        /// over to a new file each day with a six-digit yyMMdd stamp.
        /// </summary>
        public string errorLogFileWithPath()
        {
            if(String.IsNullOrEmpty(logFilePath))
                logFilePath = constructLogFilePath();
    
            string dateString = DateTime.Now.ToString("yyMMdd");
            string errorLogFile = "error." + dateString + ".log" ;
            return logFilePath + "\\" + errorLogFile;
        }

        private string getAppPath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return appDataPath;
        }

        /// <summary>
        /// Gives ApplicationData\Programma\MOM2 Win, creating each level only if it is missing.
        /// </summary>
        private string constructLogFilePath()
        {
            string subFolderName1 = "MOM2 Win";
            string subFolderName2 = "Programma";
            string appFolder = getAppPath();

            string appPath = appFolder + "\\" + subFolderName2;
            if (!Directory.Exists(appPath))
            {
                Directory.CreateDirectory(appPath);
            }
            string path = appPath  + "\\" + subFolderName1;
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
