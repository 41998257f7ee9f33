/*
 * Runs each job the presenter offers against the Mom2Device stub, one Mom2Session per test:
 * connecting and scanning, the clock, fetching, sorting, saving and deleting measurements, user
 * settings, calibration, factory settings, the log window and the About version. The record helper
 * builds stored measurements, fetch collects the background fetch events until it finishes or
 * fails, and waitForDelete does the same for deletes. Background jobs call their handlers on other
 * threads, so every event list is locked when written and read, and tests poll with
 * Mom2Session.WaitFor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using IMom2WinModel;
using Mom2Win.Stubs;
using Mom2WinModel;
using Mom2WinPresenter;
using Xunit;

namespace Mom2Win.Tests
{
    /// <summary>
    /// One test a job of MOM2 Win, through the Model as the presenter calls it, against the MOM2 stand-in.
    /// </summary>
    public class ModelJobTests
    {
        /// <summary>
        /// Builds a stored record whose currents, minimum current limit and measure time are the
        /// same for every record; the timestamp's seconds equal rec, so each record's time is
        /// distinct and predictable. The pass/fail fields default to 0, which the fetch test shows
        /// coming back as pfLimit -1.
        /// </summary>
        private static Mom2Device.Record record(int rec, string label, int resistance, int pfMode = 0, int pfLimit = 0, int pfUnit = 0)
        {
            return new Mom2Device.Record
            {
                Rec = rec, Label = label, Time = new DateTime(2026, 11, 3, 14, 5, rec), IMin = 95, IMax = 110,
                IMinLimit = 50, Resistance = resistance, PfMode = pfMode, PfLimit = pfLimit, PfUnit = pfUnit, MeasureTime = 10
            };
        }

        /// <summary>
        /// Starts fetchAllMeasurements, blocks until a Finished or Failed event arrives and returns
        /// the copied events in arrival order.
        /// </summary>
        private static List<ReadAllMeasurementsEventArgs> fetch(Mom2Session s)
        {
            List<ReadAllMeasurementsEventArgs> events = new List<ReadAllMeasurementsEventArgs>();
            // the model sends the same arguments again for Startup and Finished: keep what each event said
            s.Model.fetchAllMeasurements((sender, e) =>
            {
                lock (events)
                    events.Add(new ReadAllMeasurementsEventArgs { Status = e.Status, Item = e.Item, NuOfMeasurements = e.NuOfMeasurements, NuOfReocordsRead = e.NuOfReocordsRead, Exception = e.Exception });
            });
            Mom2Session.WaitFor(() => { lock (events) return events.Any(e => e.Status == ReadAllStatus.Finished || e.Status == ReadAllStatus.Failed); });
            return events;
        }

        /// <summary>
        /// Blocks until the delete job reports Finished or Failed; the cancel test shows a
        /// cancelled delete still ends with one of these.
        /// </summary>
        private static List<DeleteAllMeasurementsEventArgs> waitForDelete(List<DeleteAllMeasurementsEventArgs> events)
        {
            Mom2Session.WaitFor(() => { lock (events) return events.Any(e => e.Status == DeleteAllStatus.Finished || e.Status == DeleteAllStatus.Failed); });
            return events;
        }

        [Fact]
        public void ConnectOnNamedPortReportsTheInstrumentAndRemembersThePort()
        {
            using (Mom2Session s = new Mom2Session())
            {
                Assert.Equal(ConnectionStatus.connected, s.Model.connStatus());
                // The session joins the event fields with single spaces, so while connecting, with
                // serial number and versions still empty, four spaces trail the port name.
                Assert.Contains("connecting " + s.Device.PortName + "    ", s.ConnectionEvents);
                Assert.Contains("connected " + s.Device.PortName + " 1234567 R02 B R01A (build 0)", s.ConnectionEvents);
                Mom2Session.WaitFor(() => WindowsRegistry.getPreferredComPort() == s.Device.PortName);    // remembered after the event

                s.Model.disconnectFromMom2();
                Assert.Equal(ConnectionStatus.disconnected, s.Model.connStatus());
                Assert.StartsWith("disconnected", s.ConnectionEvents.Last());
                // a second connect while the first is under way is refused
                s.Model.connectToMom(s.Device.PortName);
                // connectToMom returns while the connection is still being made, so this second
                // call lands during it and must throw.
                Assert.Throws<InvalidOperationException>(() => s.Model.connectToMom(s.Device.PortName));
                // Waits for the first connect to finish so Dispose disconnects a settled
                // connection.
                Mom2Session.WaitFor(() => s.Model.connStatus() == ConnectionStatus.connected);
            }
        }

        [Fact]
        public void ScanFindsTheRememberedPort()
        {
            // false skips the automatic connect, so the scan starts from a disconnected model.
            using (Mom2Session s = new Mom2Session(false))
            {
                WindowsRegistry.setPreferredComPort(s.Device.PortName);
                // With "scan" the model searches ports itself; the port stored as preferred above
                // is the first one reported, as the first event shows.
                s.Model.connectToMom("scan");
                Mom2Session.WaitFor(() => s.Model.connStatus() == ConnectionStatus.connected && s.ConnectionEvents.Any(e => e.StartsWith("connected")));
                Assert.Equal("searching " + s.Device.PortName + "    ", s.ConnectionEvents.First());
                Assert.Equal("1234567", s.Model.requestSerialNumber());
            }
        }

        [Fact]
        public void ReadsAndSynchronizesTheClock()
        {
            using (Mom2Session s = new Mom2Session())
            {
                // Sets the instrument clock three hours behind the PC; the small windows below
                // allow for the time between the device reading its clock and the assertion.
                s.Device.ClockOffset = TimeSpan.FromHours(-3);
                Assert.InRange(s.Model.getMom2Time(), DateTime.Now.AddHours(-3).AddSeconds(-2), DateTime.Now.AddHours(-3).AddSeconds(1));
                Assert.InRange(s.Model.momTimeDiff().TotalHours, -3.001, -2.999);

                // synchTime brings the instrument clock back to the PC's, so both the device
                // offset and the model's difference end near zero.
                s.Model.synchTime();
                Assert.InRange(s.Device.ClockOffset.TotalSeconds, -2, 1);
                Assert.InRange(s.Model.momTimeDiff().TotalSeconds, -2, 1);
            }
        }

        [Fact]
        public void FetchesAllMeasurementsSortedAsLastSaved()
        {
            using (Mom2Session s = new Mom2Session())
            {
                // Record numbers have gaps, so record numbers and read counts differ, and the
                // resistances are unsorted so the sort below is visible.
                s.Device.Records.AddRange(new[] {
                    record(1, "1a11", 4306, 1, 5, 1), record(2, "CE12", 120), record(4, "7", 9000),
                    record(5, "2b31", 15, 1, 10, 0), record(9, "X", 700) });
                // Every column gets "0:null:100" and only ColumnResistance gets "1:des:100"; the
                // last assertion shows this yields a descending sort by resistance.
                Hashtable columns = new Hashtable();
                foreach (string column in new[] { "ColumnLabel", "ColumnTimeStamp", "ColumnMaxCurrent", "ColumnMinCurrent", "ColumnMinCurrentLimit", "ColumnPassFailLimit", "ColumnMeasureTime" })
                {
                    columns.Add(column, "0:null:100");
                }
                columns.Add("ColumnResistance", "1:des:100");
                s.Model.saveTableOfMeasurementsSettings(columns);

                List<ReadAllMeasurementsEventArgs> events = fetch(s);

                Assert.Equal(ReadAllStatus.Startup, events.First().Status);
                // The Startup event already carries the total, 5, before any record is read.
                Assert.Equal(5, events.First().NuOfMeasurements);
                Assert.Equal(ReadAllStatus.Finished, events.Last().Status);
                List<MsrItem> items = events.Where(e => e.Status == ReadAllStatus.Reading).Select(e => e.Item).ToList();
                // NuOfReocordsRead counts the records read, 1 to 5, while the items carry the
                // instrument's record numbers 1, 2, 4, 5 and 9.
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, events.Where(e => e.Status == ReadAllStatus.Reading).Select(e => e.NuOfReocordsRead));
                Assert.Equal(new[] { 1, 2, 4, 5, 9 }, items.Select(i => i.record));

                MsrItem breaker = items[0];
                // The stored label "1a11" comes back as "1A1-1".
                Assert.Equal("1A1-1", breaker.label);
                // PfLimit 5 with PfUnit 1 is reported as 5000, and with PfMode 1 this record is
                // marked passFailed 1.
                Assert.Equal(5000, breaker.pfLimit);
                Assert.Equal(1, breaker.passFailed);
                Assert.Equal(new DateTime(2026, 11, 3, 14, 5, 1), breaker.timestamp);
                Assert.Equal(95, breaker.minCurrent);
                Assert.Equal(110, breaker.maxCurrent);
                // Record 2 has PfMode 0, so its pfLimit reads -1.
                Assert.Equal(-1, items[1].pfLimit);

                // Sorting follows the settings saved above: largest resistance first.
                Assert.Equal(new[] { 9000, 4306, 700, 120, 15 }, s.Model.sortMeasurementList(items).Select(i => i.resistance));
            }
        }

        [Fact]
        public void SavesTheMeasurementsAsCsvAndTxt()
        {
            // Dates and numbers in the files follow the current culture, so it is fixed to the
            // invariant culture here and restored in finally, even when an assertion fails.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                using (Mom2Session s = new Mom2Session())
                {
                    s.Device.Records.AddRange(new[] { record(1, "1a11", 4306, 1, 5, 1), record(2, "CE12", 120) });
                    List<MsrItem> items = fetch(s).Where(e => e.Status == ReadAllStatus.Reading).Select(e => e.Item).ToList();
                    // Column titles and header texts come from the program's Strings resources, as
                    // the presenter passes them.
                    ResourceManager strings = new ResourceManager("Mom2Win.Properties.Strings", typeof(ModelJobTests).Assembly);

                    string csv = Path.Combine(folder, "table.csv");
                    s.Model.saveMeasurementsListToFile(csv, items, "csv", strings, "1234567", "R02 B", "R01A (build 0)");
                    // The first line pads the identification to eight columns with empty fields;
                    // record 2's pass/fail column is empty because its pfLimit is -1.
                    Assert.Equal(new[] {
                        "S/N: 1234567,MOM2 version: R02 B,MOM2 Win version: R01A (build 0),,,,,",
                        "Label,Resistance (µΩ),Max current (A),Min current (A),Min current limit (A),Pass/fail limit (µΩ),Measure time,Date and time",
                        "1A1-1,4306,110,95,50,5000,10,11/03/2026 14:05:01",
                        "CE12,120,110,95,50,,10,11/03/2026 14:05:02" }, File.ReadAllLines(csv));
                    Assert.Equal(csv, s.Model.getLastSavedFilePath());

                    string txt = Path.Combine(folder, "table.txt");
                    s.Model.saveMeasurementsListToFile(txt, items, "txt", strings, "1234567", "R02 B", "R01A (build 0)");
                    // The text format separates with tabs; index 3 is record 2, after two header
                    // lines and record 1, as in the CSV.
                    Assert.Equal("CE12\t120\t110\t95\t50\t\t10\t11/03/2026 14:05:02", File.ReadAllLines(txt)[3]);
                    Assert.Equal(txt, s.Model.getLastSavedFilePath());
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                // Removes the folder and both files recursively.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DeletesAllMeasurementsAndAGivenList()
        {
            using (Mom2Session s = new Mom2Session())
            {
                s.Device.Records.AddRange(new[] { record(3, "A", 1), record(4, "B", 2), record(8, "C", 3) });
                List<DeleteAllMeasurementsEventArgs> events = new List<DeleteAllMeasurementsEventArgs>();
                // Runs in the background and reports Startup, one Deleting event per stored
                // record, then Finished.
                s.Model.deleteAllMeasurements((sender, e) => { lock (events) events.Add(e); });
                waitForDelete(events);
                Assert.Equal(0, s.Device.RecordCount);
                Assert.Equal(new[] { DeleteAllStatus.Startup, DeleteAllStatus.Deleting, DeleteAllStatus.Deleting, DeleteAllStatus.Deleting, DeleteAllStatus.Finished }, events.Select(e => e.Status));
                // The Deleting events carry Record values 0, 4 and 5, not the stored numbers 3, 4
                // and 8, and "mdx 5" is among the commands received.
                Assert.Equal(new[] { 0, 4, 5 }, events.Where(e => e.Status == DeleteAllStatus.Deleting).Select(e => e.Record));
                Assert.Contains("mdx 5", s.Device.Received);

                // The store is refilled so deleteMeasurements can be checked on the same three
                // records, removing only those listed.
                s.Device.Records.AddRange(new[] { record(3, "A", 1), record(4, "B", 2), record(8, "C", 3) });
                events.Clear();
                s.Model.deleteMeasurements((sender, e) => { lock (events) events.Add(e); }, new List<MsrItem> { new MsrItem { record = 3 }, new MsrItem { record = 8 } });
                waitForDelete(events);
                Assert.Equal(DeleteAllStatus.Finished, events.Last().Status);
                // Only record 4, which was not listed, remains.
                Assert.Equal(4, s.Device.Records.Single().Rec);
            }
        }

        [Fact]
        public void CancelStopsADeleteAfterTheCurrentRecord()
        {
            using (Mom2Session s = new Mom2Session())
            {
                s.Device.Records.AddRange(new[] { record(1, "A", 1), record(2, "B", 2), record(3, "C", 3) });
                List<MsrItem> list = new List<MsrItem> { new MsrItem { record = 1 }, new MsrItem { record = 2 }, new MsrItem { record = 3 } };
                List<DeleteAllMeasurementsEventArgs> events = new List<DeleteAllMeasurementsEventArgs>();
                // The handler cancels on each Deleting event, from the job's own thread; the job
                // completes the record in hand and then stops.
                s.Model.deleteMeasurements((sender, e) =>
                {
                    lock (events) events.Add(e);
                    if (e.Status == DeleteAllStatus.Deleting)
                        s.Model.cancelDeleteAllMeasurements();
                }, list);
                waitForDelete(events);
                // One of three records is deleted, two remain, and the single Cancel event carries
                // Record 2.
                Assert.Equal(2, s.Device.RecordCount);
                Assert.Equal(2, events.Single(e => e.Status == DeleteAllStatus.Cancel).Record);
            }
        }

        [Fact]
        public void ReadsAndWritesTheUsersSettings()
        {
            using (Mom2Session s = new Mom2Session())
            {
                // Users[1] is user 2: readUserSettings numbers users from 1, while
                // writeUserSettings below takes indexes from 0.
                s.Device.Users[1] = new Mom2Device.User { LogMode = 1, PfMode = 1, PfUnit = 0, PfLimit = 800, IMin = 100, ExecutionState = 2 };

                // the presenter reads every user into the table of the user settings page
                DataUserSettings page = new DataUserSettings();
                List<Hashtable> tables = page.UserSettings;
                // The tables are filled through ref, then set back on the page, as the presenter
                // does.
                s.Model.initUserSettingsTable(ref tables);
                page.UserSettings = tables;
                for (int i = 1; i <= 3; i++)
                {
                    page.UserSettings[i - 1] = s.Model.readUserSettings(i.ToString());
                }
                Hashtable user2 = page.UserSettings[1];
                // The values read from the device land under these keys, with "User" holding the
                // user number 2.
                Assert.Equal(new object[] { 2, 1, 1, 0, 800, 100, 2 },
                    new[] { "User", "LogMode", "PFmode", "PFunit", "PFlimit", "IMin", "ExecutionState" }.Select(k => user2[k]));

                // what the user changes on the page reaches the selected user's table ...
                page.SelectedUserNoValue = "2";
                // These setters write into UserSettings[1] because user 2 was selected just
                // before.
                page.PassFailLimitValue = 250;
                page.UserSettingsMilliOhmRadioButtonChecked = true;
                page.PassFailLimitOffRadioButtonChecked = true;
                page.MinCurrentComboBoxSelectedIndex = 0;
                page.ExecutionStateComboBoxSelectedIndex = 2;
                page.LogModeComboBoxSelectedIndex = 0;

                // ... and is written to the instrument for all three users, as Presenter.saveUserSettings does
                for (int i = 0; i < 3; i++)
                {
                    Hashtable t = page.UserSettings[i];
                    s.Model.writeUserSettings(i, (int)t["LogMode"], (int)t["PFmode"], (int)t["PFunit"], (int)t["PFlimit"], (int)t["IMin"], (int)t["ExecutionState"]);
                }
                Mom2Device.User written = s.Device.Users[1];
                // The page maps its controls to values: milliohm gives PfUnit 1, pass/fail off
                // gives PfMode 0, min-current index 0 gives IMin 50, execution-state index 2 gives
                // 3 and log-mode index 0 gives 0.
                Assert.Equal(new[] { 0, 0, 1, 250, 50, 3 }, new[] { written.LogMode, written.PfMode, written.PfUnit, written.PfLimit, written.IMin, written.ExecutionState });
                // User 1 keeps ExecutionState 1, so writing all three users leaves untouched ones
                // as they were read.
                Assert.Equal(1, s.Device.Users[0].ExecutionState);
                Assert.Equal(250, (int)s.Model.readUserSettings("2")["PFlimit"]);
            }
        }

        [Fact]
        public void CalibratesTheVoltageRanges()
        {
            using (Mom2Session s = new Mom2Session())
            {
                double reference = 2000 * 3000;     // 2000 mV, in instrument units
                s.Device.AppliedVoltage = reference;
                // A device never calibrated reports DateTime.MinValue as its calibration time.
                Assert.Equal(DateTime.MinValue, s.Model.readCalibrationTime());

                int factor = s.Model.readCalibrationFactorVoltage(0);
                int measured = s.Model.measureVoltage(0, factor);
                // With the reference at 6000000 the device reads 1% low.
                Assert.Equal(5940000, measured);
                // The new factor is derived from the old one, the measured value and the
                // reference; measuring again with it returns exactly 6000000.
                int corrected = s.Model.correctVoltageCalibrationFactor(factor, measured, reference);
                Assert.Equal((int)reference, s.Model.measureVoltage(0, corrected));

                // Writing the factor to EEPROM stores it on the device, so reading it back gives
                // the same value.
                s.Model.writeCalibrationDataForVoltageToEEPROM(0, corrected);
                Assert.Equal(corrected, s.Model.readCalibrationFactorVoltage(0));
                DateTime now = new DateTime(2026, 12, 10, 9, 30, 15);
                s.Model.writeCalibrationTime(now);
                // The calibration time survives the round trip to the device down to the second.
                Assert.Equal(now, s.Model.readCalibrationTime());
            }
        }

        [Fact]
        public void CalibratesTheCurrentShunts()
        {
            using (Mom2Session s = new Mom2Session())
            {
                List<MeasureResistanceProgressEventArgs> progress = new List<MeasureResistanceProgressEventArgs>();
                MeasureResistanceProgressEventHandler evH = (sender, e) => { lock (progress) progress.Add(e); };
                // The readings asserted below depend on a capacitor at 1000 and a shunt of 1.0.
                s.Device.CapVoltage = 1000;
                s.Device.ShuntResistance = 1.0;
                int factorU = s.Model.readCalibrationFactorVoltage(1);
                int factorI = s.Model.readCalibrationFactorCurrent(0);

                // Raising the capacitor from 1000 to 2200 sends "cpl"; lowering it to 410 later
                // sends "cpd".
                s.Model.adjustCapacitorVoltage(evH, 2200, 5);
                Assert.Contains("cpl 2200", s.Device.Received);
                // The adjustment's progress reports CapVoltage 220 for a target of 2200.
                Assert.Equal(220, progress.Last(p => p.Sender == "AdjustCapVoltage").CapVoltage);
                int maxI, maxU;
                int measured = s.Model.measureResistanceWithDefinedCapVoltage(evH, 1, factorU, 0, factorI, 2, out maxI, out maxU);
                // Before correction the shunt reads 1010 against the expected 1000, and both
                // maxima are 220000.
                Assert.Equal(1010, measured);
                Assert.Equal(220000, maxI);
                Assert.Equal(220000, maxU);
                Assert.Equal(220000, progress.Last().MaxCurrent);

                // The corrected current factor makes the same measurement return exactly 1000.
                int corrected = s.Model.correctCurrentCalibrationFactor(factorI, measured, 1000);
                Assert.Equal(1000, s.Model.measureResistanceWithDefinedCapVoltage(evH, 1, factorU, 0, corrected, 2, out maxI, out maxU));

                s.Device.ShuntResistance = 10.0;
                s.Model.adjustCapacitorVoltage(evH, 410, 5);
                Assert.Contains("cpd 410", s.Device.Received);

                // a fully discharged capacitor reads 0 and is charged all the same
                s.Device.CapVoltage = 0;
                // A task with a ten-second limit keeps a charge that never ends from hanging the
                // test; cancelMeasureResistance(true) runs before the asserts so a still-running
                // charge is stopped either way.
                Task charge = Task.Run(() => s.Model.adjustCapacitorVoltage(evH, 2200, 5));
                bool charged = charge.Wait(10000);
                s.Model.cancelMeasureResistance(true);
                Assert.True(charged);
                // The charge reaches 2200 even from 0.
                Assert.Equal(2200, s.Device.CapVoltage);
                s.Model.writeCalibrationDataForCurrentToEEPROM(0, corrected);
                Assert.Equal(corrected, s.Model.readCalibrationFactorCurrent(0));
            }
        }

        [Fact]
        public void FactorySettingsWriteSerialNumberLoopFlagAndBatteryFactor()
        {
            using (Mom2Session s = new Mom2Session())
            {
                Assert.False(s.Model.allowFactorySettings());

                Assert.True(s.Model.writeSerialNumber(7654321));
                Assert.Equal("7654321", s.Model.requestSerialNumber());
                // An eight-digit serial number makes writeSerialNumber return false without
                // sending the "sws" command.
                Assert.False(s.Model.writeSerialNumber(10000000));
                Assert.DoesNotContain("sws 10000000", s.Device.Received);

                s.Model.setLoopExecutionFlag(true);
                Assert.True(s.Device.LoopExecution);

                int oldFactor = s.Model.readCalibrationFactorForSingleADC();
                // The battery reads 11760 against 12000; a factor corrected as for voltage makes
                // it read 12000.
                int measured = s.Model.measureBatteryVoltage();
                Assert.Equal(11760, measured);
                int newFactor = s.Model.correctVoltageCalibrationFactor(oldFactor, measured, 12000);
                // With false the new factor is used for measuring but not stored:
                // BatteryStoredFactor keeps its earlier value until the call with true.
                s.Model.writeBatteryCalibrationFactor(newFactor, false);
                Assert.Equal(12000, s.Model.measureBatteryVoltage());
                Assert.Equal(9800, s.Device.BatteryStoredFactor);
                s.Model.writeBatteryCalibrationFactor(newFactor, true);
                Assert.Equal(newFactor, s.Device.BatteryStoredFactor);
            }
        }

        [Fact]
        public void LogWindowLogsTrafficSendsACommandAndRunsABatchFile()
        {
            string batch = Path.GetTempFileName();
            try
            {
                using (Mom2Session s = new Mom2Session())
                {
                    s.Model.sendMessageToMom2("srv");
                    // The command and its answer both appear in the log, each prefixed by who sent
                    // it.
                    Assert.Equal(new[] { "PC: srv", "MOM2: 0 R02 B" }, s.Log.Skip(s.Log.Length - 2));

                    // A valid command, an empty line and an illegal one.
                    File.WriteAllLines(batch, new[] { "sws 42", "", "this line is not a command at all" });
                    s.Model.runBatchFile(batch);
                    Mom2Session.WaitFor(() => s.Log.Contains("PC: Batch file finished"));
                    Assert.Equal("42", s.Device.SerialNumber);
                    // The empty line leaves no log entry, and the illegal line is logged cut to
                    // its first 20 characters plus " ..." without stopping the run.
                    Assert.Equal(new[] { "PC: Start processing batch file: " + batch, "PC: sws 42", "MOM2: 0", "PC: Illegal command: this line is not a c ...", "PC: Batch file finished" },
                        s.Log.Skip(s.Log.Length - 5));

                    File.Delete(batch);
                    // The batch file no longer exists, so the run ends with a "Batch file failed"
                    // entry instead of finishing.
                    s.Model.runBatchFile(batch);
                    Mom2Session.WaitFor(() => s.Log.Last().StartsWith("PC: Batch file failed: "));
                }
            }
            finally
            {
                // File.Delete does not throw when the file is already gone, as after the delete
                // above.
                File.Delete(batch);
            }
        }

        [Fact]
        public void AboutDecodesTheProgramVersion()
        {
            Assert.Equal("R02C (build 17)", new Model().decodeMom2WinVersion("2.2.17.0"));
        }
    }
}
