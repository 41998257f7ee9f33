/*
 * Reads and writes the application's per-user settings as string values under one subkey of
 * HKEY_CURRENT_USER, and finds a PDF reader executable through HKEY_CLASSES_ROOT. mom2SubKey picks
 * the subkey path from the executing assembly's name and is called again on every access. Getters
 * open the key read-only and return an empty string when the key or value is absent. Setters open
 * it writable and call SetValue directly, so createMOM2WinSubKey must have run first. The PDF
 * lookup goes from the .pdf file association to a program's shell read or open command, and takes
 * an existing file path from that command line.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Collections;
using System.Windows;
using System.Reflection;

namespace Mom2WinModel
{
    public class WindowsRegistry
    {
         /// <summary>
         /// All settings live under the current user's hive, so each Windows account keeps its own
         /// values.
         /// </summary>
         private static RegistryKey registryRoot = Registry.CurrentUser;
         /// <summary>
         /// Names of the string values stored directly under the application subkey.
         /// </summary>
         private static string prefComPort = "COMportForLatestConnection";
         private static string lastSavedFilePath = "PathForLatestSavedMeasurementsFile";
         private static string factorySettingsKey = "Service";
         private static string lastSelectedLanguageKey = "LastSelectedLanguageKey";
         private static string enableCalibrationPage = "EnableCalibrationPage";
         private static string showCalibrationFactors = "ShowCalibrationFactors";

         private static string mom2SubKey()
         {
             // Default path; it is replaced below when the executing assembly's full name contains
             // the marker text, so that assembly keeps its settings under a separate subkey.
             string key = @"SOFTWARE\Welvovio\MOM2 Win";
             Assembly dlroExe = Assembly.GetExecutingAssembly();

             if (dlroExe != null && dlroExe.ToString().Contains("DLRO-H"))
             {
                 key = @"SOFTWARE\Dalleno\DLRO-H Win";
             }

             return key;
         }

         public static Boolean mom2WinSubKeyExits()
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());

             // OpenSubKey returns null when the key is missing. ToString gives the full name
             // starting with the hive, so EndsWith compares it with the relative path.
             if (mom2Win != null && (mom2Win.ToString().EndsWith(mom2SubKey())))
             {
                 return true;
             }
             return false;
         }

         public static void createMOM2WinSubKey()
         {
             // CreateSubKey also opens a key that already exists, so calling this on an existing
             // key resets the stored COM port to an empty string.
             RegistryKey mom2Win = registryRoot.CreateSubKey(mom2SubKey());

             if (mom2Win != null && (mom2Win.ToString().EndsWith(mom2SubKey())))
             {
                 mom2Win.SetValue(prefComPort, "");
             }
             else
             {
                 // Reached when creation returned null or a key whose name does not end with the
                 // expected path.
                 throw new CreateRegistryKeyException();
             }
         }

         public static string getPreferredComPort()
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());
             string prefComPort = "";

             // A missing subkey or value keeps the empty-string default, so callers cannot tell an
             // unset port from one stored as empty.
             if (mom2Win != null && mom2Win.GetValue(WindowsRegistry.prefComPort) != null)
             {
                 prefComPort = mom2Win.GetValue(WindowsRegistry.prefComPort).ToString();
             }

             return prefComPort;
         }

         public static void setPreferredComPort(string comport)
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey(), true);
             // Opened writable; the subkey must already exist, as created by createMOM2WinSubKey.
             mom2Win.SetValue(prefComPort, comport);
         }

         public static string getLastSavedFilePath()
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());
             string lastSavedFilePath = "";

             if (mom2Win != null && mom2Win.GetValue(WindowsRegistry.lastSavedFilePath) != null)
             {
                 lastSavedFilePath = mom2Win.GetValue(WindowsRegistry.lastSavedFilePath).ToString();
             }

             return lastSavedFilePath;
         }

         public static void setLastSavedFilePath(string path)
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey(), true);
             mom2Win.SetValue(lastSavedFilePath, path);
         }

         public static string getFactorySettingsKey()
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());
             string hiddenKey = "";

             // Same read pattern as getPreferredComPort, applied to the value named by
             // factorySettingsKey.
             if (mom2Win != null && mom2Win.GetValue(WindowsRegistry.factorySettingsKey) != null)
             {
                 hiddenKey = mom2Win.GetValue(WindowsRegistry.factorySettingsKey).ToString();
             }

             return hiddenKey;
         }

         public static void setFactorySettingsKey(string hiddenKey)
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey(), true);
             mom2Win.SetValue(WindowsRegistry.factorySettingsKey, hiddenKey);
         }

         public static string getLastSelectedLanguage()
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());
             string lastSelectedLanguage = "";

             if (mom2Win != null && mom2Win.GetValue(WindowsRegistry.lastSelectedLanguageKey) != null)
             {
                 lastSelectedLanguage = mom2Win.GetValue(WindowsRegistry.lastSelectedLanguageKey).ToString();
             }

             return lastSelectedLanguage;
         }

         public static void setLastSelectedLanguage(string lang)
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey(), true);
             mom2Win.SetValue(WindowsRegistry.lastSelectedLanguageKey, lang);
         }

         public static string getEnableCalibrationPage()
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());
             string enableCode = "";

             // Returns the stored code text unchanged; what the code means is left to the caller.
             if (mom2Win != null && mom2Win.GetValue(WindowsRegistry.enableCalibrationPage) != null)
             {
                 enableCode = mom2Win.GetValue(WindowsRegistry.enableCalibrationPage).ToString();
             }

             return enableCode;
         }

         public static void setEnableCalibrationPage(string enableCode)
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey(), true);
             mom2Win.SetValue(WindowsRegistry.enableCalibrationPage, enableCode);
         }

         public static string getShowCalibrationFactors()
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());
             string enableFactorCode = "";

             // Same pattern again: an absent value comes back as an empty string.
             if (mom2Win != null && mom2Win.GetValue(WindowsRegistry.showCalibrationFactors) != null)
             {
                 enableFactorCode = mom2Win.GetValue(WindowsRegistry.showCalibrationFactors).ToString();
             }

             return enableFactorCode;
         }

         public static void setShowCalibrationFactors(string enableFactorCode)
         {
             RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey(), true);
             mom2Win.SetValue(WindowsRegistry.showCalibrationFactors, enableFactorCode);
         }

         //////////////////////////////////
         /// Help PDF related
         //////////////////////////////////

         public static Boolean getPDFreaderExecutable(out string exePath)
         {
             // Returns true only when a reader path, or an OpenWithList subkey name, containing
             // "Acro" resolves to an existing file. Otherwise it returns false, but exePath may
             // still hold the default-association path or the first usable OpenWithList entry as a
             // fallback.
             exePath = "";
             RegistryKey root = Registry.ClassesRoot;
             // The default value of HKEY_CLASSES_ROOT\.pdf names the program class associated with
             // PDF files.
             RegistryKey pdf = root.OpenSubKey(".pdf", false);
             if (pdf != null)
             {
                 // Can we find an exe based directly on the value of the key ''?
                 string PDFreaderExeRegistryKeyName = pdf.GetValue("").ToString();
                 if (!String.IsNullOrWhiteSpace(PDFreaderExeRegistryKeyName))
                 {
                     exePath = getPDFreaderExePath(PDFreaderExeRegistryKeyName);
                     if (!String.IsNullOrWhiteSpace(exePath))
                     {
                         // Only a path containing "Acro" counts as a match; any other default
                         // reader stays in exePath as the fallback.
                         if (exePath.Contains("Acro"))
                         {
                             // Yes, we found a valid exe
                             return true;
                         }
                     }
                 }

                 // Next, check all the programs under the subkey 'OpenWithList' 
                 RegistryKey OpenWithList = pdf.OpenSubKey("OpenWithList");
                 if (OpenWithList != null)
                 {
                     // Try the first one
                     foreach (string PDFreaderExeSubKeyName in OpenWithList.GetSubKeyNames())
                     {
                         // Remembers the first entry that resolves to an existing executable, for
                         // use when no matching entry follows.
                         if (String.IsNullOrWhiteSpace(exePath))
                         {
                             string potentialExePath = getPDFreaderExePath(PDFreaderExeSubKeyName);
                             if (!String.IsNullOrWhiteSpace(potentialExePath))
                             {
                                 exePath = potentialExePath;
                             }
                         }

                         // Here the match is on the subkey name, not the resolved path; the first
                         // matching name that resolves ends the search.
                         if (PDFreaderExeSubKeyName.Contains("Acro"))
                         {
                             string retV = getPDFreaderExePath(PDFreaderExeSubKeyName);
                             if (!String.IsNullOrWhiteSpace(retV))
                             {
                                 exePath = retV;
                                 return true;
                             }
                         }
                     }

                 }

             }




             return false;
         }


         /// <summary>
         /// Turns a program name into an executable path. It looks under
         /// HKEY_CLASSES_ROOT\{program} first and then under
         /// HKEY_CLASSES_ROOT\Applications\{program}, and returns an empty string at the first
         /// missing key.
         /// </summary>
         public static string getPDFreaderExePath(string program)
         {
             RegistryKey root = Registry.ClassesRoot;
             RegistryKey classesRootKey_ProgramName = root.OpenSubKey(program); 
             RegistryKey classesRoot_Applications_ProgramName_shellOpenOrRead;
             RegistryKey classesRoot_Applications_ProgramName;

             if (classesRootKey_ProgramName != null)
             {
                 classesRoot_Applications_ProgramName = classesRootKey_ProgramName;
             }
             else
             {
                 // On a Vista machine, the path we need is under  classesRoot/Applications/{program name}
                 RegistryKey applications = root.OpenSubKey("Applications");
                 if (applications == null)
                 {
                     return "";
                 }

                 classesRoot_Applications_ProgramName = applications.OpenSubKey(program); 
                 if (classesRoot_Applications_ProgramName == null)
                 {
                     return "";
                 }
             }
 

             RegistryKey classesRoot_Applications_ProgramName_shell = classesRoot_Applications_ProgramName.OpenSubKey("shell");
             if ( classesRoot_Applications_ProgramName_shell == null)
             {
                 return "";
             }

             // The read verb is tried before open; the first verb whose command yields an existing
             // file is returned.
             classesRoot_Applications_ProgramName_shellOpenOrRead = classesRoot_Applications_ProgramName_shell.OpenSubKey("read");
             if ( classesRoot_Applications_ProgramName_shellOpenOrRead != null)
             {
                 string potentialPDFreader = getCommandFromApplicationShellSubKey(classesRoot_Applications_ProgramName_shellOpenOrRead);
                 if (!String.IsNullOrWhiteSpace(potentialPDFreader))
                 {
                     return potentialPDFreader;
                 }
             }

             classesRoot_Applications_ProgramName_shellOpenOrRead = classesRoot_Applications_ProgramName_shell.OpenSubKey("open");
             if (classesRoot_Applications_ProgramName_shellOpenOrRead != null)
             {
                 string potentialPDFreader = getCommandFromApplicationShellSubKey(classesRoot_Applications_ProgramName_shellOpenOrRead);
                 if (!String.IsNullOrWhiteSpace(potentialPDFreader))
                 {
                     return potentialPDFreader;
                 }
             }

             return "";
         }

         private static string getCommandFromApplicationShellSubKey(RegistryKey classesRoot_Applications_ProgramName_shell_OpenOrRead)
         {
             // The command subkey's default value holds the command line; without that subkey the
             // result stays empty.
             RegistryKey classesRoot_Applications_ProgramName_shellOpenOrRead_command = classesRoot_Applications_ProgramName_shell_OpenOrRead.OpenSubKey("command");
             string exePath = "";
             if ( classesRoot_Applications_ProgramName_shellOpenOrRead_command != null)
             {
                 string command = classesRoot_Applications_ProgramName_shellOpenOrRead_command.GetValue("").ToString();
                 exePath = getExePathFromCommandString(command);
             }
             return(exePath);
         }

         /// <summary>
         /// Takes an executable path from a command line in two tries, and returns a path only when
         /// File.Exists confirms it.
         /// </summary>
         private static string getExePathFromCommandString(string command)
         {
             // Typically like
             // C:\Program Files (x86)\Adobe\Reader 11.0\Reader\AcroRd32.exe" "%1
 
             string pattern = @"""(?<ExePath>[^""]+)""";
             // First try: the text inside the first pair of double quotes. For example,
             // "C:\X\reader.exe" "%1" gives C:\X\reader.exe.
             Regex reCommand = new Regex(pattern);
             Match m = reCommand.Match(command);
             if (m.Success)
             {
                 // Typically  C:\Program Files (x86)\Adobe\Reader 11.0\Reader\AcroRd32.exe on win 7
                 string ExePath1 = m.Groups["ExePath"].ToString();
                 if (File.Exists(ExePath1))
                 {
                     return ExePath1;
                 }
             }

             // Take just the first words of the full command string for win 8/win 7
             pattern = @"^(?<ExePath>[^""]+)";
             // Second try, for an unquoted path: everything from the start up to the first quote,
             // trimmed. For example, C:\X\reader.exe "%1" gives C:\X\reader.exe.
             reCommand = new Regex(pattern);
             m = reCommand.Match(command);
             if (m.Success)
             {
                 // Typically  C:\Program Files (x86)\Adobe\Reader 11.0\Reader\AcroRd32.exe on win 7
                 string ExePath2 = m.Groups["ExePath"].ToString();
                 ExePath2 = ExePath2.Trim();
                 if (File.Exists(ExePath2))
                 {
                     return ExePath2;
                 }
             }

             // Neither try gave an existing file, for example when the command starts with a quote
             // whose path does not exist.
             return "";
         }

        public static void saveTableOfMeasurementsSettings(Hashtable hTable)
        {
            // Each entry is written as a string value named by its key, so any key in the table
            // becomes a value under the application subkey; the subkey must already exist.
            RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey(), true);
            foreach (DictionaryEntry kvp in hTable)
            {
                string key = kvp.Key.ToString();
                string value = kvp.Value.ToString();
                mom2Win.SetValue(key, value);
            }
            // Releases the writable handle once all entries are written.
            mom2Win.Close();

        }

        public static Hashtable getTableOfMeasurementsSettings()
        {
            // Returns an empty table when the subkey is missing. Otherwise it holds all twelve
            // column and layout entries, each an empty string if never saved.
            Hashtable colMeasuredItemsSettings = new Hashtable();
            RegistryKey mom2Win = registryRoot.OpenSubKey(mom2SubKey());
            if(mom2Win != null)
            {
                colMeasuredItemsSettings.Add("ColumnLabel", getValue(mom2Win, "ColumnLabel"));
                colMeasuredItemsSettings.Add("ColumnTimeStamp", getValue(mom2Win, "ColumnTimeStamp"));
                colMeasuredItemsSettings.Add("ColumnMaxCurrent", getValue(mom2Win, "ColumnMaxCurrent"));
                colMeasuredItemsSettings.Add("ColumnMinCurrent", getValue(mom2Win, "ColumnMinCurrent"));
                colMeasuredItemsSettings.Add("ColumnMinCurrentLimit", getValue(mom2Win, "ColumnMinCurrentLimit"));
                colMeasuredItemsSettings.Add("ColumnResistance", getValue(mom2Win, "ColumnResistance"));
                colMeasuredItemsSettings.Add("ColumnPassFailLimit", getValue(mom2Win, "ColumnPassFailLimit"));
                colMeasuredItemsSettings.Add("ColumnMeasureTime", getValue(mom2Win, "ColumnMeasureTime"));
                colMeasuredItemsSettings.Add("TableWidth", getValue(mom2Win, "TableWidth"));
                colMeasuredItemsSettings.Add("TableHeight", getValue(mom2Win, "TableHeight"));
                colMeasuredItemsSettings.Add("TableLeft", getValue(mom2Win, "TableLeft"));
                colMeasuredItemsSettings.Add("TableTop", getValue(mom2Win, "TableTop"));
            }
            return colMeasuredItemsSettings;
        }

        /// <summary>
        /// Converts a present value to text and maps a missing one to an empty string, so every
        /// table entry is a non-null string.
        /// </summary>
        private static string getValue(RegistryKey rk, String str)
        {
            string value = "";
            if (rk.GetValue(str) != null)
            {
                value = rk.GetValue(str).ToString();
            }
            return value;
        }
    }
}
