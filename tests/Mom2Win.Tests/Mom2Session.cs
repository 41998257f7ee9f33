/*
 * Wraps a Mom2Device stub and a Model wired to it as the presenter wires them, for one test. The
 * constructor initializes settings, records each connection event and log message as a string, and
 * by default connects on the device's port and waits for the connected event. WaitFor polls any
 * condition with a timeout. Dispose disconnects the model when needed and then disposes the
 * device, so each test uses the session in a using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IMom2WinModel;
using Mom2Win.Stubs;
using Mom2WinModel;
using Xunit;

// The model keeps static state (the registry, the port lock): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mom2Win.Tests
{
    /// <summary>
    /// A MOM2 stand-in and the program's Model, joined as the presenter joins them:
    /// settings initialized, connection and communication events handled, connected on the stand-in's port.
    /// </summary>
    public sealed class Mom2Session : IDisposable
    {
        public readonly Mom2Device Device = new Mom2Device();
        public readonly Model Model = new Model();
        private readonly List<string> connectionEvents = new List<string>();
        private readonly List<string> log = new List<string>();

        public Mom2Session(bool connect = true)
        {
            Model.initSettings();
            // Each event becomes one line: status, port, serial number and the three versions
            // joined by spaces, with empty fields leaving runs of spaces.
            Model.ConnectionEvent = (sender, e) =>
            {
                lock (connectionEvents)
                    connectionEvents.Add(e.ConnStatus + " " + e.Port + " " + e.SerialNumber + " " + e.SwVersion + " " + e.SwRevision + " " + e.PcSwRevision);
            };
            Model.CommunicationLogEvent = (sender, e) =>
            {
                lock (log)
                    log.Add((e.SentToMom2 ? "PC: " : "MOM2: ") + e.Message);
            };
            if (connect)
            {
                Model.connectToMom(Device.PortName);
                WaitFor(() => ConnectionEvents.Any(e => e.StartsWith("connected")));
            }
        }

        public string[] ConnectionEvents
        {
            // Returns a copy taken under the lock, since the model adds entries from other threads
            // while tests enumerate.
            get { lock (connectionEvents) return connectionEvents.ToArray(); }
        }

        public string[] Log
        {
            get { lock (log) return log.ToArray(); }
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or the time runs out, then checks it once
        /// more, so a condition turning true at the last moment still passes and a failure reads
        /// "timed out".
        /// </summary>
        public static void WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition(), "timed out");
        }

        public void Dispose()
        {
            // Any status other than disconnected leads to a disconnect before the device is
            // disposed.
            if (Model.connStatus() != ConnectionStatus.disconnected)
            {
                Model.disconnectFromMom2();
            }
            Device.Dispose();
        }
    }
}
