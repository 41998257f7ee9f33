/*
 * Drives the Model against the Mom2Device stub and checks which exception each failure becomes:
 * out-of-range measurements, zero calibration factors, error statuses, a silent instrument and
 * answers that do not decode. Each test opens its own Mom2Session and queues canned answers with
 * AnswerNext right before the call meant to take them. It then asserts the exception type and,
 * where it matters, the Mom2CorruptMsg flag or the connection state afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IMom2WinModel;
using Mom2WinModel;
using Xunit;

namespace Mom2Win.Tests
{
    /// <summary>
    /// The error paths that the jobs rest on: what the MOM2 answers when a measurement goes wrong,
    /// hardware errors, silence and messages that do not decode.
    /// </summary>
    public class ModelErrorTests
    {
        [Fact]
        public void VoltageMeasurementReportsOverflowBadFactorAndZero()
        {
            using (Mom2Session s = new Mom2Session())
            {
                // 300 * 3000 is 900000 instrument units, so measureVoltage on range 1 with the
                // valid factor 10000 must throw an overflow rather than return a value.
                s.Device.AppliedVoltage = 300 * 3000;    // 300 mV on the 200 mV range
                Assert.Throws<MeasureVoltageOverflowException>(() => s.Model.measureVoltage(1, 10000));
                // A voltage factor of 0 is refused outright.
                Assert.Throws<VoltageCalibrationFactorException>(() => s.Model.measureVoltage(0, 0));
                // A measured value of 0 is refused even though the factor and reference are valid.
                Assert.Throws<MeasuredZeroVoltageException>(() => s.Model.correctVoltageCalibrationFactor(10000, 0, 6000000));
            }
        }

        [Fact]
        public void ResistanceMeasurementReportsOverflowChargingAndBadFactor()
        {
            using (Mom2Session s = new Mom2Session())
            {
                int maxI, maxU;
                // Every call shares these arguments and differs only in factorI; maxI and maxU are
                // never checked here.
                Func<int, int> measure = factorI => s.Model.measureResistanceWithDefinedCapVoltage((o, e) => { }, 1, 10000, 0, factorI, 2, out maxI, out maxU);
                // Each queued "dmr" answer is taken by the next measure call, so every AnswerNext
                // must come right before its Assert.
                s.Device.AnswerNext("dmr", "3 1");
                Assert.Throws<MeasureVoltageOverflowException>(() => measure(10000));
                s.Device.AnswerNext("dmr", "3 2");
                Assert.Throws<MeasureResistanceOverflowException>(() => measure(10000));
                s.Device.AnswerNext("dmr", "4");
                Assert.Throws<MeasureResistanceChargingException>(() => measure(10000));
                // No special answer is queued here: the zero current factor alone must raise the
                // exception.
                Assert.Throws<ResistanceCalibrationFactorException>(() => measure(0));
                s.Device.AnswerNext("dmr", "0 1000 7 1 1 1 1 1000 1");
                // An answer with 7 in its third field is rejected with Mom2CorruptMsg set, unlike
                // the status-coded failures above.
                Assert.True(Assert.Throws<MeasureResistanceException>(() => measure(10000)).Mom2CorruptMsg);
                s.Device.AnswerNext("dmr", "0 1000 0 1 1 -5 -5 1000 1");
                // With 0 in the third field and -5 in the sixth and seventh, the answer surfaces
                // as NegativeVoltageException.
                Assert.Throws<NegativeVoltageException>(() => measure(10000));
            }
        }

        [Fact]
        public void MemoryAndClockErrorStatusFailAnyCommand()
        {
            using (Mom2Session s = new Mom2Session())
            {
                // Queued under an empty command key, the status answers "5" and "6" are taken by
                // two unrelated commands.
                s.Device.AnswerNext("", "5");
                Assert.Throws<MemoryErrorException>(() => s.Model.readCalibrationFactorVoltage(0));
                s.Device.AnswerNext("", "6");
                Assert.Throws<RealTimeClockErrorException>(() => s.Model.getMom2Time());
                // Error statuses fail the call but leave the connection up, unlike a timeout.
                Assert.Equal(ConnectionStatus.connected, s.Model.connStatus());
            }
        }

        [Fact]
        public void NoAnswerDropsTheConnection()
        {
            using (Mom2Session s = new Mom2Session())
            {
                s.Device.Silent = true;
                Assert.Throws<SendMessageWaitForAnswerTimeOutException>(() => s.Model.getMom2Time());
                Assert.Equal(ConnectionStatus.disconnected, s.Model.connStatus());
                Assert.StartsWith("disconnected", s.ConnectionEvents.Last());
                // The log ends with the unanswered "rtg" followed by an empty line from the PC,
                // sent before the model gives up.
                Assert.Equal(new[] { "PC: rtg", "PC: " }, s.Log.Skip(s.Log.Length - 2));
            }
        }

        [Fact]
        public void AnswerRepeatedAfterSilenceIsTaken()
        {
            using (Mom2Session s = new Mom2Session())
            {
                s.Device.AnswerNext("srs", null);     // the MOM2 misses the command, then answers the empty line
                // The serial number still comes back, so the reply to the empty line is accepted
                // as the answer to srs.
                Assert.Equal("1234567", s.Model.requestSerialNumber());
            }
        }

        [Fact]
        public void CorruptRecordFailsTheFetchAndAMissingRecordFailsTheDelete()
        {
            using (Mom2Session s = new Mom2Session())
            {
                s.Device.Records.Add(new Stubs.Mom2Device.Record { Rec = 1, Label = "A", Time = DateTime.Now });
                // Record 1 exists, but its "mrm" answer does not decode, so the background fetch
                // ends Failed with a ReadDataException.
                s.Device.AnswerNext("mrm", "0 1 1 A 26 11 03 14 05");
                List<ReadAllMeasurementsEventArgs> read = new List<ReadAllMeasurementsEventArgs>();
                s.Model.fetchAllMeasurements((o, e) => { lock (read) read.Add(e); });
                Mom2Session.WaitFor(() => { lock (read) return read.Any(e => e.Status == ReadAllStatus.Failed); });
                Assert.IsType<ReadDataException>(read.Last().Exception);

                List<DeleteAllMeasurementsEventArgs> deleted = new List<DeleteAllMeasurementsEventArgs>();
                // Record 2 was never stored, so the delete ends Failed and its exception message
                // names the "mdl 2" command.
                s.Model.deleteMeasurements((o, e) => { lock (deleted) deleted.Add(e); }, new List<MsrItem> { new MsrItem { record = 2 } });
                Mom2Session.WaitFor(() => { lock (deleted) return deleted.Any(e => e.Status == DeleteAllStatus.Failed); });
                Assert.Contains("mdl 2", deleted.Last().Exception.Message);
            }
        }

        [Fact]
        public void VersionThatDoesNotDecodeIsACorruptMessage()
        {
            // No session is needed; "R02 B" is not a dotted version and fails as a corrupt
            // message.
            Assert.True(Assert.Throws<DecodingVersionNumberException>(() => new Model().decodeMom2WinVersion("R02 B")).Mom2CorruptMsg);
        }
    }
}
